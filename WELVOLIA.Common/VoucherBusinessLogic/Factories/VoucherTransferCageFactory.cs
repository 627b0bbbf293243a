/*
 * Builds the cage transfer voucher DTO through VoucherTransferFactory. The constructor hands the
 * base a new DTO instance. The three Create overloads let the caller identify the source and
 * target cashier sessions either by id or by a CashierSessionInfo, each forwarding to the matching
 * base overload.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTransferCageFactory : VoucherTransferFactory<VoucherTransferCageDto>
  {
    /// <summary>
    /// The DTO instance is created here, once per factory.
    /// </summary>
    public VoucherTransferCageFactory() : base(new VoucherTransferCageDto()) { }

    /// <summary>
    /// There is no overload that takes session info for both sides.
    /// </summary>
    public VoucherTransferCageDto Create(PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId, SqlTransaction sqlTransaction)
      => base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);

    public VoucherTransferCageDto Create(PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, SqlTransaction sqlTransaction) 
      => base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);

    public VoucherTransferCageDto Create(PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo, SqlTransaction sqlTransaction)
      => base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
  }
}
