using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals refill detail: what its factory fills in and its voucher reads.
  public class VoucherTerminalsRefillDetailDto : VoucherPrinter
  {
    public string TerminalName { get; set; }
    public decimal TotalToRefill { get; set; }
  } // VoucherTerminalsRefillDetailDto
}
