using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gift list: what its factory fills in and its voucher reads.
  public class VoucherGiftListDto : VoucherInformation
  {
    public string AvailableGiftList { get; set; }
    public string FutureGiftList { get; set; }
    public Points Points { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherGiftListDto
}
