/*
 * Builds the request for listing an account's draw numbers. The onlyToday flag is both copied into
 * the request and used to compute its lower date limit.
 */
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetAccountDrawNumbersFactory
    {
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetAccountDrawNumbersRequestDto
            Create(long accountId, bool isPromoBox, bool onlyToday)
        {
            // OnlyToday and DrawsIgnoreOnlyToday travel separately, so the receiver gets both the
            // caller's choice and the Cashier setting rather than one merged flag.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetAccountDrawNumbersRequestDto
            {
                AccountId = accountId,
                DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),
                IsPromoBox = isPromoBox,
                OnlyToday = onlyToday,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(onlyToday)
            };
        }

    }
}
