/*
 * Renders a gaming table session summary as HTML table cells on a voucher. The constructor uses no
 * SQL transaction and loads the "VoucherGamingTableSessionInfo" template. It then sets the labels,
 * the table name, the opening time and a background style, and finally LoadVoucherData turns
 * GamingTable.CashierSessionSummary into cell strings. Each column after column 0 becomes one
 * header cell, either a fixed label for "X01" or a chip description parsed from the column name.
 * Summary rows 0, 1 and 2 become the initial, fill-in and withdraw lines, and the drop comes from
 * CashierSessionDrop.
 */
using System;
using System.Drawing;
using System.Data;
using WELVOLIA.Common;
using WELVOLIA.CommonA;
using System.Data.SqlClient;
using Bralavia.CommonExtended;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class VoucherGamingTableSessionOverview : WELVOLIA.CommonA.Voucher
  {
    #region Public Methods
    public VoucherGamingTableSessionOverview(GamingTable GamingTable, PrintMode Mode, ParametersGamingTableSessionOverview ParametersOverview)
      : base(Mode, null)
    {
      LoadVoucher("VoucherGamingTableSessionInfo");

      LoadVoucherResources(GamingTable, ParametersOverview);
      LoadVoucherData(GamingTable);
    }

    #endregion

    #region Private Methods

    private void LoadVoucherResources(GamingTable GamingTable, ParametersGamingTableSessionOverview ParametersOverview)
    {
      String _tmp_str;

      _tmp_str = Resource.String("STR_GAMING_TABLE_REPORT_INITIAL_AMOUNT");
      AddString("STR_INITIAL_AMOUNT", _tmp_str);

      _tmp_str = Resource.String("STR_UC_BANK_BTN_GAMING_TABLE_DEPOSIT");
      AddString("STR_TOTAL_FILL_IN", _tmp_str);

      _tmp_str = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CHIPS_CASH_OUT");
      AddString("STR_TOTAL_WITHDRAW", _tmp_str);

      _tmp_str = Resource.String("STR_GAMING_TABLE_REPORT_DROP");
      AddString("STR_TOTAL_DROP", _tmp_str);

      _tmp_str = GamingTable.GamingTableName;
      AddString("SESSION_NAME", _tmp_str);

      // The "MMM" month abbreviation is formatted with the current culture, so its text depends on
      // the machine's language settings.
      _tmp_str = GamingTable.CashierSessionOpening.ToString("dd/MMM/yyyy HH:mm");
      AddString("SESSION_DATE_OPEN", _tmp_str);

      // Sets an inline CSS rule that paints the voucher body with ParametersOverview.BackColor,
      // converted to an HTML colour string by ColorTranslator.ToHtml.
      this.SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'" + ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");

    } // LoadVoucherResources()

    /// <summary>
    /// Wraps Value in one left-aligned cell and inserts it as given; for example "5" gives &lt;td
    /// class="left"&gt;5&lt;/td&gt;.
    /// </summary>
    private String GetHtmlStringWithValue(String Value)
    {
      String _string;

      _string = String.Empty;

      _string = "<td class=\"left\">" + Value;
      _string += "</td>";

      return _string;
    }
    /// <summary>
    /// Load the data grid into the voucher
    /// </summary>
    /// <param name="GamingTable">Gaming Table object</param>
    public void LoadVoucherData(GamingTable GamingTable)
    {
      String _result_str;
      Int32 _ini;
      Int32 _fin;
      String[] _header_splitted = new String[] { };
      String _denomination_descrption;
      int _summary_rows;

      _result_str = String.Empty;
      _summary_rows = 0;
      //Table where values are inserted must have same structure format (names) as CashierSessionSummary
      _fin = GamingTable.CashierSessionSummary.Columns.Count - 1;
      _summary_rows = GamingTable.CashierSessionSummary.Rows.Count;

      for (_ini = 0; _ini < _fin; _ini++)
      {
        if (GamingTable.CashierSessionSummary.Columns[_ini + 1].ColumnName == "X01")
        {
          _result_str += this.GetHtmlStringWithValue(Resource.String("STR_CURRENCY_TYPE_0_ISO_X01"));
        }
        else
        {
          // A column name other than "X01" must hold a second, space-separated part that parses as
          // an integer, because index 1 is cast to CurrencyExchangeType.
          _header_splitted = GetTypeAndTypeFromHeaderColumn(GamingTable.CashierSessionSummary, (_ini + 1), ' ', ".");
          _denomination_descrption = FeatureChips.GetChipTypeDescription((CurrencyExchangeType)Convert.ToInt32(_header_splitted[1]), _header_splitted[0]);
          // When no chip description is found, the header falls back to the refund-cash label with
          // the denomination in parentheses.
          if (String.IsNullOrEmpty(_denomination_descrption))
          {
            _denomination_descrption = Resource.String("STR_REFUND_CASH") + " (" + _header_splitted[0] + ")";
          }
          _result_str += this.GetHtmlStringWithValue(_denomination_descrption);
        }
      }

      SetParameterValue("@STR_HEADERS_ISO_CODE", _result_str);

      _result_str = String.Empty;
      //fill an empty row instead
      for (_ini = 0; _ini < _fin; _ini++)
      {
        _result_str += this.GetHtmlStringWithValue(String.Empty);
      }

      SetParameterValue("@STR_ROWS_FILL_IN", _result_str);

      _result_str = String.Empty;

      // _summary_rows counts down as rows 0, 1 and 2 are used in turn; with only 2 rows, the
      // initial and fill-in lines are filled and the withdraw line gets a single formatted zero
      // cell.
      if (_summary_rows != 0)
      {
        for (_ini = 0; _ini < _fin; _ini++)
        {
          _result_str += FillSummaryColumns(GamingTable.CashierSessionSummary, 0, _ini + 1);
        }

        SetParameterValue("@STR_VALUE_INITIAL_FILL_IN", _result_str);

        _result_str = String.Empty;
        _summary_rows--;
      }
      else
      {
        SetParameterValue("@STR_VALUE_INITIAL_FILL_IN", this.GetHtmlStringWithValue(Currency.Format(0, "")));
      }

      if (_summary_rows != 0)
      {
        for (_ini = 0; _ini < _fin; _ini++)
        {
          _result_str += FillSummaryColumns(GamingTable.CashierSessionSummary, 1, _ini + 1);
        }

        SetParameterValue("@STR_VALUE_TOTAL_FILL_IN", _result_str);

        _result_str = String.Empty;
        _summary_rows--;
      }
      else
      {
        SetParameterValue("@STR_VALUE_TOTAL_FILL_IN", this.GetHtmlStringWithValue(Currency.Format(0, "")));
      }
      if (_summary_rows != 0)
      {
        for (_ini = 0; _ini < _fin; _ini++)
        {
          _result_str += FillSummaryColumns(GamingTable.CashierSessionSummary, 2, _ini + 1);
        }

        SetParameterValue("@STR_VALUE_TOTAL_WITHDRAW", _result_str);

        _result_str = String.Empty;
        _summary_rows--;
      }
      else
      {
        SetParameterValue("@STR_VALUE_TOTAL_WITHDRAW", this.GetHtmlStringWithValue(Currency.Format(0, "")));
      }

      // The drop is always a single cell taken from CashierSessionDrop, whatever the number of
      // summary rows.
      SetParameterValue("@STR_VALUE_TOTAL_DROP", this.GetHtmlStringWithValue(Currency.Format(GamingTable.CashierSessionDrop, "")));
    } //LoadVoucherData

    /// <summary>
    /// Splits the column name on SplitChar and strips ReplaceString from the first part only; for
    /// example "100.00000 1002" gives ["10000000", "1002"].
    /// </summary>
    private String[] GetTypeAndTypeFromHeaderColumn(DataTable CashierSessionSummary, int IdxColumn, char SplitChar = ' ', String ReplaceString = ".")
    {
      String[] _result;

      _result = new String[] { };
      _result = CashierSessionSummary.Columns[IdxColumn].ColumnName.Split(SplitChar);
      // We remove the character of decimals: "." (thousand)
      _result[0] = _result[0].Replace(ReplaceString, "");

      return _result;
    } // GetTypeAndTypeFromHeaderColumn


    /// <summary>
    /// Fill the cells in the HTML table
    /// </summary>
    /// <param name="CashierSessionSumary">Datatable wich contains the data</param>
    /// <param name="IdxRow">Index of the datatable row</param>
    /// <param name="IdxItemArray">Index of the item of the data table row</param>
    /// <returns></returns>
    private String FillSummaryColumns(DataTable CashierSessionSumary, Int32 IdxRow, Int32 IdxItemArray)
    {
      String _result_str;
      String[] _header_splitted;
      bool _is_chips;

      _result_str = string.Empty;
      _header_splitted = new String[] { };
      _is_chips = false;

      // Search header for chips information
      // Example: 100.00000 1002 in this example 1002 is a chips segregation type; X01 has no type
      _header_splitted = GetTypeAndTypeFromHeaderColumn(CashierSessionSumary, IdxItemArray, ' ', ".");
      // The Length check keeps single-part names such as "X01" out of the integer parse and treats
      // them as non-chip columns.
      _is_chips = _header_splitted.Length > 1 && (Convert.ToInt32(_header_splitted[1]) == 1003);

      // DBNull.Value.ToString() returns an empty string, so null cells also take this branch and
      // print as zero.
      if (CashierSessionSumary.Rows[IdxRow].ItemArray[IdxItemArray].ToString() == string.Empty)
      {
        if (_is_chips)
        {
          _result_str += this.GetHtmlStringWithValue("0");
        }
        else
        {
          _result_str += this.GetHtmlStringWithValue(Currency.Format(0, ""));
        }
      }
      else
      {
        if (_is_chips)
        {
          _result_str += this.GetHtmlStringWithValue(Convert.ToInt32(CashierSessionSumary.Rows[IdxRow].ItemArray[IdxItemArray]).ToString());
        }
        else
        {
          // The cell is unboxed directly, so this line only works when the stored value is a
          // Decimal; any other numeric type throws InvalidCastException.
          _result_str += this.GetHtmlStringWithValue(Currency.Format((Decimal)CashierSessionSumary.Rows[IdxRow].ItemArray[IdxItemArray], ""));
        }
      }

      return _result_str;
    } // FillSummaryColumns
    #endregion
    #region Public Class

    /// <summary>
    /// Holds display options for the overview voucher; BackColor defaults to Color.Transparent and
    /// is only used to build the body style.
    /// </summary>
    public class ParametersGamingTableSessionOverview
    {
      public Color BackColor;

      public ParametersGamingTableSessionOverview()
      {
        BackColor = Color.Transparent;
      }  // ParametersGamingTableSessionOverview

    } // ParametersGamingTableSessionOverview

    #endregion
  } // VoucherGamingTableSessionOverview
} // WELVOLIA.Common
