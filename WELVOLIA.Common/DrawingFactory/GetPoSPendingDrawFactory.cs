/*
 * Builds the request for a point-of-sale pending draw from the account level and draw id. It
 * attaches the birthday and created-account promotion filter decoders.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetPoSPendingDrawFactory
    {
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetPoSPendingDrawRequestDto
            Create(int accountLevel, long drawId)
        {
            // Unlike the ticket-generation factories, this one reads no Cashier setting and
            // computes no lower date limit.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetPoSPendingDrawRequestDto
            {
                AccountLevel = accountLevel,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                DrawId = drawId
            };
        }

    }
}
