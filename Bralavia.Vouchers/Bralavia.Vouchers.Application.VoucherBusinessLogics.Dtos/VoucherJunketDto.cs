using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for junket: what its factory fills in and its voucher reads.
  public class VoucherJunketDto : VoucherInformation
  {
    public string FlyerCode { get; set; }
    public string FlyerText { get; set; }
    public string FlyerTitle { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherJunketDto
}
