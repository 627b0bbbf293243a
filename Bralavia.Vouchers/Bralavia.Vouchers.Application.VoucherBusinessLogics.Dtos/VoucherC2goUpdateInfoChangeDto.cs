using Bralavia.Vouchers.Application;
using WELVOLIA.Common;
using Bralavia.Constants.Legacy;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for c2go update info change: what its factory fills in and its voucher reads.
  public class VoucherC2goUpdateInfoChangeDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.CardData Account { get; set; }
    public Bralavia.Vouchers.Application.Func<ACCOUNT_HOLDER_ID_TYPE, string> GetDocumentTypeString { get; set; }
    public Bralavia.Vouchers.Application.IdentificationTypes IdentificationType { get; set; }
    public VoucherC2goUpdateInfo UpdateInfoVoucher { get; set; }
  } // VoucherC2goUpdateInfoChangeDto
}
