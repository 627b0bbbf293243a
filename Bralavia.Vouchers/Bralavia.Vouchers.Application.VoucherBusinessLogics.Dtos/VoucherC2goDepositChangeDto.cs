using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for c2go deposit change: what its factory fills in and its voucher reads.
  public class VoucherC2goDepositChangeDto : VoucherInformation
  {
    public VoucherC2goBalance DepositVoucher { get; set; }
  } // VoucherC2goDepositChangeDto
}
