using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for generate pin: what its factory fills in and its voucher reads.
  public class VoucherGeneratePINDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public string NewPin { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherGeneratePINDto
}
