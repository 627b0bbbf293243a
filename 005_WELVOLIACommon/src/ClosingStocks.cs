//------------------------------------------------------------------------------
// DESCRIPTION: Abstracts the Cage ClosingStock data access methods 
//------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO;
using System.Security;
using System.Xml.XPath;
using WELVOLIA.Common;
using System.Linq;
using static WELVOLIA.Common.CageDenominationsItems;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds one cashier's closing-stock settings (type, the sleeps-on-table flag and a
  /// per-denomination stock table) and keeps them in the CLOSING_STOCKS database row. The
  /// constructors load that row, and its XML stock column is parsed into a DataTable with the fixed
  /// schema from CreateDatatable. The validation methods flatten the user's counted denominations
  /// and compare them with the stored stock: opening validation registers an alarm on each quantity
  /// mismatch, and closing validation fills the credits and fills tables for fixed stock. The Save
  /// and Reset methods write the state back within the caller's SqlTransaction, and the remaining
  /// methods turn the stored stock into closing amounts and cashier movements.
  /// </summary>
  public class ClosingStocks : System.ICloneable
  {
    // PUBLIC ENUM      
    public enum ClosingStockType
    {
      /// <summary>
      /// Stored as an integer in CS_CLOSING_STOCK_TYPE and read back with a cast. The validation
      /// methods return early for NONE, and ResetClosingStock writes this value (0).
      /// </summary>
      NONE = 0x00,
      /// <summary>
      /// The only type for which closing validation builds credits and fills tables, and the type
      /// that the one-row-argument Save leaves unwritten.
      /// </summary>
      FIXED = 0x01,
      /// <summary>
      /// Closing validation returns early for this type, and Save replaces the stored stock with
      /// the counted table.
      /// </summary>
      ROLLING = 0x02
    }

    #region Members

    /// <summary>
    /// Read from CS_SLEEPS_ON_TABLE. AddFillerOutMovement and SetClosingAmountOnCloseFixedType act
    /// only when it is true.
    /// </summary>
    private Boolean m_sleeps_on_table;
    /// <summary>
    /// The parsed stock, with the CreateDatatable columns ISO_CODE, DENOMINATION,
    /// CAGE_CURRENCY_TYPE, CHIP_ID, QUANTITY and TOTAL. It is serialized to XML on every update.
    /// </summary>
    private DataTable m_currencies_stocks_dt;
    /// <summary>
    /// The raw XML text from CS_STOCK as loaded. It is only the source for m_currencies_stocks_dt,
    /// and writes use the table instead.
    /// </summary>
    private String m_currencies_stocks;
    private ClosingStockType m_type;
    private Int64 m_cashier_id;
    /// <summary>
    /// Built by the table overload of ValidateClosingStock: one row per counted row, holding the
    /// shortfall of the counted amount against the stored stock.
    /// </summary>
    private DataTable m_currencies_stocks_fills;
    /// <summary>
    /// Built alongside the fills table: one row per counted row, holding the excess of the counted
    /// amount over the stored stock.
    /// </summary>
    private DataTable m_currencies_stocks_credits;
    /// <summary>
    /// Set by callers. FixedBankRecalculateClosingAmount subtracts these rows from the closing
    /// amounts, but only in cage auto mode.
    /// </summary>
    private CageDenominationsDictionary m_currencies_stocks_fills_user;
    /// <summary>
    /// Set by callers. FixedBankRecalculateClosingAmount always subtracts these rows from the
    /// closing amounts when the dictionary is set.
    /// </summary>
    private CageDenominationsDictionary m_currencies_stocks_credits_user;
    /// <summary>
    /// Set to true by the table overload of ValidateClosingStock, even when it then returns early.
    /// Nothing in this class sets it back to false.
    /// </summary>
    private Boolean m_is_closing;
    /// <summary>
    /// Used only by ResetClosingStock: when it differs from CashierId, the rows for both cashiers
    /// are reset.
    /// </summary>
    private Int64 m_cashier_id_old;
    #endregion

    #region Properties
    public DataTable CurrenciesStocks
    {
      get { return m_currencies_stocks_dt; }
      set { m_currencies_stocks_dt = value; }
    }
    public ClosingStockType Type
    {
      get { return m_type; }
      set { m_type = value; }
    }
    public Int64 CashierId
    {
      get { return m_cashier_id; }
      set { m_cashier_id = value; }
    }
    public Boolean SleepsOnTable
    {
      get { return m_sleeps_on_table; }
      set { m_sleeps_on_table = value; }
    }
    public DataTable CurrenciesStocksFills
    {
      get { return m_currencies_stocks_fills; }
    }
    public DataTable CurrenciesStocksCredits
    {
      get { return m_currencies_stocks_credits; }
    }
    public CageDenominationsDictionary CurrenciesStocksFillsUser
    {
      get { return m_currencies_stocks_fills_user; }
      set { m_currencies_stocks_fills_user = value; }
    }
    public CageDenominationsDictionary CurrenciesStocksCreditsUser
    {
      get { return m_currencies_stocks_credits_user; }
      set { m_currencies_stocks_credits_user = value; }
    }
    public Boolean IsClosing
    {
      get { return m_is_closing; }
    }
    public Int64 CashierIdOld
    {
      get { return m_cashier_id_old; }
      set { m_cashier_id_old = value; }
    }

    #endregion

    #region Constructor
    // Constructors
    public ClosingStocks(Int64 CashierId)
    {
      // Reads the row through its own DB_TRX. The boolean result is ignored, so a failed load
      // leaves the defaults set in LoadClosingStockData.
      LoadClosingStockData(CashierId);
    } // ClosingStocks

    public ClosingStocks(Int64 CashierId, SqlTransaction Trx)
    {
      // Reads within the caller's transaction, so the row is seen as that transaction sees it.
      LoadClosingStockData(CashierId, Trx);
    } // ClosingStocks
    #endregion

    #region Public
    /// <summary>
    /// Opening Stock Column validations
    /// </summary>
    /// <param name="CurrenciesStockByUser"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="IsoCodeColumnName"></param>
    /// <param name="DenominationColumnName"></param>
    /// <param name="TypeColumnName"></param>
    /// <param name="ChipIdColumnName"></param>
    /// <param name="QuantityColumnName"></param>
    public void ValidateOpeningStock(CageDenominationsDictionary CurrenciesStockByUser, CashierSessionInfo CashierSessionInfo, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName)
    {
      // With no closing-stock type there is nothing to compare against, so no alarm can be raised.
      if (Type == ClosingStockType.NONE)
      {
        return;
      }
      DataTable dtStockByUser = null;

      // Flattens every item's rows into one table so the table overload can match them row by row.
      foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _kvp in CurrenciesStockByUser)
      {
        if (dtStockByUser == null)
        {
          dtStockByUser = new DataTable();
          // Clone copies only the first item's columns and not its rows. This assumes every item
          // shares that column layout, because rows are added by position.
          dtStockByUser = _kvp.Value.ItemAmounts.Clone();
        }

        foreach (DataRow _row in _kvp.Value.ItemAmounts.Rows)
        {
          dtStockByUser.Rows.Add(_row.ItemArray);
        }
      }

      // An empty dictionary leaves the table null, and then nothing is validated.
      if (dtStockByUser == null)
      {
        return;
      }

      ValidateOpeningStock(dtStockByUser, CashierSessionInfo, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName);
    }

    /// <summary>
    /// Raises one alarm for each counted row whose quantity differs from the matching stored stock
    /// row. Counted rows with no stored match raise nothing. Unlike the dictionary overload, this
    /// overload does not check Type.
    /// </summary>
    public void ValidateOpeningStock(DataTable CurrenciesStockByUser, CashierSessionInfo CashierSessionInfo, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName)
    {
      foreach (DataRow _rowStockByUser in CurrenciesStockByUser.Rows)
      {
        Int32 _quantityByUser = 0;
        Int32 _quantity = 0;
        String _alarm_txt = String.Empty;
        // A missing stock table ends the whole method at the first row, so no later row is
        // checked.
        if (CurrenciesStocks != null)
        {
          // Select with all parameters to avoid problems with differences between
          String _filter = String.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE = {2} ",
                                                          _rowStockByUser[IsoCodeColumnName], Format.LocalNumberToDBNumber(_rowStockByUser[DenominationColumnName].ToString()), (Int32)_rowStockByUser[TypeColumnName]);
          // Chip rows are narrowed to the exact chip, so chips sharing a denomination and type are
          // compared separately.
          if (_rowStockByUser[ChipIdColumnName] != DBNull.Value)
          {
            _filter += String.Format(" AND CHIP_ID = {0}", _rowStockByUser[ChipIdColumnName]);
          }
          // The denomination was converted by LocalNumberToDBNumber so that the filter expression
          // reads a local decimal separator correctly.
          DataRow[] _stocks = CurrenciesStocks.Select(_filter);

          // Only the first matching stock row is used. For example, counted 5 against stored 3
          // raises an alarm quoting 5 and 3, and counted 3 against stored 3 raises none.
          if (_stocks.Length != 0)
          {
            // The counted quantity is parsed from text, so it may be held as a string or a number,
            // and a null counts as 0.
            _quantityByUser = (_rowStockByUser[QuantityColumnName] == DBNull.Value ? 0 : Int32.Parse(_rowStockByUser[QuantityColumnName].ToString()));
            _quantity = (_stocks[0]["QUANTITY"] == DBNull.Value ? 0 : (Int32)_stocks[0]["QUANTITY"]);

            if (_quantityByUser != _quantity)
            {
              string _alarm_description;
              // The description is chosen by currency type: bills and coins get a fixed label plus
              // the ISO code, chip types get FeatureChips' description, and any other type gets an
              // empty description.
              CageCurrencyType _type = (CageCurrencyType)(_rowStockByUser[TypeColumnName]);

              switch (_type)
              {
                case CageCurrencyType.Bill:
                  _alarm_description = string.Format("{0} ({1})", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL"), _rowStockByUser[IsoCodeColumnName].ToString());
                  break;
                case CageCurrencyType.Coin:
                  _alarm_description = string.Format("{0} ({1})", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"), _rowStockByUser[IsoCodeColumnName].ToString());
                  break;
                case CageCurrencyType.ChipsRedimible:
                case CageCurrencyType.ChipsNoRedimible:
                case CageCurrencyType.ChipsColor:
                  _alarm_description = FeatureChips.GetChipTypeDescription(FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)(_rowStockByUser[TypeColumnName])), _rowStockByUser[IsoCodeColumnName].ToString());
                  break;
                default:
                  _alarm_description = string.Empty;
                  break;
              }

              // A chip row's alarm names the chip as "set|chip|drawing". Colour chips leave out
              // the denomination, and redeemable and non-redeemable chips include it.
              if (_rowStockByUser[ChipIdColumnName] != DBNull.Value)
              {
                FeatureChips.Chips.Chip _chip = FeatureChips.Chips.GetChip((Int64)_rowStockByUser[ChipIdColumnName]);

                string _chip_name = string.Format("{0}|{1}|{2}", FeatureChips.ChipsSets.GetChipsSetByChip(_chip).Name, _chip.Name, _chip.Drawing);
                if ((CageCurrencyType)(_rowStockByUser[TypeColumnName]) == CageCurrencyType.ChipsColor)
                {
                  _alarm_txt = Resource.String("STR_ALARM_CLOSING_STOCK_MISMATCH_CHIPS_COLOR", CashierSessionInfo.TerminalName, _alarm_description, _chip_name, _quantityByUser, _quantity);
                }
                else
                {
                  _alarm_txt = Resource.String("STR_ALARM_CLOSING_STOCK_MISMATCH_CHIPS_RE_NR", CashierSessionInfo.TerminalName, _alarm_description, _rowStockByUser[DenominationColumnName], _chip_name, _quantityByUser, _quantity);
                }
              }
              else
              {
                // Cash rows quote the terminal, the type description, the denomination and both
                // quantities.
                _alarm_txt = Resource.String("STR_ALARM_CLOSING_STOCK_MISMATCH_CASH", CashierSessionInfo.TerminalName, _alarm_description, _rowStockByUser[DenominationColumnName], _quantityByUser, _quantity);
              }
              // The alarm records the authorizing user joined to the local machine name with "@".
              Alarm.Register(AlarmSourceCode.User, 0, CashierSessionInfo.AuthorizedByUserName + "@" + Environment.MachineName,
                                          AlarmCode.User_DenominationDepositUnbalanced, _alarm_txt);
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
    /// Closing Stock Column validations
    /// </summary>
    /// <param name="CurrenciesStockByUser"></param>
    /// <param name="IsoCodeColumnName"></param>
    /// <param name="DenominationColumnName"></param>
    /// <param name="TypeColumnName"></param>
    /// <param name="ChipIdColumnName"></param>
    /// <param name="QuantityColumnName"></param>
    /// <param name="TotalColumnName"></param>
    public void ValidateClosingStock(CageDenominationsDictionary CurrenciesStockByUser, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName, String TotalColumnName)
    {
      // Flattens the counted items like ValidateOpeningStock, then validates the result with the
      // table overload.
      DataTable dtStockByUser;
      Decimal _redimibleAmountUser = Decimal.Zero;
      Decimal _nonRedimibleAmountUser = Decimal.Zero;
      DataRow _nonRedimibleRow = null;
      DataRow _redimibleRow = null;

      if (Type == ClosingStockType.NONE)
      {
        return;
      }

      dtStockByUser = null;
      foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _kvp in CurrenciesStockByUser)
      {
        if (dtStockByUser == null)
        {
          dtStockByUser = _kvp.Value.ItemAmounts.Clone();
        }

        foreach (DataRow _row in _kvp.Value.ItemAmounts.Rows)
        {
          // Rows with an empty type value are dropped entirely and never reach validation.
          if (!String.IsNullOrEmpty(_row[TypeColumnName].ToString()))
          {
            // Type codes -1 and -2 are merged into one row each instead of being copied. Their
            // TOTAL column is read by its literal name rather than TotalColumnName.
            switch (Convert.ToInt16(_row[TypeColumnName]))
            {
              case -1:

                // Inside the switch, continue moves on to the next row of the inner loop, so
                // totals that are blank, zero or negative are skipped.
                if ((String.IsNullOrEmpty(_row["TOTAL"].ToString()) || (Decimal.Parse(_row["TOTAL"].ToString()) <= Decimal.Zero)))
                {
                  continue;
                }

                // Only positive totals are ever added, so the running sum is zero only before the
                // first one. The first contributing row is copied in and carries its other
                // columns. For example, totals 10 and 15 give one row with TOTAL 25.
                if (_nonRedimibleAmountUser == Decimal.Zero)
                {
                  _nonRedimibleRow = dtStockByUser.Rows.Add(_row.ItemArray);
                }
                _nonRedimibleAmountUser = _nonRedimibleAmountUser + Decimal.Parse(_row["TOTAL"].ToString());

                // This writes into the merged non-redeemable row, even when other rows have been
                // appended after it.
                _nonRedimibleRow["TOTAL"] = _nonRedimibleAmountUser;

                break;

              case -2:
                if ((String.IsNullOrEmpty(_row["TOTAL"].ToString()) || (Decimal.Parse(_row["TOTAL"].ToString()) <= Decimal.Zero)))
                {
                  continue;
                }

                // The same merge as for -1, kept in a separate row and running total.
                if (_redimibleAmountUser == Decimal.Zero)
                {
                  _redimibleRow = dtStockByUser.Rows.Add(_row.ItemArray);
                }
                _redimibleAmountUser = _redimibleAmountUser + Decimal.Parse(_row["TOTAL"].ToString());

                _redimibleRow["TOTAL"] = _redimibleAmountUser;

                break;

              default:

                // Every other type is copied unchanged, one row per counted row.
                dtStockByUser.Rows.Add(_row.ItemArray);
                break;
            }
          }
        }
      }

      // An empty dictionary leaves the table null; an empty table is validated instead.
      if (dtStockByUser == null)
      {
        dtStockByUser = CreateDatatable();
      }

      ValidateClosingStock(dtStockByUser, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName, TotalColumnName);
    }

    /// <summary>
    /// Subtracts the user's credit rows, and in cage auto mode also the fill rows, from the
    /// matching rows of ClosingAmount in place. Only rows with a positive quantity or total are
    /// subtracted. For example, a closing row of 10 units totalling 200 less a credit of 4 units
    /// totalling 80 becomes 6 and 120.
    /// </summary>
    public Boolean FixedBankRecalculateClosingAmount(CageDenominationsDictionary ClosingAmount, out CageDenominationsDictionary RecalculateClosingAmount, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName, String TotalColumnName)
    {
      try
      {
        if (m_currencies_stocks_credits_user != null)
        {

          foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _denominations in m_currencies_stocks_credits_user)
          {
            foreach (DataRow _dr in _denominations.Value.ItemAmounts.Rows)
            {
              if ((_dr[QuantityColumnName] != DBNull.Value && Decimal.Parse(_dr[QuantityColumnName].ToString()) > 0) || (_dr[TotalColumnName] != DBNull.Value && Decimal.Parse(_dr[TotalColumnName].ToString()) > 0))
              {
                String _filter = String.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE_ENUM = {2} ",
                                                                _dr[IsoCodeColumnName], Format.LocalNumberToDBNumber(_dr[DenominationColumnName].ToString()), _dr[TypeColumnName]);
                if (_dr[ChipIdColumnName] != DBNull.Value)
                {
                  _filter += String.Format("AND CHIP_ID = {0}", _dr[ChipIdColumnName]);
                }

                // The match is looked up only in the ClosingAmount item under the same key as the
                // credit item, and it filters on the CAGE_CURRENCY_TYPE_ENUM column.
                DataRow[] _CashStocksByUser = ClosingAmount[_denominations.Key].ItemAmounts.Select(_filter);

                // Only the first matching row is reduced. A credit with no matching row is dropped
                // without a log entry.
                if (_CashStocksByUser.Length != 0)
                {
                  Decimal _aux1 = (_CashStocksByUser[0][QuantityColumnName] == DBNull.Value ? 0 : Decimal.Parse(_CashStocksByUser[0][QuantityColumnName].ToString()));
                  Decimal _aux2 = (_dr[QuantityColumnName] == DBNull.Value ? 0 : Decimal.Parse(_dr[QuantityColumnName].ToString()));

                  _CashStocksByUser[0][QuantityColumnName] = _aux1 - _aux2;

                  // A blank closing total counts as zero, so the result can go negative.
                  Decimal total1 = (_CashStocksByUser[0][TotalColumnName].ToString() == string.Empty ? 0 : Decimal.Parse(_CashStocksByUser[0][TotalColumnName].ToString()));
                  Decimal total2 = Decimal.Parse(_dr[TotalColumnName].ToString());

                  _CashStocksByUser[0][TotalColumnName] = total1 - total2;
                }


              }
            }
          }
        }

        // Fills are subtracted only when the cage runs in auto mode. Credits above do not depend
        // on it.
        if (m_currencies_stocks_fills_user != null && Cage.IsCageAutoMode())
        {
          foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _denominations in m_currencies_stocks_fills_user)
          {
            foreach (DataRow _dr in _denominations.Value.ItemAmounts.Rows)
            {
              if ((_dr[QuantityColumnName] != DBNull.Value && Decimal.Parse(_dr[QuantityColumnName].ToString()) > 0) || (_dr[TotalColumnName] != DBNull.Value && Decimal.Parse(_dr[TotalColumnName].ToString()) > 0))
              {
                String _filter = String.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE_ENUM = {2} ",
                                                                _dr[IsoCodeColumnName], Format.LocalNumberToDBNumber(_dr[DenominationColumnName].ToString()), _dr[TypeColumnName]);
                if (_dr[ChipIdColumnName] != DBNull.Value)
                {
                  _filter += String.Format("AND CHIP_ID = {0}", _dr[ChipIdColumnName]);
                }
                DataRow[] _CashStocksByUser = ClosingAmount[_denominations.Key].ItemAmounts.Select(_filter);

                if (_CashStocksByUser.Length != 0)
                {
                  Decimal _aux1 = (_CashStocksByUser[0][QuantityColumnName] == DBNull.Value ? 0 : Decimal.Parse(_CashStocksByUser[0][QuantityColumnName].ToString()));
                  Decimal _aux2 = (_dr[QuantityColumnName] == DBNull.Value ? 0 : Decimal.Parse(_dr[QuantityColumnName].ToString()));

                  _CashStocksByUser[0][QuantityColumnName] = _aux1 - _aux2;

                  Decimal total1;
                  if (_CashStocksByUser[0][TotalColumnName].ToString() == string.Empty)
                  {
                    total1 = new decimal();
                  }
                  else
                  {
                    total1 = Decimal.Parse(_CashStocksByUser[0][TotalColumnName].ToString());
                  }

                  Decimal total2 = Decimal.Parse(_dr[TotalColumnName].ToString());

                  _CashStocksByUser[0][TotalColumnName] = total1 - total2;
                }
              }
            }
          }
        }


      }
      catch (Exception _ex)
      {
        // On an error, the rows changed before the exception stay changed, because the dictionary
        // is edited in place.
        Log.Error(String.Format("ClosingStocks - FixedBankRecalculateClosingAmount(): {0}", _ex.Message));
        return false;
      }
      finally
      {
        // Runs on both paths, so the out value is always the same dictionary instance that was
        // passed in, not a copy.
        RecalculateClosingAmount = ClosingAmount;
      }

      return true;
    } // FixedBankRecalculateClosingAmount

    /// <summary>
    /// For fixed stock, builds the credits and fills tables: one row in each for every counted row,
    /// in the same order, keyed like the stock. Both tables start each row at zero, and the
    /// matching comparison below decides which one receives the difference.
    /// </summary>
    public void ValidateClosingStock(DataTable CurrenciesStockByUser, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName, String TotalColumnName)
    {
      // Earlier results are dropped first, so NONE and ROLLING leave both tables null after the
      // call.
      m_currencies_stocks_fills = null;
      m_currencies_stocks_credits = null;

      DataRow[] _stocks;
      String _filter = String.Empty;
      m_is_closing = true;
      if (Type == ClosingStockType.NONE || Type == ClosingStockType.ROLLING)
      {
        return;
      }
      m_currencies_stocks_credits = CreateDatatable();
      m_currencies_stocks_fills = CreateDatatable();

      foreach (DataRow _rowStockByUser in CurrenciesStockByUser.Rows)
      {
        // Select with all parameters to avoid problems with differences between
        _filter = String.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND CAGE_CURRENCY_TYPE = {2} ",
                                                           _rowStockByUser[IsoCodeColumnName], Format.LocalNumberToDBNumber(_rowStockByUser[DenominationColumnName].ToString()), _rowStockByUser[TypeColumnName]);
        if (_rowStockByUser[ChipIdColumnName] != DBNull.Value)
        {
          _filter += String.Format("AND CHIP_ID = {0}", _rowStockByUser[ChipIdColumnName]);
        }
        _stocks = CurrenciesStocks.Select(_filter);

        // The five positional values fill the first five CreateDatatable columns. TOTAL starts
        // unset and is assigned in every branch below.
        m_currencies_stocks_credits.Rows.Add(_rowStockByUser[IsoCodeColumnName], _rowStockByUser[DenominationColumnName], _rowStockByUser[TypeColumnName], _rowStockByUser[ChipIdColumnName], 0);
        m_currencies_stocks_fills.Rows.Add(_rowStockByUser[IsoCodeColumnName], _rowStockByUser[DenominationColumnName], _rowStockByUser[TypeColumnName], _rowStockByUser[ChipIdColumnName], 0);

        Int32 _quantityByUser = (_rowStockByUser[QuantityColumnName] == DBNull.Value ? 0 : Int32.Parse(_rowStockByUser[QuantityColumnName].ToString()));
        Decimal _amountUser = (_rowStockByUser[TotalColumnName] == DBNull.Value ? 0 : Decimal.Parse(_rowStockByUser[TotalColumnName].ToString()));

        if (_stocks.Length != 0)
        {
          Int32 _quantity = (_stocks[0]["QUANTITY"] == DBNull.Value ? 0 : (Int32)_stocks[0]["QUANTITY"]);
          Decimal _amount = (_stocks[0]["TOTAL"] == DBNull.Value ? 0 : Decimal.Parse(_stocks[0]["TOTAL"].ToString()));

          // An excess in either quantity or amount counts as a credit. For example, stored 10
          // units totalling 1000 and counted 12 totalling 1200 give a credit of 2 and 200.
          if (_quantityByUser > _quantity || _amountUser > _amount)
          {
            m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = (_quantityByUser - _quantity);
            m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = 0;
            m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = (_amountUser - _amount);
            m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = 0;
          }
          else
          {
            // A shortfall counts as a fill. For example, stored 10 totalling 1000 and counted 7
            // totalling 700 give a fill of 3 and 300.
            if (_quantityByUser < _quantity || _amountUser < _amount)
            {
              m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = 0;
              m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = (_quantity - _quantityByUser);
              m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = 0;
              m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = (_amount - _amountUser);
            }
            else
            {
              m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = 0;
              m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = 0;
              m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = 0;
              m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = 0;
            }
          }
        }
        else
        {
          // With no stored row for this denomination, the whole counted quantity and amount become
          // the credit.
          m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["QUANTITY"] = _quantityByUser;
          m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["QUANTITY"] = 0;
          m_currencies_stocks_credits.Rows[m_currencies_stocks_credits.Rows.Count - 1]["TOTAL"] = _amountUser;
          m_currencies_stocks_fills.Rows[m_currencies_stocks_fills.Rows.Count - 1]["TOTAL"] = 0;
        }
      }
    } // ValidateClosingStock

    /// <summary>
    /// Keeps only the chip items (colour, non-redeemable and redeemable) before the table overload
    /// runs, so bills and coins are never written to the stored stock here.
    /// </summary>
    public Boolean Save(CageDenominationsDictionary ClosingStock, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName, String TotalColumnName, SqlTransaction Trx)
    {
      DataTable ClosingStockDataTable = null;
      // Only chip types are kept. If the dictionary holds no chips, an empty table is passed on.
      foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _kvp in ClosingStock)
      {
        // Save chips stock if any
        if (_kvp.Key.Type == CageCurrencyType.ChipsColor ||
            _kvp.Key.Type == CageCurrencyType.ChipsNoRedimible ||
            _kvp.Key.Type == CageCurrencyType.ChipsRedimible)
        {
          if (ClosingStockDataTable == null)
          {
            ClosingStockDataTable = _kvp.Value.ItemAmounts.Clone();
          }

          foreach (DataRow _row in _kvp.Value.ItemAmounts.Rows)
          {
            ClosingStockDataTable.Rows.Add(_row.ItemArray);
          }
        }
      }

      if (ClosingStockDataTable == null)
      {
        ClosingStockDataTable = CreateDatatable();
      }

      return Save(ClosingStockDataTable, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName, TotalColumnName, Trx);
    }

    public Boolean Save(DataTable ClosingStock, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName, String TotalColumnName, SqlTransaction Trx)
    {
      // FIXED returns true without writing, so the stored fixed stock is not replaced by the
      // counted one.
      if (Type != ClosingStockType.FIXED)
      {
        if (Type == ClosingStockType.NONE)
        {
          // With no type, the stock is cleared. DatatableToXML then turns the null table into an
          // empty string for CS_STOCK.
          m_currencies_stocks_dt = null;
        }
        else if (Type == ClosingStockType.ROLLING)
        {
          // Rows with denomination -200 are removed before mapping, so they are never stored.
          DataRow[] _dr = ClosingStock.Select("DENOMINATION = " + (-200));

          foreach (DataRow _row in _dr)
          {
            _row.Delete();
          }

          // AcceptChanges removes the deleted rows from the caller's table, so the caller sees
          // them gone too.
          ClosingStock.AcceptChanges();

          MapDatatable(ClosingStock, IsoCodeColumnName, DenominationColumnName, TypeColumnName, ChipIdColumnName, QuantityColumnName, TotalColumnName);
        }
        if (!UpdateClosingStock(Trx, true))
        {
          Log.Error("Error ClosingStocks.Save()");

          return false;
        }
      }

      return true;
    } // Save
    /// <summary>
    /// Writes the current type, flag and stock as they stand. With saveStock false an existing row
    /// keeps its CS_STOCK.
    /// </summary>
    public Boolean Save(SqlTransaction Trx, Boolean saveStock = true)
    {

      if (!UpdateClosingStock(Trx, saveStock))
      {
        Log.Error("Error ClosingStocks.Save()");

        return false;
      }

      return true;
    } // Save

    /// <summary>
    /// Replaces the stock table with a new CLOSING_STOCKS table, copying the six named columns of
    /// each row in CreateDatatable's column order.
    /// </summary>
    public void MapDatatable(DataTable CurrenciesTable, String IsoCodeColumnName, String DenominationColumnName, String TypeColumnName, String ChipIdColumnName, String QuantityColumnName, String TotalColumnName)
    {
      m_currencies_stocks_dt = CreateDatatable();
      foreach (DataRow _row in CurrenciesTable.Rows)
      {
        m_currencies_stocks_dt.Rows.Add(_row[IsoCodeColumnName], _row[DenominationColumnName],
                                         _row[TypeColumnName], _row[ChipIdColumnName],
                                         _row[QuantityColumnName], _row[TotalColumnName]);
      }
    }

    #endregion

    // Clone
    public Object Clone()
    {
      // MemberwiseClone already copies every field. Only the stock table is deep-copied, so the
      // fills, credits and user dictionaries stay shared with the original. This line throws if
      // the stock table is null.
      ClosingStocks _tmp = (ClosingStocks)this.MemberwiseClone();
      _tmp.m_currencies_stocks_dt = this.m_currencies_stocks_dt.Copy();
      _tmp.m_currencies_stocks = this.m_currencies_stocks;
      _tmp.m_type = this.m_type;
      _tmp.m_cashier_id = this.m_cashier_id;
      _tmp.m_sleeps_on_table = this.m_sleeps_on_table;
      _tmp.m_currencies_stocks_fills = this.m_currencies_stocks_fills;
      _tmp.m_currencies_stocks_credits = this.m_currencies_stocks_credits;
      _tmp.m_is_closing = this.m_is_closing;

      return _tmp;
    }

    #region Private
    /// <summary>
    /// The single schema for the stock, credits and fills tables and for XML loading. Positional
    /// Rows.Add calls in this class depend on this column order.
    /// </summary>
    public static DataTable CreateDatatable()
    {
      DataTable _dt;
      _dt = new DataTable("CLOSING_STOCKS");
      _dt.Columns.Add("ISO_CODE", typeof(String));
      _dt.Columns.Add("DENOMINATION", typeof(Decimal));
      _dt.Columns.Add("CAGE_CURRENCY_TYPE", typeof(CageCurrencyType));
      _dt.Columns.Add("CHIP_ID", typeof(Int64));
      _dt.Columns.Add("QUANTITY", typeof(Int32));
      _dt.Columns.Add("TOTAL", typeof(Decimal));

      return _dt;
    }
    #endregion

    /// <summary>
    /// Add Filler Out of Closing Stock if the Sleep on Table when the Gaming Table Cashier Session was Closed
    /// </summary>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="ClosingAmount"></param>
    /// <param name="_gt_session"></param>
    /// <param name="_db_trx"></param>
    /// <returns></returns>
    public Int64 AddFillerOutMovement(CashierSessionInfo CashierSessionInfo, SortedDictionary<CurrencyIsoType, decimal> ClosingAmount, GamingTablesSessions _gt_session, DB_TRX _db_trx)
    {
      // Returns 0 when the stock does not sleep on the table and nothing is written, -1 on a
      // failed insert or save, and otherwise the new operation id.
      Int64 _operation_id = 0;

      if (this != null && this.SleepsOnTable)

      {
        CashierMovementsTable _cashierMovementsTable = new CashierMovementsTable(CashierSessionInfo);

        if (!Operations.DB_InsertOperation(OperationCode.CLOSE_OPERATION,
                                              0,
                                              CashierSessionInfo.CashierSessionId,
                                              0,
                                              0,
                                              0,
                                              0,
                                              0,
                                              0,
                                              "",
                                              out _operation_id,
                                              _db_trx.SqlTransaction))
        {
          Log.Error("AddFillerOutMovement: Error saving cashier movement. SessionId: " + CashierSessionInfo.CashierSessionId + ".");

          return -1;
        }

        // Each non-zero amount becomes one FILLER_OUT_CLOSING_STOCK movement under the single
        // close operation, and zero amounts are skipped.
        foreach (var _item in ClosingAmount)
        {
          if (_item.Value != 0)
          {
            // Only national-currency cash takes the first branch. Every other key, chips or any
            // other currency, records its ISO code and the matching cage currency type.
            if (_item.Key.IsoCode == CurrencyExchange.GetNationalCurrency() && _item.Key.Type == CurrencyExchangeType.CURRENCY)
            {
              //currency
              _cashierMovementsTable.Add(_operation_id,
                                             CASHIER_MOVEMENT.FILLER_OUT_CLOSING_STOCK,
                                             _item.Value,
                                             0,
                                             string.Empty,
                                             string.Empty,
                                             string.Empty,
                                             0,
                                             0,
                                             _gt_session.GamingTableSessionId,
                                             _chips_sale_register_id: -1,
                                             p_currency_exchange_type: _item.Key.Type);
            }
            else
            {
              //chips
              _cashierMovementsTable.Add(_operation_id,
                                             CASHIER_MOVEMENT.FILLER_OUT_CLOSING_STOCK,
                                             _item.Value,
                                             0,
                                             String.Empty,
                                             string.Empty,
                                             _item.Key.IsoCode,
                                             0,
                                             0,
                                             _gt_session.GamingTableSessionId,
                                             _chips_sale_register_id: -1,
                                             p_currency_exchange_type: _item.Key.Type,
                                             p_cage_currency_type: FeatureChips.ConvertToCageCurrencyType(_item.Key.Type)
                                             );
            }
          }

        }
        // The movements are written together only after the loop, so a save failure after the
        // operation insert still returns -1.
        if (!_cashierMovementsTable.Save(_db_trx.SqlTransaction))
        {
          return -1;
        }

      }

      return _operation_id;
    } // AddFillerOutMovement

    /// <summary>
    /// Acts on the ClosingStocks argument rather than on this instance. For fixed stock that sleeps
    /// on the table, it rebuilds ClosingAmount from the stored stock, starting with national
    /// currency at zero.
    /// </summary>
    public Boolean SetClosingAmountOnCloseFixedType(SortedDictionary<CurrencyIsoType, Decimal> ClosingAmount, ClosingStocks ClosingStocks)
    {
      try
      {
        if (ClosingStocks.Type == ClosingStockType.FIXED && ClosingStocks.SleepsOnTable)
        {
          ClosingAmount.Clear();
          ClosingAmount.Add(new CurrencyIsoType(CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY), Decimal.Zero);
          foreach (DataRow _row in ClosingStocks.CurrenciesStocks.Rows)
          {
            // Only positive totals are added. For example, two rows with the same ISO code and
            // type, totalling 100 and 50, give 150 under their key.
            if (_row["TOTAL"] != DBNull.Value && (Decimal)_row["TOTAL"] > 0)
            {
              // Not count chips deactivated.
              if (!FeatureChips.IsChipsType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"])
                  || (FeatureChips.ChipsSets.GetChipsSetByChip((Int64)_row["CHIP_ID"]) != null
                  && (FeatureChips.ChipsSets.GetChipsSetByChip((Int64)_row["CHIP_ID"]) == null
                     || FeatureChips.ChipsSets.GetChipsSetByChip((Int64)_row["CHIP_ID"]).Allowed)))
              {
                if (!ClosingAmount.ContainsKey(new CurrencyIsoType(_row["ISO_CODE"].ToString(), FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]))))
                {
                  ClosingAmount.Add(new CurrencyIsoType(_row["ISO_CODE"].ToString(), FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"])), Decimal.Zero);
                }
                ClosingAmount[new CurrencyIsoType(_row["ISO_CODE"].ToString(), FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]))] += (Decimal)_row["TOTAL"];
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // On an exception, ClosingAmount may be left cleared or partly rebuilt.
        Log.Exception(_ex);

        return false;
      }
      return true;
    } // SetClosingAmountOnCloseFixedType

    #region PrivateMethods

    /// <summary>
    /// Sets the stored type to NONE, the flag to false and, with saveStock, the stock to an empty
    /// string, for CashierId and CashierIdOld. It changes only the database row, not this object's
    /// fields.
    /// </summary>
    public Boolean Reset(SqlTransaction Trx, Boolean saveStock = true)
    {
      if (!ResetClosingStock(Trx, saveStock))
      {
        Log.Error("Error ClosingStocks.Reset()");

        return false;
      }

      return true;
    }
    /// <summary>
    /// Load Closing Stock Data.
    /// </summary>
    /// <param name="CashierId"></param>
    /// <returns></returns>
    private Boolean LoadClosingStockData(Int64 CashierId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // The read runs inside a DB_TRX that is disposed when the using block ends.
        return LoadClosingStockData(CashierId, _db_trx.SqlTransaction);
      }
    }

    private Boolean LoadClosingStockData(Int64 CashierId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      // The defaults are set before the query, so a cashier with no row ends up with NONE, not
      // sleeping and an empty stock table.
      m_cashier_id = CashierId;
      this.Type = ClosingStockType.NONE;
      this.SleepsOnTable = false;
      this.m_currencies_stocks = string.Empty;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   CS_CASHIER_ID ");
        _sb.AppendLine("        , CS_CLOSING_STOCK_TYPE ");
        _sb.AppendLine("        , CS_SLEEPS_ON_TABLE ");
        _sb.AppendLine("        , CS_STOCK ");
        _sb.AppendLine("   FROM   CLOSING_STOCKS ");
        _sb.AppendLine("  WHERE   CS_CASHIER_ID = @pCashierId");

        using (SqlCommand _dc = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {

          _dc.Parameters.Add("@pCashierId", SqlDbType.Decimal).Value = CashierId;

          using (SqlDataReader _reader = _dc.ExecuteReader())
          {
            // If several rows matched, the last one read would win.
            while (_reader.Read())
            {
              m_cashier_id = _reader.GetInt64(0);
              this.Type = (ClosingStockType)_reader.GetInt32(1);
              this.SleepsOnTable = _reader.GetBoolean(2);
              this.m_currencies_stocks = _reader.IsDBNull(3) ? string.Empty : _reader.GetString(3);
            }
          }
        }

        // An empty or null stock string gives an empty table with the standard schema. If an
        // exception occurs before this line, the table field is not assigned.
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
    /// Loads the XML into a DataSet that already holds the CLOSING_STOCKS table. IgnoreSchema keeps
    /// that table's typed columns and ignores any schema in the XML. The returned table is _dt
    /// itself.
    /// </summary>
    private DataTable LoadDatatableFromXML(String XML)
    {
      DataTable _dt = new DataTable();

      if (String.IsNullOrEmpty(XML))
      {
        return CreateDatatable();
      }

      DataSet _ds = new DataSet();
      StringReader _sr = new StringReader(XML);
      _dt = CreateDatatable();
      _ds.Tables.Add(_dt);

      XmlReaderSettings _settings = new XmlReaderSettings();
      // DTDs are ignored and, with no resolver, no external resource is fetched while parsing.
      _settings.DtdProcessing = DtdProcessing.Ignore;
      _settings.XmlResolver = null;

      using (XmlReader _xr = XmlReader.Create(_sr, _settings))
      {
        _ds.ReadXml(_xr, XmlReadMode.IgnoreSchema);
      }

      return _ds.Tables[0];
    } // LoadDatatableFromXML

    private String DatatableToXML(DataTable CurrenciesStocks)
    {
      DataSet _ds = new DataSet();
      String _xml = String.Empty;

      // A null or empty table produces an empty string, so an empty stock is stored as empty text
      // rather than as XML.
      if (CurrenciesStocks != null && CurrenciesStocks.Rows.Count > 0)
      {
        // A copy is added because a DataTable can belong to only one DataSet, and the caller's
        // table may need to stay free of it.
        _ds.Tables.Add(CurrenciesStocks.Copy());
        using (StringWriter _sw = new StringWriter())
        {
          // The schema is written with the data. LoadDatatableFromXML reads it back with
          // IgnoreSchema and relies on its own columns.
          _ds.WriteXml(_sw, XmlWriteMode.WriteSchema);
          _xml = _sw.ToString();
        }
      }
      _ds.Tables.Clear();

      return _xml;

    } // DatatableToXML

    private Boolean UpdateClosingStock(SqlTransaction Trx, Boolean saveStock = true)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" IF EXISTS ( SELECT   1 ");
        _sb.AppendLine("                   FROM   CLOSING_STOCKS");
        _sb.AppendLine("                  WHERE   CS_CASHIER_ID = @pCashierId ) ");
        _sb.AppendLine(" UPDATE   CLOSING_STOCKS ");
        _sb.AppendLine("    SET   CS_CLOSING_STOCK_TYPE = @pType ");
        _sb.AppendLine("        , CS_SLEEPS_ON_TABLE = @pSleepsOnTable ");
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
          // The enum is passed as a BigInt, and LoadClosingStockData reads it back with GetInt32.
          _cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = this.Type;
          _cmd.Parameters.Add("@pSleepsOnTable", SqlDbType.Bit).Value = this.SleepsOnTable;
          _cmd.Parameters.Add("@pStock", SqlDbType.Xml).Value = DatatableToXML(this.CurrenciesStocks);
          _cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = this.CashierId;

          // Exactly one row must be changed by the update or the insert, or the call counts as
          // failed.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("ClosingStock.UpdateClosingStock");
            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // UpdateClosingStock

    /// <summary>
    /// Resets every matching row to type 0, not sleeping and an empty stock.
    /// </summary>
    private Boolean ResetClosingStock(SqlTransaction Trx, Boolean saveStock)
    {
      StringBuilder _sb;
      String _cashiers = string.Empty;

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

        // With the same id, one parameterized row is targeted. Otherwise both Int64 ids are
        // written into an IN list, so the two cashiers' rows are reset together.
        if (CashierId == CashierIdOld)
        {
          _sb.AppendLine("  WHERE   CS_CASHIER_ID = @pCashierIdOld        ");
        }
        else
        {
          _cashiers = this.CashierId.ToString() + "," + CashierIdOld.ToString();
          _sb.Append("  WHERE   CS_CASHIER_ID IN (");
          _sb.Append(_cashiers);
          _sb.Append(") ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = 0;
          _cmd.Parameters.Add("@pSleepsOnTable", SqlDbType.Bit).Value = 0;
          // An empty table serializes to an empty string, so CS_STOCK is cleared to empty text.
          _cmd.Parameters.Add("@pStock", SqlDbType.Xml).Value = DatatableToXML(new DataTable());

          if (CashierId == CashierIdOld)
          {
            _cmd.Parameters.Add("@pCashierIdOld", SqlDbType.BigInt).Value = CashierIdOld;
          }


          // At least one row must change. When resetting two cashiers, one matching row is enough
          // to succeed.
          if (_cmd.ExecuteNonQuery() < 1)
          {
            Log.Error("ClosingStock.ResetClosingStock");
            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // ResetClosingStock

    #endregion
  }
}
