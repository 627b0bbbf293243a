using System;

namespace WELVOLIA.Common
{
  // Per-currency cash block of the cash desk close, status and overview vouchers: the session's cash by
  // currency with its short, over and delivered amounts, built by VoucherCurrencyCashSummary; the
  // vouchers splice its HTML in place of @VOUCHER_CURRENCY_CASH.
  public class VoucherCurrencyCash : WELVOLIA.CommonA.Voucher
  {
    // True for the block of the cash desk close voucher, false for the status and overview vouchers.
    public Boolean IsCashDeskClose;

    public VoucherCurrencyCash(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, Boolean IsCashDeskClose)
      : this(CashierSessionStats, IsCashDeskClose, false, false, new VoucherCashDeskOverview.ParametersCashDeskOverview())
    {
    } // VoucherCurrencyCash

    public VoucherCurrencyCash(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                               Boolean IsCashDeskClose,
                               Boolean IsFilterMovements,
                               Boolean HideChipsAndCurrenciesConcepts,
                               VoucherCashDeskOverview.ParametersCashDeskOverview ParametersOverview)
    {
      VoucherCurrencyCashSummary.ParametersCurrencyCashSummary _params;

      this.IsCashDeskClose = IsCashDeskClose;

      _params = new VoucherCurrencyCashSummary.ParametersCurrencyCashSummary();
      _params.IsFilterMovements = IsFilterMovements;
      _params.HideChipsAndCurrenciesConcepts = HideChipsAndCurrenciesConcepts;
      if (ParametersOverview != null && !String.IsNullOrEmpty(ParametersOverview.CurrencyIsoCode))
      {
        _params.CurrencyIsoCode = ParametersOverview.CurrencyIsoCode;
      }

      VoucherHTML = new VoucherCurrencyCashSummary(CashierSessionStats, _params, ParametersOverview).VoucherHTML;
    } // VoucherCurrencyCash
  } // VoucherCurrencyCash
}
