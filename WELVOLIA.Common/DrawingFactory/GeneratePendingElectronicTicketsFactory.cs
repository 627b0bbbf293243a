/*
 * Builds the request for generating pending electronic tickets for one account and draw. It maps
 * the card and attaches callbacks from CommonDrawingsDelegates that the drawings layer can call to
 * resolve session ids, decode promotion filters and generate vouchers.
 */
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GeneratePendingElectronicTicketsFactory
    {
        /// <summary>
        /// The request holds the result of DrawingMappers.CardDataMap, not the CardData argument
        /// itself.
        /// </summary>
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GeneratePendingElectronicTicketsRequestDto
            Create(long operationId, long accountId, long entries, long drawId, CardData card)
        {
            // The session, promotion and voucher members receive method groups rather than
            // results, so no lookup runs here; the work happens only when the receiving code
            // invokes them.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GeneratePendingElectronicTicketsRequestDto
            {
                Card = DrawingMappers.CardDataMap(card),
                GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId,
                GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId,
                GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave,
                AccountId = accountId,
                DrawId = drawId,
                Entries = entries,
                OperationId = operationId
            };
        }

    }
}
