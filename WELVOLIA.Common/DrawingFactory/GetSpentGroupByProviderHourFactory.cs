/*
 * Builds the request for an account's spending grouped by provider and hour. It captures the
 * current cashier terminal id, terminal name and user name, along with a cash-in lookup callback,
 * a lower date limit and the onlyCheck flag.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetSpentGroupByProviderHourFactory
    {
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetSpentGroupByProviderHourRequestDto
            Create(long accountId, bool onlyCheck)
        {
            // The CommonCashierInformation values are read when Create runs. The request therefore
            // reflects the terminal and user at build time, not when it is processed.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetSpentGroupByProviderHourRequestDto
            {
                AccountsGetCashInFromDate = CommonDrawingsDelegates.AccountsGetCashInFromDate,
                AccountId = accountId,
                CommonCashierInformationTerminalId = CommonCashierInformation.TerminalId,
                CommonCashierInformationTerminalName = CommonCashierInformation.TerminalName,
                CommonCashierInformationUserName = CommonCashierInformation.UserName,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
                OnlyCheck = onlyCheck
            };
        }

    }
}
