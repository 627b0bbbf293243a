/*
 * Builds a points transfer voucher. Both overloads only return what the base Create gives, so no
 * fields beyond the common ones are set.
 */
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardTransferPointsFactory : VoucherInformationFactory<VoucherCardTransferPointsDto>
  {
    public VoucherCardTransferPointsDto Create( long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction)
    {
      // This overload keeps the operation link, code and voucher type.
      return base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);
    }

    public VoucherCardTransferPointsDto Create(PrintMode mode, SqlTransaction sqlTransaction)
    {
      // This overload has no operation id, code or voucher type.
      return base.Create(mode, sqlTransaction);
    }
  }
}
