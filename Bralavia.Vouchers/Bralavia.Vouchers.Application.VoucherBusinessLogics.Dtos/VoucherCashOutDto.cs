using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash out: what its factory fills in and its voucher reads.
  public class VoucherCashOutDto : VoucherCashOutEntity
  {
    public bool CashierTaxOnPrizeMode { get; set; }
    public bool EnableTitoTaxWaiver { get; set; }
    public bool IsPaymentTicketModePrintOnlyVoucher { get; set; }
    public string PaymentTicketName { get; set; }
    public bool TaxCustodyIsEnabled { get; set; }
    public string TaxesHtml { get; set; }
    public string TerminalName { get; set; }
  } // VoucherCashOutDto
}
