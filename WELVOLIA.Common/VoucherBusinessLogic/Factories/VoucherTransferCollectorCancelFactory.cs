/*
 * Creates collector transfer cancel voucher DTOs. It seeds the generic transfer factory with a new
 * VoucherTransferCollectorCancelDto and offers three Create overloads that differ only in whether
 * the source and target sessions are given by id or by session info.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    #region Usings

    using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
    using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

    #endregion

    public sealed class VoucherTransferCollectorCancelFactory : VoucherTransferFactory<VoucherTransferCollectorCancelDto>
    {
        public VoucherTransferCollectorCancelFactory()
            : base(new VoucherTransferCollectorCancelDto())
        { }

        /// <summary>
        /// These methods hide the base ones with new, so they are reached only through a reference
        /// typed as this class, and each passes its arguments unchanged to the base Create.
        /// </summary>
        new public VoucherTransferCollectorCancelDto Create(PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId, System.Data.SqlClient.SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);
        }

        new public VoucherTransferCollectorCancelDto Create(PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, System.Data.SqlClient.SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);
        }

        new public VoucherTransferCollectorCancelDto Create(PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo, System.Data.SqlClient.SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
        }
    }
}
