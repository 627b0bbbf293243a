/*
 * Builds a printable cash desk status voucher from one snapshot of cashier session totals. The
 * constructor loads the "VoucherGamingHallCashDeskStatus" template, then the general voucher data,
 * then this file's labels and amounts, all in that order. LoadVoucherResources pairs each
 * localized label from Resource.String with an amount from the stats structure, keyed by template
 * placeholder names. Several amounts also pass Misc.IsGamingHallModeEnabled() to AddCurrency, and
 * the taxes line only appears in that mode. The body is filled only when the split parameters can
 * be read.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherGamingHallCashDeskStatus : WELVOLIA.CommonA.Voucher
  {
    #region Public Methods

    /// <summary>
    /// CashierSessionStats is read only inside LoadVoucherResources, so every amount on the voucher
    /// comes from the values it holds when the constructor runs.
    /// </summary>
    public VoucherGamingHallCashDeskStatus(PrintMode Mode, SqlTransaction SQLTransaction, Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherGamingHallCashDeskStatus");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(CashierSessionStats);
    }

    #endregion

    #region Private Methods

    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _tmp_str;
      TYPE_SPLITS _splits;
      Boolean _show_refill_to_cashier;
      Boolean _show_refill_to_cage;
      Boolean _show_collect_to_cashier;
      Boolean _show_withdraw_money;

      _tmp_str = "";

      // When the split parameters cannot be read the method returns before adding anything, so the
      // voucher keeps only the general data loaded by the constructor.
      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }

      _tmp_str = Resource.String("STR_VOUCHER_CASH_DESK_STATUS_TITLE");
      AddString("STR_VOUCHER_CASH_DESK_STATUS_TITLE", _tmp_str);

      _tmp_str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _tmp_str);

      _tmp_str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _tmp_str);

      _tmp_str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _tmp_str);

      _tmp_str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _tmp_str);

      _tmp_str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _tmp_str);

      // Tickets
      _tmp_str = Resource.String("STR_VOUCHER_PAYMENT_TICKET_TOTAL");
      AddString("STR_VOUCHER_PAYMENT_TICKET_TOTAL", _tmp_str);
      // The ticket total is taken from tickets_cancelled_amount, and the gaming hall mode flag is
      // passed to AddCurrency together with the amount.
      AddCurrency("VOUCHER_TICKET_PAYMENT", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.tickets_cancelled_amount);

      // Taxes
      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
      {
        _tmp_str = Resource.String("STR_VOUCHER_GAMINGHALL_TAXES_TOTAL");
        AddString("STR_VOUCHER_GAMINGHALL_TAXES_TOTAL", _tmp_str);
        AddCurrency("VOUCHER_GAMINGHALL_TAXES_TOTAL", false, CashierSessionStats.prize_taxes);
      }

      // Collect
      _tmp_str = Resource.String("STR_VOUCHER_TOTAL_COLLECT");
      AddString("STR_VOUCHER_TOTAL_COLLECT", _tmp_str);
      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CASHIER", CashierSessionStats.collect_amount_to_cashier);

      _tmp_str = Resource.String("STR_VOUCHER_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER");
      AddString("STR_VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", _tmp_str);
      AddCurrency("VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.add_amount_to_collect_from_cashier);

      // Deposits and withdraws
      _tmp_str = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_DEPOSIT");
      AddString("STR_VOUCHER_DEPOSITS", _tmp_str);
      AddCurrency("VOUCHER_DEPOSITS", CashierSessionStats.deposits);

      _tmp_str = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_WITHDRAW");
      AddString("STR_VOUCHER_WITHDRAW", _tmp_str);
      AddCurrency("VOUCHER_WITHDRAW", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.withdraws);

      // Handpays
      _tmp_str = Resource.String("STR_UC_BANK_HANDPAYS");
      AddString("STR_VOUCHER_HANDPAYS_TITLE", _tmp_str);
      // Handpays are shown net of cancellations, computed in Decimal and cast back to Currency;
      // for example a payment of 500 and cancellations of 120 print as 380.
      AddCurrency("VOUCHER_TOTAL_HANDPAYS", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), (Currency)((Decimal)CashierSessionStats.handpay_payment - (Decimal)CashierSessionStats.handpay_canceled));

      // All four flags start as true and nothing below changes them, so every visibility
      // placeholder added at the end gets an empty string.
      _show_refill_to_cashier = true;
      _show_refill_to_cage = true;
      _show_collect_to_cashier = true;
      _show_withdraw_money = true;

      // Refills and collects
      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CASHIER", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.refill_amount_to_cashier);
      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CAGE", CashierSessionStats.refill_amount_to_cage);
      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CASHIER", CashierSessionStats.collect_amount_to_cashier);
      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CAGE", CashierSessionStats.collect_amount_to_cage);

      _tmp_str = Resource.String("STR_VOUCHER_TOTAL_WITHDRAWMONEY");
      AddString("STR_VOUCHER_TOTAL_WITHDRAWMONEY", _tmp_str);
      AddCurrency("VOUCHER_TOTAL_WITHDRAWMONEY", CashierSessionStats.add_withdrawmoney_amount_to_cashier);

      // Concepts
      _tmp_str = Resource.String("STR_VOUCHER_CONCEPTS_IN");
      AddString("STR_VOUCHER_CONCEPTS_IN", _tmp_str);
      AddCurrency("VOUCHER_CONCEPTS_IN", CashierSessionStats.concepts_input);

      _tmp_str = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      AddString("STR_VOUCHER_CONCEPTS_OUT", _tmp_str);
      AddCurrency("VOUCHER_CONCEPTS_OUT", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.concepts_output);

      // Balance
      _tmp_str = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
      AddString("STR_VOUCHER_NATIONAL_BALANCE", _tmp_str);
      AddCurrency("VOUCHER_GAMING_HALL_BALANCE", CashierSessionStats.final_balance);

      _tmp_str = Resource.String("STR_VOUCHER_OPERATIONAL_DEPOSITS");
      AddString("STR_VOUCHER_OPERATIONAL_DEPOSITS", _tmp_str);
      // Operational deposits always pass true as the flag, whatever the gaming hall mode is.
      AddCurrency("VOUCHER_OPERATIONAL_DEPOSITS", true, CashierSessionStats.operational_deposits);

      // Kiosk
      _tmp_str = Resource.String("STR_VOUCHER_KIOSK_REFILL");
      AddString("STR_VOUCHER_KIOSK_REFILL", _tmp_str);
      AddCurrency("VOUCHER_KIOSK_REFILL", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.kiosk_refill);

      _tmp_str = Resource.String("STR_VOUCHER_KIOSK_WITHDRAWALS");
      AddString("STR_VOUCHER_KIOSK_WITHDRAWALS", _tmp_str);
      AddCurrency("VOUCHER_KIOSK_WITHDRAWALS", CashierSessionStats.kiosk_withdrawal);

      // Visibility
      AddString("STR_HIDDEN_VOUCHER_TOTAL_COLLECT_TO_CASHIER", _show_collect_to_cashier ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_TOTAL_REFILL_TO_CASHIER", _show_refill_to_cashier ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_TOTAL_WITHDRAWMONEY", _show_withdraw_money ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_TOTAL_COLLECT_TO_CAGE", _show_withdraw_money ? "" : "hidden");
      AddString("STR_HIDDEN_VOUCHER_TOTAL_REFILL_TO_CAGE", _show_refill_to_cage ? "" : "hidden");

    } // LoadVoucherResources

    #endregion
  } // VoucherGamingHallCashDeskStatus
} // WELVOLIA.Common
