/*
 * Builds the gift delivery voucher. The constructor hands a new VoucherGiftDeliveryDto to the
 * gift-action base. The single public Create passes every argument to the protected gift-action
 * Create, which fills the common voucher fields and then the account lines and gift details.
 * Unlike the points factories, it offers no NOT_SET shortcut.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherGiftDeliveryFactory : VoucherGiftActionFactory<VoucherGiftDeliveryDto>
  {
    public VoucherGiftDeliveryFactory() : base(new VoucherGiftDeliveryDto())
    {
    }

    public VoucherGiftDeliveryDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, SqlTransaction sqlTransaction)
    {
      return base.Create(operationId, mode, operationCode, cashierVoucherType, voucherAccountInfo, giftNumber, giftName, giftUnits, sqlTransaction);
    }
  }
}
