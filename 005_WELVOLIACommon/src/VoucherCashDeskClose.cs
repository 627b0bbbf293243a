/*
 * Builds a cash-desk closing voucher from one cashier session's statistics. The constructor loads
 * the "VoucherCashDeskClose" template and registers the localized row labels. It then loads the
 * general voucher data and fills the amount placeholders for the requested variant. ALL covers the
 * whole session, while A and B print the split shares, each titled with its company name. Labels
 * and values go into the template through AddString, AddCurrency and AddInteger, keyed by
 * placeholder name. An optional row is hidden by giving both its label and its amount placeholder
 * an empty string.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.Common.CashDeskClosing;
using WELVOLIA.Common.PromoBOX;
using WELVOLIA.Common.TITO;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Cash-closing voucher whose layout comes from the base Voucher template machinery. The work
  /// happens in the constructor, which chains resource loading and value filling onto the base
  /// setup.
  /// </summary>
  public class VoucherCashDeskClose : Voucher
  {
    /// <summary>
    /// Runs four steps in a fixed sequence: template load, label registration for the given Type,
    /// general data with argument true, then the per-variant values. The statistics are only read
    /// in the last step, so every label already exists before any amount is written.
    /// </summary>
    public VoucherCashDeskClose(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, CashDeskCloseVoucherType Type, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, CashierVoucherType.CashClosing, SQLTransaction)
    {
      LoadVoucher("VoucherCashDeskClose");
      LoadVoucherResources(Type);
      LoadVoucherGeneralData(true);

      SetupCashCloseVoucher(CashierSessionStats, Type);
    }

    /// <summary>
    /// Registers every row label the closing template can show, mostly as resource text followed by
    /// a colon. Only the COLLECTED label depends on the variant. The amounts and the per-variant
    /// optional labels are added later by SetupCashCloseVoucher.
    /// </summary>
    private void LoadVoucherResources(CashDeskCloseVoucherType Type)
    {
      TYPE_SPLITS _splits;

      String _text;

      // If the split parameters cannot be read, the method returns before registering any label.
      // The constructor still goes on to fill the amounts.
      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }

      // The title and the two summary headers below are stored without a trailing colon. The row
      // labels get one appended.
      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE");
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_TITLE", _text);

      _text = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _text);

      _text = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _text);

      _text = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _text);

      _text = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _text);

      _text = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _text);

      // These two headers head the count and amount columns of the movement summary and carry no
      // colon.
      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_NUMBERS");
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_NUMBERS", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS");
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_OPEN") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_OPEN", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_OUT_DETAILS") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_OUT_DETAILS", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_MB_DEPOSIT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_MB_DEPOSIT", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENT_AMOUNT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENT_AMOUNT", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_PENDING_AMOUNT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_PENDING_AMOUNT", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_INITIAL_AMOUNT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_INITIAL_AMOUNT", _text);

      // The deposit and withdraw resource texts are registered a second time under different
      // placeholder keys, so the same wording can appear in two places of the template.
      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_DEPOSIT", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_WITHDRAW", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL", _text);

      // Here and in the next two rows, the resource key differs from the placeholder key, so the
      // template's prize rows take their text from these resources.
      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_PRIZES") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON", _text);

      // This label comes from a form resource rather than a voucher resource.
      _text = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_PAYED_WON", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_DEVOLUTIONS") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_DEV", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TAXES") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_TAXES", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_NOT_REDEEMABLE") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_NOT_REDEEMABLE", _text);

      // The taxes resource is also registered under the TAX_TAXES key, which is the label that
      // pairs with the TAX_TAXES amount set later.
      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TAXES") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_TAX_TAXES", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET", _text);

      // The collected label is only meaningful for the whole-session voucher. The A and B variants
      // later also blank the collected amount.
      if (Type == CashDeskCloseVoucherType.ALL)
      {
        _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED") + ":";
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", _text);
      }
      else
      {
        // Registering an empty string keeps the placeholder filled for the split variants instead
        // of leaving it unset.
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", "");
      }

      // The handpay block label is taken from a bank user-control resource and shown under the
      // voucher's own key.
      _text = Resource.String("STR_UC_BANK_HANDPAYS") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TITLE", _text);

      //This two lines are only shown here. If you wanna change the resource strings, maybe you have to make another voucher
      _text = Resource.String("STR_VOUCHER_CARD_HANDPAY_005") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED", _text);

      _text = Resource.String("STR_VOUCHER_CARD_HANDPAY_014") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED", _text);

      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL") + ":";
      // Reuses the summary "total" wording for the handpay total row. Its amount is paid minus
      // canceled handpays.
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL", _text);

      // Label for promotional balance still to redeem, taken from a card-balance resource.
      _text = Resource.String("STR_UC_CARD_BALANCE_PROMO_TO_REDEEM") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM", _text);

      // The non-redeemable promotion row is labeled with the promo text configured in the split
      // parameters read at the top of this method.
      _text = _splits.text_promo + ":";
      if (String.IsNullOrEmpty(_text))
      {
        _text = Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION") + ":";
      }
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM", _text);

      // Label for the cancelled tickets row. Only the ALL variant fills its count and amount
      // placeholders.
      _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED", _text);
    }

    /// <summary>
    /// Fills the template's value placeholders from the session statistics, one switch branch per
    /// voucher variant. Values that several branches share are read once before the switch: the
    /// shortfall parameter, the cashier session info and the TITO mode flag. An unknown Type only
    /// logs an error and adds no values.
    /// </summary>
    public void SetupCashCloseVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, CashDeskCloseVoucherType Type)
    {
      Currency _amount;
      String _text;
      Currency _group_amount;
      // The ISO key is only filled in the ALL branch. It is set before the collected lookup, and
      // the later collected-difference lookup reuses it.
      CurrencyIsoType _iso_type = new CurrencyIsoType();
      bool _show_collected_missing;
      // Chooses between the over/shortfall label and the plain over label. The printed amount is
      // total_cash_over in either case.
      _show_collected_missing = MobileBank.GP_GetRegisterShortfallOnDeposit();

      CashierSessionInfo _cashier_session_info;
      // Supplies the user type and session id that decide whether the cashier collection
      // difference rows appear in the ALL voucher.
      _cashier_session_info = CommonCashierInformation.CashierSessionInfo();

			Boolean _tito_mode;
			// Read once and used by every branch to set STR_TITO_VISIBLE.
			_tito_mode = TITO.Utils.IsTitoMode();

      switch (Type)
      {
        // Whole-session variant: empty subtitle, session-wide totals for every row, the
        // national-currency collected amount and its difference, and the embedded per-currency
        // cash block.
        case CashDeskCloseVoucherType.ALL:
          #region ALL
          // SUBTITLE
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUBTITLE", "");

          // DEPOSIT AMOUNT
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);

          // MOVEMENT SUMMARY: WITHDRAW
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", CashierSessionStats.withdraws);

          // TOTAL CASH IN
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.total_cash_in);

          // TOTAL CASH OUT
          _amount = CashierSessionStats.total_cash_out;
          // Total cash out is printed directly from the session total, with no split applied.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", _amount);

          // MB COLLECTED MISSING
          _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _text);
          // The mobile bank row adds lost balance and pending amounts. For example, 10 lost and 5
          // pending print as 15.
          _group_amount = CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending;
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _group_amount);

          // CASH OVER/SHORTFALL
          if (_show_collected_missing)
          {
            // With the shortfall-on-deposit parameter on, the row is labeled as over/shortfall;
            // otherwise as over only.
            _text = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL") + ":";
          }
          else
          {
            _text = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
          }
          AddString("STR_VOUCHER_CASH_OVER", _text);
          AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

          // EXTERNAL Kiosk
          if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
          {
            // The kiosk row only appears when the general parameter ExternalKiosk.Enabled is
            // exactly "1". Any other value, including a missing one, blanks both placeholders.
            _text = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK") + ":";
            AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", _text);
            AddCurrency("VOUCHER_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
          }
          else
          {
            // The amount placeholder is blanked with AddString rather than AddCurrency, so no zero
            // amount is printed.
            AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
            AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
          }

          // BANK DRAFT
          _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
          // The check payments row is always shown in ALL and A, even when payment_orders is zero.
          // The B variant blanks it.
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _text);
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

          // CREDIT CARD
          if (CashierSessionStats.total_bank_card > 0)
          {
            // Optional rows from here on appear only when their session total is strictly
            // positive. Zero or negative totals blank both the label and the amount.
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.total_bank_card);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
          }

          // Same pattern for checks: the label and amount are shown only when total_check is above
          // zero.
          if (CashierSessionStats.total_check > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.total_check);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
          }

          // The currency exchange row is shown only when the session has a positive exchange
          // total.
          if (CashierSessionStats.total_currency_exchange > 0)
          {
            // CURRENCY EXCHANGE
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _text);

            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.total_currency_exchange);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
          }

          // COMMISION PAYMENT_ORDER
          if (CashierSessionStats.total_commission > 0)
          {
            

            // When bank-card cash closing is enabled, the commission amount is labeled as
            // administrative services. Otherwise it keeps the commission label. The amount is the
            // same either way.
            if(Misc.IsBankCardCloseCashEnabled())
            {
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
            }
            else
            {
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
            }
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
          }

          // POINTS AS CASH_IN (RECHARGE FOR POINTS)
          if (CashierSessionStats.points_as_cashin > 0)
          {
            // Recharges paid with points count as cash in, and are shown only when positive.
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
          }

          // SERVICE_CHARGE
          if (CashierSessionStats.service_charge > 0)
          {
            // The service charge row is shown only when the session-wide service charge is
            // positive.
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
          }


          //CASH NET
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", CashierSessionStats.final_balance);

          // COLLECTED
          _iso_type.IsoCode = CurrencyExchange.GetNationalCurrency();
          // Builds the key for the national currency in the collected dictionary. A session with
          // no entry for it prints a collected amount of zero.
          _iso_type.Type = CurrencyExchangeType.CURRENCY;
          if (CashierSessionStats.collected.ContainsKey(_iso_type))
          {
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", CashierSessionStats.collected[_iso_type]);
          }
          else
          {
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", Currency.Zero());
          }

          // COLLECTED NOT INTRODUCED
          _text = "";

          // Holds the sub-voucher whose HTML becomes the per-currency cash block further down.
          Voucher ccAll;

          // The collection difference rows appear only for regular users on a session that is not
          // a gaming table. All other sessions blank all four placeholders.
          if (_cashier_session_info.UserType == GU_USER_TYPE.USER && !Cage.IsGamingTable(_cashier_session_info.CashierSessionId))
          {
            if (CashierSessionStats.collected_diff.ContainsKey(_iso_type))
            {
              decimal _diff;
              _diff = CashierSessionStats.collected_diff[_iso_type];

              // A negative difference means money is missing. It is printed as a positive amount
              // under the missing label; for example, -25 prints as 25. The extra row is blanked.
              if (_diff < 0)
              {
                _diff = -_diff;
                AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
                AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
                _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
                AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _text);
                AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _diff);
              }
              else
              {
                // A zero or positive difference goes to the extra row. It is written as a
                // multi-line string from the Currency's text form rather than through AddCurrency.
                _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA") + ":";
                AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", _text);
                AddMultipleLineString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", ((Currency)_diff).ToString());
                AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
                AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
              }
            }
            else
            {
              // With no difference recorded for the national currency, the whole final balance is
              // printed as missing.
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
              AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _text);
              AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", CashierSessionStats.final_balance);
              AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
              AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            }
          }
          else
          {
            // Non-user or gaming-table sessions print neither difference row.
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          }


          // PRIZE GROSS
          _amount = CashierSessionStats.prize_gross;
          // Gross prizes, their taxes and net payments come straight from the session totals in
          // both ALL and A.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", _amount);

          // TAXES
          AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
          // The taxes count placeholder is filled with a single space instead of a number.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", CashierSessionStats.prize_taxes);

          // PRIZE DEV
          _amount = CashierSessionStats.prize_payment;
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", _amount);

          // HANDPAYS
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", CashierSessionStats.handpay_payment);
          _amount = CashierSessionStats.handpay_canceled;
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", _amount);
          // The handpay total is paid minus canceled. For example, 500 paid and 120 canceled print
          // 380.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);

          // PROMOTION
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", CashierSessionStats.promo_nr_to_re);
          // Promotion rows show the to-redeem and non-redeemable amounts of the session.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", CashierSessionStats.promo_nr);

          // CANCELLATIONS
          AddInteger("VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED_ACCOUNT", CashierSessionStats.tickets_cancelled_count);
          // The cancelled tickets count and amount are filled only in this variant.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED_AMOUNT", CashierSessionStats.tickets_cancelled_amount);

          // CURRENCY CASH DESK
          ccAll = new VoucherCurrencyCash(CashierSessionStats, true);
          // Embeds the HTML of the per-currency cash voucher, built with flag true, as the
          // @VOUCHER_CURRENCY_CASH parameter. The split variants set this parameter to an empty
          // string instead.
          SetParameterValue("@VOUCHER_CURRENCY_CASH", ccAll.VoucherHTML);

          // An empty value in TITO mode and the word hidden otherwise. Every branch sets this key
          // the same way.
          AddString("STR_TITO_VISIBLE", _tito_mode ? "": "hidden");

          // The whole-session voucher never prints a rounding row.
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          #endregion
          break;

        // Split A variant, subtitled with the A company name. Deposits, withdrawals, mobile bank,
        // cash over, kiosk, prizes, handpays and promotions use session totals. Cash in, cash out,
        // payment methods, commission, points, service charge and net cash use the A-share fields,
        // with net cash taken from final_balance_only_a. Collected and its difference rows are
        // blanked.
        case CashDeskCloseVoucherType.A:
          #region A
          // SUBTITLE
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUBTITLE", CashierSessionStats.split_a_company_name);

          // DEPOSIT AMOUNT
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);

          // MOVEMENT SUMMARY: WITHDRAW
          _amount = CashierSessionStats.withdraws;
          // Withdrawals are printed as the full session amount, not an A share.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", _amount);

          // TOTAL CASH IN
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.a_total_in);

          // TOTAL CASH OUT
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", CashierSessionStats.b_total_dev_only_a);

          // MB COLLECTED MISSING
          _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _text);
          // Same mobile bank sum as in the ALL variant: lost balance plus pending.
          _group_amount = CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending;
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _group_amount);

          // CASH OVER/SHORTFALL
          if (_show_collected_missing)
          {
            _text = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL") + ":";
          }
          else
          {
            _text = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
          }
          AddString("STR_VOUCHER_CASH_OVER", _text);
          AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

          // EXTERNAL Kiosk
          if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
          {
            _text = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK") + ":";
            AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", _text);
            AddCurrency("VOUCHER_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
          }
          else
          {
            AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
            AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
          }

          // BANK DRAFT
          _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _text);
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

          // CREDIT CARD
          if (CashierSessionStats.total_bank_card > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _text);
            // Visibility follows the session-wide bank card total, while the printed amount is the
            // A share. A positive total with a zero A share therefore prints a zero row.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.bank_card_amount_only_a);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
          }

          if (CashierSessionStats.total_check > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _text);
            // Same rule for checks: the session total decides visibility, and the A share is
            // printed.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.check_amount_only_a);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
          }

          if (CashierSessionStats.total_currency_exchange > 0)
          {
            // CURRENCY EXCHANGE
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _text);

            // The currency exchange row is gated on the session total and shows the A share.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.currency_exchange_amount_only_a);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
          }

          // COMMISION
          if (CashierSessionStats.total_commission_a > 0)
          {
            // Unlike the payment rows, commission visibility depends on the A commission itself.
            if (Misc.IsBankCardCloseCashEnabled())
            {
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
            }
            else
            {
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
            }
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission_a);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
          }

          // POINTS AS CASH_IN (RECHARGE FOR POINTS)
          if (CashierSessionStats.points_as_cashin > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _text);
            // The points row is gated on the session-wide points total but prints the A share.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin_only_a);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
          }

          // SERVICE_CHARGE
          if (CashierSessionStats.service_charge_a > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge_a);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
          }

          // ROUNDING
          if (WELVOLIA.Common.Misc.IsVoucherModeTV())
          {
            // Rounding appears only in TV voucher mode and only when decimal_rounding is non-zero,
            // so a negative rounding is printed too.
            if (CashierSessionStats.decimal_rounding != 0)
            {
              _text = Resource.String("STR_UC_CARD_BALANCE_ROUNDING") + ":";
              AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", _text);
              AddCurrency("VOUCHER_CASH_DESK_CLOSE_ROUNDING", CashierSessionStats.decimal_rounding);
            }
            else
            {
              AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
              AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
            }
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          }

          //CASH NET
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", CashierSessionStats.final_balance_only_a);

          // COLLECTED
          AddString("VOUCHER_CASH_DESK_CLOSE_COLLECTED", "");

          // COLLECTED NOT INTRODUCED
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          // The split variants never show the collection difference rows. All four placeholders
          // are blanked.
          AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");

          // PRIZE GROSS
          _amount = CashierSessionStats.prize_gross;
          // Prize amounts in A are the session totals, the same as in ALL.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", _amount);

          // TAXES
          AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
          // Taxes in A are the session prize taxes, with a blank count cell.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", CashierSessionStats.prize_taxes);

          // PRIZE DEV
          _amount = CashierSessionStats.prize_payment;
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", _amount);

          // HANDPAYS
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", CashierSessionStats.handpay_payment);
          _amount = CashierSessionStats.handpay_canceled;
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", _amount);
          // Same handpay total as ALL, for example 500 - 120 = 380.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);

          // PROMOTION
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", CashierSessionStats.promo_nr_to_re);
          // The A voucher carries the session promotions, while B prints zero for them.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", CashierSessionStats.promo_nr);

          // CURRENCY CASH SESSION
          SetParameterValue("@VOUCHER_CURRENCY_CASH", "");

          // Same TITO visibility rule as in the other branches.
          AddString("STR_TITO_VISIBLE", _tito_mode ? "" : "hidden");
          #endregion
          break;

        // Split B variant, subtitled with the B company name. Deposits, withdrawals, prizes,
        // taxes, handpays and promotions print as zero. Cash in adds the B service charge to
        // b_total_in; for example, 200 plus 10 prints 210. Cash out uses b_total_dev.
        case CashDeskCloseVoucherType.B:
          #region B
          // SUBTITLE
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUBTITLE", CashierSessionStats.split_b_company_name);

          // DEPOSIT AMOUNT
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", Currency.Zero());

          // MOVEMENT SUMMARY: WITHDRAW
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", Currency.Zero());

          // TOTAL CASH IN
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.b_total_in + CashierSessionStats.service_charge_b);

          // TOTAL CASH OUT
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", CashierSessionStats.b_total_dev);

          // MB COLLECTED MISSING
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", "");
          // The B voucher blanks the rows only meaningful for the whole cash desk: mobile bank
          // difference, cash over, kiosk and check payments.
          AddString("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", "");

          // CASH OVER/SHORTFALL
          AddString("STR_VOUCHER_CASH_OVER", "");
          AddString("VOUCHER_CASH_OVER", "");

          // EXTERNAL Kiosk
          AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
          AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");

          // BANK DRAFT
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", "");

          // Currency exchange is gated on the session total and shows the B share.
          if (CashierSessionStats.total_currency_exchange > 0)
          {
            // CURRENCY EXCHANGE
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _text);

            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.currency_exchange_amount_only_b);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
          }

          // CREDIT CARD
          if (CashierSessionStats.total_bank_card > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _text);
            // Bank card and check rows are gated on session totals and print the B shares.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.bank_card_amount_only_b);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
          }

          // CHEK
          if (CashierSessionStats.total_check > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _text);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.check_amount_only_b);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
          }

          // POINTS AS CASH_IN (RECHARGE FOR POINTS)
          if (CashierSessionStats.points_as_cashin > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _text);
            // Points recharge is gated on the session total and prints the B share.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin_only_b);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
          }

          // SERVICE_CHARGE
          if (CashierSessionStats.service_charge_b > 0)
          {
            _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _text);
            // Service charge in B is gated on and prints service_charge_b. The same value is
            // already part of the cash-in figure above.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge_b);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
          }

          // COMMISION
          if (CashierSessionStats.total_commission_b > 0)
          {
            if (Misc.IsBankCardCloseCashEnabled())
            {
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
            }
            else
            {
              _text = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
            }
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _text);
            // Commission is gated on and prints the B commission, with the same label choice as
            // the other variants.
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission_b);
          }
          else
          {
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
          }

          // CASH NET
          if (Misc.GetVoucherMode() == 8 && Misc.IsTerminalDrawEnabled())
          {
            //In this case we are in special mode, which doesn't count rounding and it recalculate net_cash for part b
            CashierSessionStats.final_balance_only_b = CashierSessionStats.total_in_b + CashierSessionStats.cards_usage_b + CashierSessionStats.total_commission_b - CashierSessionStats.b_total_cash_out - CashierSessionStats.currency_exchange_amount_only_b - CashierSessionStats.bank_card_amount_only_b - CashierSessionStats.check_amount_only_b + CashierSessionStats.service_charge_b;
          }
          // When the recompute above runs, the result is stored into the passed statistics before
          // printing. For example, 1000 + 20 + 30 - 400 - 100 - 200 - 50 + 10 gives 310. Otherwise
          // the stored B balance is printed unchanged.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", CashierSessionStats.final_balance_only_b);

          // COLLECTED
          AddString("VOUCHER_CASH_DESK_CLOSE_COLLECTED", "");

          // COLLECTED NOT INTRODUCED
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          // As in A, the collected amount and both difference rows stay blank for B.
          AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");

          // PRIZE GROSS
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", Currency.Zero());

          // TAXES
          AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
          // The B voucher carries no prize taxes: blank count and zero amount.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", Currency.Zero());

          // PRIZE DEV
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", Currency.Zero());

          // HANDPAYS
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", Currency.Zero());
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", Currency.Zero());
          // All handpay rows print zero for B, including the total.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", Currency.Zero());

          // PROMOTION
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", Currency.Zero());
          // Promotions print zero for B.
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", Currency.Zero());

          // CURRENCY CASH SESSION
          SetParameterValue("@VOUCHER_CURRENCY_CASH", "");

          // Same TITO visibility rule as the other variants.
          AddString("STR_TITO_VISIBLE", _tito_mode ? "" : "hidden");

          // B never prints a rounding row.
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          #endregion
          break;

        // Any other Type only logs an error. None of the value placeholders are filled, so the
        // voucher keeps just its labels and general data.
        default:
          Log.Error("VoucherCashDesk. CashDeskCloseVoucherType not valid: " + Type.ToString());
          break;
      }
    }
  }
}
