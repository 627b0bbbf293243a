using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for c2go block change: what its factory fills in and its voucher reads.
  public class VoucherC2goBlockChangeDto : VoucherInformation
  {
    public VoucherC2goBlock BlockVoucher { get; set; }
  } // VoucherC2goBlockChangeDto
}
