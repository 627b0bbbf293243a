/*
 * Stores and checks a cashier's closing stock: a per-cashier row in CLOSING_STOCKS holding a stock
 * type, a sleeps-on-table flag and a denomination table kept as XML. The constructors load that
 * row into a DataTable of ISO code, denomination, cage currency type, chip id, quantity and total.
 * ValidateOpeningStock compares a user's counted stock with the stored one and registers an alarm
 * for each quantity mismatch. ValidateClosingStock splits the differences into a credits table
 * (counted above stored) and a fills table (counted below stored). Save, Reset and the filler and
 * closing-amount helpers then write the stock back, clear it, or turn it into cashier movements
 * and closing amounts inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{

  /// <summary>
  /// Holds one cashier's stored closing stock and the tables derived from it. Every validation and
  /// save works on the fields of this instance, so the load in the constructor has to finish before
  /// any other call.
  /// </summary>
  public class ClosingStocks : System.ICloneable 
    {
     #region Members

        /// <summary>
        /// Stored stock in the CreateDatatable schema. It is loaded from the XML column, replaced
        /// by MapDatatable in Save, and serialized back by UpdateClosingStock. Save sets it to null
        /// when it is given no table.
        /// </summary>
        private System.Data.DataTable   m_currencies_stocks_dt;
        /// <summary>
        /// Raw CS_STOCK text as read by LoadClosingStockData, set to String.Empty when the column
        /// is NULL or no row exists. Writes never use it; UpdateClosingStock serializes
        /// m_currencies_stocks_dt instead.
        /// </summary>
        private string                  m_currencies_stocks;
        /// <summary>
        /// Stays FullSystem when the cashier has no CLOSING_STOCKS row, which makes both
        /// validations return without doing anything.
        /// </summary>
        private Bralavia.Constants.Legacy.ClosingStockType                  m_type;
        private long                    m_cashier_id;
        private bool                    m_sleeps_on_table;
        /// <summary>
        /// Built only by ValidateClosingStock: one row per counted row, holding the shortfall
        /// against the stored stock. It is null before that call and after it for the FullSystem
        /// and ByValueDifference types.
        /// </summary>
        private System.Data.DataTable   m_currencies_stocks_fills;
        /// <summary>
        /// The credits counterpart of m_currencies_stocks_fills: one row per counted row, holding
        /// the surplus over the stored stock. It is built and cleared together with the fills
        /// table.
        /// </summary>
        private System.Data.DataTable   m_currencies_stocks_credits;
        /// <summary>
        /// Set from outside through CurrenciesStocksFillsUser. FixedBankRecalculateClosingAmount
        /// adds its positive rows to the closing amount, but only in cage auto mode.
        /// </summary>
        private CageDenominationsItems.CageDenominationsDictionary  m_currencies_stocks_fills_user;
        /// <summary>
        /// Set from outside through CurrenciesStocksCreditsUser. FixedBankRecalculateClosingAmount
        /// subtracts its positive rows from the closing amount.
        /// </summary>
        private CageDenominationsItems.CageDenominationsDictionary  m_currencies_stocks_credits_user;
        /// <summary>
        /// Set to true by ValidateClosingStock before its type check, so it is true after that call
        /// even when no fills or credits are built. Nothing in this class resets it.
        /// </summary>
        private bool                    m_is_closing;
        /// <summary>
        /// Read only by ResetClosingStock, where it picks which CLOSING_STOCKS rows get reset.
        /// </summary>
        private long                    m_cashier_id_old; 

        #endregion // Members

     #region Properties

        /// <summary>
        /// Set/Gets currencies stocks
        /// </summary>
        public System.Data.DataTable CurrenciesStocks
        {
            get { return this.m_currencies_stocks_dt; }
            set { this.m_currencies_stocks_dt = value; }
        } // CurrenciesStocks

        /// <summary>
        /// Set/Gets type
        /// </summary>
        public Bralavia.Constants.Legacy.ClosingStockType Type
        {
            get { return this.m_type; }
            set { this.m_type = value; }
        } // Type

        /// <summary>
        /// Set/Gets cashier id
        /// </summary>

        public long CashierId
        {
            get { return this.m_cashier_id; }
            set { this.m_cashier_id = value; }
        } // CashierId

        /// <summary>
        /// Set/Gets sleeps on table
        /// </summary>
        public bool SleepsOnTable
        {
            get { return this.m_sleeps_on_table; }
            set { this.m_sleeps_on_table = value; }
        } // SleepsOnTable

        /// <summary>
        /// Gets currencies stocks fills
        /// </summary>
        public System.Data.DataTable CurrenciesStocksFills
        {
            // Null until ValidateClosingStock has run for a type other than FullSystem or
            // ByValueDifference.
            get { return this.m_currencies_stocks_fills; }
        } // CurrenciesStocksFills

        /// <summary>
        /// Gets currencies stocks credits
        /// </summary>
        public System.Data.DataTable CurrenciesStocksCredits
        {
            // Built in step with CurrenciesStocksFills and holds the matching surplus rows, so for
            // every counted row it has one row at the same index.
            get { return this.m_currencies_stocks_credits; }
        } // CurrenciesStocksCredits

        /// <summary>
        /// Set/Gets currencies stocks fills by user
        /// </summary>
        public CageDenominationsItems.CageDenominationsDictionary CurrenciesStocksFillsUser
        {
            get { return this.m_currencies_stocks_fills_user; }
            set { this.m_currencies_stocks_fills_user = value; }
        } // CurrenciesStocksFillsUser

        /// <summary>
        /// Set/Gets currencies stocks credits by user
        /// </summary>
        public CageDenominationsItems.CageDenominationsDictionary CurrenciesStocksCreditsUser
        {
            get { return this.m_currencies_stocks_credits_user; }
            set { this.m_currencies_stocks_credits_user = value; }
        } // CurrenciesStocksCreditsUser

        /// <summary>
        /// Indicates if I am closing a session
        /// </summary>
        public bool IsClosing
        {
            // There is no setter; only ValidateClosingStock turns this on.
            get { return this.m_is_closing; }
        } // IsClosing

        /// <summary>
        /// When it equals CashierId, Reset touches only this cashier's row. Otherwise it resets
        /// both cashiers' rows.
        /// </summary>
        public long CashierIdOld
        {
            get { return this.m_cashier_id_old; }
            set { this.m_cashier_id_old = value; }
        } // CashierIdOld
        #endregion // Properties

     #region Constructor

        //------------------------------------------------------------------------------
        //  PURPOSE: Class  constructor.
        //
        //  PARAMS: 
        //      - INPUT: Cashier Id
        //
        //      - OUTPUT: None
        //
        // RETURNS:
        //      - NONE
        public ClosingStocks(long CashierId)
        {
            // Opens its own DB_TRX for the read. The bool result of the load is discarded, so a
            // failed load leaves the defaults that LoadClosingStockData sets before its query.
            LoadClosingStockData(CashierId);
        }

        //------------------------------------------------------------------------------
        //  PURPOSE: Class  constructor.
        //
        //  PARAMS: 
        //      - INPUT: Cashier Id, Sql Transaction
        //
        //      - OUTPUT: None
        //
        // RETURNS:
        //      - NONE
        public ClosingStocks(long CashierId,System.Data.SqlClient.SqlTransaction Trx)
        {
            // Reads through the caller's transaction and its connection. The load result is
            // discarded here as well.
            LoadClosingStockData(CashierId,Trx);
        }

        #endregion // Constructor

     #region Public Functions
        //------------------------------------------------------------------------------
        //  PURPOSE: ValidateOpeningStock, 
        //
        //  PARAMS: 
        //      - INPUT: 
        //        - CageDenominationsDictionary CurrenciesStockByUser,
        //        - CashierSessionInfo CashierSessionInfo,
        //        - string    IsoCodeColumnName,
        //        - string    DenominationColumnName,
        //        - string TypeColumnName,
        //        - string ChipIdColumnName,
        //        - string QuantityColumnName
        //        
        //      - OUTPUT: None
        // 
        // RETURNS:
        //      - None
        //

        public void ValidateOpeningStock(CageDenominationsItems.CageDenominationsDictionary CurrenciesStockByUser, CashierSessionInfo CashierSessionInfo, string IsoCodeColumnName, string DenominationColumnName, string TypeColumnName, string ChipIdColumnName, string QuantityColumnName)
        {
            // Flattens every dictionary item's ItemAmounts rows into one table, then hands it to
            // the DataTable overload.
            System.Data.DataTable _currencies_stocks_by_user;

            // A FullSystem stock is never compared, so no alarms are raised.
            if (Type == Bralavia.Constants.Legacy.ClosingStockType.FullSystem)
            {
                return;
            }

            _currencies_stocks_by_user = null;

            foreach (System.Collections.Generic.KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _pair in CurrenciesStockByUser)
            {
                if(_currencies_stocks_by_user == null)
                {
                    _currencies_stocks_by_user = new System.Data.DataTable();
                    // The table takes the schema of the first item's ItemAmounts. Every later
                    // item's rows are added by ItemArray position, so all items are expected to
                    // share that column layout.
                    _currencies_stocks_by_user = _pair.Value.ItemAmounts.Clone();
                }

                foreach (System.Data.DataRow _row in _pair.Value.ItemAmounts.Rows)
                {
                    _currencies_stocks_by_user.Rows.Add(_row.ItemArray);
                }
            }
            // When CurrenciesStockByUser is empty no table is built and there is nothing to validate.
            if (_currencies_stocks_by_user == null)
            {
                return;
            }

            ValidateOpeningStock(_currencies_stocks_by_user, CashierSessionInfo, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName);
         } // ValidateOpeningStock

         /// <summary>
         /// Compares each counted row with the stored row of the same ISO code, denomination,
         /// currency type and chip. Each quantity mismatch registers one alarm. Counted rows with
         /// no stored match, and matches with equal quantities, raise nothing.
         /// </summary>
         public void ValidateOpeningStock(System.Data.DataTable CurrenciesStockByUser, CashierSessionInfo CashierSessionInfo, string IsoCodeColumnName, string DenominationColumnName, string TypeColumnName, string ChipIdColumnName, string QuantityColumnName)
         {
            System.Data.DataRow[] _rows;
            string _filter;
            string _detail;
            int _closing_cash;
            int _r_quantity;

            // The loop has no result value; its only effect is alarms. Column names come from the
            // caller, while the stored table always uses the fixed names from CreateDatatable.
            foreach (System.Data.DataRow _row in CurrenciesStockByUser.Rows)
            {
              _closing_cash = 0;
              _r_quantity = 0;
              _detail = string.Empty;

               // When there is no stored table the whole method returns on the first row, so no
               // row is checked.
               if (this.CurrenciesStocks != null)
               {
                    // Builds a DataTable.Select expression against the stored schema. The
                    // denomination passes through Format.LocalNumberToDBNumber before it goes into
                    // the expression, and the type is cast to int. For example, ISO "EUR",
                    // denomination 50 and type 0 give ISO_CODE = 'EUR' AND DENOMINATION = 50 AND
                    // CAGE_CURRENCY_TYPE = 0.
                    _filter = string.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE = {2} ", _row[IsoCodeColumnName], Format.LocalNumberToDBNumber(_row[DenominationColumnName].ToString()), (int)_row[TypeColumnName]); ;

                  // Chip rows also match on CHIP_ID; cash rows have a DBNull chip id and leave
                  // this clause out.
                  if (_row[ChipIdColumnName] != DBNull.Value)
                     _filter += string.Format(" AND CHIP_ID = {0}", _row[ChipIdColumnName]);

                     _rows = this.CurrenciesStocks.Select(_filter);

                     // Only the first stored match is compared. The comparison uses quantity only;
                     // totals are not checked here.
                     if (_rows.Length > 0)
                     {
                        // The counted quantity is parsed from its text, and DBNull counts as 0.
                        // The stored QUANTITY column is Int32, so it is cast directly, and DBNull
                        // there also counts as 0.
                        _closing_cash = _row[QuantityColumnName] == DBNull.Value ? 0 : Int32.Parse(_row[QuantityColumnName].ToString());
                        _r_quantity = _rows[0]["QUANTITY"] == DBNull.Value ? 0 : (int)_rows[0]["QUANTITY"];

                        // Example: counted 12 of a denomination against 10 stored gives an alarm
                        // showing 12 and 10.
                        if (_closing_cash != _r_quantity)
                        {
                            string _msg;
                            Bralavia.Enums.CageCurrencyType _abv_cage_currency_type;
                            _abv_cage_currency_type = (Bralavia.Enums.CageCurrencyType)_row[TypeColumnName];

                            // The currency-type label for the alarm text. Bills and coins use a
                            // resource string with the ISO code. The three chip types use the chip
                            // feature's description. Any other type gets an empty label.
                            switch (_abv_cage_currency_type)
                            {
                                case Bralavia.Enums.CageCurrencyType.Bill:
                                    _msg = string.Format("{0} ({1})", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL"), _row[IsoCodeColumnName].ToString());

                                    break;

                                case Bralavia.Enums.CageCurrencyType.Coin:
                                    _msg = string.Format("{0} ({1})", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"), _row[IsoCodeColumnName].ToString());

                                    break;
                                case Bralavia.Enums.CageCurrencyType.ChipRedimible:
                                case Bralavia.Enums.CageCurrencyType.ChipNoRedimible:
                                case Bralavia.Enums.CageCurrencyType.ChipColor:
                                    _msg = FeatureChips.GetChipTypeDescription(FeatureChips.ConvertToCurrencyExchangeType((Bralavia.Enums.CageCurrencyType)_row[TypeColumnName]), _row[IsoCodeColumnName].ToString());

                                    break;
                                default:
                                    _msg = String.Empty;
                                    break;
                            }

                            // A row with a chip id is described by its chip set, chip name and
                            // drawing, joined with '|'. Color chips use a message without a
                            // denomination; redeemable and non-redeemable chips include it.
                            if (_row[ChipIdColumnName] != DBNull.Value)
                            {

                              // Get chip set collection of the chip
                              FeatureChips.Chips.Chip _chip = FeatureChips.Chips.GetChip((Int64)_row[ChipIdColumnName]);

                              String _chip_set_chip = string.Format("{0}|{1}|{2}",
                                                                    FeatureChips.ChipsSets.GetChipsSetByChip(_chip).Name,
                                                                    _chip.Name,
                                                                    _chip.Drawing);

                                if ((Bralavia.Enums.CageCurrencyType)_row[TypeColumnName] == Bralavia.Enums.CageCurrencyType.ChipColor)
                                {
                                    _detail = Resource.String("STR_ALARM_CLOSING_STOCK_MISMATCH_CHIPS_COLOR",
                                                            CashierSessionInfo.TerminalName,
                                                            _msg,
                                                            _chip_set_chip,
                                                            _closing_cash,
                                                            _r_quantity);
                                }
                                else
                                {
                                    _detail = Resource.String("STR_ALARM_CLOSING_STOCK_MISMATCH_CHIPS_RE_NR",
                                                        CashierSessionInfo.TerminalName,
                                                        _msg,
                                                        _row[DenominationColumnName],
                                                        _chip_set_chip,
                                                        _closing_cash,
                                                        _r_quantity);
                                }
                            }
                            else
                            {
                                // Cash rows use the cash mismatch message: terminal, type label,
                                // denomination, counted and stored quantities.
                                _detail = Resource.String("STR_ALARM_CLOSING_STOCK_MISMATCH_CASH", CashierSessionInfo.TerminalName,
                                                          _msg,
                                                          _row[DenominationColumnName],
                                                          _closing_cash,
                                                          _r_quantity);
                            }

                            // One alarm is registered per mismatched row, with source
                            // TerminalSystem and id 0. Its name is the session's authorizing user
                            // joined by '@' to this machine's name.
                            Bralavia.Database.Alarm.Register(Bralavia.Constants.Legacy.AlarmSourceCode.TerminalSystem, 0,
                            CashierSessionInfo.AuthorizedByUserName + "@"
                                + Environment.MachineName,
                            Bralavia.Constants.Legacy.AlarmCode.User_TITO_CashierSessionBalanceMismatch,
                            _detail);

                        }
                    }
                }
                else
                {
                    return;
                }

            }

       } // ValidateOpeningStock

        /// <summary>
        /// Merges all dictionary items into one table and then computes fills and credits. Rows of
        /// type -2 and -1 are collapsed, per item, into a single row each whose TOTAL is the running
        /// sum of their positive totals.
        /// </summary>
        public void ValidateClosingStock(CageDenominationsItems.CageDenominationsDictionary CurrenciesStockByUser, string IsoCodeColumnName, string DenominationColumnName, string TypeColumnName, string ChipIdColumnName, string QuantityColumnName, string TotalColumnName)
        {
            // The merged table that the DataTable overload of ValidateClosingStock receives.
            System.Data.DataTable _currencies_stocks_by_user;
            System.Data.DataRow _row_value_u;
            System.Data.DataRow _row_value;
            decimal _value_u;
            decimal _value; 
           
            _value = 0;
            _value_u = 0;
            _row_value = null;
            _row_value_u = null;

            // FullSystem skips everything, including the DataTable overload, so m_is_closing and
            // the fills and credits tables stay as they were.
            if (Type == Bralavia.Constants.Legacy.ClosingStockType.FullSystem)
            {
                return;
            }

            _currencies_stocks_by_user = null;

            foreach (System.Collections.Generic.KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _pair in CurrenciesStockByUser)
            {
                // Each item is one currency and type, so its running sums start again.
                _value = 0;
                _value_u = 0;

                if(_currencies_stocks_by_user == null)
                {
                    // The first item's ItemAmounts gives the schema; later rows are appended by
                    // position.
                    _currencies_stocks_by_user = _pair.Value.ItemAmounts.Clone();
                }

                foreach (System.Data.DataRow _row in _pair.Value.ItemAmounts.Rows)
                {
                    // Rows whose type column is empty or DBNull are dropped from the merge.
                    if (! string.IsNullOrEmpty(_row[TypeColumnName].ToString()))
                    {
                        // Types -2 and -1 are collapsed into one row per item as the summary
                        // describes. Their rows whose TOTAL is empty, zero or negative are
                        // dropped. Every other type is copied as it is.
                        switch (Convert.ToInt16(_row[TypeColumnName]))
                        {
                            case -2:
                                if (! string.IsNullOrEmpty(_row["TOTAL"].ToString()) && decimal.Parse(_row["TOTAL"].ToString()) > 0)
                                {
                                    // The first positive total of this type adds a new row, and
                                    // later ones overwrite TOTAL on that row. For example, totals
                                    // 10 and 5 leave one row with TOTAL 15, even when other rows
                                    // were appended between them.
                                    if (_value == 0)
                                        _row_value = _currencies_stocks_by_user.Rows.Add(_row.ItemArray);
                                    _value += decimal.Parse(_row["TOTAL"].ToString());
                                    _row_value["TOTAL"] = _value;
                                }
                                break;
                            // Same as the -2 case, but with its own running sum and row, so one
                            // item can produce one -2 row and one -1 row.
                            case -1:
                                if (!string.IsNullOrEmpty(_row["TOTAL"].ToString()) && decimal.Parse(_row["TOTAL"].ToString()) > 0)
                                {
                                    if (_value_u == 0)
                                        _row_value_u = _currencies_stocks_by_user.Rows.Add(_row.ItemArray);
                                    _value_u += decimal.Parse(_row["TOTAL"].ToString());
                                    _row_value_u["TOTAL"] = _value_u;
                                }
                                break;

                            default:
                                _currencies_stocks_by_user.Rows.Add(_row.ItemArray);
                                break;
                        }
                    }
                }
            }
            // An empty dictionary builds no table; an empty table is validated instead.
            if (_currencies_stocks_by_user == null)
            {
                // Gives the DataTable overload an empty table in the stored schema, so it still
                // resets fills and credits and builds empty ones.
                _currencies_stocks_by_user = CreateDatatable();
            }

            ValidateClosingStock(_currencies_stocks_by_user, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName, TotalColumnName);
        }

        /// <summary>
        /// Adjusts ClosingAmount in place. Rows in the credit dictionary are subtracted, and rows
        /// in the fill dictionary are added in cage auto mode. It returns false on any exception.
        /// </summary>
        public bool FixedBankRecalculateClosingAmount(CageDenominationsItems.CageDenominationsDictionary ClosingAmount,
                                                      out CageDenominationsItems.CageDenominationsDictionary RecalculateClosingAmount,
                                                   string IsoCodeColumnName, string DenominationColumnName, string TypeColumnName, string ChipIdColumnName, string QuantityColumnName, string TotalColumnName)
        {
            try
            {
                string _filter;
                System.Data.DataRow[] _rows;

                //Quantity
                decimal _new_quantity_c;
                decimal _new_quantity_f;

                //Amount
                decimal _new_total_m_c;
                decimal _new_total_m_f;


                // Only credit rows with a positive quantity or a positive total are applied. Each
                // one is matched in the ClosingAmount item with the same dictionary key.
                if(m_currencies_stocks_credits_user != null)
                {
                    foreach (System.Collections.Generic.KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _pair in m_currencies_stocks_credits_user)
                    {
                        foreach (System.Data.DataRow _row_con in _pair.Value.ItemAmounts.Rows)
                        {
                            if ( ( _row_con[QuantityColumnName] != DBNull.Value && decimal.Parse(_row_con[QuantityColumnName].ToString()) > 0)
                                || ( _row_con[TotalColumnName] != DBNull.Value && decimal.Parse(_row_con[TotalColumnName].ToString()) > 0) )
                            {
                                // This filter uses CAGE_CURRENCY_TYPE_ENUM, not the stored table's
                                // CAGE_CURRENCY_TYPE, because it runs against the caller's
                                // ItemAmounts tables. The type value goes into the text as it
                                // stands, with no int cast.
                                _filter = string.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE_ENUM = {2} ", _row_con[IsoCodeColumnName],
                                                                                                                                      Format.LocalNumberToDBNumber(_row_con[DenominationColumnName].ToString()),
                                                                                                                                      _row_con[TypeColumnName]);
                              if (_row_con[ChipIdColumnName] != DBNull.Value)
                                  _filter += string.Format("AND CHIP_ID = {0}", _row_con[ChipIdColumnName]);


                              _rows = ClosingAmount[_pair.Key].ItemAmounts.Select(_filter);

                              // Only the first matching closing row is changed. A credit with no
                              // match changes nothing.
                              if (_rows.Length > 0)
                              {
                                      _new_quantity_c = (_rows[0][QuantityColumnName] == DBNull.Value) ? 0 : Decimal.Parse(_rows[0][QuantityColumnName].ToString());
                                      _new_quantity_f = (_row_con[QuantityColumnName] == DBNull.Value) ? 0 : Decimal.Parse(_row_con[QuantityColumnName].ToString());

                                      // Example: a closing quantity of 20 with a credit of 5
                                      // becomes 15. The total is reduced the same way: a total of
                                      // 1000 less a credit of 250 gives 750.
                                      _rows[0][QuantityColumnName] = _new_quantity_c - _new_quantity_f;

                                      // An empty closing total counts as zero, as in the fill
                                      // branch.
                                      if (_rows[0][TotalColumnName].ToString() == string.Empty)
                                      {
                                          _new_total_m_c = 0;
                                      }
                                      else
                                      {
                                          _new_total_m_c = Decimal.Parse(_rows[0][TotalColumnName].ToString());
                                      }
                                      _new_total_m_f = string.IsNullOrEmpty(_row_con[TotalColumnName].ToString()) ? 0 : Decimal.Parse(_row_con[TotalColumnName].ToString());

                                      _rows[0][TotalColumnName] = _new_total_m_c - _new_total_m_f;
                              }
                            }
                        }
                    }
                }

                // Fills are added only in cage auto mode. Otherwise only credits change the
                // closing amount.
                if (m_currencies_stocks_fills_user != null && Cage.IsCageAutoMode())
                {
                    foreach (System.Collections.Generic.KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _pair in m_currencies_stocks_fills_user)
                    {
                        foreach (System.Data.DataRow _row_fil in _pair.Value.ItemAmounts.Rows)
                        {
                            if ( ( _row_fil[QuantityColumnName] != DBNull.Value && decimal.Parse(_row_fil[QuantityColumnName].ToString()) > 0 )
                                || ( _row_fil[TotalColumnName] != DBNull.Value && decimal.Parse(_row_fil[TotalColumnName].ToString()) > 0 ) )
                            {
                                _filter = string.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE_ENUM = {2} ", _row_fil[IsoCodeColumnName],
                                                                                                                                      Format.LocalNumberToDBNumber(_row_fil[DenominationColumnName].ToString()),
                                                                                                                                      _row_fil[TypeColumnName]);
                                if (_row_fil[ChipIdColumnName] != DBNull.Value)
                                    _filter += string.Format("AND CHIP_ID = {0}", _row_fil[ChipIdColumnName]);

                              _rows = ClosingAmount[_pair.Key].ItemAmounts.Select(_filter);

                              if (_rows.Length > 0)
                              {
                                      _new_quantity_c = (_rows[0][QuantityColumnName] == DBNull.Value) ? 0 : decimal.Parse(_rows[0][QuantityColumnName].ToString());
                                      _new_quantity_f = (_row_fil[QuantityColumnName] == DBNull.Value) ? 0 : decimal.Parse(_row_fil[QuantityColumnName].ToString());

                                      // Example: a closing quantity of 15 with a fill of 3 becomes
                                      // 18. Totals add the same way.
                                      _rows[0][QuantityColumnName] = _new_quantity_c + _new_quantity_f;

                                      if (_rows[0][TotalColumnName].ToString() == string.Empty)
                                      {
                                          _new_total_m_c = 0;
                                      }
                                      else
                                      {
                                          _new_total_m_c = decimal.Parse(_rows[0][TotalColumnName].ToString());
                                      }
                                      
                                      _new_total_m_f = string.IsNullOrEmpty(_row_fil[TotalColumnName].ToString()) ? 0 : decimal.Parse(_row_fil[TotalColumnName].ToString());

                                      _rows[0][TotalColumnName] = _new_total_m_c + _new_total_m_f;
                                  }
                              }
                        }
                      }
                    }

                }
            catch (Exception _ex)
            {
                // Changes made before the exception stay in ClosingAmount, because it is edited in
                // place.
                Log.Error(String.Format("ClosingStocks - FixedBankRecalculateClosingAmount(): {0}", _ex.Message));

                return false;
            }
            finally
            {

                // The out value is set on every path, including the exception path. It is the same
                // dictionary object that was passed in, not a copy.
                RecalculateClosingAmount = ClosingAmount;
            }

            return true;
        }

        /// <summary>
        /// Splits each counted row against the stored stock into a credit row (counted above
        /// stored) and a fill row (stored above counted). The two tables are appended in step and
        /// always have the same number of rows.
        /// </summary>
        public void ValidateClosingStock(System.Data.DataTable CurrenciesStockByUser, string IsoCodeColumnName, string DenominationColumnName, string TypeColumnName, string ChipIdColumnName, string QuantityColumnName, string TotalColumnName)
        {
            // Clearing these first means a FullSystem or ByValueDifference type leaves both tables
            // null instead of keeping a previous result.
            m_currencies_stocks_fills = null;
            m_currencies_stocks_credits = null;

            System.Data.DataRow[] _rows;
            string _filter = string.Empty;
            m_is_closing = true;

            if (Type == Bralavia.Constants.Legacy.ClosingStockType.FullSystem || Type == Bralavia.Constants.Legacy.ClosingStockType.ByValueDifference)
            {
                return;
            }

            m_currencies_stocks_credits = CreateDatatable();
            m_currencies_stocks_fills = CreateDatatable();

            int _quantity;
            decimal _total;
            int _r_quantity;
            decimal _r_total;

            foreach (System.Data.DataRow _row in CurrenciesStockByUser.Rows)
            {

                // The same key filter as in ValidateOpeningStock, except that the type value goes
                // into the text without an int cast.
                _filter = string.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE = {2} ", _row[IsoCodeColumnName], Format.LocalNumberToDBNumber(_row[DenominationColumnName].ToString()), _row[TypeColumnName]);

                if (_row[ChipIdColumnName] != DBNull.Value)
                    _filter += string.Format("AND CHIP_ID = {0}", _row[ChipIdColumnName]);

                _rows = CurrenciesStocks.Select(_filter);

                // Positional rows: ISO code, denomination, type, chip id and quantity 0, with
                // TOTAL left DBNull. The comparison below then overwrites the last row of each
                // table.
                m_currencies_stocks_credits.Rows.Add(new object[]{_row[IsoCodeColumnName],
                                                                  _row[DenominationColumnName],
                                                                  _row[TypeColumnName],
                                                                  _row[ChipIdColumnName],
                                                                  0});

                m_currencies_stocks_fills.Rows.Add(new object[]{_row[IsoCodeColumnName],
                                                                _row[DenominationColumnName],
                                                                _row[TypeColumnName],
                                                                _row[ChipIdColumnName],
                                                                0});

                // Counted values parsed from text, with DBNull taken as 0.
                _quantity   = _row[QuantityColumnName] == DBNull.Value ? 0 : Int32.Parse(_row[QuantityColumnName].ToString());
                _total      = _row[TotalColumnName] == DBNull.Value ? 0 : Decimal.Parse(_row[TotalColumnName].ToString());

                if (_rows.Length > 0)
                {
                    _r_quantity = _rows[0]["QUANTITY"] == DBNull.Value ? 0 : (int)_rows[0]["QUANTITY"];
                    _r_total = _rows[0]["TOTAL"] == DBNull.Value ? 0 : Decimal.Parse(_rows[0]["TOTAL"].ToString());

                    // A larger quantity or a larger total puts the whole difference into credits.
                    // Example: 10 stored units totalling 500 and 12 counted totalling 600 give a
                    // credit of 2 and 100, and a fill of 0 and 0.
                    if (_quantity > _r_quantity || _total > _r_total)
                    {
                        m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = _quantity - _r_quantity;
                        m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = 0;

                        m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = _total - _r_total;
                        m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = 0;
                    }
                    else if (_quantity < _r_quantity || _total < _r_total)
                    {
                        m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = 0;
                        m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = _r_quantity - _quantity;

                        m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = 0;
                        m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = _r_total - _total;
                    }
                    else
                    {
                        m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = 0;
                        m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = 0;

                        m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = 0;
                        m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = 0;
                    }

                }
                else
                {
                    // With no stored match, the whole counted quantity and total become the credit
                    // and the fill stays zero.
                    m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = _quantity;
                    m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = 0;

                    m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = _total;
                    m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = 0;
                }
            }

           
        }

        /// <summary>
        /// Saves only the chip rows of the dictionary: items typed ChipColor, ChipRedimible or
        /// ChipNoRedimible. Cash items are not stored. When there are no chip items the table stays
        /// null, and the stored stock is cleared.
        /// </summary>
        public bool Save(CageDenominationsItems.CageDenominationsDictionary ClosingStock,
                            string IsoCodeColumnName,
                            string DenominationColumnName,
                            string TypeColumnName,
                            string ChipIdColumnName,
                            string QuantityColumnName,
                            string TotalColumnName,
                            System.Data.SqlClient.SqlTransaction Trx, 
                            bool saveStock = true)
        { 
            DataTable _closing_stock_by_user;
            _closing_stock_by_user = null;
            
            foreach (System.Collections.Generic.KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _pair in ClosingStock)
            {
                if (_pair.Key.Type == Bralavia.Enums.CageCurrencyType.ChipColor ||
                   _pair.Key.Type == Bralavia.Enums.CageCurrencyType.ChipRedimible ||
                   _pair.Key.Type == Bralavia.Enums.CageCurrencyType.ChipNoRedimible)
                {
                    if (_closing_stock_by_user == null)
                    {
                        // The first chip item's schema is used; the rows of later chip items are
                        // appended by position.
                        _closing_stock_by_user = _pair.Value.ItemAmounts.Clone();
                    }

                    foreach (System.Data.DataRow _row in _pair.Value.ItemAmounts.Rows)
                    {
                        _closing_stock_by_user.Rows.Add(_row.ItemArray);
                    }
                }
            }

            return Save(_closing_stock_by_user, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName, TotalColumnName, Trx, saveStock);
        }

        /// <summary>
        /// Replaces the stored stock with the given table, mapped into the standard schema, and
        /// writes it with UpdateClosingStock. A null table clears the stored stock.
        /// </summary>
        public bool Save(System.Data.DataTable ClosingStock, 
                            string IsoCodeColumnName, 
                            string DenominationColumnName,
                            string TypeColumnName,
                            string ChipIdColumnName,
                            string QuantityColumnName, 
                            string TotalColumnName, 
                            System.Data.SqlClient.SqlTransaction Trx,
                            bool saveStock = true)
        {
            if (ClosingStock != null)
            {
                // Rows whose denomination is -200 are deleted from the caller's own table, matched
                // on the literal column DENOMINATION rather than DenominationColumnName.
                foreach (DataRow Row in ClosingStock.Select("DENOMINATION = " + (-200)))
                    Row.Delete();

                // Deleted rows stay in Rows until AcceptChanges, and reading their values throws.
                // Without this step MapDatatable would fail on those rows.
                ClosingStock.AcceptChanges();

                this.MapDatatable(ClosingStock, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName, TotalColumnName);
            }
            else
            {
                this.m_currencies_stocks_dt = null;
            }
            // saveStock false keeps the existing CS_STOCK on update. The in-memory table is still
            // replaced above.
            if (!this.UpdateClosingStock(Trx, saveStock))
            {
                Log.Error("Error ClosingStocks.Save()");
                return false;
            }
            return true;

        } // Save

        /// <summary>
        /// Writes type, flag and the current stock table without changing them first.
        /// </summary>
        public bool Save(System.Data.SqlClient.SqlTransaction Trx, bool saveStock = true)
        {
            if (!this.UpdateClosingStock(Trx, saveStock))
            {
                Log.Error("Error ClosingStocks.Save()");
                return false;
            }
            return true;

        } // Save



        /// <summary>
        /// Copies the caller's columns, chosen by name, into a new table with the fixed stored
        /// names and order. Extra columns are dropped, and every row is copied with no filtering.
        /// </summary>
        public void MapDatatable(System.Data.DataTable CurrenciesTable,
                                string IsoCodeColumnName,
                                string DenominationColumnName,
                                string TypeColumnName,
                                string ChipIdColumnName,
                                string QuantityColumnName,
                                string TotalColumnName)
        {
            this.m_currencies_stocks_dt = CreateDatatable();

            foreach (DataRow _row in CurrenciesTable.Rows)
            {


                m_currencies_stocks_dt.Rows.Add(new object[]{_row[IsoCodeColumnName],
                                                             _row[DenominationColumnName],
                                                             _row[TypeColumnName],
                                                             _row[ChipIdColumnName],
                                                             _row[QuantityColumnName],
                                                             _row[TotalColumnName]});
            }
        }

        public object Clone()
        {

            ClosingStocks _new_instance = (ClosingStocks)(this.MemberwiseClone());
            // The stored table is copied deeply. A null stored table makes Copy throw.
            _new_instance.m_currencies_stocks_dt = this.m_currencies_stocks_dt.Copy();
            _new_instance.m_currencies_stocks = this.m_currencies_stocks;
            _new_instance.m_type = this.m_type;
            _new_instance.m_cashier_id = this.m_cashier_id;
            _new_instance.m_sleeps_on_table = this.m_sleeps_on_table;
            // The fills and credits tables are assigned by reference, so both instances share
            // them. The user dictionaries and CashierIdOld are shared or copied by
            // MemberwiseClone.
            _new_instance.m_currencies_stocks_fills = this.m_currencies_stocks_fills;
            _new_instance.m_currencies_stocks_credits = this.m_currencies_stocks_credits;
            _new_instance.m_is_closing = this.m_is_closing;

            return _new_instance;
        }

        /// <summary>
        /// The stored schema. Rows.Add with object arrays in this class depends on this column
        /// order.
        /// </summary>
        public static DataTable CreateDatatable()
        {

            System.Data.DataTable _dt_stocks = new System.Data.DataTable("CLOSING_STOCKS");

            _dt_stocks.Columns.Add("ISO_CODE", typeof(String));
            _dt_stocks.Columns.Add("DENOMINATION", typeof(Decimal));
            // The type column holds the enum type itself, so filters compare it against integer
            // values.
            _dt_stocks.Columns.Add("CAGE_CURRENCY_TYPE", typeof(Bralavia.Enums.CageCurrencyType));
            _dt_stocks.Columns.Add("CHIP_ID", typeof(Int64));
            _dt_stocks.Columns.Add("QUANTITY", typeof(Int32));
            _dt_stocks.Columns.Add("TOTAL", typeof(Decimal));

            return _dt_stocks;
        }

        /// <summary>
        /// Adds one FILLER_IN movement per currency with a non-zero closing amount, but only when
        /// the stock sleeps on the table. It returns -1 when the movements fail to save and
        /// OperationId otherwise.
        /// </summary>
        public Int64 AddFillerOutMovement(Int64 OperationId, CashierSessionInfo CashierSessionInfo, SortedDictionary<CurrencyIsoType, Decimal> ClosingAmount, GamingTablesSessions _gt_session, DB_TRX _db_trx)
        {
            if (this != null)
            {
                if (this.SleepsOnTable)
                {
            CashierMovementsTable _movements = new CashierMovementsTable(CashierSessionInfo);

            foreach (KeyValuePair<CurrencyIsoType, decimal> _key_value_pair in ClosingAmount)
                    {

                        // Zero amounts produce no movement. Negative amounts are still recorded.
                        if (_key_value_pair.Value != 0)
                        {
                            // National-currency cash is keyed without an ISO code and with a null
                            // cage type. Every other currency or type passes its ISO code and its
                            // cage currency type converted from the exchange type.
                            if (_key_value_pair.Key.IsoCode == CurrencyExchange.GetNationalCurrency() && _key_value_pair.Key.Type == Bralavia.Enums.CurrencyExchangeType.CURRENCY)
                            { 

                                _movements.Add(OperationId, Bralavia.Enums.CASHIER_MOVEMENT.FILLER_IN, _key_value_pair.Value, 0
                                                                   , String.Empty //AccountName
                                                                    , String.Empty //TrackData
                                                                    , String.Empty //DocumentNumber
                                                                    , 0        // SessionBalance
                                                                    , 0        // PromoRedeemable
                                                                    , _gt_session.GamingTableSessionId
                                                                    , -1        // Value of FillerInId filled in FillerInClose operation
                                                                    , _key_value_pair.Key.Type
                                                                    , null      // CageCurrencyType = null ensures MovementType = FILLER_IN instead of CASH_IN
                                                                    , null      // CageSessionId
                                                                    , false      // PromoNotRedeemable
                                                                    );
                            }
                            else
                            {
                                _movements.Add(OperationId, Bralavia.Enums.CASHIER_MOVEMENT.FILLER_IN, _key_value_pair.Value, 0
                                                                   , String.Empty //AccountName
                                                                    , String.Empty //TrackData
                                                                    , _key_value_pair.Key.IsoCode
                                                                    , 0        // SessionBalance
                                                                    , 0        // PromoRedeemable
                                                                    , _gt_session.GamingTableSessionId
                                                                    , -1        // Value of FillerInId filled in FillerInClose operation
                                                                    , _key_value_pair.Key.Type
                                                                    , FeatureChips.ConvertToCageCurrencyType(_key_value_pair.Key.Type)
                                                                    , null      // CageSessionId
                                                                    , false      // PromoNotRedeemable
                                                                    );
                            }
                        }
                    }

                        // Save runs even when every amount was zero and nothing was added.
                        if (!_movements.Save(_db_trx.SqlTransaction))
                        {
                        return -1;
                    }
                }
            }

            // When the stock does not sleep on the table, no movement is written and the given id
            // is returned unchanged.
            return OperationId;
        }

        /// <summary>
        /// Creates the operation first, then the movements for it through the other overload.
        /// </summary>
        public Int64 AddFillerOutMovement(CashierSessionInfo CashierSessionInfo, SortedDictionary<CurrencyIsoType, Decimal> ClosingAmount, GamingTablesSessions _gt_session, DB_TRX _db_trx)
        {

            Int64 _operation_id = 0;

            // A gaming table session id greater than 0 picks FILLER_IN_CLOSE; otherwise FILLER_IN.
            Bralavia.Operations.Application.BusinessLayer.Operations.Dtos.InsertOperationRequestDto _insert_operation_request_dto =
                       WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory
                           .Create(CashierSessionInfo.CashierSessionId)
                           .Create(_gt_session.GamingTableSessionId > 0 ? OperationCode.FILLER_IN_CLOSE : OperationCode.FILLER_IN,
                                   0,
                                   CashierSessionInfo.CashierSessionId,
                                   0,
                                   0,
                                   0,
                                   0,
                                   0,
                                   0,
                                   String.Empty);

            var _operations_controller = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory
             .GetOperationsController(Bralavia.Logger.Log.GetLogger());



            if (this != null)
            {
                if (this.SleepsOnTable)
                {
                   
                    // The operation is inserted only when the stock sleeps on the table. Otherwise
                    // the id stays 0 and the overload returns 0 without writing movements.
                    var _res = _operations_controller.OperationsBusinessLogic.InsertOperation(_insert_operation_request_dto, _db_trx.SqlTransaction);
                    _operation_id = _res.DataOut;
                    // DataOut is read before Success is checked, but on failure -1 is returned
                    // instead.
                    if (!_res.Success)
                    {
                        Bralavia.Logger.Log.Error(string.Format("AddFillerOutMovement: Error saving cashier movement. SessionId: {0}.",
                                                             CashierSessionInfo.CashierSessionId));
                        return -1;
                    }
                }
            }

            return AddFillerOutMovement(_operation_id, CashierSessionInfo, ClosingAmount, _gt_session, _db_trx);
        }

        /// <summary>
        /// Rebuilds ClosingAmount from the given stock's positive totals, grouped by ISO code and
        /// exchange type. It reads the parameter's state, not this instance.
        /// </summary>
        public bool SetClosingAmountOnCloseFixedType(SortedDictionary<CurrencyIsoType, Decimal> ClosingAmount, ClosingStocks ClosingStocks)
        {
            try
            {
                // For other types, or when the stock does not sleep on the table, ClosingAmount is
                // left untouched and true is returned.
                if (ClosingStocks.Type == Bralavia.Constants.Legacy.ClosingStockType.Fixed && ClosingStocks.SleepsOnTable)
                {
                    ClosingAmount.Clear();
                    // National-currency cash is always present, starting at 0, even when no row
                    // adds to it.
                    ClosingAmount.Add(new CurrencyIsoType(CurrencyExchange.GetNationalCurrency(), Bralavia.Enums.CurrencyExchangeType.CURRENCY), ((decimal)(0.0)));
                    foreach (DataRow _row in ClosingStocks.CurrenciesStocks.Rows)
                    {
                        if (_row["TOTAL"] != DBNull.Value && (decimal)_row["TOTAL"] > 0)
                        {
                            // Non-chip rows always count. Chip rows count only when their chip set
                            // is found and marked Allowed; the condition reduces to a non-null set
                            // that is allowed.
                            if (!FeatureChips.IsChipsType((Bralavia.Enums.CageCurrencyType)_row["CAGE_CURRENCY_TYPE"])
                                || (FeatureChips.ChipsSets.GetChipsSetByChip((Int64)_row["CHIP_ID"]) != null && (FeatureChips.ChipsSets.GetChipsSetByChip((Int64)_row["CHIP_ID"]) == null || FeatureChips.ChipsSets.GetChipsSetByChip((Int64)_row["CHIP_ID"]).Allowed)))
                            {
                                if (!ClosingAmount.ContainsKey(new CurrencyIsoType(_row["ISO_CODE"].ToString(), FeatureChips.ConvertToCurrencyExchangeType((Bralavia.Enums.CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]))))
                                {
                                    ClosingAmount.Add(new CurrencyIsoType(_row["ISO_CODE"].ToString(), FeatureChips.ConvertToCurrencyExchangeType((Bralavia.Enums.CageCurrencyType)_row["CAGE_CURRENCY_TYPE"])), ((decimal)(0.0)));
                                }
                                // Rows with the same ISO code and exchange type add up. Example:
                                // two bill rows of one currency with totals 100 and 50 give that
                                // key 150.
                                ClosingAmount[new CurrencyIsoType(_row["ISO_CODE"].ToString(), FeatureChips.ConvertToCurrencyExchangeType((Bralavia.Enums.CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]))] += (decimal)_row["TOTAL"];
                            }
                        }
                    }
                }
                
            }
            catch (Exception _ex)
            {
                // On failure ClosingAmount may already be cleared and partly filled.
                Log.Exception(_ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the stock state of the current cashier and, when it differs, of CashierIdOld.
        /// </summary>
        public bool Reset(System.Data.SqlClient.SqlTransaction Trx, bool saveStock = true)
        {
            if (!this.ResetClosingStock(Trx, saveStock))
            {
                Log.Error("Error ClosingStocks.Reset()");
                return false;
            }
            return true;

        } // Reset

        #endregion // Public Functions

     #region Private Functions

        /// <summary>
        /// Opens a local DB_TRX just for the read and disposes it afterwards.
        /// </summary>
        private bool LoadClosingStockData(long CashierId)
        { 
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return LoadClosingStockData(CashierId, _db_trx.SqlTransaction);
            }
        }

        private bool LoadClosingStockData(long CashierId, System.Data.SqlClient.SqlTransaction Trx)
        {
            StringBuilder _sb;

            // The defaults stay in effect when no row exists: FullSystem, not on table, and no
            // stock text.
            m_cashier_id = CashierId;
            this.Type = Bralavia.Constants.Legacy.ClosingStockType.FullSystem;

            this.SleepsOnTable = false;
            m_currencies_stocks = string.Empty;

            try
            {
                _sb = new StringBuilder();
                _sb.AppendLine(" SELECT   CS_CASHIER_ID ");
                _sb.AppendLine("        , CS_CLOSING_STOCK_TYPE ");
                _sb.AppendLine("        , CS_SLEEPS_ON_TABLE ");
                _sb.AppendLine("        , CS_STOCK ");
                _sb.AppendLine("   FROM   CLOSING_STOCKS ");
                _sb.AppendLine("  WHERE   CS_CASHIER_ID = @pCashierId");



                // The command runs on the transaction's own connection, so it sees the
                // transaction's uncommitted writes.
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pCashierId", SqlDbType.Decimal).Value = CashierId;

                    using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
                    {
                        // The query is filtered by cashier id; if several rows matched, the values
                        // of the last one read would remain.
                        while (_sql_reader.Read())
                        {

                            m_cashier_id = _sql_reader.GetInt64(0);
                            this.Type = (Bralavia.Constants.Legacy.ClosingStockType)_sql_reader.GetInt32(1);
                            this.SleepsOnTable = _sql_reader.GetBoolean(2);
                            m_currencies_stocks = _sql_reader.IsDBNull(3) ? String.Empty : _sql_reader.GetString(3);

                        } // while
                    } // SqlDataReader
                } // SqlCommand

                // Parsed even when no row was found, which gives an empty table in the stored
                // schema. An exception before this line leaves the table unset and the method
                // returns false.
                m_currencies_stocks_dt = LoadDatatableFromXML(m_currencies_stocks);
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                return false;
            }

            return true;

        } // LoadClosingStockData

        /// <summary>
        /// Reads stored stock XML into a table in the CreateDatatable schema.
        /// </summary>
        private System.Data.DataTable LoadDatatableFromXML(String XML)
        {
            // A null or empty XML value gives an empty table, so callers always get a table with
            // the standard columns.
            if (String.IsNullOrEmpty(XML))
            {
                return CreateDatatable();
            }

            DataSet _ds;
            DataTable _dt_stock;
            System.IO.StringReader _sr;
            System.Xml.XmlReaderSettings _settings;

            _ds = new DataSet();
            _sr = new System.IO.StringReader(XML);
            // The target table is added to the DataSet before reading, so ReadXml fills its
            // existing columns. IgnoreSchema discards data that does not match that schema and
            // ignores the inline schema that DatatableToXML writes.
            _dt_stock = CreateDatatable();
            _ds.Tables.Add(_dt_stock);

            _settings = new System.Xml.XmlReaderSettings();
            // DTDs are refused and there is no resolver, so the reader does not fetch any external
            // resource.
            _settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
            _settings.XmlResolver = null;

            using (System.Xml.XmlReader _xr = System.Xml.XmlReader.Create(_sr, _settings))
            {
                _ds.ReadXml(_xr, System.Data.XmlReadMode.IgnoreSchema);
            }

            return _ds.Tables[0];
        }

        /// <summary>
        /// Serializes the stock table with its inline schema for the XML column. A null table or
        /// one with no rows yields no XML text.
        /// </summary>
        private String DatatableToXML(System.Data.DataTable CurrenciesStocks)
        {
            DataSet _ds = new DataSet();
            String XML = String.Empty;

            if (CurrenciesStocks != null && CurrenciesStocks.Rows.Count > 0)
            {
                // A copy of the table is added to a temporary DataSet only for writing, because a
                // DataTable can belong to only one DataSet at a time and a loaded one already does.
                _ds.Tables.Add(CurrenciesStocks.Copy());

                using (System.IO.StringWriter _sw = new System.IO.StringWriter())
                {
                    // WriteSchema puts the table definition in front of the data.
                    // LoadDatatableFromXML ignores it and relies on CreateDatatable.
                    _ds.WriteXml(_sw, System.Data.XmlWriteMode.WriteSchema);
                    XML = _sw.ToString();
                }
            }

            // Detaches the copy so the temporary DataSet releases it.
            _ds.Tables.Clear();
            return XML;

        }

        /// <summary>
        /// Inserts or updates this cashier's row with the current type, flag and stock in a single
        /// batch, and requires exactly one affected row.
        /// </summary>
        private bool UpdateClosingStock(System.Data.SqlClient.SqlTransaction Trx, bool saveStock)
        {

            try
            {
                StringBuilder _sb = new StringBuilder();
                _sb.AppendLine(" IF EXISTS ( SELECT   1 ");
                _sb.AppendLine("                   FROM   CLOSING_STOCKS");
                _sb.AppendLine("                  WHERE   CS_CASHIER_ID = @pCashierId ) ");
                _sb.AppendLine(" UPDATE   CLOSING_STOCKS ");
                _sb.AppendLine("    SET   CS_CLOSING_STOCK_TYPE = @pType ");
                _sb.AppendLine("        , CS_SLEEPS_ON_TABLE = @pSleepsOnTable ");
                // saveStock applies only to the UPDATE branch. A new row always gets CS_STOCK from
                // the INSERT.
                if (saveStock)
                {
                    _sb.AppendLine("        , CS_STOCK = @pStock ");
                }
                _sb.AppendLine("  WHERE   CS_CASHIER_ID = @pCashierId ");
                _sb.AppendLine(" ELSE ");
                _sb.AppendLine(" INSERT   CLOSING_STOCKS ");
                _sb.AppendLine("        ( CS_CASHIER_ID ");
                _sb.AppendLine("        , CS_CLOSING_STOCK_TYPE ");
                _sb.AppendLine("        , CS_SLEEPS_ON_TABLE ");
                _sb.AppendLine("        , CS_STOCK ) ");
                _sb.AppendLine(" VALUES ( @pCashierId ");
                _sb.AppendLine("        , @pType ");
                _sb.AppendLine("        , @pSleepsOnTable ");
                _sb.AppendLine("        , @pStock ) ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {

                    _cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value =  this.Type;
                    _cmd.Parameters.Add("@pSleepsOnTable", SqlDbType.Bit).Value = this.SleepsOnTable;
                    // The stock parameter is always bound because the INSERT branch uses it even
                    // when the UPDATE leaves CS_STOCK alone.
                    _cmd.Parameters.Add("@pStock", SqlDbType.Xml).Value = DatatableToXML(this.CurrenciesStocks);
                    _cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = this.CashierId;

                    if (_cmd.ExecuteNonQuery() != 1)
                    {
                        Log.Error("ClosingStock.UpdateClosingStock");
                        return false;
                    }

                } // SqlCommand

            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                return false;
            }
            return true;

        } // UpdateClosingStock

        /// <summary>
        /// Sets the type to 0 and the flag to false, and optionally rewrites the stock from an
        /// empty table. It updates only rows that already exist and never inserts.
        /// </summary>
        private bool ResetClosingStock(System.Data.SqlClient.SqlTransaction Trx, bool saveStock)
        {

            StringBuilder _sb;

            try
            {
                _sb = new StringBuilder();
                _sb.AppendLine(" UPDATE   CLOSING_STOCKS                        ");
                _sb.AppendLine("    SET   CS_CLOSING_STOCK_TYPE = @pType        ");
                _sb.AppendLine("        , CS_SLEEPS_ON_TABLE = @pSleepsOnTable  ");

                if (saveStock)
                {
                    _sb.AppendLine("        , CS_STOCK = @pStock                    ");
                }

                // Equal ids reset the single row; different ids reset both rows in one statement.
                if (this.CashierId == this.CashierIdOld)
                {
                    _sb.AppendLine("  WHERE   CS_CASHIER_ID = @pCashierIdOld        ");
                }
                else
                {
                    _sb.AppendLine("  WHERE   CS_CASHIER_ID IN (@pCashierId, @pCashierIdOld) ");
                }

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {

                    _cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = 0;
                    _cmd.Parameters.Add("@pSleepsOnTable", SqlDbType.Bit).Value = 0;
                    _cmd.Parameters.Add("@pStock", SqlDbType.Xml).Value = DatatableToXML(new DataTable());
                    _cmd.Parameters.Add("@pCashierIdOld", SqlDbType.BigInt).Value = this.CashierIdOld;

                    // @pCashierId is bound only when the WHERE clause uses it.
                    if (this.CashierId != this.CashierIdOld)
                    {
                        _cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = this.CashierId;
                    }

                    // At least one row must change. With two ids, one updated row is still a
                    // success.
                    if (_cmd.ExecuteNonQuery() < 1)
                    {
                        Log.Error("ClosingStock.ResetClosingStock");
                        return false;
                    }

                } // SqlCommand

            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                return false;
            }
            return true;

        } // ResetClosingStock

        #endregion // Private Functions
    }

}
