/*
 * Builds the request for locking the draws that apply to an account level and draw. It carries the
 * auto-print, promo-box and schedule flags and the two promotion filter decoders.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class LockApplicableDrawsFactory
    {
        /// <summary>
        /// All five arguments are copied as given. HasSchedule is the only member that the no-date
        /// variant in LockApplicableDrawsNoDateRequestFactory lacks.
        /// </summary>
        public static LockApplicableDrawsRequestDto Create(int accountLevel, long drawId, bool isAutoPrintDraw, bool isPromoBox, bool hasSchedule)
        {
            return new LockApplicableDrawsRequestDto
            {
                AccountLevel = accountLevel,
                HasSchedule = hasSchedule,
                IsAutoPrintDraw = isAutoPrintDraw,
                IsPromoBox = isPromoBox,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                DrawId = drawId
            };
        }

    }
}
