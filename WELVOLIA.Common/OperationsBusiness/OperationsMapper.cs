/*
 * Converts a CashierSessionInfo to a CashierSessionInfoDto by copying only TerminalId and UserId;
 * a null argument throws NullReferenceException.
 */
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace WELVOLIA.Common.OperationsBusiness
{
    public static class OperationsMapper
    {
        public static CashierSessionInfoDto Map(CashierSessionInfo cashierSessionInfo)
        {

            return new CashierSessionInfoDto
            {
                TerminalId = cashierSessionInfo.TerminalId,
                UserId = cashierSessionInfo.UserId
            };
        }
    }
}
