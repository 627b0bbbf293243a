using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals collect detail: what its factory fills in and its voucher reads.
  public class VoucherTerminalsCollectDetailDto : VoucherPrinter
  {
    public Currency AddCashToCollectFromCashier { get; set; }
    public bool IsCollector { get; set; }
    public decimal TerminalTotalCollected { get; set; }
    public decimal TerminalTotalDeposit { get; set; }
    public decimal TerminalTotalDispute { get; set; }
    public int TotalTerminalCollected { get; set; }
  } // VoucherTerminalsCollectDetailDto
}
