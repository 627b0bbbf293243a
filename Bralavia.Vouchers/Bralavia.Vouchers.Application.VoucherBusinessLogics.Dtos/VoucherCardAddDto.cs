using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card add: what its factory fills in and its voucher reads.
  public class VoucherCardAddDto : VoucherInformation
  {
    public bool Promotion { get; set; }
    public bool ShowDeposit { get; set; }
  } // VoucherCardAddDto
}
