//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherCashDeskCloseUnbalanced.cs
// 
//   DESCRIPTION: Class to create a cashier voucher of type "UnBalanced Cash Desk Close".
// 
// CREATION DATE: 26-OCT-2010
// 
//------------------------------------------------------------------------------
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Builds the unbalanced cash desk close voucher: the base constructor receives
  /// CashierVoucherType.CashDeskCloseUnbalanced, then InitializeVoucher loads the skeleton, an
  /// optional footer, the title strings and a body whose HTML is produced by
  /// VoucherCashDeskCloseUnbalancedBody from the same session stats.
  /// </summary>
  public class VoucherCashDeskCloseUnbalanced : WELVOLIA.CommonA.Voucher
  {

    //------------------------------------------------------------------------------
    // PURPOSE: Class constructor, it generates a Voucher of type "UnBalanced Cash Desk Close".
    //
    //  PARAMS:
    //      - INPUT:
    //          - CashierSessionStats
    //          - Mode
    //          - SQLTransaction
    //
    //      - OUTPUT: 
    //
    // RETURNS:
    //
    //   NOTES:
    public VoucherCashDeskCloseUnbalanced(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, CashierSessionStats, Mode, SQLTransaction)
    { }

    /// <summary>
    /// The constructor without an operation id delegates here with OperationId 0.
    /// </summary>
    public VoucherCashDeskCloseUnbalanced(Int64 OperationId, Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, CashierVoucherType.CashDeskCloseUnbalanced, SQLTransaction)
    {
      // Runs after the base constructor, so the voucher type and transaction are already set when
      // the skeleton and parameters are loaded.
      InitializeVoucher(CashierSessionStats);

    } // VoucherCashDeskCloseUnbalanced

    //------------------------------------------------------------------------------
    // PURPOSE: 
    //
    //  PARAMS:
    //      - INPUT:
    //          - CashierSessionStats
    //
    //      - OUTPUT: 
    //
    // RETURNS:
    //
    //   NOTES:
    private void InitializeVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {

      // Load Voucher Skeleton
      this.LoadVoucher("VoucherCashDeskCloseUnbalanced");

      // Insert footer content.
      {
        // Footer text comes from the general parameter group "Cashier.Voucher", key
        // "CashClosing.Unbalanced.Footer".
        String footer;

        footer = GeneralParam.GetString("Cashier.Voucher", "CashClosing.Unbalanced.Footer");
        // A null or empty parameter means LoadFooter is not called at all.
        if (!String.IsNullOrEmpty(footer))
        {
          this.LoadFooter(footer, null);
        }
      }

      // Called after LoadVoucher, so the parameter values are set on the skeleton loaded above.
      LoadVoucherResources(CashierSessionStats);

      this.LoadVoucherGeneralData(true, false);

    } // InitializeVoucher

    /// <summary>
    /// Fills the two title placeholders and then the body placeholder with HTML rendered by a
    /// separate body voucher.
    /// </summary>
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _html;

      this.SetParameterValue("@STR_VOUCHER_CASH_DESK_CLOSE_TITLE", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE"));

      // Title
      _html = Resource.String("STR_VOUCHER_CASH_DESK_DIFFERENCE_TITLE");

      this.SetParameterValue("@STR_VOUCHER_CASH_DESK_DIFFERENCE_TITLE", _html);

      // The body is a second Voucher object; only its VoucherHTML string is copied into this
      // voucher, so nothing else from it reaches the printed voucher.
      VoucherCashDeskCloseUnbalancedBody _voucher_cash_desk_close;
      _voucher_cash_desk_close = new VoucherCashDeskCloseUnbalancedBody(CashierSessionStats);
      this.SetParameterValue("@VOUCHER_CASH_DESK_DIFFERENCE_BODY", _voucher_cash_desk_close.VoucherHTML);


    } // LoadVoucherResources



  } // VoucherCashDeskCloseUnbalanced

  /// <summary>
  /// Renders one block per currency whose closing difference is nonzero, joining the blocks with
  /// separator rows into a single VoucherHTML string.
  /// </summary>
  public class VoucherCashDeskCloseUnbalancedBody : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// LoadVoucherResources reloads the skeleton for each rendered currency and finally replaces
    /// VoucherHTML, so what this LoadVoucher call leaves in VoucherHTML does not survive.
    /// </summary>
    public VoucherCashDeskCloseUnbalancedBody(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      LoadVoucher("VoucherCashDeskCloseUnbalancedBody");
      LoadVoucherResources(CashierSessionStats);
    }

    /// <summary>
    /// For each entry of collected_diff, picks the title, the extra/missing label and the expected,
    /// collected and difference values, renders the skeleton and appends the result to _html.
    /// </summary>
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      CurrencyExchange _current_currency_exchange;
      String _value_str;
      Int16 _nr_currencies;
      String _national_currency;
      String _iso_code;
      String _html;
      //To indicate if we need to skip the bank card (non cash in the cash close)
      Boolean _isbankCard;

      // The out parameter of ReadCurrencyExchange replaces this instance before it is read.
      _current_currency_exchange = new CurrencyExchange();

      //Get currency exchange national currency 
      _national_currency = CurrencyExchange.GetNationalCurrency();

      // If no entry passes the filters below, VoucherHTML ends up as this empty string.
      _html = "";

      // Counts rendered blocks only, so skipped currencies add no separator.
      _nr_currencies = 0;

      foreach (KeyValuePair<CurrencyIsoType, Decimal> _diff in CashierSessionStats.collected_diff)
      {
        // _coll_diff already contains the value: coll - tbc
        _iso_code = _diff.Key.IsoCode;
        // Card entries are left out when Misc.IsBankCardCloseCashEnabled() returns true.
        _isbankCard = (_diff.Key.Type == CurrencyExchangeType.CARD && (Misc.IsBankCardCloseCashEnabled()));

        // A zero difference means that currency balanced, so no block is rendered for it.
        if (CashierSessionStats.collected_diff[_diff.Key] == 0 || _isbankCard)
        {
          continue;
        }

        // A separator goes before every block except the first: it closes the current cell and
        // row, adds an hr row and opens a new cell. Three nonzero currencies give two separators.
        if (_nr_currencies > 0)
        {
          _value_str = "</td></tr>";
          _value_str += "<tr><td><hr noshade size=\"2\"><br /></td></tr>";
          _value_str += "<tr><td>";
          _html += _value_str;
        }

        _nr_currencies++;

        // Load Voucher Skeleton
        this.LoadVoucher("VoucherCashDeskCloseUnbalancedBody");

        // The skeleton was reloaded just above, so each block starts from unfilled placeholders
        // and VoucherHTML holds only the current block.
        StringBuilder tmpTitle = new StringBuilder();
        // The ISO code "X01" gets the casino chips resource string as its title instead of a
        // currency exchange description.
        if (_diff.Key.IsoCode != "X01")
        {
          CurrencyExchange.ReadCurrencyExchange(_diff.Key.Type, _iso_code, out _current_currency_exchange);

          tmpTitle.AppendLine(_current_currency_exchange.Description);
        }
        else
        {
          tmpTitle.AppendLine(Resource.String("STR_CAGE_CASINO_CHIPS"));
        }
        this.SetParameterValue("@VOUCHER_DESCRIPTION_CURRENCY", tmpTitle.ToString());

        // Header
        this.SetParameterValue("@STR_FRM_CONTAINER_EVENTS_DATAGRID_HEADER_DESCRIPTION", Resource.String("STR_FRM_CONTAINER_EVENTS_DATAGRID_HEADER_DESCRIPTION"));
        this.SetParameterValue("@STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS"));
        this.SetParameterValue("@STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"));
        this.SetParameterValue("@STR_VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED", Resource.String("STR_VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED"));

        // Zero never reaches here, so a positive difference (more collected than expected) gets
        // the extra label and a negative one the missing label.
        if (_diff.Value > 0)
        {
          this.SetParameterValue("@STR_VOUCHER_DIFFERENCE", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
        }
        else
        {
          this.SetParameterValue("@STR_VOUCHER_DIFFERENCE", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
        }

        // Body
        if (_national_currency == _diff.Key.IsoCode && _diff.Key.Type == CurrencyExchangeType.CURRENCY)
        {
          // National currency cash uses the session's final_balance as the expected amount, not
          // the per-currency currencies_balance entry.
          this.AddCurrency("VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED", CashierSessionStats.final_balance);

          // A currency without an entry in collected is shown with 0 collected.
          if (CashierSessionStats.collected.ContainsKey(_diff.Key))
          {
            this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", CashierSessionStats.collected[_diff.Key]);
          }
          else
          {
            this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", 0);
          }

          // The sign is carried by the label, so the amount is absolute: expected 1000 and
          // collected 950 give a difference of -50, shown as missing 50.
          this.AddCurrency("VOUCHER_DIFFERENCE", Math.Abs(_diff.Value));
        }
        else
        {
          // The national ISO code under a type other than CURRENCY reads currencies_balance and
          // collected straight through their indexers.
          if (_national_currency == _diff.Key.IsoCode && _diff.Key.Type != CurrencyExchangeType.CURRENCY)
          {
            this.AddCurrency("VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED", CashierSessionStats.currencies_balance[_diff.Key]);
            this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED", CashierSessionStats.collected[_diff.Key]);
            this.AddCurrency("VOUCHER_DIFFERENCE", Math.Abs(_diff.Value));
          }
          else
          {
            // Trouble with chips
            Decimal _balanceCurr = 0;
            // Expected defaults to 0 when currencies_balance has no entry for this currency.
            if (CashierSessionStats.currencies_balance.ContainsKey(_diff.Key))
            {
              _balanceCurr = CashierSessionStats.currencies_balance[_diff.Key];
            }
            // Foreign currencies and chips are formatted with their own ISO code via
            // Currency.Format; these parameter names take the "@" prefix, unlike the AddCurrency
            // calls.
            this.SetParameterValue("@VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED", Currency.Format(_balanceCurr, _iso_code));
            this.SetParameterValue("@VOUCHER_CASH_DESK_CLOSE_COLLECTED", Currency.Format(CashierSessionStats.collected.ContainsKey(_diff.Key) ? CashierSessionStats.collected[_diff.Key] : 0, _iso_code));
            // Unlike the national branches, the difference is passed signed, not through Math.Abs.
            this.SetParameterValue("@VOUCHER_DIFFERENCE", Currency.Format(_diff.Value, _iso_code));
          }
        }
        // VoucherHTML now holds the filled block for this currency only.
        _value_str = VoucherHTML;

        _html += _value_str;

      }
      // Replaces the single-block HTML with all blocks joined; VoucherCashDeskCloseUnbalanced
      // reads this property.
      this.VoucherHTML = _html;
    } // LoadVoucherResources
  }
}
