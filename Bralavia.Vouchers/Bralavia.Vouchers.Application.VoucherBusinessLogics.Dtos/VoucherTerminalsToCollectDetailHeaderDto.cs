using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals to collect detail header: what its factory fills in and its voucher reads.
  public class VoucherTerminalsToCollectDetailHeaderDto : VoucherPrinter
  {
    public int TerminalCount { get; set; }
  } // VoucherTerminalsToCollectDetailHeaderDto
}
