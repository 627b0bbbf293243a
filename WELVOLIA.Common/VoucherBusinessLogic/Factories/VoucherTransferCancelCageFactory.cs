/*
 * Builds the cage transfer cancellation voucher DTO through VoucherTransferFactory. The
 * constructor gives the base a new cancellation DTO. The three Create overloads identify the
 * source and target cashier sessions either by id or by a CashierSessionInfo, each forwarding to
 * the matching base overload.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTransferCancelCageFactory : VoucherTransferFactory<VoucherTransferCancelCageDto>
  {
    /// <summary>
    /// The DTO instance is created here, once per factory.
    /// </summary>
    public VoucherTransferCancelCageFactory() : base(new VoucherTransferCancelCageDto()) { }

    /// <summary>
    /// There is no overload that takes session info for both the source and the target.
    /// </summary>
    public VoucherTransferCancelCageDto Create(PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId, SqlTransaction sqlTransaction)
      => base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);

    public VoucherTransferCancelCageDto Create(PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, SqlTransaction sqlTransaction) 
      => base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);

    public VoucherTransferCancelCageDto Create(PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo, SqlTransaction sqlTransaction)
      => base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
  }
}
