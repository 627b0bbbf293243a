using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card redeem: what its factory fills in and its voucher reads.
  public class VoucherCardRedeemDto : VoucherInformation
  {
    public CASH_MODE RedeemType { get; set; }
  } // VoucherCardRedeemDto
}
