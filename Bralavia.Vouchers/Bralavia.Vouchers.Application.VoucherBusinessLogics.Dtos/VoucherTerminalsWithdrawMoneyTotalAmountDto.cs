using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals withdraw money total amount: what its factory fills in and its voucher reads.
  public class VoucherTerminalsWithdrawMoneyTotalAmountDto : VoucherPrinter
  {
    public decimal TotalAmount { get; set; }
  } // VoucherTerminalsWithdrawMoneyTotalAmountDto
}
