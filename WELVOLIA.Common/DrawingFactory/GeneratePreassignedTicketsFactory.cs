/*
 * Builds the request for generating preassigned tickets. It combines the caller's ids and
 * onlyCheck flag with a mapped card, two values computed at creation time, and the same session,
 * promotion and voucher callbacks as the pending electronic ticket request.
 */
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GeneratePreassignedTicketsFactory
    {
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GeneratePreassignedTicketsRequestDto
            Create(long operationId, long accountId, long entries, long drawId, CardData card, bool onlyCheck)
        {
            // DrawsIgnoreOnlyToday and LowerLimitDateTime are evaluated once, here. A request kept
            // and used later therefore carries the values from when it was built. This factory
            // always passes false to GetLowerLimitDateTime, whereas the draw-number factories pass
            // onlyToday.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GeneratePreassignedTicketsRequestDto
            {
                Card = DrawingMappers.CardDataMap(card),
                DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),
                AccountId = accountId,
                DrawId = drawId,
                Entries = entries,
                GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId,
                GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId,
                GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
                OnlyCheck = onlyCheck,
                OperationId = operationId,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave,
            };
        }
    }
}
