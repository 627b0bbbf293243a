using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals to collect total amount: what its factory fills in and its voucher reads.
  public class VoucherTerminalsToCollectTotalAmountDto : VoucherPrinter
  {
    public decimal TotalAmount { get; set; }
    public decimal TotalToDepositAmount { get; set; }
    public decimal TotalToExpectedAmount { get; set; }
  } // VoucherTerminalsToCollectTotalAmountDto
}
