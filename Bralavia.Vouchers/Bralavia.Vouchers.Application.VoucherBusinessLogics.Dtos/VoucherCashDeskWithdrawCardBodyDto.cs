using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk withdraw card body: what its factory fills in and its voucher reads.
  public class VoucherCashDeskWithdrawCardBodyDto : VoucherPrinter
  {
    public decimal Amount { get; set; }
    public int Count { get; set; }
    public int CountDelivered { get; set; }
  } // VoucherCashDeskWithdrawCardBodyDto
}
