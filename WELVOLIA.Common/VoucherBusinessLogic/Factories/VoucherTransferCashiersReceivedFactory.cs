/*
 * Builds the voucher-transfer DTO for the received side of a cashier-to-cashier transfer. Each
 * public Create hides the protected overload with the same signature in VoucherTransferFactory and
 * passes every argument through unchanged. The base runs its step with OperationCode.NOT_SET and
 * fills the source and target sessions, and the caller gets the result typed as
 * VoucherTransferCashiersReceivedDto.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTransferCashiersReceivedFactory : VoucherTransferFactory<VoucherTransferCashiersReceivedDto>
  {

    /// <summary>
    /// Each factory instance gets its own new VoucherTransferCashiersReceivedDto, handed to the
    /// base constructor.
    /// </summary>
    public VoucherTransferCashiersReceivedFactory(): base(new VoucherTransferCashiersReceivedDto())
    {
    }

    public new VoucherTransferCashiersReceivedDto Create(PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId,
                       SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);
    }

    /// <summary>
    /// Use this overload when the source session is already loaded. It is mapped directly, and only
    /// the target is looked up by id through sqlTransaction.
    /// </summary>
    public new VoucherTransferCashiersReceivedDto Create(PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, 
                       SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);
    }

    public new VoucherTransferCashiersReceivedDto Create(PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo, 
                       SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
    }
  }
}
