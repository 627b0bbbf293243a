using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder cash out: what its factory fills in and its voucher reads.
  public class VoucherBuilderCashOutDto : VoucherInformation
  {
    public string BarCodeExternal { get; set; }
    public bool CashierTaxOnPrizeMode { get; set; }
    public bool IsEnabledCashDeskDraws { get; set; }
    public bool IsPaymentTicketModePrintOnlyVoucher { get; set; }
    public bool IsTaxCustodyEnabled { get; set; }
    public bool IsTitoTaxWaiverEnable { get; set; }
    public string PaymentTicketName { get; set; }
    public bool ShowPromotionalCouponLine { get; set; }
    public Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.TaxCustodyType TaxCustodyType { get; set; }
    public string TaxesHtml { get; set; }
    public string TerminalName { get; set; }
    public Bralavia.Vouchers.Application.VoucherCashOutEntity VoucherCashoutEntity { get; set; }
    // The cashier's entity the factory copied, whole (its copy above leaves out split and redeem fields the vouchers print).
    public WELVOLIA.Common.VoucherCashOutEntity CashOutEntity { get; set; }
  } // VoucherBuilderCashOutDto
}
