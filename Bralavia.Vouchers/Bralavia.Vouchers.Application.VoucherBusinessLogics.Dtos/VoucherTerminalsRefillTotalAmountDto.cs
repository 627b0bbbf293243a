using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals refill total amount: what its factory fills in and its voucher reads.
  public class VoucherTerminalsRefillTotalAmountDto : VoucherPrinter
  {
    public decimal TotalAmount { get; set; }
  } // VoucherTerminalsRefillTotalAmountDto
}
