/*
 * Fills the gaming hall cash desk close voucher template from cashier session stats. The
 * constructor loads the template and general data, then calls LoadVoucherResources, which always
 * writes the collected amount in national currency. Only if the split parameters can be read does
 * it go on to write the labels, movement totals, refill and collect rows with visibility flags,
 * and a missing-or-extra difference block. SetupCashStatusVoucher is a separate public method that
 * writes movement summary, cash over, mobile bank difference and credit card values into the same
 * voucher.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherGamingHallCashDeskClose : Voucher
	{
    #region Methods

    /// <summary>
    /// Create a gaming hall cash desk close voucher
    /// </summary>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>
    /// <param name="CashierSessionStats"></param>
    public VoucherGamingHallCashDeskClose(PrintMode Mode,
                                          SqlTransaction SQLTransaction,
                                          Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
      : base(Mode, SQLTransaction)
    {

      // Load voucher from resources
      LoadVoucher("VoucherGamingHallCashDeskClose");

      // General data is loaded before the session figures.
      LoadVoucherGeneralData(true);
      LoadVoucherResources(CashierSessionStats);

    } // VoucherGamingHallCashDeskClose

    /// <summary>
    /// Load voucher resources
    /// </summary>
    /// <param name="CashierSessionStats"></param>
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _str_number;
      TYPE_SPLITS _voucher_cfg;
      CurrencyIsoType _type;

      // Collected
      _type = new CurrencyIsoType();
      // This is the key for national currency in cash form. Both the collected and the
      // collected_diff lookups use it, so entries under any other currency or type are not read
      // here.
      _type.IsoCode = CurrencyExchange.GetNationalCurrency();
      _type.Type = CurrencyExchangeType.CURRENCY;

      // A session with no collected entry for this key shows 0.
      if (CashierSessionStats.collected.ContainsKey(_type))
      {
        AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", CashierSessionStats.collected[_type]);
      }
      else
      {
        AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", 0);
      }


      // If the split parameters cannot be read, the method returns with only the collected amount
      // filled, and every placeholder below stays unset.
      if (!Split.ReadSplitParameters(out _voucher_cfg))
      {
        return;
      }


      // Voucher Title
      _str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE");
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_TITLE", _str_number);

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

      Boolean     _refill_to_cashier_enabled;
      Boolean     _refill_to_cage_enabled;
      Boolean     _collection_to_cashier_enabled;
      Boolean     _collection_to_cage_enabled; 
      
      // A to-cashier row shows when its GamingHall "ToCashier.Enabled" param is true, and a
      // to-cage row shows when that param is false. Either row also shows whenever its own amount
      // is nonzero. So with Refill.ToCashier.Enabled true and nothing refilled to cage, the cage
      // refill row is hidden.
      _refill_to_cashier_enabled      = GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled") || CashierSessionStats.refill_amount_to_cashier != 0;
      _refill_to_cage_enabled         = !(GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled")) || CashierSessionStats.refill_amount_to_cage != 0;
      _collection_to_cashier_enabled  = GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled") || CashierSessionStats.collect_amount_to_cashier != 0;
      _collection_to_cage_enabled     = !(GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled")) || CashierSessionStats.collect_amount_to_cage != 0;

      // TOTAL REFILLS DESGLOSADED
      AddCurrency("VOUCHER_TOTAL_REFILL_TO_CASHIER", CashierSessionStats.refill_amount_to_cashier);
      // Each HIDDEN placeholder gets "hidden" to hide its row or an empty string to show it; the
      // amount is written either way.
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

      AddCurrency("VOUCHER_CONCEPTS_IN", CashierSessionStats.concepts_input);

      // CONCEPTS OUT
      _str_number = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      AddString("STR_VOUCHER_CONCEPTS_OUT", _str_number);

      AddCurrency("VOUCHER_CONCEPTS_OUT", CashierSessionStats.concepts_output);

      // Net balance
      _str_number = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
      AddString("STR_VOUCHER_NATIONAL_BALANCE", _str_number);

      AddCurrency("VOUCHER_GAMING_HALL_BALANCE", CashierSessionStats.final_balance);      
      
      // TOTAL REFILLS
      _str_number = Resource.String("STR_VOUCHER_TOTAL_REFILL");
      AddString("STR_VOUCHER_TOTAL_REFILL", _str_number);

      // TOTAL COLLECTS
      _str_number = Resource.String("STR_VOUCHER_TOTAL_COLLECT");
      AddString("STR_VOUCHER_TOTAL_COLLECT", _str_number);

      _str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", _str_number);

      CashierSessionInfo _cshm_Info;
      _cshm_Info = CommonCashierInformation.CashierSessionInfo();

      // The difference block is filled only for a USER-type session that is not a gaming table; in
      // every other case all four difference placeholders are blanked.
      if (_cshm_Info.UserType == GU_USER_TYPE.USER && ! WELVOLIA.Common.Cage.IsGamingTable(_cshm_Info.CashierSessionId))
      {
        if (CashierSessionStats.collected_diff.ContainsKey(_type))
        {
          Decimal _collect_diff = CashierSessionStats.collected_diff[_type];
          // A negative difference prints as missing, using its absolute value (-25 shows 25
          // missing), and blanks the extra pair. Zero or a positive value prints as extra and
          // blanks the missing pair.
          if (_collect_diff < 0)
          {
            _collect_diff = -_collect_diff;
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", "");
            _str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _str_number);
            AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _collect_diff);
          }
          else
          {            
            _str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA") + ":";
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", _str_number);
            // The extra amount is written as a Currency string through AddMultipleLineString, not
            // through AddCurrency.
            AddMultipleLineString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_EXTRA", ((Currency)_collect_diff).ToString());
            AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");
            AddString("VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", "");   
          }
        }
        else
        {
          // When there is no difference entry for national currency, the whole final balance is
          // reported as missing.
          _str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISSING") + ":";
          AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_CASHIER_DIFF_MISS", _str_number);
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

    } // LoadVoucherResources

    /// <summary>
    /// Writes the cash status figures: deposits, withdrawals, cash in and cash out, mobile bank
    /// difference, cash over, check payments and credit card.
    /// </summary>
    public void SetupCashStatusVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      Boolean _tito_mode;
      Boolean _honor_the_base;
      String str_number;
      Currency _amount;

      _tito_mode = TITO.Utils.IsTitoMode();

      // This setting only chooses which label the cash over row uses.
      _honor_the_base = MobileBank.GP_GetRegisterShortfallOnDeposit();

      // Movements summary
      // Deposits
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_DEPOSIT_AMT", CashierSessionStats.deposits);

      // WithDraws
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_WITHDRAW_AMT", CashierSessionStats.withdraws);

      // Cash In
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN_AMT", CashierSessionStats.total_cash_in);

      // Cash Out
      _amount = CashierSessionStats.total_cash_out;
        

      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT_AMT", _amount);

      // Cash Over/Shortfall

      str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF_MISSING") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", str_number);
      // The mobile bank difference is the lost balance plus the pending amount, always under the
      // missing label; for example, 10 lost and 5 pending shows 15.
      _amount = CashierSessionStats.mb_total_balance_lost + CashierSessionStats.mb_pending;
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLL_MB_DIFF", _amount);

      // When shortfall on deposit is registered, the label is the over/shortfall status text;
      // otherwise it is the plain cash over text. The value is total_cash_over in both cases.
      if (_honor_the_base)
      {
        str_number = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL_CASH_DESK_STATUS") + ":";
      }
      else
      {
        str_number = Resource.String("STR_VOUCHER_CASH_OVER") + ":";
      }
      AddString("STR_VOUCHER_CASH_OVER", str_number);
      AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

      // Check Payments
      str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS") + ":";
      AddString("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS", str_number);
      AddCurrency("VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CHECK_PAYMENTS_AMT", CashierSessionStats.payment_orders);

      // Credit Card
      if (CashierSessionStats.total_bank_card > 0)
      {
        str_number = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD") + ":";
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", str_number);
        AddCurrency("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", CashierSessionStats.total_bank_card);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
        AddString("VOUCHER_CASH_DESK_CLOSE_CREDIT_CARD", "");
      }

    } // SetupCashStatusVoucher

    #endregion
	} // class VoucherGamingHallCashDeskClose
}
