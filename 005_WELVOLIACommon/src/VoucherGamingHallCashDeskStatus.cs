/*
 * Fills the gaming hall cash desk status voucher template from cashier session stats. The
 * constructor loads the template and general data, then calls LoadVoucherResources. That method
 * writes labels, deposits, withdrawals, net handpays, refill and collect amounts with visibility
 * flags, concept totals and the final balance. Nothing is written unless the split parameters can
 * be read first.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherGamingHallCashDeskStatus : Voucher
	{
    #region Methods

    /// <summary>
    /// Create a gaming hall cash desk status voucher
    /// </summary>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>
    /// <param name="CashierSessionStats"></param>
    public VoucherGamingHallCashDeskStatus(PrintMode Mode,
                                           SqlTransaction SQLTransaction,
                                           Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
      : base(Mode, SQLTransaction)
    {

      // Load voucher from resources
      LoadVoucher("VoucherGamingHallCashDeskStatus");

      // General data is loaded before the session figures.
      LoadVoucherGeneralData(true);
      LoadVoucherResources(CashierSessionStats);

    } // VoucherGamingHallCashDeskStatus

    /// <summary>
    /// Load voucher resources
    /// </summary>
    /// <param name="CashierSessionStats"></param>
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _str_number;
      TYPE_SPLITS _voucher_cfg;

      // If the split parameters cannot be read, the method returns before any placeholder is
      // filled.
      if (!Split.ReadSplitParameters(out _voucher_cfg))
      {
        return;
      }


      // Voucher Title
      _str_number = Resource.String("STR_VOUCHER_CASH_DESK_STATUS_TITLE");
      AddString("STR_VOUCHER_CASH_DESK_STATUS_TITLE", _str_number);

      // Each label is the localized resource text with ":" appended, stored under the same key.
      _str_number = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_number);

      _str_number = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_number);

      _str_number = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_number);

      _str_number = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_number);

      _str_number = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_number);



      // DEPOSITS
      _str_number = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_DEPOSIT");
      AddString("STR_VOUCHER_DEPOSITS", _str_number);

      AddCurrency("VOUCHER_DEPOSITS", CashierSessionStats.deposits);

      // WITHDRAW
      _str_number = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_WITHDRAW");
      AddString("STR_VOUCHER_WITHDRAW", _str_number);

      AddCurrency("VOUCHER_WITHDRAW", CashierSessionStats.withdraws);

      // HANDPAYS
      _str_number = Resource.String("STR_UC_BANK_HANDPAYS");
      AddString("STR_VOUCHER_HANDPAYS_TITLE", _str_number);

      // Handpays are shown net of cancellations; for example, 500 paid with 120 canceled shows
      // 380.
      AddCurrency("VOUCHER_TOTAL_HANDPAYS", CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);

      Boolean _refill_to_cashier_enabled;
      Boolean _refill_to_cage_enabled;
      Boolean _collection_to_cashier_enabled;
      Boolean _collection_to_cage_enabled; 

      // A to-cashier row shows when its GamingHall "ToCashier.Enabled" param is true, and a
      // to-cage row shows when it is false. Any row also shows when its own amount is nonzero. For
      // example, with Collection.ToCashier.Enabled false and nothing collected to cashier, that
      // row is hidden.
      _refill_to_cashier_enabled      = GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled") || CashierSessionStats.refill_amount_to_cashier != 0;
      _refill_to_cage_enabled         = !(GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled")) || CashierSessionStats.refill_amount_to_cage != 0;
      _collection_to_cashier_enabled  = GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled") || CashierSessionStats.collect_amount_to_cashier != 0;
      _collection_to_cage_enabled     = !(GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled")) || CashierSessionStats.collect_amount_to_cage != 0;

      // TOTAL REFILLS DESGLOSADED
      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CASHIER", CashierSessionStats.refill_amount_to_cashier);
      // "hidden" hides the row and an empty string shows it; the amount is written either way.
      AddString("STR_VOUCHER_TOTAL_REFILL_TO_CASHIER_HIDDEN", (_refill_to_cashier_enabled ? "" : "hidden"));
      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CAGE", CashierSessionStats.refill_amount_to_cage);
      AddString("STR_VOUCHER_TOTAL_REFILL_TO_CAGE_HIDDEN", (_refill_to_cage_enabled ? "" : "hidden"));

      // TOTAL COLLECTS DESGLOSADED            
      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CASHIER", CashierSessionStats.collect_amount_to_cashier);
      AddString("STR_VOUCHER_TOTAL_COLLECT_TO_CASHIER_HIDDEN", (_collection_to_cashier_enabled ? "" : "hidden"));
      AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CAGE", CashierSessionStats.collect_amount_to_cage);
      AddString("STR_VOUCHER_TOTAL_COLLECT_TO_CAGE_HIDDEN", (_collection_to_cage_enabled ? "" : "hidden"));

      // CONCEPTS
      _str_number = Resource.String("STR_VOUCHER_CONCEPTS_IN");
      AddString("STR_VOUCHER_CONCEPTS_IN", _str_number);

      // Concepts in and out are written as two separate totals; no net between them is computed
      // here.
      AddCurrency("VOUCHER_CONCEPTS_IN", CashierSessionStats.concepts_input);

      // CONCEPTS OUT
      _str_number = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      AddString("STR_VOUCHER_CONCEPTS_OUT", _str_number);

      AddCurrency("VOUCHER_CONCEPTS_OUT", CashierSessionStats.concepts_output);

      // Net balance
      _str_number = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
      AddString("STR_VOUCHER_NATIONAL_BALANCE", _str_number);

      // The net balance row shows final_balance taken directly from the stats.
      AddCurrency("VOUCHER_GAMING_HALL_BALANCE", CashierSessionStats.final_balance);

      // TOTAL REFILLS
      _str_number = Resource.String("STR_VOUCHER_TOTAL_REFILL");
      AddString("STR_VOUCHER_TOTAL_REFILL", _str_number);

      // TOTAL COLLECTS
      _str_number = Resource.String("STR_VOUCHER_TOTAL_COLLECT");
      AddString("STR_VOUCHER_TOTAL_COLLECT", _str_number);
    } // LoadVoucherResources

    #endregion
	} // class VoucherGamingHallCashDeskStatus
}
