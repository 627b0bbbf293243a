/*
 * Builds the voucher printed when a collector transfer is received. The constructor hands the base
 * a new VoucherTransferCollectorReceivedDto. Each Create overload passes straight to the matching
 * base overload, so callers can name the source and target cashier sessions either by id or by a
 * CashierSessionInfo. No overload takes both sessions as CashierSessionInfo.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherTransferCollectorReceivedFactory : VoucherTransferFactory<VoucherTransferCollectorReceivedDto>
    {
        #region Constructors

        public VoucherTransferCollectorReceivedFactory() : base(new VoucherTransferCollectorReceivedDto())
        {
        }

        #endregion

        #region Public Methods

        public VoucherTransferCollectorReceivedDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId, SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);
        }

        public VoucherTransferCollectorReceivedDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);
        }

        /// <summary>
        /// Mirror of the previous overload: the target is given as session info and the source by
        /// id.
        /// </summary>
        public VoucherTransferCollectorReceivedDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo, SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
        }

        #endregion
    }
}
