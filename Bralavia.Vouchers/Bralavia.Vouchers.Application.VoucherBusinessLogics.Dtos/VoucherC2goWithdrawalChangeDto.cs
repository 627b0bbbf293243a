using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for c2go withdrawal change: what its factory fills in and its voucher reads.
  public class VoucherC2goWithdrawalChangeDto : VoucherInformation
  {
    public VoucherC2goBalance VoucherC2goWithdrawal { get; set; }
  } // VoucherC2goWithdrawalChangeDto
}
