/*
 * Builds the voucher printed when a collector transfer is sent, in the same way as the received
 * factory but over VoucherTransferCollectorSentDto. The constructor supplies a new DTO to the
 * base. The three Create overloads forward unchanged to the base overloads that take each session
 * as an id or as a CashierSessionInfo, and at least one side is always given by id.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherTransferCollectorSentFactory : VoucherTransferFactory<VoucherTransferCollectorSentDto>
    {
        #region Constructors

        public VoucherTransferCollectorSentFactory() : base(new VoucherTransferCollectorSentDto())
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Both sessions are identified only by id here.
        /// </summary>
        public VoucherTransferCollectorSentDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId, SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);
        }

        public VoucherTransferCollectorSentDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, SqlTransaction sqlTransaction)
        {
            // Source given as session info, target by id.
            return base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);
        }

        public VoucherTransferCollectorSentDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo, SqlTransaction sqlTransaction)
        {
            return base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
        }

        #endregion
    }
}
