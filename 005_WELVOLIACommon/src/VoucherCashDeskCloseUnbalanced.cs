/*
 * Builds the printed voucher for a cashier session that closes with a difference between the
 * expected and the collected amounts. The outer voucher loads its template, an optional footer
 * from general parameters and its title strings. It then fills one parameter with the HTML from a
 * separate body voucher and finally loads general data. The body voucher renders one block per
 * qualifying currency difference, each with a description, expected, collected and difference
 * values. It joins these blocks with a rule row into its own VoucherHTML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  /// <summary>
  ///   Voucher class: Cash Desk Close Unbalanced
  /// </summary>
  public class VoucherCashDeskCloseUnbalanced : Voucher
  {
    public VoucherCashDeskCloseUnbalanced(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats
                                        , PrintMode Mode
                                        , SqlTransaction SQLTransaction)
      : base(Mode, CashierVoucherType.CashDeskCloseUnbalanced, SQLTransaction)
    {
      InitializeVoucher(CashierSessionStats);
    } //VoucherCashDeskCloseUnbalanced

    private void InitializeVoucher(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _str_footer;

      LoadVoucher("VoucherCashDeskCloseUnbalanced");

      // The footer text comes from general parameters, and an empty or missing value means
      // LoadFooter is not called at all.
      _str_footer = GeneralParam.GetString("Cashier.Voucher", "CashClosing.Unbalanced.Footer");
      if (!String.IsNullOrEmpty(_str_footer))
      {
        LoadFooter(_str_footer);
      }

      // The difference body is fully built inside this call, before LoadVoucherGeneralData runs.
      LoadVoucherResources(CashierSessionStats);

      LoadVoucherGeneralData();

    } //InitializeVoucher

    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      String _str_aux = "";

      SetParameterValue("@STR_VOUCHER_CASH_DESK_CLOSE_TITLE", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE"));

      _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_DIFFERENCE_TITLE");
      SetParameterValue("@STR_VOUCHER_CASH_DESK_DIFFERENCE_TITLE", _str_aux);

      // The body voucher computes its whole HTML in its constructor, so VoucherHTML can be read as
      // soon as it is created.
      VoucherCashDeskCloseUnbalancedBody _voucher_body = new VoucherCashDeskCloseUnbalancedBody(CashierSessionStats);
      SetParameterValue("@VOUCHER_CASH_DESK_DIFFERENCE_BODY", _voucher_body.VoucherHTML);

    } // LoadVoucherResources

  } //VoucherCashDeskCloseUnbalanced

  /// <summary>
  ///   Voucher class: Cash Desk Close Unbalanced body
  /// </summary>
  public class VoucherCashDeskCloseUnbalancedBody : Voucher
  {
    /// <summary>
    /// No print mode or transaction is passed, so the base is built with its parameterless
    /// constructor; this object only produces HTML for embedding.
    /// </summary>
    public VoucherCashDeskCloseUnbalancedBody(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      // This first load is replaced by the final assignment at the end of LoadVoucherResources, so
      // a session with no qualifying differences yields an empty VoucherHTML.
      LoadVoucher("VoucherCashDeskCloseUnbalancedBody");

      LoadVoucherResources(CashierSessionStats);

    } //VoucherCashDeskCloseUnbalancedBody

    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      CurrencyExchange _currency_exchange;
      String _nat_iso_code;
      String _str_aux;
      short _idx;
      String _iso_code;
      bool _is_bank_card;

      _currency_exchange = new CurrencyExchange();
      _nat_iso_code = CurrencyExchange.GetNationalCurrency();
      _str_aux = "";
      _idx = 0;

      foreach (KeyValuePair<CurrencyIsoType, decimal> _pair in CashierSessionStats.collected_diff)
      {
        _iso_code = _pair.Key.IsoCode;
        // Card entries count as bank cards only while bank-card cash closing is enabled; otherwise
        // they are listed like any other currency.
        _is_bank_card = _pair.Key.Type == CurrencyExchangeType.CARD && Misc.IsBankCardCloseCashEnabled();

        // Entries with a zero difference, and bank-card entries, produce no block.
        if (CashierSessionStats.collected_diff[_pair.Key] != 0 && !_is_bank_card)
        {
          // A separator goes before every block except the first, so three differences give two
          // separators; it closes the current cell and row, adds a rule row, and opens a new cell.
          if (_idx != 0)
          {
            _str_aux = _str_aux + "</td></tr><tr><td><hr noshade size=\"2\"><br /></td></tr><tr><td>";
          }
          _idx++;
          // The template is reloaded for each block because the previous block's SetParameterValue
          // calls already replaced its placeholders.
          LoadVoucher("VoucherCashDeskCloseUnbalancedBody");

          StringBuilder _sb_aux = new StringBuilder();

          // Entries with ISO code X01 use the casino-chips resource label instead of a currency
          // exchange description.
          if (_pair.Key.IsoCode != "X01")
          {
            CurrencyExchange.ReadCurrencyExchange(_pair.Key.Type, _iso_code, out _currency_exchange);
            _sb_aux.AppendLine(_currency_exchange.Description);
          }
          else
          {
            _sb_aux.AppendLine(Resource.String("STR_CAGE_CASINO_CHIPS"));
          }
          SetParameterValue("@VOUCHER_DESCRIPTION_CURRENCY", _sb_aux.ToString());

          SetParameterValue("@STR_FRM_CONTAINER_EVENTS_DATAGRID_HEADER_DESCRIPTION"
                  , Resource.String("STR_FRM_CONTAINER_EVENTS_DATAGRID_HEADER_DESCRIPTION"));
          SetParameterValue("@STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS"
                  , Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_AMOUNTS"));
          SetParameterValue("@STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"
                  , Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"));
          SetParameterValue("@STR_VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED"
                  , Resource.String("STR_VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED"));
          // The difference is never zero here, so a positive value is labelled extra and a
          // negative one missing.
          if (_pair.Value > 0)
          {
            SetParameterValue("@STR_VOUCHER_DIFFERENCE"
                    , Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
          }
          else
          {
            SetParameterValue("@STR_VOUCHER_DIFFERENCE"
                    , Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
          }

          // For the national currency of type CURRENCY, the expected amount is the session
          // final_balance and a missing collected entry counts as 0. For example, a final balance
          // of 1000 with 950 collected gives a difference of -50, which is printed as 50 and
          // labelled missing.
          if (_nat_iso_code == _pair.Key.IsoCode && _pair.Key.Type == CurrencyExchangeType.CURRENCY)
          {
            // Currency
            this.AddCurrency("VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED"
                    , CashierSessionStats.final_balance);
            if (CashierSessionStats.collected.ContainsKey(_pair.Key))
            {
              this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED"
                      , CashierSessionStats.collected[_pair.Key]);
            }
            else
            {
              this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED"
                      , 0);
            }
            this.AddCurrency("VOUCHER_DIFFERENCE"
                    , Math.Abs(_pair.Value));
          }
          else if (_nat_iso_code == _pair.Key.IsoCode && _pair.Key.Type != CurrencyExchangeType.CURRENCY)
          {
            // Cash + Currency
            this.AddCurrency("VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED"
                    , CashierSessionStats.currencies_balance[_pair.Key]);
            // Expected and collected are both read by direct index, so both dictionaries must
            // contain this key.
            this.AddCurrency("VOUCHER_CASH_DESK_CLOSE_COLLECTED"
                    , CashierSessionStats.collected[_pair.Key]);
            this.AddCurrency("VOUCHER_DIFFERENCE"
                    , Math.Abs(_pair.Value));
          }
          else
          {
            // Others
            decimal _currency_balance;

            // For other currencies, the expected amount defaults to 0 when absent. All values are
            // formatted with the entry's own ISO code, and the difference keeps its sign, unlike
            // the two branches above.
            _currency_balance = 0;
            if (CashierSessionStats.currencies_balance.ContainsKey(_pair.Key))
            {
              _currency_balance = CashierSessionStats.currencies_balance[_pair.Key];
            }

            SetParameterValue("@VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED"
                    , Currency.Format(_currency_balance, _iso_code));
            SetParameterValue("@VOUCHER_CASH_DESK_CLOSE_COLLECTED"
                    , Currency.Format(CashierSessionStats.collected[_pair.Key], _iso_code));
            SetParameterValue("@VOUCHER_DIFFERENCE"
                    , Currency.Format(_pair.Value, _iso_code));
          }

          // Appends this block's rendered HTML after any separator.
          _str_aux += VoucherHTML;
        }
      }
      VoucherHTML = _str_aux;
    }
  } // VoucherCashDeskCloseUnbalancedBody
}
