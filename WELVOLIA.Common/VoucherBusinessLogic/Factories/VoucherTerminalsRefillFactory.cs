/*
 * Builds the terminals-refill voucher DTO as a pure pass-through to VoucherInformationFactory,
 * adding no fields of its own.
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
  public sealed class VoucherTerminalsRefillFactory : VoucherInformationFactory<VoucherTerminalsRefillDto>
  {
    /// <summary>
    /// Uses the base overload that takes both an operation code and a voucher type alongside the
    /// operation id.
    /// </summary>
    public VoucherTerminalsRefillDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction) => base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);
  }
}
