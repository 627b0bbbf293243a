using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for c2go activation change: what its factory fills in and its voucher reads.
  public class VoucherC2goActivationChangeDto : VoucherInformation
  {
    public VoucherC2goActivation ActivateVoucher { get; set; }
  } // VoucherC2goActivationChangeDto
}
