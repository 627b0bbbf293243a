using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk open body: what its factory fills in and its voucher reads.
  public class VoucherCashDeskOpenBodyDto : VoucherPrinter
  {
    public decimal Amount { get; set; }
    public CASHIER_MOVEMENT CashierMovement { get; set; }
    public Bralavia.Vouchers.Application.CurrencyExchange CurrencyExchange { get; set; }
    public decimal Initial { get; set; }
    public bool IsCollector { get; set; }
    public bool ShowBalance { get; set; }
  } // VoucherCashDeskOpenBodyDto
}
