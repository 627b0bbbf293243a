using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals withdraw money detail: what its factory fills in and its voucher reads.
  public class VoucherTerminalsWithdrawMoneyDetailDto : VoucherPrinter
  {
    public string TerminalName { get; set; }
    public decimal TotalToWithdrawMoney { get; set; }
  } // VoucherTerminalsWithdrawMoneyDetailDto
}
