/*
 * Loads the currency and chip denomination grid that a cage operation displays, and fills it from
 * the stored details of a cage movement. InitCurrencyData builds the grid in TableCurrencies, or
 * in m_table_theoric_values, from a UNION of cage currencies and chip sets. It filters the rows by
 * ShowDenominations mode, operation type and TITO mode, then zeroes every count and total column.
 * ReadMovementDetail and GetCloseCageDetail call InitCurrencyData first, so the grid exists before
 * movement rows are applied to it or before the cashier-side figures are loaded.
 * GetCurrencyDescription supplies labels for negative denomination codes, and
 * AddExpectedColumnInCurrencies adds a computed EXPECTED_COLUMN. The partial-collection and CountR
 * checks set fields that the rest of the class reads. All queries run through GetTableUsingSQL,
 * which returns null instead of throwing.
 */
namespace WELVOLIA.Common
{

    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Collections.Generic;
    using System.Linq;
    using Bralavia.CashierTerminal.Application.Controllers;
    using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
    using Bralavia.Constants.Legacy.Cages;
    using Bralavia.Database;
    using Bralavia.Enums;
    using Bralavia.Logger;
    using Bralavia.CommonExtended;

    public partial class Cage_gui
    {
        /// <summary>
        /// Read Cage Movement From CageMovementDetails table
        /// </summary>
        /// <param name="Trx">SQL Transaction</param>
        /// <returns>Procedure Result</returns>
        private Boolean ReadMovementDetail(SqlTransaction Trx)
        {
            StringBuilder _sql_txt;
            DataTable _detail_table;
            Boolean _add_gains_loses;
            Boolean _is_ok;
            DataView view;
            _is_ok = true;

            _sql_txt = new StringBuilder();
            _add_gains_loses = false;
            // The currency grid is rebuilt before the movement rows are read, because
            // SetRowMoneyValue below applies each detail row against TableCurrencies.
            this.InitCurrencyData(Trx);

            _sql_txt.AppendLine("SELECT    CMD_ISO_CODE           AS ISO_CODE");
            _sql_txt.AppendLine("        , CMD_DENOMINATION       AS DENOMINATION");
            _sql_txt.AppendLine("        , CMD_QUANTITY           AS QUANTITY");
            // Rows with a zero or negative quantity get TYPE 99, so the ORDER BY places them after
            // the real currency types of the same ISO code. The raw type is also returned as
            // CMD_CAGE_CURRENCY_TYPE.
            _sql_txt.AppendLine("        , CASE WHEN CMD_QUANTITY > 0 THEN ISNULL(CMD_CAGE_CURRENCY_TYPE,0) ELSE 99 END AS TYPE");
            _sql_txt.AppendLine("        , CMD_CHIP_ID ");
            _sql_txt.AppendLine("        , ISNULL(CMD_CAGE_CURRENCY_TYPE,0) AS CMD_CAGE_CURRENCY_TYPE ");
            _sql_txt.AppendLine("  FROM    CAGE_MOVEMENT_DETAILS");
            // MovementID is concatenated into the SQL text rather than passed as a parameter, so
            // it must hold a numeric value when this method is called.
            _sql_txt.AppendLine(" WHERE    CMD_MOVEMENT_ID = " + this.MovementID);
            _sql_txt.AppendLine(" ORDER BY  CMD_ISO_CODE, TYPE ASC, CMD_DENOMINATION DESC");

            try
            {
                _detail_table = GetTableUsingSQL(_sql_txt.ToString(), Trx);

                if (_detail_table == null)
                {
                    _is_ok = false;
                }
                else
                {
                    // Clone copies only the schema. Each row goes through SetRowMoneyValue, which
                    // can replace it through the ref argument and can set the gains/losses flag,
                    // and is then imported into the clone.
                    DataTable view_details = _detail_table.Clone();
                    foreach (DataRow _detail_row in _detail_table.Rows)
                    {
                        DataRow _row = _detail_row;
                        this.SetRowMoneyValue(ref _row, ref _add_gains_loses);
                        view_details.ImportRow(_row);
                    }
                    _detail_table = view_details;

                    if (_add_gains_loses)
                    {
                        // When any row raised the flag, TableCurrencies is re-sorted by ISO code,
                        // TYPE and descending denomination through its DefaultView. ToTable builds
                        // a new table, so the expected-value expression is set again on that table
                        // afterwards.
                        view = TableCurrencies.DefaultView;
                        view.Sort = "ISO_CODE, TYPE ASC, DENOMINATION DESC";
                        TableCurrencies = view.ToTable();
                        this.AddExpectedColumnInCurrencies();
                    }
                }

                // These operation types, and the FromCashier/FromCasino movements that are neither
                // OK nor Sent, also load the cashier-side figures. When one of these branches
                // runs, its result replaces _is_ok as the return value.
                if (this.OperationType == CageOperationType.CashierCashing ||
                    this.OperationType == CageOperationType.CashierClosing ||
                    this.OperationType == CageOperationType.CloseCashier ||
                    this.OperationType == CageOperationType.CloseWithdrawal ||
                    this.OperationType == CageOperationType.GamingTableDropbox ||
                    this.OperationType == CageOperationType.GamingTableDropboxWithExpected ||
                    this.OperationType == CageOperationType.CashierTipsDeposit ||
                    this.OperationType == CageOperationType.GamingTableTipsDeposit ||
                    this.OperationType == CageOperationType.GamingTableTaxDeposit ||
                    (this.OperationType == CageOperationType.FromCashier && this.m_status != CageStatus.OK && this.m_status != CageStatus.Sent)||
                    (this.OperationType == CageOperationType.FromCasino && this.m_status != CageStatus.OK && this.m_status != CageStatus.Sent))
                {
                    _is_ok = this.GetCashierCashing(Trx);
                }
                else if (this.OperationType == CageOperationType.RequestOperationWithUser && this.m_status != CageStatus.OK && this.m_status != CageStatus.Sent)
                {
                    // Only a RequestOperationWithUser movement that is still neither OK nor Sent
                    // loads the request figures. Any other operation returns the result of the
                    // detail read alone.
                    _is_ok = this.GetRequestCashing(Trx);
                }
            }
            catch (Exception _ex)
            {
                // Any exception, including one thrown inside SetRowMoneyValue or the cashing
                // loaders, is logged and reported as false, not rethrown.
                Log.Exception(_ex);
                return false;
            }

            return _is_ok;
        }

        /// <summary>
        /// Does nothing when TableCurrencies is null. If the decimal EXPECTED_COLUMN is missing it
        /// is added, and in every case its expression is set again. The expression refers to
        /// QUANTITY, DENOMINATION, TOTAL and TOTAL_DIFFERENCE, so those columns must already exist,
        /// as InitCurrencyData creates them.
        /// </summary>
        public void AddExpectedColumnInCurrencies()
        {

            if (this.TableCurrencies != null && !this.TableCurrencies.Columns.Contains("EXPECTED_COLUMN"))
            {

                DataColumn m_expected_column = new DataColumn();
                m_expected_column.DataType = typeof(System.Decimal);
                m_expected_column.ColumnName = "EXPECTED_COLUMN";
                this.TableCurrencies.Columns.Add(m_expected_column);
            }
            if (this.TableCurrencies != null && this.TableCurrencies.Columns.Contains("EXPECTED_COLUMN"))
            {
                // EXPECTED_COLUMN is 0 when QUANTITY is null. It is also 0 for a -100 or -50 row
                // whose quantity and total are 0 but whose TOTAL_DIFFERENCE is not. Otherwise it
                // mirrors TOTAL. Example: DENOMINATION -100, QUANTITY 0, TOTAL 0 and
                // TOTAL_DIFFERENCE 25 give 0, while DENOMINATION 20, QUANTITY 3 and TOTAL 60 give
                // 60.
                this.TableCurrencies.Columns[DT_COLUMN_CURRENCY.EXPECTED_COLUMN.ToString()].Expression = "IIF(QUANTITY Is NULL Or (DENOMINATION = " + (-100).ToString() + " And QUANTITY = 0 And TOTAL = 0 And TOTAL_DIFFERENCE <> 0) Or (DENOMINATION = " + (-50).ToString() + " And QUANTITY = 0 And TOTAL = 0 And TOTAL_DIFFERENCE <> 0), 0, TOTAL)";

            }

        }

        /// <summary>
        /// Returns a display label for a negative denomination code passed in typeDecimal, and
        /// returns an empty string when nothing is found. Fixed codes map to resource strings. Any
        /// other code is negated and looked up as a currency exchange type for the ISO code, first
        /// through CurrencyExchange and then directly in CURRENCY_EXCHANGE.
        /// </summary>
        public string GetCurrencyDescription(String ISOCode, Decimal typeDecimal, CageCurrencyType currencyType = CageCurrencyType.Bill)
        {
            String _description;
            int _type;
            ShowDenominationsMode _show_denominations_mode;

            // Convert.ToInt32 rounds the decimal to the nearest integer, with ties going to the
            // even value, so codes are compared as whole numbers.
            _type = Convert.ToInt32(typeDecimal);

            //Force ShowDenominationsMode = 1 when the Operation is Stackers Collection or Provision
            if (this.OperationType == CageOperationType.FromCageStock)
            {
                _show_denominations_mode = ShowDenominationsMode.CoinsOnly;
            }
            else
            {
                // The mode comes from the Cage.ShowDenominations general parameter and falls back
                // to 1 when it is unset. FromCageStock ignores the parameter and always uses
                // CoinsOnly, in the same way as InitCurrencyData.
                _show_denominations_mode = (ShowDenominationsMode)GeneralParam.GetInt32("Cage", "ShowDenominations", 1);
            }

            _description = String.Empty;

            if (_type == -100)
            {
                if (_show_denominations_mode == ShowDenominationsMode.AmountsOnly)
                {
                    _description = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_AMOUNTS");
                }
                else
                {
                    _description = Resource.String("STR_CAGE_COINS");
                }

                // The chips test runs after the mode-based label, so when it passes it overrides
                // the amounts or coins text with the tips string.
                if (FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_type))
                {
                    _description = Resource.String("STR_CAGE_TIPS");
                }
            }
            else if (_type == -200)
            {
                _description = Resource.String("STR_VOUCHER_TITO_TICKETS_TITLE");
            }
            else if (_type == -50 && currencyType == CageCurrencyType.ChipsSaleTotal)
            {
                // For -50 the label depends on currencyType. Only ChipsSaleTotal and Bill are
                // matched here, and any other currency type falls through to the exchange lookup
                // with type 50.
                _description = Resource.String("STR_SUBTOTALS_COINS");
            }
            else if (_type == -50 && currencyType == CageCurrencyType.Bill)
            {
                _description = Resource.String("STR_CAGE_COINS");
            }
            else
            {
                //Get Description from Currency Exchange
                _description = Bralavia.CommonExtended.CurrencyExchange.GetDescription((CurrencyExchangeType)(_type * -1), ISOCode);

                // The direct query runs only when CurrencyExchange returned null or empty. It
                // opens its own DB_TRX rather than using a caller's transaction, and it matches
                // CE_TYPE against the negated code, so a code of -2 looks up type 2.
                if (string.IsNullOrEmpty(_description))
                {
                    StringBuilder _sb;

                    try
                    {
                        _sb = new StringBuilder();
                        _sb.AppendLine("SELECT    ISNULL(CE_DESCRIPTION,'') AS CE_DESCRIPTION ");
                        _sb.AppendLine("  FROM    CURRENCY_EXCHANGE ");
                        _sb.AppendLine(" WHERE    CE_CURRENCY_ISO_CODE = @pISOCode ");
                        _sb.AppendLine("   AND    CE_TYPE = @pType");

                        // Both the ISO code and the type are bound as parameters. When no row
                        // matches, the description is set to empty.
                        using (DB_TRX _db_trx = new DB_TRX())
                        {
                            using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
                            {
                                _cmd.Parameters.Add("@pISOCode", SqlDbType.NVarChar).Value = ISOCode;
                                _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = _type * -1;
                                using (SqlDataReader _reader = _db_trx.ExecuteReader(_cmd))
                                {
                                    if (_reader.Read())
                                    {
                                        _description = _reader.GetString(0);
                                    }
                                    else
                                    {
                                        _description = String.Empty;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any database failure is swallowed here without logging, and the caller
                        // receives an empty label.
                        _description = String.Empty;
                    }
                }
            }

            return _description;
        }

        /// <summary>
        /// Builds the currency grid. It UNIONs visible cage currency rows with chip rows, narrows
        /// both by the options below, and drops the sort column N. It then adds the count and total
        /// columns, sets labels, and zeroes the figures. Usem_table_currencies picks
        /// TableCurrencies or m_table_theoric_values as the target. An empty IsoCode loads every
        /// currency. IsNew leaves QUANTITY null instead of 0.
        /// </summary>
        public void InitCurrencyData(SqlTransaction Trx,  Boolean IsNew = false, Boolean Usem_table_currencies = true, String IsoCode = "", bool FromCageStock = false)
        {
            // m_national_currency is refreshed on every call, and it feeds the N ordering for both
            // halves of the UNION.
            m_national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
            StringBuilder _sql_txt_cage_currencies = new StringBuilder();
            StringBuilder _sql_txt_chips = new StringBuilder();
            DataTable _currency_table = new DataTable();
            ShowDenominationsMode _show_denominations;
            String _arg_denominations = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_AMOUNTS");
            
            //Force ShowDenominations = 1 when the Operation is Stackers Collection or Provision
            if (OperationType == CageOperationType.FromCageStock)
            {
                _show_denominations = ShowDenominationsMode.CoinsOnly;
            }
            else
            {
                _show_denominations = (ShowDenominationsMode)GeneralParam.GetInt32("Cage", "ShowDenominations", 1);
            }

            _sql_txt_cage_currencies.AppendLine("    Select   CGC_ISO_CODE As ISO_CODE");
            _sql_txt_cage_currencies.AppendLine("           , CGC_DENOMINATION As DENOMINATION");
            // Negative cage denominations are the special codes used throughout this file and get
            // TYPE 99. Non-negative ones keep their cage currency type, or 0 when it is null.
            _sql_txt_cage_currencies.AppendLine("           , Case When CGC_DENOMINATION >= 0 Then ISNULL(CGC_CAGE_CURRENCY_TYPE,0) Else 99 End As TYPE "); // 99: Other
            _sql_txt_cage_currencies.AppendLine("           , '' AS COLOR ");
            _sql_txt_cage_currencies.AppendLine("           , '' AS CHIP_SET_NAME ");
            _sql_txt_cage_currencies.AppendLine("           , '' AS NAME ");
            _sql_txt_cage_currencies.AppendLine("           , '' AS DRAWING ");
            _sql_txt_cage_currencies.AppendLine("           , '' AS CHIP_ID ");
            _sql_txt_cage_currencies.AppendLine("           , '' AS CHIP_SET_ID ");
            // N orders currencies by their configured CE_CURRENCY_ORDER. When no order is
            // configured, the national currency sorts first (0) and other currencies sort last
            // (99999999). Example: MXN as national currency with no configured order gets 0, ahead
            // of an unordered foreign code at 99999999.
            _sql_txt_cage_currencies.AppendLine("           , ISNULL(CE_CURRENCY_ORDER, CASE WHEN CGC_ISO_CODE = @pNationalCurrency THEN 0 ELSE 99999999 END) AS N ");
            _sql_txt_cage_currencies.AppendLine("      FROM   CAGE_CURRENCIES ");
            // The cage half returns empty strings for the chip-only columns so that its column
            // list lines up with the chip half of the UNION.
            _sql_txt_cage_currencies.AppendLine(" LEFT JOIN  CURRENCY_EXCHANGE ON CE_CURRENCY_ISO_CODE = CGC_ISO_CODE AND CE_TYPE = 0");
            _sql_txt_cage_currencies.AppendLine("     WHERE  CGC_CAGE_VISIBLE = 1");

            _sql_txt_chips.AppendLine("    SELECT   CHS_ISO_CODE AS ISO_CODE ");
            _sql_txt_chips.AppendLine("           , CH_DENOMINATION AS DENOMINATION ");
            _sql_txt_chips.AppendLine("           , ISNULL(CHS_CHIP_TYPE,0)  AS TYPE ");
            _sql_txt_chips.AppendLine("           , ISNULL(CH_COLOR, 0) AS COLOR ");
            _sql_txt_chips.AppendLine("           , ISNULL(CHS_NAME, '') AS CHIP_SET_NAME ");
            _sql_txt_chips.AppendLine("           , ISNULL(CH_NAME, '') AS NAME ");
            _sql_txt_chips.AppendLine("           , ISNULL(CH_DRAWING, '') AS DRAWING ");
            _sql_txt_chips.AppendLine("           , CH_CHIP_ID AS CHIP_ID ");
            _sql_txt_chips.AppendLine("           , ISNULL(CHS_CHIP_SET_ID, 0) AS CHIP_SET_ID ");
            _sql_txt_chips.AppendLine("           , ISNULL(CE_CURRENCY_ORDER, CASE WHEN CHS_ISO_CODE = @pNationalCurrency THEN 0 ELSE 99999999 END) AS N ");
            _sql_txt_chips.AppendLine("      FROM   CHIPS_SETS ");
            _sql_txt_chips.AppendLine("      LEFT   JOIN CHIPS_SETS_CHIPS ON CSC_SET_ID = CHS_CHIP_SET_ID");
            _sql_txt_chips.AppendLine("      LEFT   JOIN CHIPS ON CH_CHIP_ID = CSC_CHIP_ID");
            _sql_txt_chips.AppendLine("                       AND CH_ISO_CODE = CHS_ISO_CODE ");
            _sql_txt_chips.AppendLine("                       AND CH_CHIP_TYPE = CHS_CHIP_TYPE ");
            _sql_txt_chips.AppendLine(" LEFT JOIN   CURRENCY_EXCHANGE ON CE_CURRENCY_ISO_CODE = CHS_ISO_CODE AND CE_TYPE = 0 ");
            _sql_txt_chips.AppendLine("     WHERE   1 = 1 ");

            // The same @pIsoCode filter is applied to both halves. The parameter is always
            // supplied, even when IsoCode is empty.
            if (!string.IsNullOrEmpty(IsoCode))
            {
                _sql_txt_cage_currencies.AppendLine("  AND   CGC_ISO_CODE = @pIsoCode");
                _sql_txt_chips.AppendLine("  AND   CHS_ISO_CODE = @pIsoCode");
            }

            // Outside TITO mode the -200 rows are excluded. GetCurrencyDescription labels -200
            // with the TITO tickets title.
            if (!WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
                _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION <> " + (-200).ToString());
            }

            // FromCageStock excludes the -1, -2, -9 and -6 codes and skips every ShowDenominations
            // filter below, because its mode is forced to CoinsOnly.
            if (OperationType == CageOperationType.FromCageStock)
            {
                _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION <> " + (-1).ToString());
                _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION <> " + (-2).ToString());
                _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION <> " + (-9).ToString());
                _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION <> " + (-6).ToString());
            }
            else
            {

                // In AmountsOnly mode only the -100, -1, -9, -2 and -6 cage codes stay. A Close
                // operation additionally admits -200 for the configured currency.
                if (_show_denominations == ShowDenominationsMode.AmountsOnly)
                {
                    if (OperationType == CageOperationType.Close)
                    {
                        _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION IN (" +
                                                                    (-100).ToString() + "," +
                                                                    (-1).ToString() + "," +
                                                                    (-9).ToString() + "," +
                                                                    (-2).ToString() + "," +
                                                                    (-6).ToString() +
                                                                     ")");
                        // SQL evaluates AND before OR, so this OR clause is an alternative to the
                        // whole preceding WHERE chain. A -200 row for @pCurrencyISOCode is
                        // returned whatever the earlier conditions were.
                        _sql_txt_cage_currencies.AppendLine("  OR CGC_DENOMINATION = " + (-200).ToString() + " AND CGC_ISO_CODE = @pCurrencyISOCode");
                    }
                    else
                    {
                        _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION IN (" +
                                                                (-100).ToString() + "," +
                                                                (-1).ToString() + "," +
                                                                (-9).ToString() + "," +
                                                                (-2).ToString() + "," +
                                                                (-6).ToString() +
                                                                 ")");
                    }

                    // In AmountsOnly mode each ISO code and chip type keeps a single chip. That
                    // chip is the lowest chip id among those with the smallest denomination of at
                    // least 1, or of any denomination for X02, within allowed sets. Example:
                    // allowed chips of 5, 1 and 1 with ids 7 and 4 for the 1s keep only id 4.
                    _sql_txt_chips.AppendLine("   AND ( CH_CHIP_ID IN (           ");
                    _sql_txt_chips.AppendLine("         SELECT MIN(B.CH_CHIP_ID) ");
                    _sql_txt_chips.AppendLine("         FROM CHIPS AS B  ");
                    _sql_txt_chips.AppendLine("         INNER JOIN CHIPS_SETS_CHIPS AS J ON B.CH_CHIP_ID= J.CSC_CHIP_ID ");
                    _sql_txt_chips.AppendLine("         INNER JOIN ( SELECT MIN(C.CH_DENOMINATION) AS DENOMINATION, C.CH_ISO_CODE, C.CH_CHIP_TYPE ");
                    _sql_txt_chips.AppendLine("                 FROM CHIPS AS C  ");
                    _sql_txt_chips.AppendLine("                 INNER JOIN CHIPS_SETS_CHIPS AS D ON C.CH_CHIP_ID= D.CSC_CHIP_ID ");
                    _sql_txt_chips.AppendLine("                 INNER JOIN CHIPS_SETS AS E ON E.CHS_CHIP_SET_ID = D.CSC_SET_ID ");
                    _sql_txt_chips.AppendLine("                 WHERE (C.CH_DENOMINATION >= 1 OR C.CH_ISO_CODE = 'X02') ");
                    _sql_txt_chips.AppendLine("                 AND E.CHS_ALLOWED = 1  ");
                    _sql_txt_chips.AppendLine("                 GROUP BY C.CH_ISO_CODE, C.CH_CHIP_TYPE ");
                    _sql_txt_chips.AppendLine("                 ) AS H ON H.CH_ISO_CODE = B.CH_ISO_CODE AND H.CH_CHIP_TYPE = B.CH_CHIP_TYPE AND H.DENOMINATION = B.CH_DENOMINATION ");
                    _sql_txt_chips.AppendLine("         GROUP BY B.CH_ISO_CODE, B.CH_CHIP_TYPE, B.CH_DENOMINATION ");
                    _sql_txt_chips.AppendLine("          ) )");

                }
                else   // ShowDenominations = 1 or 2
                {
                    // In the other modes, every operation except Close keeps only allowed chip
                    // sets and allowed chips. Because the CH_ALLOWED test is on a LEFT JOIN
                    // column, sets without matching chips are dropped as well.
                    if (OperationType != CageOperationType.Close)
                    {
                        _sql_txt_chips.AppendLine("   AND   CHS_ALLOWED = 1 ");
                        _sql_txt_chips.AppendLine("   AND   CH_ALLOWED = 1 ");
                    }
                }

                // In CoinsAndDenominations mode, Close uses the same code list and -200
                // alternative as AmountsOnly. Any other operation keeps only the -100 cage row.
                if (_show_denominations == ShowDenominationsMode.CoinsAndDenominations)
                {
                    if (OperationType == CageOperationType.Close)
                    {
                        _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION IN (" +
                                                                (-100).ToString() + "," +
                                                                (-1).ToString() + "," +
                                                                (-9).ToString() + "," +
                                                                (-2).ToString() + "," +
                                                                (-6).ToString() +
                                                                 ")");
                        _sql_txt_cage_currencies.AppendLine("  OR CGC_DENOMINATION = " + (-200).ToString() + " AND CGC_ISO_CODE = @pCurrencyISOCode");
                    }
                    else
                    {
                        // Positive cage denominations are dropped by this filter. Chip rows come
                        // from the other half of the UNION and are not affected.
                        _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION = " + (-100).ToString());
                    }
                }

                // For CashierCashing and CloseCashier, in any mode except CoinsOnly, every
                // negative code of the configured currency except -7 is added back as an OR
                // alternative. This alternative also bypasses the earlier AND filters.
                if (_show_denominations != ShowDenominationsMode.CoinsOnly &&
                    (OperationType == CageOperationType.CashierCashing ||
                     OperationType == CageOperationType.CloseCashier))
                {
                    _sql_txt_cage_currencies.AppendLine("   OR ( CGC_ISO_CODE = @pCurrencyISOCode");
                    _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION < 0");
                    _sql_txt_cage_currencies.AppendLine("  AND   CGC_DENOMINATION <> " + (-7).ToString() + " )"); 
                }

            }

            // The ORDER BY is appended to the chip query, but it follows the UNION, so it sorts
            // the combined result. UNION also removes rows that are identical in both halves.
            _sql_txt_chips.AppendLine(" ORDER BY N ASC, ISO_CODE ASC, TYPE ASC, CHIP_SET_ID ASC, DENOMINATION DESC, CHIP_ID ASC");

            try
            {
                _sql_txt_cage_currencies.AppendLine(" UNION ");
                _sql_txt_cage_currencies.AppendLine(_sql_txt_chips.ToString());
                // @pCurrencyISOCode falls back to MXN when the RegionalOptions.CurrencyISOCode
                // parameter is unset. If GetTableUsingSQL returns null, the following Columns call
                // throws, and the catch below logs it and leaves both target tables unchanged.
                _currency_table = GetTableUsingSQL(_sql_txt_cage_currencies.ToString(), Trx,
                                                   new SqlParameter("@pNationalCurrency", SqlDbType.NVarChar) { Value = (Object)m_national_currency ?? DBNull.Value },
                                                   new SqlParameter("@pIsoCode", SqlDbType.NVarChar) { Value = (Object)IsoCode ?? DBNull.Value },
                                                   new SqlParameter("@pCurrencyISOCode", SqlDbType.NVarChar) { Value = (Object)GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "MXN") ?? DBNull.Value });

                //Clear columns N
                _currency_table.Columns.Remove("N");

                // Add needed table columns
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL.ToString(), typeof(String));
                // The DT_COLUMN_CURRENCY values are used as column positions, so the SELECT column
                // order, the removal of N and the order of these Add calls must stay aligned with
                // that enum.
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.QUANTITY.ToString(), typeof(Int32));
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.TOTAL.ToString(), typeof(Decimal));
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.TOTAL_WITH_SIMBOL.ToString(), typeof(String));
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.CASHIER_QUANTITY.ToString(), typeof(Int32));
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.CASHIER_TOTAL.ToString(), typeof(Decimal));
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.QUANTITY_DIFFERENCE.ToString(), typeof(String));
                _currency_table.Columns.Add(DT_COLUMN_CURRENCY.TOTAL_DIFFERENCE.ToString(), typeof(Decimal));

                // Every row starts with DENOMINATION_WITH_SIMBOL holding the raw denomination.
                // Each branch below replaces that value only for chip rows, for -100 rows, or for
                // other negative codes.
                foreach (DataRow _cs in _currency_table.Rows)
                {
                    // Denomination = Description.
                    _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION];
                    if (_show_denominations == ShowDenominationsMode.AmountsOnly)
                    {
                        // In AmountsOnly mode, a chip row's denomination is overwritten with 1, so
                        // the following test always selects the padded amounts label for chips.
                        if (FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_cs[2]))
                        {
                            _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] = 1;
                            if ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] == 1)
                            {
                                // Each padded amounts label gets one more leading space than the
                                // one before, through m_white_spaces, so successive labels differ
                                // in text. This method only increments that field and never resets
                                // it. Example: with a label of length 7 and m_white_spaces at 2,
                                // the label becomes 9 characters long.
                                _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = _arg_denominations.PadLeft(_arg_denominations.Length + m_white_spaces);
                                m_white_spaces++;
                            }
                            else if ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] < 0)
                            {
                                _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = GetCurrencyDescription((string)_cs[0], (decimal)_cs[1]);
                            }
                        }
                        else if ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] < 0)
                        {
                            // A non-chip -100 row gets the padded amounts label. Any other
                            // negative code is labelled by GetCurrencyDescription, using the row's
                            // ISO code and denomination.
                            if ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] == -100)
                            {
                                _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = _arg_denominations.PadLeft(_arg_denominations.Length + m_white_spaces);
                                m_white_spaces++;
                            }
                            else
                            {
                                _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = GetCurrencyDescription((string)_cs[0], (decimal)_cs[1]);
                            }
                        }
                    }
                    else if (_show_denominations == ShowDenominationsMode.CoinsAndDenominations)
                    {

                        // In CoinsAndDenominations mode, the DBNull checks guard the decimal
                        // casts. Chip rows from sets with no chips can carry a null denomination
                        // because of the LEFT JOINs.
                        if (!FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_cs[(int)DT_COLUMN_CURRENCY.CURRENCY_TYPE]) && (_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] != DBNull.Value) && ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] == -100))
                        {
                            _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = _arg_denominations.PadLeft(_arg_denominations.Length + m_white_spaces);
                            m_white_spaces++;
                        }
                        else if ((_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] != DBNull.Value) && ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] < 0))
                        {
                            _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = GetCurrencyDescription((string)_cs[0], (decimal)_cs[1]);
                        }
                    }
                    else if ((_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] != DBNull.Value) && ((decimal)_cs[(int)DT_COLUMN_CURRENCY.DENOMINATION] < 0))
                    {
                        _cs[(int)DT_COLUMN_CURRENCY.DENOMINATION_WITH_SIMBOL] = GetCurrencyDescription((string)_cs[0], (decimal)_cs[1]);
                    }

                    // When IsNew is set, QUANTITY stays DBNull, and the EXPECTED_COLUMN expression
                    // then evaluates to 0 for that row.
                    if (!IsNew)
                    {
                        _cs[(int)DT_COLUMN_CURRENCY.QUANTITY] = 0;
                    }
                    // All totals and differences start at 0. TOTAL_WITH_SIMBOL holds the plain
                    // text of that zero.
                    _cs[(int)DT_COLUMN_CURRENCY.TOTAL] = 0;
                    _cs[(int)DT_COLUMN_CURRENCY.TOTAL_WITH_SIMBOL] = _cs[(int)DT_COLUMN_CURRENCY.TOTAL].ToString();
                    _cs[(int)DT_COLUMN_CURRENCY.CASHIER_QUANTITY] = 0;
                    _cs[(int)DT_COLUMN_CURRENCY.CASHIER_TOTAL] = 0;
                    _cs[(int)DT_COLUMN_CURRENCY.QUANTITY_DIFFERENCE] = 0;
                    _cs[(int)DT_COLUMN_CURRENCY.TOTAL_DIFFERENCE] = 0;
                }
                // The grid is copied into either TableCurrencies or the theoric table.
                // AddExpectedColumnInCurrencies still acts only on TableCurrencies, whichever
                // target was filled.
                if (Usem_table_currencies)
                {
                    this.TableCurrencies = new DataTable();
                    this.TableCurrencies = _currency_table.Copy();
                    
                }
                else
                {
                    this.m_table_theoric_values = new DataTable();
                    this.m_table_theoric_values = _currency_table.Copy();
                }

                AddExpectedColumnInCurrencies();
            }
            catch (Exception Ex)
            {
               // Errors are logged but not returned. The caller cannot tell from this method
               // whether the grid was rebuilt.
               Log.Exception(Ex);
            }
        } // InitCurrencyData

        /// <summary>
        /// Get data Close Cage
        /// </summary>
        /// <param name="Trx"></param>
        /// <returns></returns>
        private Boolean GetCloseCageDetail(SqlTransaction Trx)
        {
            StringBuilder _sb_sql_txt;
            DataTable _closing_cage_datatable;
            Boolean _is_ok;

            try
            {
                _sb_sql_txt = new StringBuilder();
                _closing_cage_datatable = new DataTable();

                _is_ok = true;

                _sb_sql_txt.AppendLine("     SELECT   CGM_TYPE ");
                // X01 rows are reported under the national currency ISO code with TYPE 1001. Other
                // rows get TYPE 99 when their quantity is negative, and otherwise their currency
                // type, or 0 when it is null.
                _sb_sql_txt.AppendLine("            , CASE WHEN CMD_ISO_CODE = 'X01' THEN @pNationalCurrency ELSE CMD_ISO_CODE END AS CMD_ISO_CODE ");
                _sb_sql_txt.AppendLine("            , CMD_DENOMINATION ");
                _sb_sql_txt.AppendLine("            , CMD_QUANTITY ");
                _sb_sql_txt.AppendLine("            , CASE WHEN CMD_ISO_CODE = 'X01' THEN 1001 ELSE CASE WHEN CMD_QUANTITY >= 0 THEN ISNULL(CMD_CAGE_CURRENCY_TYPE,0) ELSE 99 END END AS TYPE ");
                _sb_sql_txt.AppendLine("            , ISNULL(CMD_CHIP_ID, 0) AS CMD_CHIP_ID ");
                _sb_sql_txt.AppendLine("            , ISNULL(CSC_SET_ID, 0) AS SET_ID ");
                _sb_sql_txt.AppendLine("       FROM   CAGE_MOVEMENTS ");
                _sb_sql_txt.AppendLine(" INNER JOIN   CAGE_MOVEMENT_DETAILS ON CGM_MOVEMENT_ID = CMD_MOVEMENT_ID  ");
                _sb_sql_txt.AppendLine("  LEFT JOIN   CHIPS_SETS_CHIPS ON CHIPS_SETS_CHIPS.CSC_CHIP_ID = CAGE_MOVEMENT_DETAILS.CMD_CHIP_ID ");
                // The current operation type, FromCageStockGUI and Take movements are all read.
                // The operation type is concatenated into the SQL as its integer value.
                _sb_sql_txt.AppendLine("      WHERE   CGM_TYPE IN(" + (Int32)this.OperationType + ", " + (Int32)CageOperationType.FromCageStockGUI + ", " + (Int32)CageOperationType.Take + ")  ");

                if (OperationType == CageOperationType.Close)
                {
                    // Because AND binds before OR, this yields (type filter AND this movement) OR
                    // (related to this movement AND this cage session). The session filter below
                    // therefore constrains only the related-movement branch.
                    _sb_sql_txt.AppendLine("        AND   CGM_MOVEMENT_ID = " + this.MovementID + " OR CGM_RELATED_MOVEMENT_ID = " + this.MovementID);
                }
                _sb_sql_txt.AppendLine("        AND   CGM_CAGE_SESSION_ID = " + m_cage_session_id);
                _sb_sql_txt.AppendLine("   ORDER BY   CGM_TYPE ");
                _sb_sql_txt.AppendLine("            , CASE WHEN CMD_ISO_CODE = 'X01' THEN @pNationalCurrency ELSE CMD_ISO_CODE END ");
                _sb_sql_txt.AppendLine("            , CASE WHEN CMD_ISO_CODE = 'X01' THEN 1001 ELSE CASE WHEN CMD_QUANTITY >= 0 THEN ISNULL(CMD_CAGE_CURRENCY_TYPE,0) ELSE 99 END END ");
                _sb_sql_txt.AppendLine("            , CMD_DENOMINATION  ASC ");
                

                // The query result is used only to test whether any rows exist. When rows exist,
                // the grid is rebuilt through InitCurrencyData on the same transaction.
                _closing_cage_datatable = GetTableUsingSQL(_sb_sql_txt.ToString(), Trx,
                                                           new SqlParameter("@pNationalCurrency", SqlDbType.NVarChar) { Value = (Object)CurrencyExchange.GetNationalCurrency() ?? DBNull.Value });                

                // A null table, meaning the query failed, and an empty one both make the method
                // return false, and in both cases the grid is left as it was.
                if (_closing_cage_datatable == null || _closing_cage_datatable.Rows.Count == 0)
                {
                    _is_ok = false;
                }
                else
                {
                    this.InitCurrencyData(Trx);
                }

                return _is_ok;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                return false;
            }
        } // GetCloseCageDetail

        /// <summary>
        /// Sets whether the movement is a partial collection: MovementID is lower than the last Cage movement
        /// of its Cashier Session or the Cashier Session is still open
        /// </summary>
        /// <returns>True when the query succeeded, False otherwise</returns>
        public Boolean GetPartialCollectionValue()
        {
            StringBuilder _sql_txt = new StringBuilder();
            CASHIER_SESSION_STATUS _cashier_session_status;
            Int64 _expected_movement_id;

            // The flag is cleared first, so a failed query or a session with no matching movements
            // leaves it false.
            m_is_fill_out_movement = false;

            // The query takes the highest movement id of the cashier session, skipping tips and
            // tax deposits, together with the session status. The GROUP BY status returns one row
            // per status, and only the first row is read.
            _sql_txt.AppendLine("      SELECT   MAX(CGM_MOVEMENT_ID) ");
            _sql_txt.AppendLine("             , CS_STATUS            ");
            _sql_txt.AppendLine("        FROM   CAGE_MOVEMENTS       ");
            _sql_txt.AppendLine("  INNER JOIN   CASHIER_SESSIONS     ");
            _sql_txt.AppendLine("          ON   CGM_CASHIER_SESSION_ID = CS_SESSION_ID      ");
            _sql_txt.AppendLine("       WHERE   CGM_CASHIER_SESSION_ID = @pCashierSessionId ");      
            _sql_txt.AppendLine("       AND   CGM_TYPE NOT IN(@pCageMovementTypeCashierTips, @pCageMovementTypeGamingTableTips, @pCageMovementTypeGamingTableTax) ");
            _sql_txt.AppendLine("    GROUP BY   CS_STATUS            ");


            try
            {
                // The query runs in its own DB_TRX rather than a caller's transaction, and the
                // command is bound to that transaction's connection.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = this.CashierSessionId;
                        _cmd.Parameters.Add("@pCageMovementTypeCashierTips", SqlDbType.Int).Value = CageOperationType.CashierTipsDeposit;
                        _cmd.Parameters.Add("@pCageMovementTypeGamingTableTips", SqlDbType.Int).Value = CageOperationType.GamingTableTipsDeposit;
                        _cmd.Parameters.Add("@pCageMovementTypeGamingTableTax", SqlDbType.Int).Value = CageOperationType.GamingTableTaxDeposit;
                        using (SqlDataReader _reader = _cmd.ExecuteReader())
                        {
                            if (_reader.Read())
                            {
                                _expected_movement_id = _reader.GetInt64(0);
                                _cashier_session_status = (CASHIER_SESSION_STATUS)_reader.GetInt32(1);

                                // The movement counts as a partial collection when a later
                                // movement exists in the session or the session is still open.
                                // Example: MovementID 40 with a latest id of 45 gives true.
                                // MovementID 45 with a latest id of 45 in a closed session gives
                                // false.
                                this.m_is_fill_out_movement = (this.MovementID < _expected_movement_id || _cashier_session_status == CASHIER_SESSION_STATUS.OPEN);
                            }  

                            // True is returned even when no row was read. True means only that the
                            // query ran.
                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                return false;
            }
        } // GetPartialCollectionValue

        /// <summary>
        /// Returns whether the terminal is in countR mode or not
        /// </summary>
        /// <param name="SqlTrx">DB Transaction</param>
        /// <returns></returns>
        public Boolean IsCountRTerminal(SqlTransaction SqlTrx)
        {
            int terminal_id;

            // When CountR is disabled, the method returns false immediately and leaves m_countR_id
            // and TerminalCashierID unchanged.
            if (!CommonA.Misc.IsCountREnabled())
            {
                return false;
            }

            terminal_id = 0;

            // Ids at or above COUNTR_ID_OFFSET encode a CountR id. Example: TerminalCashierID
            // equal to COUNTR_ID_OFFSET plus 3 gives m_countR_id 3.
            if (this.TerminalCashierID >= COUNTR_ID_OFFSET)
            {
                this.m_countR_id = (int)this.TerminalCashierID - COUNTR_ID_OFFSET;

                // If a cashier terminal is already mapped to this CountR, the method answers true
                // at once. Otherwise it loads the CountR record and resolves the terminal by its
                // name.
                if (!Cashier.GetCashierTerminalIdFromCountR(m_countR_id, out terminal_id, SqlTrx))
                {
                    CountR.CountR countR;
                    if (CountR.CountR.DB_GetCountR(this.m_countR_id, out countR, SqlTrx))
                    {
                        ICashierController CashierController = new CashierController(Log.GetLogger());
                        // When the lookup goes through ReadTerminalId, TerminalCashierID is
                        // overwritten with the resolved terminal id. The method then returns true
                        // only when that id is positive, and returns false if the CountR record
                        // itself cannot be loaded.
                        var readTerminalId = CashierController.CashierBusinessLogic.ReadTerminalId(countR.Name, GU_USER_TYPE.CountR, null, SqlTrx);
                        terminal_id = readTerminalId.TerminalIdOut;
                        this.TerminalCashierID = readTerminalId.TerminalIdResponse;
                        if (TerminalCashierID > 0)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return true;
                }

                return false;
            }

            // Ids below the offset are checked against the CountR business logic by terminal id,
            // which also writes m_countR_id through its out argument.
            return CountR.CountRBusinessLogic.IsCountRByCashierTerminalId((int)this.TerminalCashierID, out this.m_countR_id, SqlTrx);
        }

        #region Private Methods

        /// <summary>
        /// Get Table from SQL txt
        /// </summary>
        /// <param name="SqlTxt"></param>
        /// <param name="SqlTrx"></param>
        /// <param name="Parameters">SQL parameters used by the SQL txt</param>
        /// <returns>DataTable</returns>
        private static DataTable GetTableUsingSQL(String SqlTxt, SqlTransaction SqlTrx, params SqlParameter[] Parameters)
        {
            DataTable _table;
            SqlDataAdapter _adapter;
            SqlCommand _sql_cmd;
            try
            {
                _table = new DataTable();
                _adapter = new SqlDataAdapter();
                _sql_cmd = new SqlCommand(SqlTxt, SqlTrx.Connection, SqlTrx);
                // Each query is given a 60-second command timeout and runs on the caller's
                // connection and transaction.
                _sql_cmd.CommandTimeout = 60;
                // A call with no parameters runs the SQL text as is. When parameters are given,
                // they are added to this command's collection.
                if (Parameters != null)
                {
                    _sql_cmd.Parameters.AddRange(Parameters);
                }
                _adapter.SelectCommand = _sql_cmd;
                _adapter.Fill(_table);
                _sql_cmd.Dispose();
                _adapter.Dispose();
                // The filled table is returned with the columns and row order of the query.
                return _table;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                // Any failure, including a null SqlTrx, is logged and turned into a null return,
                // so every caller has to check for null.
                return null;
            }
        } // GetTableUsingSQL
        #endregion Private Methods

    } // Clas Cage_gui 
} // Namespace  
