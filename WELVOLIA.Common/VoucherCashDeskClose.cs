//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherCashDeskClose.cs
// 
//   DESCRIPTION: Cash desk closing-specific class to provide a voucher 
//        report from the Cash Desk.
// 
//------------------------------------------------------------------------------  
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.Common.PrintCommon;
using WELVOLIA.CommonA;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Cash desk closing-specific class to provide a voucher report from the Cash Desk.
  /// </summary>
  public class VoucherCashDeskClose : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// Default constructor
    /// </summary>
    public VoucherCashDeskClose(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                CashDeskCloseVoucherType Type,
                                PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, CashierSessionStats, Type, Mode, SQLTransaction)
    {

    } // VoucherCashDeskClose

    /// <summary>
    /// Runs four steps in a fixed order: it loads the "VoucherCashDeskClose" template, registers
    /// the label texts, loads the general voucher data (with the flags true and false), and then
    /// fills in the amounts from the session stats. The base class always receives
    /// CashierVoucherType.CashClosing, whatever Type is. The shorter constructor reaches this one
    /// with an OperationId of 0.
    /// </summary>
    public VoucherCashDeskClose(long OperationId,
                                Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                CashDeskCloseVoucherType Type,
                                PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, CashierVoucherType.CashClosing, SQLTransaction)
    {
      //load html file from res/documents/language/voucher folder
      LoadVoucher("VoucherCashDeskClose");

      // Load resources
      LoadVoucherResources(Type);

      // Load common data for all voucher types
      LoadVoucherGeneralData(true, false);

      // Build voucher with CashierSessionStats        
      SetupCashCloseVoucher(CashierSessionStats, Type);

    } // VoucherCashDeskClose
    #endregion

    #region Private Methods

    /// <summary>
    /// Load resources
    /// </summary>
    private void LoadVoucherResources(CashDeskCloseVoucherType Type)
    {
      // Reused as scratch space for each label text before it is passed to AddString.
      String _value;
      // Filled by Split.ReadSplitParameters. Only its text_promo is read, to build the promotion
      // label near the end of this method.
      TYPE_SPLITS _splits_cfg;

      // Check if splits is configured or not
      if (!Split.ReadSplitParameters(out _splits_cfg))
        return;
      
      // The title and the two summary headings go in as read. Every other label below gets a
      // trailing ":" appended to its resource text.
      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE");
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TITLE", _value);
      
      _value = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      base.AddString("STR_VOUCHER_SITE_ID", _value);

      _value = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      base.AddString("STR_VOUCHER_TERMINAL_USERNAME", _value);

      _value = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      base.AddString("STR_VOUCHER_AUTHORIZED_BY", _value);

      _value = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      base.AddString("STR_VOUCHER_TERMINAL_ID", _value);

      _value = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      base.AddString("STR_VOUCHER_VOUCHER_ID", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_NUMBERS");
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_NUMBERS", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS");
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_OPEN") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_OPEN", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_OUT_DETAILS") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_OUT_DETAILS", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_MB_DEPOSIT") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_MB_DEPOSIT", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL", _value);
       
      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENT_AMOUNT") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENT_AMOUNT", _value);

			_value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_PENDING_AMOUNT") + ":";
			base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_PENDING_AMOUNT", _value);

			_value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_INITIAL_AMOUNT") + ":";
			base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_INITIAL_AMOUNT", _value);
      // table
      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT") + ":";
      // The table rows reuse the MOV_SUMMARY deposit and withdraw resource texts under shorter
      // keys. The same wording therefore fills two separate template keys.
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_DEPOSIT", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_WITHDRAW", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_PRIZES") + ":";
      // The key name says CASH_OUT_WON, but its text comes from the PRIZES resource. That resource
      // is not named like the key.
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON", _value);

      // The paid-prize label is taken from a resource with the STR_FRM_ prefix, not from the
      // voucher resources used for the other labels.
      _value = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_PAYED_WON", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_DEVOLUTIONS") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_DEV", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TAXES") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TAXES", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_NOT_REDEEMABLE") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_NOT_REDEEMABLE", _value);

      // The TAXES resource text is registered twice, under both TAXES and TAX_TAXES. Both keys
      // therefore carry identical wording.
      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TAXES") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_TAX_TAXES", _value);

      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CASH_NET", _value);

      // Only the ALL voucher gets a "collected" label. Types A and B get empty text here and also
      // blank the matching value key in SetupCashCloseVoucher, so both halves of that row stay
      // empty for them.
      if (Type == CashDeskCloseVoucherType.ALL)
      {
        _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED") + ":";
        base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", _value);
      }
      else
      {
        base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", "");
      }

      // string.Format with "{0}:" produces the same "text:" shape as the concatenations used
      // elsewhere.
      _value = string.Format("{0}:", Resource.String("STR_UC_BANK_HANDPAYS"));
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TITLE", _value);

      _value = Resource.String("STR_VOUCHER_CARD_HANDPAY_005") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED", _value);

      _value = Resource.String("STR_VOUCHER_CARD_HANDPAY_014") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED", _value);

      // The handpay total label reuses the movement-summary TOTAL text under its own key.
      _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL", _value);

      // Pairs with VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT, which SetupCashCloseVoucher
      // fills from promo_nr_to_re for ALL and A and sets to 0 for B.
      _value = Resource.String("STR_UC_CARD_BALANCE_PROMO_TO_REDEEM") + ":";
      base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM", _value);

			// Use the default promotion title when none is configured.
			_value = _splits_cfg.text_promo + ":";
			// The label is built from text_promo first and replaced when text_promo is null or
			// empty. In C#, a null concatenated with ":" gives ":", so without this check an unset
			// text would leave just ":" as the label.
			if (String.IsNullOrEmpty(_splits_cfg.text_promo))
			{
				_value = Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION") + ":";
			}
			// Pairs with VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT, which holds promo_nr.
			base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM", _value);

			_value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED") + ":";
			base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED", _value);
		} // LoadVoucherResources

    /// <summary>
    /// Set-up the information to build the voucher
    /// </summary>
    public void SetupCashCloseVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                      CashDeskCloseVoucherType Type)
    {
      // Like the resource loader, each branch builds a label here and then passes it to AddString.
      string _value;
      // Holds an amount that is copied out of the stats before it is passed to AddCurrency.
      Currency _aux;
      Currency _currency;
      // Lookup key for the national currency in the collected and collected_diff dictionaries. It
      // is only populated and used in the ALL branch.
      CurrencyIsoType _CurrencyIsoType;
      Boolean _register_shortfall_on_deposit;
      CashierSessionInfo _session_info;
      Boolean _tito_visible;

      // Created before the switch, although only the ALL case sets its IsoCode and Type and uses
      // it.
      _CurrencyIsoType = new CurrencyIsoType();
      // Read once. It decides whether the cash-over row in ALL and A uses the shortfall wording or
      // the plain over wording; B blanks that row.
      _register_shortfall_on_deposit = MobileBank.GP_GetRegisterShortfallOnDeposit();

      // Gives the user type and the cashier session id. The ALL branch uses these to decide
      // whether the collected-difference rows appear.
      _session_info = CommonCashierInformation.CashierSessionInfo();
      // Every case ends by setting STR_TITO_VISIBLE from this flag: empty text in TITO mode,
      // otherwise "hidden".
      _tito_visible = TITO.Utils.IsTitoMode();
      // Each case writes the same set of template keys from different sources. ALL uses
      // session-wide totals, A uses the split-A amounts, and B uses split-B amounts with zeros for
      // rows that do not apply. Rows that are not wanted get empty text on both their label key
      // and their value key, so every key is set in every valid case.
      switch(Type)
      {
        // The combined voucher. It is the only case that shows collected cash, collected
        // differences and the per-denomination cash block.
        case CashDeskCloseVoucherType.ALL:

          // The subtitle is empty here. A and B put their split company name in this key.
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUBTITLE", "");
          // table
          //
          // INPUT

          ////   -> Deposit
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);

          ////   -> Withdraw (Repayment)
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", CashierSessionStats.withdraws);

          ////   -> Cash IN total
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.total_cash_in);
          //
          // OUTPUT
          //
          ////   -> Devolutions
          _aux = CashierSessionStats.total_cash_out;
          // The cash-out row takes total_cash_out. Case A uses b_total_dev_only_a and case B uses
          // b_total_dev.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", _aux);
          //
          // MBU COLLECTED
          //
          ////   -> Diff cash-report
          _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _value);
          // The mobile-bank difference adds the lost balance to the pending amount. For example,
          // 30 lost plus 20 pending is printed as 50 under the "missing" label.
          _currency = (CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending);
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _currency);

          //CashDesk Shortfall
          if (_register_shortfall_on_deposit)
          {
            // Only the label text changes with the shortfall setting. The amount is always
            // total_cash_over.
            _value = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL") + ":";
          }
          else
          {
            _value = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
          }
          base.AddString("STR_VOUCHER_CASH_OVER", _value);
          base.AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

          //External Kiosk
          if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
          {
            // The kiosk row appears only when the general parameter equals exactly "1". Any other
            // value, or no value, leaves both keys empty.
            _value = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK") + ":";
            base.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", _value);
            base.AddCurrency("VOUCHER_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
          }
          else
          {
            base.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
            base.AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
          }

          // Campos adicionales
          //   - Pagos con cheque
          //
          _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
          // The check-payments row is always shown in ALL and A, even when payment_orders is zero.
          // B blanks it.
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _value);
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

          // The row is shown only for a strictly positive total. A zero or negative
          // total_bank_card leaves both label and amount empty.
          if (CashierSessionStats.total_bank_card > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.total_bank_card);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
          }
          if (CashierSessionStats.total_check > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.total_check);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
          }
          // Same rule as the card and check rows: the currency-exchange row only appears when its
          // session total is above zero.
          if (CashierSessionStats.total_currency_exchange > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.total_currency_exchange);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
          }

          //   - Comisiones
          //
          if (CashierSessionStats.total_commission > 0)
          {
            // The key stays the same in both cases. Only the wording switches between
            // administrative services and commission, depending on
            // Misc.IsBankCardCloseCashEnabled.
            if (Misc.IsBankCardCloseCashEnabled())
            {
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
            }
            else
            {
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
            }
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
          }

          //   - Recargas por puntos
          //
          if (CashierSessionStats.points_as_cashin > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
          }

          //   - Cargo por servicio
          //
          if (CashierSessionStats.service_charge > 0)
          {
            // Service charge follows the same positive-only rule, using the session-wide
            // service_charge.
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
          }
          //   - Total
          //
          // Cash net is the sum of the input minus the output
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", CashierSessionStats.final_balance);
          
          //collected
          _CurrencyIsoType.IsoCode = CurrencyExchange.GetNationalCurrency();
          // The lookup key is the national currency as plain CURRENCY type. Collected amounts
          // stored under any other type or ISO code are not printed in this row.
          _CurrencyIsoType.Type = CurrencyExchangeType.CURRENCY;       
          if (CashierSessionStats.collected.ContainsKey(_CurrencyIsoType))
          {
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", (Currency)CashierSessionStats.collected[_CurrencyIsoType]);
          }
          else
          {
            // With no entry for the national currency, the collected row is printed as 0 instead
            // of being left blank.
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", 0);
          }

          // Reset so that no label text from an earlier row carries into the difference rows.
          _value = "";
          // The extra/missing rows are computed only for sessions of user type USER that are not
          // gaming-table sessions. Every other session gets all four difference keys blank.
          if (_session_info.UserType == GU_USER_TYPE.USER && !Cage.IsGamingTable(_session_info.CashierSessionId))
          {
            //collected difference -> extra or missing
            if (CashierSessionStats.collected_diff.ContainsKey(_CurrencyIsoType))
            {
              // A negative difference is shown as a positive amount under "missing". For example,
              // -15 prints 15 as missing.
              Decimal _value1 = CashierSessionStats.collected_diff[_CurrencyIsoType];
              if (_value1 < 0)
              {
                // The sign is dropped for printing, so the missing row never shows a negative
                // amount.
                _value1 = -_value1;
                base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
                base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
                _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
                base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _value);
                base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _value1);
              }
              else
              {
                // Zero or positive differences land here. A difference of 0 therefore prints an
                // "extra" row showing 0.
                _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA") + ":";
                base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", _value);
                // The extra amount goes through AddMultipleLineString as the decimal's plain
                // ToString text, not through AddCurrency like the missing amount.
                base.AddMultipleLineString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", _value1.ToString());
                base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
                base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");     
              }
            }
            //nothing collected = missing          
            else
            {
              // With no difference recorded for the national currency, the whole final_balance is
              // reported as missing. For example, a net of 250 with no collected_diff entry prints
              // 250 missing.
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
              base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _value);
              base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", CashierSessionStats.final_balance);
              base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
              base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            }
          }
          else
          {        
            // Non-USER sessions and gaming-table sessions get no collected-difference rows at all.
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");     
          }
          
          //
          // TABLE PRIZE
          _aux = CashierSessionStats.prize_gross;
          // Prize gross, taxes and payment are taken from the session-wide stats here and in case
          // A. Case B prints zeros.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", _aux);

          // This key receives a single space rather than empty text, in all three cases.
          base.AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", CashierSessionStats.prize_taxes);

          _aux = CashierSessionStats.prize_payment;
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", _aux);

          // Handpay Payment 
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", CashierSessionStats.handpay_payment);

          // Handpay Cancellation
          _aux = CashierSessionStats.handpay_canceled;
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", _aux);

          // The handpay total is payment minus cancellations. For example, 500 paid and 120
          // cancelled prints 380.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);
          //

          // TABLE PROMO
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", CashierSessionStats.promo_nr_to_re);
          // Uses promo_nr. The to-redeem amount above uses promo_nr_to_re.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", CashierSessionStats.promo_nr);

          //Total ticket cancelled TITO
          base.AddInteger("VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED_ACCOUNT", CashierSessionStats.tickets_cancelled_count);
          // The TITO cancelled-ticket count and amount are set only in the ALL case.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_TOTAL_CANCELLED_AMOUNT", CashierSessionStats.tickets_cancelled_amount);

          //Total collected by denomination
          VoucherCurrencyCash _currency_cash_voucher = new VoucherCurrencyCash(CashierSessionStats, true);
          // A VoucherCurrencyCash is built from the same stats, and its VoucherHTML is inserted as
          // the @VOUCHER_CURRENCY_CASH parameter. A and B set this parameter to empty text.
          SetParameterValue("@VOUCHER_CURRENCY_CASH", _currency_cash_voucher.VoucherHTML);

          base.AddString("STR_TITO_VISIBLE", _tito_visible ? "" : "hidden");

          // ALL never shows a rounding row. Only case A can, and only in TV voucher mode.
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");

          break;

        // The split-A voucher. Its amounts come from the only_a and _a fields, and the collected
        // and difference rows are blanked.
        case CashDeskCloseVoucherType.A:

          // The subtitle carries the split-A company name.
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUBTITLE", CashierSessionStats.split_a_company_name);
          // table
          //
          // INPUT

          ////   -> Deposit
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);

          ////   -> Withdraw (Repayment)
          _aux = CashierSessionStats.withdraws;
          // Deposits and withdraws are the same session-wide values that ALL prints, while cash-in
          // uses a_total_in.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", _aux);

          ////   -> Cash IN total
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.a_total_in);
          //
          // OUTPUT
          //
          ////   -> Devolutions
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", CashierSessionStats.b_total_dev_only_a);

          //
          // MBU COLLECTED
          //
          ////   -> Diff cash-report
          _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
          // The mobile-bank difference and the cash-over rows are computed exactly as in ALL.
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _value);
          _currency = (CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending);
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _currency);

          //CashDesk Shortfall
          if (_register_shortfall_on_deposit)
          {
            _value = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL") + ":";
          }
          else
          {
            _value = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
          }
          base.AddString("STR_VOUCHER_CASH_OVER", _value);
          base.AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

          //External Kiosk
          if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
          {
            _value = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK") + ":";
            base.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", _value);
            base.AddCurrency("VOUCHER_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
          }
          else
          {
            base.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
            base.AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
          }

          // Campos adicionales
          //   - Pagos con cheque
          //
          _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _value);
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

          // Visibility is decided by the session-wide total, but the amount shown is the A share.
          // A positive total with a zero A share therefore shows the row with 0.
          if (CashierSessionStats.total_bank_card > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.bank_card_amount_only_a);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
          }
          // Same pattern: the session-wide total_check gates the row, and check_amount_only_a is
          // printed.
          if (CashierSessionStats.total_check > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.check_amount_only_a);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
          }
          // The session-wide exchange total gates the row, and the A share is printed.
          if (CashierSessionStats.total_currency_exchange > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.currency_exchange_amount_only_a);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
          }

          //   - Comisiones
          //
          if (CashierSessionStats.total_commission_a > 0)
          {
            if (Misc.IsBankCardCloseCashEnabled())
            {
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
            }
            else
            {
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
            }
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission_a);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
          }

          //   - Recargas por puntos
          //
          if (CashierSessionStats.points_as_cashin > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _value);
            // Visibility follows the session-wide points_as_cashin, while the amount is
            // points_as_cashin_only_a.
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin_only_a);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
          }

          //   - Cargo por servicio
          //
          if (CashierSessionStats.service_charge_a > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge_a);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
          }

          
          //   - Total
          //
          // Cash net is the sum of the input minus the output

          // When voucher mode is TV the rounding's value is printed
          if(Misc.IsVoucherModeTV())
            {
              // Any non-zero rounding is printed, whether positive or negative. A rounding of
              // exactly 0 blanks both keys.
              if (CashierSessionStats.decimal_rounding != 0)
                {
                  _value = Resource.String("STR_UC_CARD_BALANCE_ROUNDING") + ":";
                  base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", _value);
                  base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_ROUNDING", CashierSessionStats.decimal_rounding);
                }
              else
                {
                  base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
                  base.AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
                }
            }
            else
            {
              base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
              base.AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
            }


          // Net cash for A comes straight from final_balance_only_a, without the recalculation or
          // explicit rounding that case B applies.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", CashierSessionStats.final_balance_only_a);
          // The collected value and all four difference keys are blanked for A. The collected
          // label was already set to empty text when the resources were loaded.
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLLECTED", "");
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          //
          // TABLE PRIZE
          _aux = CashierSessionStats.prize_gross;
          // The prize rows repeat the session-wide values used in ALL.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", _aux);
          
          base.AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", CashierSessionStats.prize_taxes);

          _aux = CashierSessionStats.prize_payment;
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", _aux);

          // Handpays 
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", CashierSessionStats.handpay_payment);

          _aux = CashierSessionStats.handpay_canceled;
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", _aux);

          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);


          // TABLE PROMO
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", CashierSessionStats.promo_nr_to_re);
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", CashierSessionStats.promo_nr);

          // No per-denomination cash block is inserted for A.
          base.SetParameterValue("@VOUCHER_CURRENCY_CASH", "");
          base.AddString("STR_TITO_VISIBLE", _tito_visible ? "" : "hidden");

          break;

        // The split-B voucher. Deposits, withdraws, prizes, handpays and promotions print as 0,
        // and the mobile-bank, cash-over and kiosk rows are blanked.
        case CashDeskCloseVoucherType.B:

          // The subtitle carries the split-B company name.
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SUBTITLE", CashierSessionStats.split_b_company_name);
          // table
          //
          // INPUT

          ////   -> Deposit
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", 0);

          ////   -> Withdraw (Repayment)
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", 0);

          ////   -> Cash IN total
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.b_total_in + CashierSessionStats.service_charge_b);
          //
          // OUTPUT
          //
          ////   -> Devolutions
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", CashierSessionStats.b_total_dev);

          //
          // MBU COLLECTED
          //
          ////   -> Diff cash-report
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", "");
          // B shows no mobile-bank difference, so both the label and the value are empty.
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", "");


          //CashDesk Shortfall
          base.AddString("STR_VOUCHER_CASH_OVER", "");
          // Unlike ALL and A, the shortfall setting does not affect B: its cash-over row is always
          // blank.
          base.AddString("VOUCHER_CASH_OVER", "");

          //External Kiosk
          base.AddString("STR_VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
          // The kiosk row is blank for B whatever the ExternalKiosk parameter says.
          base.AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");

          // Campos adicionales
          //   - Pagos con cheque
          //
          _value = "";
          // _value was just set to empty text, so both the check-payments label and its amount key
          // receive empty text.
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", "");
          base.AddString("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", _value);

          // The session-wide exchange total gates the row, and the B share is printed, as in A.
          if (CashierSessionStats.total_currency_exchange > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", CashierSessionStats.currency_exchange_amount_only_b);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CURRENCY_EXCHANGE", "");
          }

          //     - Targetas de crédito
          //
          if (CashierSessionStats.total_bank_card > 0)
          {
            // The session-wide card total gates the row, and bank_card_amount_only_b is printed.
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.bank_card_amount_only_b);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
          }

          //     - Cheques
          //
          if (CashierSessionStats.total_check > 0)
          {
            // The session-wide check total gates the row, and check_amount_only_b is printed.
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CHECK") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CHECK", CashierSessionStats.check_amount_only_b);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_CHECK", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_CHECK", "");
          }

          //   - Recargas por puntos
          //
          if (CashierSessionStats.points_as_cashin > 0)
          {
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", CashierSessionStats.points_as_cashin_only_b);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_RECHARGE_FOR_POINTS", "");
          }

          //   - Cargo por servicio
          //
          if (CashierSessionStats.service_charge_b > 0)
          {
            // Service charge_b is also added to B's cash-in total above, so a positive value
            // appears in both rows.
            _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + ":";
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", CashierSessionStats.service_charge_b);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE", "");
          }
          //   - Comisiones
          //
          if (CashierSessionStats.total_commission_b > 0)
          {
            // Only the wording depends on the bank-card setting. Both visibility and amount use
            // total_commission_b.
            if (Misc.IsBankCardCloseCashEnabled())
            {
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_ADMINISTRATIVE_SERVICES") + ":";
            }
            else
            {
              _value = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION") + ":";
            }
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", _value);
            base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COMMISSION", CashierSessionStats.total_commission_b);
          }
          else
          {
            base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
            base.AddString("VOUCHER_CASH_DESK_CLOSE_COMMISSION", "");
          }


          //TITO - Special case, the total operation must include the cards usage amount
          if (Misc.GetVoucherMode() == VoucherModes.MODE_B && Misc.IsTerminalDrawEnabled())
          { 
            // In voucher mode B with terminal draw enabled, the stats field is overwritten before
            // printing. For example, 1000 in + 50 card usage + 20 commission − 300 cash-out − 100
            // exchange − 200 card − 0 check + 10 service = 480. The net printed just below then
            // goes through Math.Round to 2 decimals, where midpoints go to the even digit by
            // default.
            CashierSessionStats.final_balance_only_b = (CashierSessionStats.total_in_b + CashierSessionStats.cards_usage_b + 
              CashierSessionStats.total_commission_b - CashierSessionStats.b_total_cash_out -
              CashierSessionStats.currency_exchange_amount_only_b - CashierSessionStats.bank_card_amount_only_b - CashierSessionStats.check_amount_only_b +
              CashierSessionStats.service_charge_b);
          }

          //   - Total
          //
          // Cash net is the sum of the input minus the output
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_CASH_NET", Math.Round(CashierSessionStats.final_balance_only_b, 2));
          // The collected value and all four difference keys are blanked, as in A.
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLLECTED", "");
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          base.AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          
          base.AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          //
          // TABLE PRIZE
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_AMT", 0);
          // Every prize and tax amount is 0 for B, and the taxes count key gets a single space as
          // in the other cases.
          base.AddString("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_NUM", " ");
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_TAX_TAXES_AMT", 0);
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_CASH_OUT_WON_PAYED_AMT", 0);

          // Handpay Payments
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_PAYED_AMT", 0);

          // Handpay Cancellations
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_CANCELED_AMT", 0);

          // The handpay total is also forced to 0 rather than computed from payment minus
          // cancellations.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_HANDPAY_TOTAL_AMT", 0);
          //

          // TABLE PROMO
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_PROMO_TO_REDEEM_AMT", 0);
          // Both promotion amounts print as 0 for B.
          base.AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_NO_REDEEM_AMT", 0);

          // No per-denomination cash block is inserted for B.
          base.SetParameterValue("@VOUCHER_CURRENCY_CASH", "");
          base.AddString("STR_TITO_VISIBLE", _tito_visible ? "" : "hidden");

          // B never shows a rounding row.
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_ROUNDING", "");

          break;
        default:
          // For any other Type, only this error is logged. No value keys are set by this method,
          // although the labels from LoadVoucherResources remain.
          Bralavia.Logger.Log.Error("VoucherCashDesk. CashDeskCloseVoucherType not valid: " + Type.ToString());
          break;
      }
    } // SetupCashCloseVoucher
    #endregion
  } // VoucherCashDeskClose
}
