using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk withdraw body: what its factory fills in and its voucher reads.
  public class VoucherCashDeskWithdrawBodyDto : VoucherPrinter
  {
    public decimal Amount { get; set; }
    public Bralavia.Vouchers.Application.CurrencyExchange CurrencyExchange { get; set; }
    public decimal Initial { get; set; }
    public CurrencyIsoType IsoType { get; set; }
    public bool ShowBalance { get; set; }
  } // VoucherCashDeskWithdrawBodyDto
}
