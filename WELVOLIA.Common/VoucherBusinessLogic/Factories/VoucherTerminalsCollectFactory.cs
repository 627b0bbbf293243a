/*
 * Builds the terminals-collect voucher DTO purely through VoucherInformationFactory. It passes the
 * operation id, print mode, voucher type and transaction through and adds no fields of its own.
 */
using Bralavia.Common.Shared;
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
  public sealed class VoucherTerminalsCollectFactory : VoucherInformationFactory<VoucherTerminalsCollectDto>
  {
    /// <summary>
    /// No operation code is passed here, unlike in the refill and withdraw-money factories.
    /// </summary>
    public VoucherTerminalsCollectDto Create(long operationId, PrintMode mode, CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction) => base.Create(operationId, mode, cashierVoucherType, sqlTransaction);
  }
}
