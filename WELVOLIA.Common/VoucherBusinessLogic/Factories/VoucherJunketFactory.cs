/*
 * Builds the junket voucher. Create runs the base Create with operation id, mode and transaction,
 * then copies the account lines and the flyer title, text and code onto VoucherInformation
 * unchanged and returns it.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherJunketFactory : VoucherInformationFactory<VoucherJunketDto>
  {
    public VoucherJunketDto Create(long operationId, PrintMode mode, string[] voucherAccountInfo, string flyerTitle, string flyerText, string flyerCode, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, sqlTransaction);

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.FlyerTitle = flyerTitle;
      VoucherInformation.FlyerText = flyerText;
      VoucherInformation.FlyerCode = flyerCode;

      return VoucherInformation;
    }
  }
}
