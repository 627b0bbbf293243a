/*
 * Builds a plain voucher DTO by forwarding print mode, cashier voucher type and transaction to the
 * base Create and returning its result directly, with no fields of its own to set.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherFactory : VoucherInformationFactory<VoucherDto>
  {
    public VoucherDto Create(PrintMode mode, CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction)
    {
      return base.Create(mode, cashierVoucherType, sqlTransaction);
    }
  }
}
