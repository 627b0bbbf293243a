/*
 * Fills the placeholders of the gaming-hall cash-desk closing voucher from a cashier session's
 * statistics. Both constructors load the "VoucherGamingHallCashDeskClose" template and its general
 * data, then call LoadVoucherResources and SetupCashStatusVoucher in that order, writing labels
 * with AddString and amounts with AddCurrency. LoadVoucherResources covers the national-currency
 * collected amount, the movement totals, the visibility markers and the collected difference shown
 * as missing or extra. SetupCashStatusVoucher adds the movement summary, the mobile-bank
 * difference, cash over, check payments and bank card amounts.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.Common.PrintCommon;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class VoucherGamingHallCashDeskClose : WELVOLIA.CommonA.Voucher
  {
   
    /// <summary>
    /// Create a new voucher for GamingHall Closing
    /// </summary>
    public VoucherGamingHallCashDeskClose(PrintMode Mode, SqlTransaction SQLTransaction, Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
      : this (0, Mode, SQLTransaction, CashierSessionStats)
      {
    } // VoucherGamingHallCashDeskClose 

    /// <summary>
    /// Create a new voucher for GamingHall Closing 
    /// </summary>
    public VoucherGamingHallCashDeskClose(Int64 OperationId, PrintMode Mode, SqlTransaction SQLTransaction, Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
      : base(OperationId, Mode, SQLTransaction)
    {
      // voucher resources
      LoadVoucher("VoucherGamingHallCashDeskClose");

      // set voucher general data      
      LoadVoucherGeneralData(true, false);

      // set voucher resources
      LoadVoucherResources(CashierSessionStats);
      // Runs after LoadVoucherResources, including when that method returned early.
      SetupCashStatusVoucher(CashierSessionStats);

    } // VoucherGamingHallCashDeskClose


    /// <summary>
    /// Load voucher resources
    /// </summary>
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _str_aux;
      TYPE_SPLITS _splits;
      CashierSessionInfo _session_info;
      Decimal _collected_diff;

      CurrencyIsoType _national;
      // Key for the national currency: the ISO code from CurrencyExchange with type CURRENCY. It
      // is used to look up both the collected and the collected_diff dictionaries.
      _national = new CurrencyIsoType();
      _national.IsoCode = CurrencyExchange.GetNationalCurrency();
      _national.Type = CurrencyExchangeType.CURRENCY;

      // The collected amount shows 0 when the session has no entry for the national currency.
      if (CashierSessionStats.collected.ContainsKey(_national))
      {
        AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", CashierSessionStats.collected[_national]);
      }
      else
      {
        AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", 0);
      }

      // If the split parameters can't be read, the method returns here. Only the collected amount
      // has been set, and every label and amount below stays unfilled.
      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }

      // Shows the title
      _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE");

      AddString("STR_VOUCHER_CASH_DESK_CLOSE_TITLE", _str_aux);

      // Shows the site identifier
      _str_aux = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_aux);

      // Shows the terminal username
      _str_aux = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_aux);

      //Shows the terminal identifier
      _str_aux = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_aux);

      //Shows the  voucher identifier
      _str_aux = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_aux);

      _str_aux = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_DEPOSIT");
      AddString("STR_VOUCHER_DEPOSITS", _str_aux);
      AddCurrency("VOUCHER_DEPOSITS", CashierSessionStats.deposits);

      _str_aux = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_WITHDRAW");
      AddString("STR_VOUCHER_WITHDRAW", _str_aux);
      // These rows use the AddCurrency overload with a Boolean first argument, passing
      // IsGamingHallModeEnabled. The operational deposits row passes true instead.
      AddCurrency("VOUCHER_WITHDRAW", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.withdraws);

      _str_aux = Resource.String("STR_UC_BANK_HANDPAYS");
      AddString("STR_VOUCHER_HANDPAYS_TITLE", _str_aux);
      // Handpays are shown net of cancellations: 100.00 paid and 20.00 cancelled shows 80.00.
      AddCurrency("VOUCHER_TOTAL_HANDPAYS", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(),
                   CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);

      _str_aux = Resource.String("STR_VOUCHER_PAYMENT_TICKET_TOTAL");
      AddString("STR_VOUCHER_PAYMENT_TICKET_TOTAL", _str_aux);
      AddCurrency("VOUCHER_TICKET_PAYMENT", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(),
                  CashierSessionStats.tickets_cancelled_amount);

      _str_aux = Resource.String("STR_VOUCHER_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER");
      AddString("STR_VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", _str_aux);
      AddCurrency("VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.add_amount_to_collect_from_cashier);

      _str_aux = Resource.String("STR_VOUCHER_OPERATIONAL_DEPOSITS");
      AddString("STR_VOUCHER_OPERATIONAL_DEPOSITS", _str_aux);
      AddCurrency("VOUCHER_OPERATIONAL_DEPOSITS", true, CashierSessionStats.operational_deposits);

      _str_aux = Resource.String("STR_VOUCHER_TOTAL_WITHDRAWMONEY");
      AddString("STR_VOUCHER_TOTAL_WITHDRAWMONEY", _str_aux);
      AddCurrency("VOUCHER_TOTAL_WITHDRAWMONEY", CashierSessionStats.add_withdrawmoney_amount_to_cashier);

      // Every hidden flag is true, so each STR_HIDDEN_* placeholder below receives an empty string
      // rather than "hidden".
      bool hidden_total_refill_to_cashier = true;
      bool hidden_total_refill_to_cage = true;
      bool hidden_total_collect_to_cashier = true;
      bool hidden_total_collect_to_cage = true;
      bool hidden_voucher_total_withdrawmoney = true;
      bool hidden_payment_tickets_handpay = true;
      bool hidden_voucher_total_add_amount_to_collect_from_cashier = true;
      bool hidden_operational_deposits = true;

      // Refill to cashier is added negated, so a refill of 50.00 shows as -50.00. The
      // refill-to-cage and collect totals keep their sign.
      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CASHIER", -CashierSessionStats.refill_amount_to_cashier);
      AddString("STR_HIDDEN_VOUCHER_TOTAL_REFILL_TO_CASHIER", (hidden_total_refill_to_cashier) ? "" : "hidden");

      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CAGE", CashierSessionStats.refill_amount_to_cage);
      AddString("STR_HIDDEN_VOUCHER_TOTAL_REFILL_TO_CAGE", (hidden_total_refill_to_cage) ? "" : "hidden");

      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CASHIER", CashierSessionStats.collect_amount_to_cashier);
      AddString("STR_HIDDEN_VOUCHER_TOTAL_COLLECT_TO_CASHIER", (hidden_total_collect_to_cashier) ? "" : "hidden");

      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CAGE", CashierSessionStats.collect_amount_to_cage);
      AddString("STR_HIDDEN_VOUCHER_TOTAL_COLLECT_TO_CAGE", (hidden_total_collect_to_cage) ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", (hidden_voucher_total_add_amount_to_collect_from_cashier) ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_OPERATIONAL_DEPOSITS", (hidden_operational_deposits) ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_TOTAL_WITHDRAWMONEY", (hidden_voucher_total_withdrawmoney) ? "" : "hidden");
      AddString("STR_HIDDEN_PAYMENT_TICKETS_HANDPAYS", (hidden_payment_tickets_handpay) ? "" : "hidden");

      _str_aux = Resource.String("STR_VOUCHER_CONCEPTS_IN");
      AddString("STR_VOUCHER_CONCEPTS_IN", _str_aux);
      AddCurrency("VOUCHER_CONCEPTS_IN", CashierSessionStats.concepts_input);

      _str_aux = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      AddString("STR_VOUCHER_CONCEPTS_OUT", _str_aux);
      AddCurrency("VOUCHER_CONCEPTS_OUT", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.concepts_output);

      _str_aux = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
      AddString("STR_VOUCHER_NATIONAL_BALANCE", _str_aux);
      AddCurrency("VOUCHER_GAMING_HALL_BALANCE", CashierSessionStats.final_balance);

      _str_aux = Resource.String("STR_VOUCHER_TOTAL_REFILL");
      AddString("STR_VOUCHER_TOTAL_REFILL", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_TOTAL_COLLECT");
      AddString("STR_VOUCHER_TOTAL_COLLECT", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", _str_aux);

      // The difference rows depend on the current cashier session. Only a USER-type session that
      // is not a gaming table gets missing or extra amounts; any other session has all four
      // placeholders blanked.
      _session_info = CommonCashierInformation.CashierSessionInfo();

      if (_session_info.UserType == GU_USER_TYPE.USER && !Cage.IsGamingTable(_session_info.CashierSessionId))
      {
        if (CashierSessionStats.collected_diff.ContainsKey(_national))
        {
          _collected_diff = CashierSessionStats.collected_diff[_national];

          // A negative difference is shown as a positive missing amount (-30.00 prints 30.00 under
          // missing) and the extra pair is blanked. Zero or positive fills the extra pair and
          // blanks the missing pair.
          if (_collected_diff < 0)
          {
            _collected_diff = -_collected_diff;
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _str_aux);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _collected_diff);
          }
          else
          {
            _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", _str_aux);
            // The extra amount goes in as Currency text through AddMultipleLineString, not through
            // AddCurrency like the missing amount.
            AddMultipleLineString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", ((Currency)_collected_diff).ToString());
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
          }
        }
        else
        {
          // With no national-currency entry in collected_diff, the final balance is printed as the
          // missing amount and the extra pair is blanked.
          _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _str_aux);
          AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", CashierSessionStats.final_balance);
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
          AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
        }
      }
      else
      {
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
        AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
        AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
      }

      _str_aux = Resource.String("STR_VOUCHER_KIOSK_REFILL");
      AddString("STR_VOUCHER_KIOSK_REFILL", _str_aux);
      AddCurrency("VOUCHER_KIOSK_REFILL", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.kiosk_refill);

      _str_aux = Resource.String("STR_VOUCHER_KIOSK_WITHDRAWALS");
      AddString("STR_VOUCHER_KIOSK_WITHDRAWALS", _str_aux);
      AddCurrency("VOUCHER_KIOSK_WITHDRAWALS", CashierSessionStats.kiosk_withdrawal);
    }

    public void SetupCashStatusVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _str_aux;

      TITO.Utils.IsTitoMode();

      // Deposits and withdraws are written again here, under the movement summary placeholders,
      // next to total cash in and cash out.
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", CashierSessionStats.withdraws);
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.total_cash_in);

      Currency _voucher_cash_over;

      _voucher_cash_over = CashierSessionStats.total_cash_out;

      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", _voucher_cash_over);

      // The mobile-bank difference always uses the missing label. Its amount is balance lost plus
      // pending, so 40.00 lost and 10.00 pending show 50.00.
      _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _str_aux);

      Currency _received_from_mb;
      _received_from_mb = CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending;

      AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _received_from_mb);

      Boolean _register_shortfall;
      // The register-shortfall-on-deposit setting only chooses the cash-over label; the amount is
      // total_cash_over either way.
      _register_shortfall = MobileBank.GP_GetRegisterShortfallOnDeposit();

      if (_register_shortfall)
      {
        _str_aux = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL_CASH_DESK_STATUS") + ":";
      }
      else
      {
        _str_aux = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
      }

      AddString("STR_VOUCHER_CASH_OVER", _str_aux);
      AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

      _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", _str_aux);
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

      // Bank card rows appear only when the total is above zero; otherwise both the label and
      // amount placeholders are blanked.
      if (CashierSessionStats.total_bank_card > 0)
      {
        _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", _str_aux);
        AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.total_bank_card);
      }

      else
      {
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
        AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
      }
    }
  }
}
