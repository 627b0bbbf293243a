/*
 * Builds the voucher-transfer DTO for the sent side of a cashier-to-cashier transfer. Its three
 * public Create overloads match those of the received factory and forward to the same protected
 * overloads of VoucherTransferFactory, which use OperationCode.NOT_SET. Only the DTO type differs:
 * a new VoucherTransferCashiersSentDto per factory instance.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTransferCashiersSentFactory : VoucherTransferFactory<VoucherTransferCashiersSentDto>
  {

    public VoucherTransferCashiersSentFactory():base(new VoucherTransferCashiersSentDto())
    {
    }

    public new VoucherTransferCashiersSentDto Create(PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId,
               SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);
    }

    public new VoucherTransferCashiersSentDto Create(PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId,
                       SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);
    }

    /// <summary>
    /// The source is fetched by id within sqlTransaction. The target comes from the supplied
    /// CashierSessionInfo without a lookup.
    /// </summary>
    public new VoucherTransferCashiersSentDto Create(PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo,
                       SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
    }
    
  }
}
