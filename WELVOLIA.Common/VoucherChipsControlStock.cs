/*
 * Builds a chips stock control voucher. The constructor loads the VoucherChipsControlStock
 * template, then adds the labels and an HTML block, then the general data. The HTML holds one
 * table for each currency type in the chips map that has a matching entry in the currency list. In
 * that table, each chip with positive stock gets a row with name, denomination, stock and line
 * total, followed by that type's subtotal. Subtotals add up to a global total that is added as its
 * own value, and currency types with no matching currency are left out of both the HTML and the
 * global total.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using static Bralavia.CommonExtended.FeatureChips.Chips;
using WELVOLIA.CommonA;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Chips voucher class
  /// </summary>
  public class VoucherChipsControlStock : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Chips voucher
    /// </summary>
    public VoucherChipsControlStock(SortedDictionary<CurrencyExchangeType, SortedDictionary<Int64, Chip>> chips, List<WELVOLIA.CommonA.CurrencyExchange> currencies,
                         CashierVoucherType VoucherType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, VoucherType, SQLTransaction)
    {
      InitializeVoucher(chips, currencies);
    } // VoucherChipsControlStock

    /// <summary>
    /// Initialize voucher
    /// </summary>
    private void InitializeVoucher(SortedDictionary<CurrencyExchangeType, SortedDictionary<Int64, Chip>> chips, List<WELVOLIA.CommonA.CurrencyExchange> currencies)
    {
      // The named template is loaded first; the labels, chips HTML and general data are added
      // after it, in that order.
      LoadVoucher("VoucherChipsControlStock");
      LoadVoucherResources(chips, currencies);
      LoadVoucherGeneralData(true, false);
    } // InitializeVoucher

    /// <summary>
    /// Replaces special chars (possible html injection) to string equivalent
    /// Example: < replaced by &lt; and space by &nbsp;
    /// </summary>
    /// <param name="InputString"></param>
    /// <param name="HTMLSpaceChar">True - spaces are replaced by html space, false - spaces remain as is</param>
    /// <returns>Encoded string</returns>
    private String EncodeHTMLSpecialChars(String InputString, Boolean HTMLSpaceChar)
    {
      String _return_str = HttpUtility.HtmlEncode(InputString);

      if (HTMLSpaceChar)
      {
        _return_str = _return_str.Replace(" ", "&nbsp;");
      }
      return _return_str;
    } // EncodeHTMLSpecialChars

    /// <summary>
    /// Load voucher resources
    /// </summary>
    private void LoadVoucherResources(SortedDictionary<CurrencyExchangeType, SortedDictionary<Int64, Chip>> chips, List<WELVOLIA.CommonA.CurrencyExchange> currencies)
    {
      string _item_str;

      // _total_by_type is reset for each currency type, while _total_global only grows, by each
      // subtotal that gets printed.
      Currency _total_by_type = 0;
      Currency _total_global = 0;


      _item_str = Resource.String("STR_VOUCHER_CHIPS_CONTROL_STOCK_TITLE");
      this.AddString("STR_VOUCHER_CHIPS_CONTROL_STOCK_TITLE", _item_str);

      _item_str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _item_str);

      _item_str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _item_str);

      _item_str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _item_str);

      _item_str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _item_str);

      _item_str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _item_str);

      _item_str = Resource.String("STR_VOUCHER_CHIPS_CONTROL_STOCK_TICKET_NUMBER") + ":";
      this.AddString("STR_VOUCHER_CHIPS_CONTROL_STOCK_TICKET_NUMBER", _item_str);

      _item_str = Resource.String("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_CHIP_HEADER");
      this.AddString("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_CHIP_HEADER", _item_str);

      _item_str = Resource.String("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_QUANTITY_HEADER");
      this.AddString("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_QUANTITY_HEADER", _item_str);

      _item_str = Resource.String("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_TOTAL_HEADER");
      this.AddString("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_TOTAL_HEADER", _item_str);

      // _item_str now becomes the accumulator for the whole chips HTML, starting empty; if no
      // currency type finds a match, an empty string is what gets added as the chips data.
      _item_str = "";
      // chips is a SortedDictionary, so the tables come out ordered by currency type and, inside
      // each one, the rows by their Int64 key.
      foreach (KeyValuePair<CurrencyExchangeType, SortedDictionary<Int64, Chip>> chip_list in chips)
      {
        _total_by_type = 0;

        // Find returns the first currency whose Type equals this group's key, or null, and null
        // skips the whole group.
        WELVOLIA.CommonA.CurrencyExchange currency = currencies.Find(delegate(WELVOLIA.CommonA.CurrencyExchange c) { return (c.Type == chip_list.Key); });

        if (currency != null)
        {
          // Opens the group with the currency description in bold and a header table whose cells
          // hold @-prefixed tokens named like the three header labels, which are added both above
          // and again after the loop.
          _item_str += String.Format("<p  align='center'><b>{0}</b></p>\r\n                                  <hr noshade size='4'>\r\n                                  <table border='0' cellpadding='0' cellspacing='0' width='100%'>\r\n                                    <tr>\r\n                                      <th width='50%'>@STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_CHIP_HEADER</th>\r\n                                      <th width='15%'>@STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_QUANTITY_HEADER</th>\r\n                                      <th width='35%'>@STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_TOTAL_HEADER</th>\r\n                                    </tr>\r\n                                  </table>\r\n                                  <hr noshade size='2'>\r\n                                  <table border='0' cellpadding='0' cellspacing='0' width='100%'>", currency.Description);

          foreach (KeyValuePair<Int64, Chip> kpi in chip_list.Value)
          {
            Chip chip = kpi.Value;
            // Chips with zero or negative stock print no row and add nothing to either total.
            if (chip.Stock > 0)
            {
              Currency _line_total = 0;
              Currency _line_price = chip.Denomination;

              // Example: a chip with Stock 12 and Denomination 25 gives a line total of 300, which
              // is added to this type's subtotal.
              _line_total = chip.Stock * chip.Denomination;

              _total_by_type += _line_total;

              // Format item 1, the denomination, fills the first cell and item 0, the name, the
              // second; stock and the line total follow.
              _item_str += String.Format(@"<tr>
                                        <td align='right' width='15%'>{1}</td>
                                        <td align='right' width='35%' style='padding-right:5px'>{0}</td>
                                        <td align='right' width='5%'>{2}</td>
                                        <td align='right' width='45%'>{3}</td>
                                     </tr>
                                    ", chip.Name, _line_price.ToString(false), chip.Stock.ToString(), _line_total.ToString(true));
            }
          }
          // Closes the rows table and adds the subtotal row; the subtotal goes through
          // String.Format's default formatting of Currency, while line totals use ToString(true).
          _item_str += String.Format(@" </table>
                                  <hr noshade size='4'>
                                  <table border='0' cellpadding='0' cellspacing='0' width='100%'>
                                    <tr>
                                      <td align='right' width='65%'>
                                        <b>{0}</b>
                                      </td>
                                      <td align='right' width='35%'>
                                        <b>{1}</b>
                                      </td>
                                    </tr>
                                  </table>", Resource.String("STR_VOUCHER_CHIPS_CONTROL_STOCK_TOTAL") + ":", _total_by_type);
          // Only groups with a matching currency reach this line. Example: subtotals of 300 and
          // 150 give a global total of 450.
          _total_global += _total_by_type;

        }

      }
      // The accumulated markup is added through AddStringHTML, while the labels use AddString.
      this.AddStringHTML("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA", _item_str);

      // Totals
      _item_str = Resource.String("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_CHIP_HEADER");
      // The three header labels are added again here, after the markup whose @ tokens carry their
      // names has been added.
      this.AddString("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_CHIP_HEADER", _item_str);
      _item_str = Resource.String("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_QUANTITY_HEADER");
      this.AddString("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_QUANTITY_HEADER", _item_str);
      _item_str = Resource.String("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_TOTAL_HEADER");
      this.AddString("STR_VOUCHER_CHIPS_TABLE_CHIPS_DATA_TOTAL_HEADER", _item_str);
      _item_str = Resource.String("STR_VOUCHER_CHIPS_CONTROL_STOCK_TOTAL") + ":";
      // The global total label reuses the per-type total resource, so both show the same text with
      // a colon.
      this.AddString("STR_VOUCHER_CHIPS_CONTROL_STOCK_GLOBALTOTAL", _item_str);
      // Formatted with ToString(true), the same call used for line totals.
      _item_str = _total_global.ToString(true);
      this.AddString("VOUCHER_CHIPS_CONTROL_STOCK_OUTPUT_GLOBALTOTAL", _item_str);

    } // LoadVoucherResources
  } // VoucherChipsControlStock
} // WELVOLIA.Common
