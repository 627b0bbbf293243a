/*
 * Builds the cash-desk status voucher in two steps. The constructor loads the
 * "VoucherCashDeskStatus" template, adds the fixed labels and then the general voucher data. The
 * caller must then call SetupCashStatusVoucher with the session totals to fill in the amounts.
 * Most labels are resource text followed by a colon. Optional rows are filled only when their
 * amount is positive; otherwise both the label and the amount keys get empty strings. A nested
 * currency-cash voucher is built from the same totals and its HTML is placed inside this one.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using System.Data.SqlTypes;
  using WELVOLIA.Common;
  using WELVOLIA.Common.TITO;
  using Bralavia.Enums;

  /// <summary>
  /// Status voucher for a cashier session. A new instance holds only labels, and the amounts appear
  /// only after SetupCashStatusVoucher has run.
  /// </summary>
  public class VoucherCashDeskStatus : WELVOLIA.CommonA.Voucher
  {
    public VoucherCashDeskStatus(PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      // The template is loaded first, then the labels are added, then the general data. This is
      // the same order the withdraw voucher uses.
      this.LoadVoucher("VoucherCashDeskStatus");

      this.LoadVoucherResources();
      this.LoadVoucherGeneralData(true, false);
    }

    private void LoadVoucherResources()
    {
      String _str;
      TYPE_SPLITS _splits;

      // If the split parameters cannot be read, the method returns before any label is added,
      // including the title. In that case only the template and the general data are set up.
      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }

      // The company A header from the splits and an empty footer are applied only when bank-card
      // cash closing is enabled. Otherwise the template keeps whatever header and footer it
      // already has.
      if (WELVOLIA.CommonA.Misc.IsBankCardCloseCashEnabled())
      {
        LoadHeader(_splits.company_a.header);
        LoadFooter("", "");
      }

      // The title is the one label without a trailing colon, apart from the two summary column
      // headings below and the promotion fallback.
      _str = Resource.String("STR_VOUCHER_CASH_DESK_STATUS_TITLE");
      this.AddString("STR_VOUCHER_CASH_DESK_STATUS_TITLE", _str);

      _str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str);

      _str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str);

      _str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_NUMBERS");
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_NUMBERS", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS");
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_OPEN") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_OPEN", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_OUT_DETAILS") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_OUT_DETAILS", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_MB_DEPOSIT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_MB_DEPOSIT", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENT_AMOUNT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENT_AMOUNT", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_PENDING_AMOUNT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_PENDING_AMOUNT", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_INITIAL_AMOUNT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_INITIAL_AMOUNT", _str);

      // The deposit and withdraw resource texts are added a second time under different keys. The
      // template can show the same wording in the summary and in the detail section.
      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_DEPOSIT", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_WITHDRAW", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL", _str);

      // From here on, several keys do not match the resource names they take their text from. For
      // example, the PRIZES text goes under MOV_CASH_OUT_WON, and a form string goes under
      // PAYED_WON.
      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_PRIZES") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON", _str);

      _str = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_PAYED_WON", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_DEVOLUTIONS") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_DEV", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TAXES") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TAXES", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_NOT_REDEEMABLE") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_NOT_REDEEMABLE", _str);

      // The same TAXES text is added under a second key, TAX_TAXES. That key is the one whose
      // amount SetupCashStatusVoucher fills.
      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TAXES") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TAX_TAXES", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET", _str);

      // The handpay labels reuse texts from other screens and vouchers. The handpay total reuses
      // the summary total text.
      _str = Resource.String("STR_UC_BANK_HANDPAYS") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TITLE", _str);

      _str = Resource.String("STR_VOUCHER_CARD_HANDPAY_005") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED", _str);

      _str = Resource.String("STR_VOUCHER_CARD_HANDPAY_014") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL", _str);

      _str = Resource.String("STR_UC_CARD_BALANCE_PROMO_TO_REDEEM") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM", _str);

      // The promotion label is the split's text_promo plus a colon, for example "Bonus" becomes
      // "Bonus:". If text_promo is null or empty, the fallback resource text is used instead, with
      // no colon added.
      _str = _splits.text_promo + ":";
      if (String.IsNullOrEmpty(_splits.text_promo))
      {
        _str = Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION");
      }
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED", _str);
    } // LoadVoucherResources

    /// <summary>
    /// Fills every amount key from the session totals. It expects the constructor to have added the
    /// static labels already. It adds the check-payment and net-cash labels again with the same
    /// text, and decides the wording of several labels at the time of the call.
    /// </summary>
    public void SetupCashStatusVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      Currency _mb_pending;
      String _str;
      // Both mode flags are read once at the start. The TITO flag is used only at the end to
      // switch section visibility.
      bool _is_tito_mode = TITO.Utils.IsTitoMode();
      bool _ch_on_shrt = MobileBank.GP_GetRegisterShortfallOnDeposit();

      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", CashierSessionStats.withdraws);
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.total_cash_in);

      Currency total_cash_out = CashierSessionStats.total_cash_out;
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", total_cash_out);

      // The mobile-bank difference label always uses the "missing" wording, whatever the sign of
      // the amount.
      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _str);

      // Lost balance and pending amount are shown as one figure. For example, 10 lost plus 5
      // pending is shown as 15.
      _mb_pending = CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending;
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _mb_pending);

      // Only the label wording depends on the register-shortfall-on-deposit setting. The amount is
      // always total_cash_over.
      if (_ch_on_shrt)
      {
        _str = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL_CASH_DESK_STATUS") + ":";
      }
      else
      {
        _str = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
      }
      this.AddString("STR_VOUCHER_CASH_OVER", _str);
      this.AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

      // The external-kiosk row appears only when the setting is exactly the string "1". In every
      // other case both keys are set to empty strings, and the amount key gets a string rather
      // than a currency.
      if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
      {
        _str = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK") + ":";
        this.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", _str);
        this.AddCurrency("VOUCHER_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
      }
      else
      {
        this.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
        this.AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
      }

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _str);
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

      // The optional rows from here to the service charge follow one rule. A row is shown only
      // when its amount is greater than zero; a zero or negative total blanks both keys. For
      // example, total_bank_card 0 gives an empty credit-card row.
      if (CashierSessionStats.total_bank_card > 0)
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _str);
        this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.total_bank_card);
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
        this.AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
      }

      if (CashierSessionStats.total_check > 0)
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _str);
        this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.total_check);
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
        this.AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
      }

      if (CashierSessionStats.total_currency_exchange > 0)
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _str);
        this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.total_currency_exchange);
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
        this.AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
      }

      // The commission label reads "administrative services" when bank-card cash closing is
      // enabled, and "commission" otherwise. The amount is the same in both cases.
      if (CashierSessionStats.total_commission > 0)
      {
        if (WELVOLIA.CommonA.Misc.IsBankCardCloseCashEnabled())
        {
          _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
        }
        else
        {
          _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
        }
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _str);
        this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission);
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
        this.AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
      }

      if (CashierSessionStats.points_as_cashin > 0)
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _str);
        this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin);
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
        this.AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
      }

      if (CashierSessionStats.service_charge > 0)
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _str);
        this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge);
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
        this.AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
      }

      this.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET") + ":");
      // The net-cash row shows final_balance from the session totals.
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", CashierSessionStats.final_balance);

      Currency prize_gross = CashierSessionStats.prize_gross;
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", prize_gross);

      // The taxes count is a single space, not a number, so only the tax amount appears in that
      // row.
      this.AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", CashierSessionStats.prize_taxes);

      Currency prize_payment = CashierSessionStats.prize_payment;
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", prize_payment);

      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", CashierSessionStats.handpay_payment);

      Currency handpayCanceledAmt = CashierSessionStats.handpay_canceled;
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", handpayCanceledAmt);

      // The handpay total is paid minus canceled. For example, 100 paid and 20 canceled gives 80.
      // If canceled exceeds paid, the total is negative.
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);

      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", CashierSessionStats.promo_nr_to_re);
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", CashierSessionStats.promo_nr);
      // The cancelled-ticket count goes in as an integer and the cancelled amount as a currency
      // value.
      this.AddInteger("VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED_ACCOUNT", CashierSessionStats.tickets_cancelled_count);
      this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED_AMOUNT", CashierSessionStats.tickets_cancelled_amount);

      VoucherCurrencyCash _voucher_currency_cash;
      // A separate currency-cash voucher is built from the same totals with a false flag. Its HTML
      // is set as a raw parameter, so it is embedded as markup rather than added as a formatted
      // value.
      _voucher_currency_cash = new VoucherCurrencyCash(CashierSessionStats, false);
      this.SetParameterValue("@VOUCHER_CURRENCY_CASH", _voucher_currency_cash.VoucherHTML);

      // Exactly one of these two keys receives "hidden": in TITO mode it is the mobile-bank
      // deposit section, otherwise the TITO section. The other key is empty.
      this.AddString("STR_MB_DEPOSITS_VISIBLE", _is_tito_mode ? "hidden" : "");
      this.AddString("STR_TITO_VISIBLE", _is_tito_mode ? "" : "hidden");

    } // SetupCashStatusVoucher
  }
}
