/*
 * Renders a gaming table session summary as an HTML voucher, filling labels, the opening date, a
 * background style and a table with one column per currency or chip type. The constructor sets the
 * fixed labels and style first, then LoadVoucherData reads GamingTable.CashierSessionSummary. In
 * that table, column 0 is skipped and each later column name is split into an ISO code and a type
 * number to build its header. Rows 0, 1 and 2 supply the initial amount, fill-in and withdrawal
 * lines, while the drop line comes from CashierSessionDrop.
 */
namespace WELVOLIA.Common //Do not change namespace !!!
{
    using System;
    using System.Data;
    using System.Drawing;

    public class VoucherGamingTableSessionOverview : Voucher //Do not change class declaration
    {
        public VoucherGamingTableSessionOverview(GamingTable GamingTable, PrintMode Mode, ParametersGamingTableSessionOverview ParametersOverview)
            : base(Mode)
        {
            LoadVoucher("VoucherGamingTableSessionInfo");

            LoadVoucherResources(GamingTable, ParametersOverview);

            LoadVoucherData(GamingTable);
        }

        /// <summary>
        /// Load Resources
        /// </summary>
        private void LoadVoucherResources(GamingTable GamingTable, ParametersGamingTableSessionOverview ParametersOverview)
        {
            String _str_translate;

            _str_translate = Resource.String("STR_GAMING_TABLE_REPORT_INITIAL_AMOUNT");
            AddString("STR_INITIAL_AMOUNT", _str_translate);

            _str_translate = Resource.String("STR_UC_BANK_BTN_GAMING_TABLE_DEPOSIT");
            AddString("STR_TOTAL_FILL_IN", _str_translate);

            _str_translate = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CHIPS_CASH_OUT");
            AddString("STR_TOTAL_WITHDRAW", _str_translate);

            _str_translate = Resource.String("STR_GAMING_TABLE_REPORT_DROP");
            AddString("STR_TOTAL_DROP", _str_translate);

            _str_translate = GamingTable.GamingTableName;
            AddString("SESSION_NAME", _str_translate);//Nombre de la mesa de juego

            _str_translate = GamingTable.CashierSessionOpening.ToString("dd/MMM/yyyy HH:mm");
            AddString("SESSION_DATE_OPEN", _str_translate);//fecha y hora de apertura

            // ColorTranslator.ToHtml turns the back color into an HTML color string, which is
            // placed in a BODY rule for the template's @VOUCHER_STYLE parameter.
            SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'" + System.Drawing.ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");
        }

        /// <summary>
        /// Wraps a value in one left-aligned table cell; the value is inserted as-is, so callers
        /// pass already formatted text.
        /// </summary>
        private String GetHtmlStringWithValue(String Value)
        {
            String _html_string;

            _html_string = String.Empty;

            _html_string = "<td class=\"left\">" + Value + "</td>";

            return _html_string;
        }

        public void LoadVoucherData(GamingTable GamingTable)
        {
            String _str_html;
            Int32 _idx_column;
            String[] _type_and_type;
            String _chip_type_description;
            Int32 _number_of_columns;
            Int32 _number_of_rows;

            _str_html = String.Empty;

            // Column 0 is not a value column; every loop below adds 1 to its index, so a 4-column
            // table yields 3 cells per line, taken from columns 1 to 3.
            _number_of_columns = (GamingTable.CashierSessionSummary.Columns.Count - 1);
            _number_of_rows = GamingTable.CashierSessionSummary.Rows.Count;

            //Fill the column's headers.
            for (_idx_column = 0; _idx_column < _number_of_columns; _idx_column++)
            {
                // The X01 column gets a fixed resource label and is never split into code and
                // type.
                if (GamingTable.CashierSessionSummary.Columns[_idx_column + 1].ColumnName == "X01")
                {
                    _str_html = _str_html + GetHtmlStringWithValue(Resource.String("STR_CURRENCY_TYPE_0_ISO_X01"));
                }
                else
                {
                    _type_and_type = new String[0];
                    // This yields the ISO code in [0] and the type number in [1], so converting
                    // [1] needs a column name with a space-separated second part.
                    GetTypeAndTypeFromHeaderColumn(GamingTable.CashierSessionSummary, (_idx_column + 1), out _type_and_type);
                    _chip_type_description = FeatureChips.GetChipTypeDescription((CurrencyExchangeType)Convert.ToInt32(_type_and_type[1]), _type_and_type[0]);
                    //Assigning chip drop correct resource: special case
                    if (String.IsNullOrEmpty(_chip_type_description))
                    {
                        _chip_type_description = Resource.String("STR_REFUND_CASH") + " (" + _type_and_type[0] + ")";
                    }
                    _str_html = _str_html + GetHtmlStringWithValue(_chip_type_description);
                }
            }

            SetParameterValue("@STR_HEADERS_ISO_CODE", _str_html);

            _str_html = String.Empty;

            //Empty fill's row in column
            for (_idx_column = 0; _idx_column < _number_of_columns; _idx_column++)
            {
                // One empty cell per value column keeps the fill-in heading row aligned with the
                // header row.
                _str_html = _str_html + GetHtmlStringWithValue(String.Empty);
            }

            SetParameterValue("@STR_ROWS_FILL_IN", _str_html);

            //Fill rows in columns(values)
            _str_html = String.Empty;
            // Rows are read by fixed position, and _number_of_rows counts how many remain after
            // each one is used. For example, with 2 rows the withdrawal line is not read from the
            // table.
            if (_number_of_rows != 0)
            {
                for (_idx_column = 0; _idx_column < _number_of_columns; _idx_column++)
                {
                    _str_html = _str_html + FillSummaryColumns(GamingTable.CashierSessionSummary, 0, (_idx_column + 1));
                }

                SetParameterValue("@STR_VALUE_INITIAL_FILL_IN", _str_html);
                _str_html = String.Empty;

                _number_of_rows = _number_of_rows - 1;
            }
            else
            {
                // With no row available, the line gets a single formatted zero cell rather than
                // one per column.
                SetParameterValue("@STR_VALUE_INITIAL_FILL_IN", GetHtmlStringWithValue(Currency.Format(0, "")));
            }


            if (_number_of_rows != 0)
            {

                for (_idx_column = 0; _idx_column < _number_of_columns; _idx_column++)
                {
                    _str_html = _str_html + FillSummaryColumns(GamingTable.CashierSessionSummary, 1, (_idx_column + 1));
                }

                SetParameterValue("@STR_VALUE_TOTAL_FILL_IN", _str_html);
                _str_html = String.Empty;

                _number_of_rows = _number_of_rows - 1;
            }
            else
            {
                SetParameterValue("@STR_VALUE_TOTAL_FILL_IN", GetHtmlStringWithValue(Currency.Format(0, "")));
            }

            if (_number_of_rows != 0)
            {
                for (_idx_column = 0; _idx_column < _number_of_columns; _idx_column++)
                {
                    _str_html = _str_html + FillSummaryColumns(GamingTable.CashierSessionSummary, 2, (_idx_column + 1));
                }

                SetParameterValue("@STR_VALUE_TOTAL_WITHDRAW", _str_html);
                _str_html = String.Empty;

                _number_of_rows = _number_of_rows - 1;
            }
            else
            {
                SetParameterValue("@STR_VALUE_TOTAL_WITHDRAW", GetHtmlStringWithValue(Currency.Format(0, "")));
            }

            SetParameterValue("@STR_VALUE_TOTAL_DROP", GetHtmlStringWithValue(Currency.Format(GamingTable.CashierSessionDrop, "")));
        }

        /// <summary>
        /// Splits a column name on SplitChar and strips ReplaceString from the first part only, so
        /// "USD. 1001" gives ["USD", "1001"].
        /// </summary>
        private void GetTypeAndTypeFromHeaderColumn(DataTable CashierSessionSummary, Int32 IdxColumn, out String[] Type, Char SplitChar = ' ', String ReplaceString = ".")
        {
            String[] _type;

            _type = new String[0];

            _type = CashierSessionSummary.Columns[IdxColumn].ColumnName.Split(new Char[] { SplitChar });

            _type[0] = _type[0].Replace(ReplaceString, "");

            Type = _type;
        }

        /// <summary>
        /// Builds one cell for the given row and column, choosing integer or currency formatting
        /// from the type number in the column name.
        /// </summary>
        private String FillSummaryColumns(DataTable CashierSessionSumary, Int32 IdxRow, Int32 IdxItemArray)
        {
            String _html_column;
            String[] _column_currency_iso_type;
            Boolean _is_type_star;

            _html_column = String.Empty;

            _column_currency_iso_type = new string[0];
            _is_type_star = false;

            GetTypeAndTypeFromHeaderColumn(CashierSessionSumary, IdxItemArray, out _column_currency_iso_type);

            // Type 1003 values are shown as whole numbers without currency formatting; the length
            // check short-circuits before a missing second part is converted.
            _is_type_star = _column_currency_iso_type.Length > 1 && Convert.ToInt32(_column_currency_iso_type[1]) == 1003;

            // An empty value, as from DBNull, still produces a cell ("0" for type 1003, otherwise
            // a formatted zero), so every column keeps its place in the line.
            if (CashierSessionSumary.Rows[IdxRow].ItemArray[IdxItemArray].ToString() == String.Empty)
            {
                if (_is_type_star)
                {
                    _html_column = _html_column + GetHtmlStringWithValue("0");
                }
                else
                {
                    _html_column = _html_column + GetHtmlStringWithValue(Currency.Format(0, ""));
                }
            }
            else
            {
                if (_is_type_star)
                {
                    _html_column = _html_column + GetHtmlStringWithValue(Convert.ToInt32(CashierSessionSumary.Rows[IdxRow].ItemArray[IdxItemArray]).ToString());
                }
                else
                {
                    // The direct cast needs the cell to hold a boxed Decimal; any other numeric
                    // type throws InvalidCastException.
                    _html_column = _html_column + GetHtmlStringWithValue(Currency.Format((Decimal)CashierSessionSumary.Rows[IdxRow].ItemArray[IdxItemArray], ""));
                }
            }


            return _html_column;
        }


        /// <summary>
        /// Options passed to the constructor; only BackColor is read, and it defaults to
        /// Transparent.
        /// </summary>
        public class ParametersGamingTableSessionOverview
        {
            public Color BackColor;

            public ParametersGamingTableSessionOverview()
            {
                BackColor = Color.Transparent;
            }
        }
    }
}
