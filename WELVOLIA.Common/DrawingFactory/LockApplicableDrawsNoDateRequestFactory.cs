/*
 * Builds the no-date variant of the lock-applicable-draws request. It matches
 * LockApplicableDrawsFactory except that no hasSchedule flag is taken or set.
 */
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class LockApplicableDrawsNoDateRequestFactory
    {
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.LockApplicableDrawsNoDateRequestDto
            Create(int accountLevel, long drawId, bool isAutoPrintDraw, bool isPromoBox)
        {
            // Like the dated variant, it supplies only the birthday and created-account decoders.
            // Building it involves no setting, date limit or database read.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.LockApplicableDrawsNoDateRequestDto
            {
                AccountLevel = accountLevel,
                IsAutoPrintDraw = isAutoPrintDraw,
                IsPromoBox = isPromoBox,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                DrawId = drawId
            };
        }

    }
}
