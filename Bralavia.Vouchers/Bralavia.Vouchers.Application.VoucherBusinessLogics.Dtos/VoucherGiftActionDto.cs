using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gift action: what its factory fills in and its voucher reads.
  public class VoucherGiftActionDto : VoucherInformation
  {
    public string GiftName { get; set; }
    public string GiftNumber { get; set; }
    public decimal GiftUnits { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherGiftActionDto
}
