/*
 * Builds a card redeem voucher, adding the redeem cash mode after the base set-up with operation
 * code and cashier voucher type.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardRedeemFactory: VoucherInformationFactory<VoucherCardRedeemDto>
  {    public VoucherCardRedeemDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, CASH_MODE reedemType, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);

      // The cash mode is stored unchanged; the renderer uses it to tell redeem kinds apart.
      VoucherInformation.RedeemType = reedemType;

      return VoucherInformation;
    }
  }
}
