/*
 * Builds the request for an account's draw numbers restricted to one draw. It matches
 * GetAccountDrawNumbersFactory with a DrawId added.
 */
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetSpecificAccountDrawNumbersFactory
    {
        public static
            Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetSpecificAccountDrawNumbersRequestDto
            Create(long accountId, bool isPromoBox, bool onlyToday, long drawId)
        {
            // onlyToday feeds both the OnlyToday flag and GetLowerLimitDateTime, so the two always
            // agree within a call. DrawsIgnoreOnlyToday is read from settings independently.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetSpecificAccountDrawNumbersRequestDto
            {
                AccountId = accountId,
                IsPromoBox = isPromoBox,
                OnlyToday = onlyToday,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(onlyToday),
                DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),
                DrawId = drawId
            };
        }

    }
}
