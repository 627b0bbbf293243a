/*
 * Builds the terminals withdraw-money voucher DTO as a pure pass-through to
 * VoucherInformationFactory, with no fields of its own.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsWithdrawMoneyFactory : VoucherInformationFactory<VoucherTerminalsWithdrawMoneyDto>
  {
    /// <summary>
    /// Uses the same base overload as the refill factory: operation id, print mode, operation code,
    /// voucher type and transaction.
    /// </summary>
    public VoucherTerminalsWithdrawMoneyDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction) => base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);
  }
}
