/*
 * Gathers gaming-table figures for the cashier: the chip currencies in use on enabled tables,
 * per-currency chip inputs, outputs, win and drop, the overall drop, the national-currency chip
 * flows, the list of enabled table types, and a site-rate conversion of a movements table. Each
 * query method builds a command on the caller's SqlTransaction, fills a DataSet, then filters or
 * sums its first table. Any exception is caught and logged, so out values keep whatever was set
 * before the failure. GetGTCurrenciesEnabled produces the currency list that GetGTStats takes as
 * input. When m_floor_dual_currency_enabled is set, several methods narrow their results to
 * m_floor_dual_currency.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using WELVOLIA.Common.ExtentionMethods;
    using Bralavia.Enums;
    using Bralavia.Logger;
    using Bralavia.CommonExtended;

    public partial class Cashier
    {
        #region PublicMethods

        /// <summary>
        /// Get a list of all currencies from a type of gaming 
        /// </summary>
        /// <param name="sqlTransaction">Database object for accessing database</param>
        /// <param name="DateFrom">Initial date for filtering plays</param>
        /// <param name="DateTo">Final date for filtering plays</param>
        /// <param name="gt_currencies_enabled">List of currencies enables in gapling table type</param>
        private static void GetGTCurrenciesEnabled(SqlTransaction sqlTransaction, DateTime DateFrom, DateTime DateTo, String type_gaming_tables, out List<string> gt_currencies_enabled, String filterVenues = "")
        {
            // Both lists are created before any check or query, so callers get an empty list, not
            // null, when no chip type is enabled or the query fails.
            gt_currencies_enabled = new List<string>();
            // Holds each enabled chip type's enum value as an integer string for the SQL IN list;
            // with RE and COLOR enabled it holds their two codes, later joined with a comma.
            List<string> list_chips_types_filtered = new List<string>();

            if (FeatureChips.IsChipsTypeEnabledGP(ChipType.RE))
            {
                list_chips_types_filtered.Add(((Int32)ChipType.RE).ToString());
            }

            if (FeatureChips.IsChipsTypeEnabledGP(ChipType.NR))
            {
                list_chips_types_filtered.Add(((Int32)ChipType.NR).ToString());
            }

            if (FeatureChips.IsChipsTypeEnabledGP(ChipType.COLOR))
            {
                list_chips_types_filtered.Add(((Int32)ChipType.COLOR).ToString());
            }

            // With no enabled chip type the IN clause would become "IN ( )", which SQL Server
            // rejects, so the method returns early with an empty list.
            if (list_chips_types_filtered.Count == 0) return;

            try
            {
                using (SqlCommand _sqlcmd = sqlTransaction.CreateIDbCommand("") as SqlCommand)
                {
                    _sqlcmd.CommandTimeout = 60;
                    DataSet _ds = new DataSet();
                    _sqlcmd.CommandType = CommandType.Text;
                    // Selects each currency code once (DISTINCT), even when several enabled tables
                    // share a chip set; only allowed chip sets whose type is in the enabled list
                    // count.
                    _sqlcmd.CommandText =
                                  " SELECT DISTINCT CHS_ISO_CODE AS ISO_CODE"
                                  + "					 FROM GAMING_TABLE_CHIPS_SETS"
                                  + "	                 INNER JOIN GAMING_TABLES ON GTCS_GAMING_TABLE_ID = GT_GAMING_TABLE_ID"
                                  + "                      INNER JOIN CHIPS_SETS ON GTCS_CHIPS_SET_ID = CHS_CHIP_SET_ID  "
                                  + "                      WHERE GT_ENABLED = 1"
                                  + "				         AND CHS_ALLOWED = 1"
                                  + "				        AND CHS_CHIP_TYPE IN ( " + string.Join(",", list_chips_types_filtered.ToArray()) + ")";

                    //Fill DataAdapter
                    SqlDataAdapter _da = new SqlDataAdapter();
                    _da.SelectCommand = _sqlcmd;
                    _da.Fill(_ds);

                    if (_ds.Tables.Count > 0)
                    {
                        // In dual-currency mode the rows are narrowed to the floor currency: the
                        // DataView copies the matching rows into a new table, which replaces the
                        // DataSet read below. With rows for codes A and B and floor currency B,
                        // the list ends up as just B; if B is absent it ends up empty.
                        if (m_floor_dual_currency_enabled && !string.IsNullOrEmpty(m_floor_dual_currency))
                        {
                            DataView _dv = new DataView();
                            _dv.Table = _ds.Tables[0];
                            _dv.RowFilter = "ISO_CODE = '" + m_floor_dual_currency + "'";
                            _ds = new DataSet { Tables = { _dv.ToTable() } };
                        }

                        foreach (DataRow _dr in _ds.Tables[0].Rows)
                        {
                            gt_currencies_enabled.Add(_dr["ISO_CODE"].ToString());
                        }
                    }

                }
            }
            catch (Exception _ex)
            {
                // Failures are logged and swallowed; the list keeps any codes added before the
                // exception.
                Log.Exception(_ex);
            }

        }

        /// <summary>
        /// Fills the input_chips, output_chips, game_profit and total_drop of the TYPE_CASHIER_SESSION_GT_STATS object provided for a gaming table. 
        /// Values are fetched from the database, using the GT_Stats_By_Date procedure, that returns the values for all gaming tables; 
        /// a sum is then performed for the values.
        /// 
        /// The objects contains a collection of the possible currencies available on the gaming table.
        /// 
        /// </summary>
        private static void GetGTStats(SqlTransaction sqlTransaction, DateTime DateFrom, DateTime DateTo, String type_gaming_tables, out List<TYPE_CASHIER_SESSION_GT_STATS> gt_stats, List<string> gt_currencies_enabled, String filterVenues = "")
        {
            // Created before the try so callers always receive a list, empty if the procedure call
            // fails.
            gt_stats = new List<TYPE_CASHIER_SESSION_GT_STATS>();

            try
            {
                using (SqlCommand _sqlcmd = sqlTransaction.CreateIDbCommand("") as SqlCommand)
                {
                    _sqlcmd.CommandTimeout = 60;
                    DataSet _ds = new DataSet();
                    _sqlcmd.CommandType = CommandType.StoredProcedure;
                    _sqlcmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    _sqlcmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;

                    // GT_Stats_By_Date takes only the date range; every row it returns is routed
                    // by its ISO_CODE below.
                    _sqlcmd.CommandText = "GT_Stats_By_Date";

                    //Fill DataAdapter
                    SqlDataAdapter _da = new SqlDataAdapter();
                    _da.SelectCommand = _sqlcmd;
                    _da.Fill(_ds);

                    if (_ds.Tables.Count > 0)
                    {
                        // Rows in currencies that are not enabled are kept here and later
                        // converted into the target currency instead of being reported on their
                        // own.
                        List<TYPE_CASHIER_SESSION_GT_STATS> _gt_stats_others_currencies = new List<TYPE_CASHIER_SESSION_GT_STATS>();

                        foreach (DataRow _dr in _ds.Tables[0].Rows)
                        {
                            // Rows in an enabled currency are added as they are, one entry per row
                            // with no merging. Input is initial plus fills and output is credits
                            // plus final, with null columns read as 0. For example, initial 100
                            // and fills null give an input of 100.
                            if (gt_currencies_enabled.Contains(_dr["ISO_CODE"].ToString()))
                            {
                                gt_stats.Add(new TYPE_CASHIER_SESSION_GT_STATS()
                                {
                                    iso_code = _dr["ISO_CODE"].ToString(),
                                    input_chips = (Currency)((_dr["INITIAL_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["INITIAL_CHIPS_AMOUNT"])) + (_dr["FILLS_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["FILLS_CHIPS_AMOUNT"]))),
                                    output_chips = (Currency)((_dr["CREDITS_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["CREDITS_CHIPS_AMOUNT"])) + (_dr["FINAL_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["FINAL_CHIPS_AMOUNT"]))),
                                    game_profit = (Currency)(_dr["TOTAL_WIN"] is DBNull ? 0 : Convert.ToDecimal(_dr["TOTAL_WIN"])),
                                    total_drop = (Currency)(_dr["TOTAL_DROP"] is DBNull ? 0 : Convert.ToDecimal(_dr["TOTAL_DROP"]))
                                });
                            }
                            else
                            {
                                // Uses the same per-row arithmetic as the enabled branch, so
                                // converted amounts are comparable with the target currency's own
                                // figures.
                                _gt_stats_others_currencies.Add(new TYPE_CASHIER_SESSION_GT_STATS()
                                {
                                    iso_code = _dr["ISO_CODE"].ToString(),
                                    input_chips = (Currency)((_dr["INITIAL_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["INITIAL_CHIPS_AMOUNT"])) + (_dr["FILLS_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["FILLS_CHIPS_AMOUNT"]))),
                                    output_chips = (Currency)((_dr["CREDITS_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["CREDITS_CHIPS_AMOUNT"])) + (_dr["FINAL_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["FINAL_CHIPS_AMOUNT"]))),
                                    game_profit = (Currency)(_dr["TOTAL_WIN"] is DBNull ? 0 : Convert.ToDecimal(_dr["TOTAL_WIN"])),
                                    total_drop = (Currency)(_dr["TOTAL_DROP"] is DBNull ? 0 : Convert.ToDecimal(_dr["TOTAL_DROP"]))
                                });
                            }
                        }
                        // Non-enabled currencies are folded into the floor currency in
                        // dual-currency mode, and into the national currency otherwise.
                        String _current_currency = m_floor_dual_currency_enabled ? m_floor_dual_currency : CurrencyExchange.GetNationalCurrency();

                        foreach (TYPE_CASHIER_SESSION_GT_STATS _others_currency in _gt_stats_others_currencies)
                        {
                            // An enabled target currency with no plays of its own gets a row at
                            // zero, so the other currencies are folded into it and not dropped.
                            if (gt_currencies_enabled.Contains(_current_currency) && !gt_stats.Exists(x => x.iso_code == _current_currency))
                            {
                                gt_stats.Add(new TYPE_CASHIER_SESSION_GT_STATS() { iso_code = _current_currency });
                            }

                            // Other currencies are only folded in when the target currency has a
                            // row in gt_stats.
                            if (gt_stats.Exists(x => x.iso_code == _current_currency))
                            {
                                // The exchange for the other row's currency is read inside the
                                // same transaction. Each of the four amounts is converted
                                // separately and its GrossAmount is added to the target row.
                                WELVOLIA.CommonA.CurrencyExchange _exchange;

                                //Compute the exchange
                                WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, _others_currency.iso_code, out _exchange, sqlTransaction);
                                CurrencyExchangeResult _exchange_result;
                                // The index is used to write _row back at the end, so the list
                                // holds the updated totals whether the stats type is a value type
                                // or a reference type.
                                int _row_index = gt_stats.FindIndex(x => x.iso_code == _current_currency);
                                TYPE_CASHIER_SESSION_GT_STATS _row = gt_stats.Find(x => x.iso_code == _current_currency);

                                // Target input 100 plus another currency's input that converts to
                                // a GrossAmount of 75 gives 175. Output, profit and drop follow
                                // the same pattern.
                                _exchange.ApplyExchange((decimal)_others_currency.input_chips, out _exchange_result);
                                _row.input_chips += _exchange_result.GrossAmount;

                                _exchange.ApplyExchange((decimal)_others_currency.output_chips, out _exchange_result);
                                _row.output_chips += _exchange_result.GrossAmount;

                                _exchange.ApplyExchange((decimal)_others_currency.game_profit, out _exchange_result);
                                _row.game_profit += _exchange_result.GrossAmount;

                                _exchange.ApplyExchange((decimal)_others_currency.total_drop, out _exchange_result);
                                _row.total_drop += _exchange_result.GrossAmount;

                                gt_stats[_row_index] = _row;
                            }
                        }
                    }
                }

                // add all gt currencies with cero value if no currency where obtained from the gt_base_report
                if (gt_stats.Count == 0)
                {
                    // Reached only when the procedure succeeded but produced no rows; an exception
                    // skips this block, leaving gt_stats empty. Each enabled code except "X02"
                    // gets an all-zero entry.
                    foreach (string _gt_currency in gt_currencies_enabled)
                    {
                        if (_gt_currency != "X02")
                            gt_stats.Add(new TYPE_CASHIER_SESSION_GT_STATS()
                            {
                                iso_code = _gt_currency,
                                input_chips = 0,
                                output_chips = 0,
                                game_profit = 0,
                                total_drop = 0
                            });
                    }
                }

            }
            catch (Exception _ex)
            {
                // Logged and swallowed; gt_stats keeps whatever entries were added before the
                // exception.
                Log.Exception(_ex);
            }

        }

        private static void GetDropForGammingTables(SqlTransaction sqlTransaction, DateTime DateFrom, DateTime DateTo, String _type_gaming_tables, out Currency totalDrop, String filterVenues = "")
        {
            // The drop starts at zero and is returned as is when there are no rows; on an
            // exception it keeps the partial sum.
            totalDrop = 0;
            try
            {
                using (SqlCommand _sqlcmd = sqlTransaction.CreateIDbCommand("") as SqlCommand)
                {
                    DataSet _ds = new DataSet();
                    _sqlcmd.CommandTimeout = 60;
                    _sqlcmd.CommandType = CommandType.StoredProcedure;
                    // Base type, time interval, activity and ordering are passed as fixed
                    // constants; only the dates, table types, currency selection and venue filter
                    // vary between calls.
                    _sqlcmd.Parameters.Add("@pBaseType", SqlDbType.Int).Value = 0;
                    _sqlcmd.Parameters.Add("@pTimeInterval", SqlDbType.Int).Value = -1;
                    _sqlcmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    _sqlcmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
                    _sqlcmd.Parameters.Add("@pOnlyActivity", SqlDbType.Int).Value = 0;
                    _sqlcmd.Parameters.Add("@pOrderBy", SqlDbType.Int).Value = 1;
                    _sqlcmd.Parameters.Add("@pValidTypes", SqlDbType.VarChar).Value = _type_gaming_tables;

                    // Unlike the other methods, this one does not check that the floor currency is
                    // non-empty before using it.
                    if (m_floor_dual_currency_enabled)
                    {
                        _sqlcmd.Parameters.Add("@pSelectedCurrency", SqlDbType.NVarChar).Value = m_floor_dual_currency;
                    }
                    else
                    {
                        // The accepted-currencies general parameter is stored ';'-separated and
                        // the procedure receives it comma-separated; "A;B" becomes "A,B".
                        _sqlcmd.Parameters.Add("@pSelectedCurrency", SqlDbType.NVarChar).Value =
                            GeneralParam.GetString("RegionalOptions", "CurrenciesAccepted").Replace(";", ",");
                    }

                    _sqlcmd.Parameters.Add("@pTotalToSelectedCurrency", SqlDbType.Int).Value = 0;
                    // Null or empty venue filters are sent as an empty string, so the parameter
                    // always carries a value rather than being left unsupplied.
                    _sqlcmd.Parameters.Add("@pVenuesFilter", SqlDbType.NVarChar).Value = String.IsNullOrEmpty(filterVenues) ? "" : filterVenues;
                    _sqlcmd.CommandText = "GT_Base_Report_Data";

                    SqlDataAdapter _da = new SqlDataAdapter();
                    _da.SelectCommand = _sqlcmd;
                    _da.Fill(_ds);
                    if (_ds.Tables.Count > 0)
                    {
                        foreach (DataRow _dr in _ds.Tables[0].Rows)
                        {
                            // Sums TOTAL_DROP over every returned row with no currency conversion,
                            // treating null as 0.
                            totalDrop += _dr["TOTAL_DROP"] is DBNull ? 0 : Convert.ToDecimal(_dr["TOTAL_DROP"]);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
        }

        private static void GetIntputOutputChips(SqlTransaction sqlTransaction, DateTime DateFrom, DateTime DateTo, String type_gaming_tables, out Currency inputsChips, out Currency outputsChips, String filterVenues = "")
        {
            // Both totals start at zero, so a failed or empty query reports no chip movement.
            inputsChips = 0;
            outputsChips = 0;
            try
            {
                using (SqlCommand _sqlcmd = sqlTransaction.CreateIDbCommand("") as SqlCommand)
                {
                    _sqlcmd.CommandTimeout = 60;
                    DataSet _ds = new DataSet();
                    _sqlcmd.CommandType = CommandType.StoredProcedure;
                    _sqlcmd.Parameters.Add("@pBaseType", SqlDbType.Int).Value = 0;
                    _sqlcmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    _sqlcmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
                    _sqlcmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = -1;
                    // Status, area and bank are passed as fixed values; together with the chip
                    // currency code and coins code below, they restrict the procedure to
                    // national-currency chips on enabled tables.
                    _sqlcmd.Parameters.Add("@pEnabled", SqlDbType.Int).Value = 1;
                    _sqlcmd.Parameters.Add("@pAreaId", SqlDbType.Int).Value = 0;
                    _sqlcmd.Parameters.Add("@pBankId", SqlDbType.Int).Value = 0;
                    _sqlcmd.Parameters.Add("@pChipsISOCode", SqlDbType.VarChar).Value = CageChipSourceTarget.Currency_X01_ISO_Code; //only chips national currency
                    _sqlcmd.Parameters.Add("@pChipsCoinsCode", SqlDbType.Int).Value = -100; // chips currency
                    _sqlcmd.Parameters.Add("@pValidTypes", SqlDbType.VarChar).Value = type_gaming_tables;
                    _sqlcmd.Parameters.Add("@pVenuesFilter", SqlDbType.NVarChar).Value = String.IsNullOrEmpty(filterVenues) ? "" : filterVenues;
                    _sqlcmd.CommandText = "GT_Session_Information";

                    //Fill DataAdapter
                    SqlDataAdapter _da = new SqlDataAdapter();
                    _da.SelectCommand = _sqlcmd;
                    _da.Fill(_ds);

                    if (_ds.Tables.Count > 0)
                    {
                        // Same floor-currency narrowing as GetGTCurrenciesEnabled, here keyed on
                        // the GTSC_ISO_CODE column.
                        if (m_floor_dual_currency_enabled && !string.IsNullOrEmpty(m_floor_dual_currency))
                        {
                            DataView _dv = new DataView();
                            _dv.Table = _ds.Tables[0];
                            _dv.RowFilter = "GTSC_ISO_CODE = '" + m_floor_dual_currency + "'";
                            _ds = new DataSet { Tables = { _dv.ToTable() } };
                        }

                        foreach (DataRow _dr in _ds.Tables[0].Rows)
                        {
                            // Per session, input is initial plus fills and output is credits plus
                            // final, with nulls read as 0. Two sessions with initial 100 and fills
                            // 50, and initial 200 and fills null, give inputs of 350.
                            inputsChips += (Currency)((_dr["GTS_INITIAL_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["GTS_INITIAL_CHIPS_AMOUNT"])) + (_dr["GTS_FILLS_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["GTS_FILLS_CHIPS_AMOUNT"])));
                            outputsChips += (Currency)((_dr["GTS_CREDITS_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["GTS_CREDITS_CHIPS_AMOUNT"])) + (_dr["GTS_FINAL_CHIPS_AMOUNT"] is DBNull ? 0 : Convert.ToDecimal(_dr["GTS_FINAL_CHIPS_AMOUNT"])));
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

        }

        /// <summary>
        /// Get all types of gaming tables supported and filled by general params
        /// </summary>
        /// <param name="sqlTransaction">Database object for accessing database</param>
        /// <returns>Gaming_Tables supported</returns>
        private static String GetGamingTables(SqlTransaction sqlTransaction)
        {
            // An empty string is returned when no type is enabled or the query fails.
            String _types_gaming_tables = String.Empty;
            try
            {
                using (SqlCommand _sqlcmd = sqlTransaction.CreateIDbCommand("") as SqlCommand)
                {
                    String _sql_cmd;

                    _sqlcmd.CommandTimeout = 60;
                    _sqlcmd.CommandType = CommandType.Text;
                    _sql_cmd = "SELECT   gtt_gaming_table_type_id AS ID  ";
                    _sql_cmd += "       FROM   GAMING_TABLES_TYPES";
                    // The concatenation produces "GTT_ENABLED = 1"; only enabled table types are
                    // listed.
                    _sql_cmd += "  WHERE   GTT_ENABLED =  " + 1;
                    _sqlcmd.CommandText = _sql_cmd;

                    _sqlcmd.CommandTimeout = 60;
                    // The connection and transaction are set explicitly; SqlCommand refuses to
                    // execute on a connection with a pending local transaction unless the command
                    // is enlisted in it.
                    _sqlcmd.Connection = sqlTransaction.Connection;
                    _sqlcmd.Transaction = sqlTransaction;

                    using (SqlDataReader _sql_reader = _sqlcmd.ExecuteReader())
                    {
                        while (_sql_reader.Read())
                        {
                            // Every id is followed by a comma, so ids 1, 3 and 7 build "1,3,7,"
                            // before the trailing comma is trimmed to "1,3,7".
                            _types_gaming_tables += _sql_reader[0].ToString() + ",";
                        }
                        if (_types_gaming_tables.EndsWith(","))
                        {
                            _types_gaming_tables = _types_gaming_tables.Substring(0, _types_gaming_tables.Length - 1);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return _types_gaming_tables;
        }

        /// <summary>
        /// Calculates the site's exchange rate for the movements received from database.
        /// Returns false if it has an error, true for good methods completion.
        /// </summary>
        /// <param name="OriginalCashierMovements">Datatable with cashier movements to convert.</param>
        /// <param name="CurrenciesTable">Datatable with current exchange rates</param>
        /// <param name="ColumsNameToApplyRate">Columns name on Cashier movements table to convert their values</param>
        /// <param name="ConvertedCashierMovements">Op: returned Datatable with the original movements with site's exchange rate applied</param>
        /// <returns>
        /// True: Everything went well
        /// False: Error ocurred while converting the values.
        /// </returns>
        private static Boolean ApplyExchangeRatesToDtatable(DataTable OriginalCashierMovements
                                                      , DataTable CurrenciesTable
                                                      , ArrayList ColumsNameToApplyRate
                                                      , out DataTable ConvertedCashierMovements)
        {
            // Set before any check, so callers receive an empty table whenever false is returned.
            ConvertedCashierMovements = new DataTable();

            // Any empty input (no movements, no rates or no columns to convert) is treated as
            // failure rather than as a no-op.
            if (OriginalCashierMovements.Rows.Count <= 0
              || CurrenciesTable.Rows.Count <= 0
              || ColumsNameToApplyRate.Count <= 0)
            {
                return false;
            }

            DataTable _site_currencies;
            DataTable _exchange_currencies;

            // GET EXCHANGE
            // Add to dataset

            if (!CurrencyMultisite.GetSiteCurrencies(out _site_currencies))
            {
                // Without the site-to-currency table no site can be mapped to a rate.
                return false;
            }

            DataSet _dataset = new DataSet();

            // The caller's tables are renamed in place, and the movements table itself (not a
            // copy) is added to the DataSet. Its columns are also renamed below, so the caller's
            // table is altered. A DataTable already owned by another DataSet cannot be added.
            CurrenciesTable.TableName = "EXCHANGE_CURRENCIES";
            OriginalCashierMovements.TableName = "CASHIER_MOVEMENTS";
            _site_currencies.TableName = "SITE_CURRENCIES";
            _dataset.Tables.Add(OriginalCashierMovements);
            _dataset.Tables.Add(_site_currencies);

            // A copy of the rates table goes into the DataSet, so the caller's rates table is not
            // attached to it; the copy keeps the EXCHANGE_CURRENCIES name set just above.
            _exchange_currencies = CurrenciesTable.Copy();
            _dataset.Tables.Add(_exchange_currencies);

            // RELATION 
            // site currencies get the average exchange rate of their currency

            DataRelation _data_relation = new DataRelation("ISO_CODE", _dataset.Tables["EXCHANGE_CURRENCIES"].Columns["ER_ISO_CODE"], _dataset.Tables["SITE_CURRENCIES"].Columns["SC_ISO_CODE"], false);
            // Links each site currency to its exchange row by ISO code. Passing false creates no
            // constraints, so ER_ISO_CODE need not be unique and site currencies without a rate
            // row are allowed.
            _dataset.Relations.Add(_data_relation);
            // The computed AVERAGE takes the parent rate, or 1 when the currency has no exchange
            // row. Amounts for such a site are left unchanged, e.g. 200 stays 200. The rates table
            // must supply an AVERAGE column.
            _dataset.Tables["SITE_CURRENCIES"].Columns.Add("AVERAGE", System.Type.GetType("System.Decimal"), "ISNULL(Parent(ISO_CODE).AVERAGE,1)");

            // cashier movements get the exchange rate of their site
            _data_relation = new DataRelation("SITE_ID", _dataset.Tables["SITE_CURRENCIES"].Columns["SC_SITE_ID"], _dataset.Tables["CASHIER_MOVEMENTS"].Columns["CM_SITE_ID"], false);
            // Links each movement to its site by site id, again without constraints, so the site's
            // AVERAGE can be reached through Parent(SITE_ID).
            _dataset.Relations.Add(_data_relation);

            foreach (String _col_name in ColumsNameToApplyRate)
            {
                // For each requested column, the stored values move to NAME_ORIGINAL. A computed
                // column with the original name and the same data type then holds original times
                // the site rate; 200 with a site average of 0.5 gives 100.
                _dataset.Tables["CASHIER_MOVEMENTS"].Columns[_col_name].ColumnName = _col_name + "_ORIGINAL";
                _dataset.Tables["CASHIER_MOVEMENTS"].AcceptChanges();
                _dataset.Tables["CASHIER_MOVEMENTS"].Columns.Add(_col_name, System.Type.GetType(_dataset.Tables["CASHIER_MOVEMENTS"].Columns[_col_name + "_ORIGINAL"].DataType.FullName), _col_name + "_ORIGINAL * Parent(SITE_ID).AVERAGE");
            }

            // Laod converted table with same datareader
            ConvertedCashierMovements.Load(_dataset.Tables["CASHIER_MOVEMENTS"].CreateDataReader());

            // The converted table was loaded through a reader over CASHIER_MOVEMENTS, so it holds
            // both the _ORIGINAL columns and the converted columns under their original names.
            return true;
        } // ApplyExchangeRatesToDtatable
        #endregion
    }
}
