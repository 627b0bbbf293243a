/*
 * Builds the bill and coin items for one terminal's box (cash in) or hopper (cash out).
 * GetTerminalCurrencyItems opens its own transaction, finds the terminal's currency id and maps
 * the box type to a cash direction. It then fills the items from that terminal currency's details
 * or, when the terminal has none, from the allowed cage denominations of the national currency.
 * Every item starts with a null Quantity and uses the show-denominations flag read once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class TerminalCurrencyOperation
  {
    #region Members

    /// <summary>
    /// Read once per instance, so a changed general parameter only affects instances created
    /// afterwards.
    /// </summary>
    private Boolean m_show_denominations;

    #endregion

    #region Constructors

    /// <summary>
    /// Reads whether denominations have to be shown
    /// </summary>
    public TerminalCurrencyOperation()
    {
      // Only the value 1 turns denominations on, and a missing parameter defaults to 1. Any other
      // value, such as 0 or 2, turns them off.
      m_show_denominations = (GeneralParam.GetInt32("Cage", "ShowDenominations", 1) == 1);
    }


    #endregion

    #region Public Method

    /// <summary>
    /// Returns true with the item list, which may be empty, once the reads are committed. Any
    /// exception, including an unsupported box type, is logged and gives false with a null list.
    /// </summary>
    public Boolean GetTerminalCurrencyItems(int TerminalId, TerminalBoxType TerminalBoxType, out List<TerminalCurrencyItem> TerminalCurrencyItems)
    {
      Int32? terminal_currency_id;
      List<TerminalCurrencyItem> terminal_currency_items;

      terminal_currency_items = new List<TerminalCurrencyItem>();

      TerminalCurrency _terminal_currency = new TerminalCurrency();
      // Placeholder only: the switch below either replaces this value or throws.
      TerminalCashDirection _terminal_cash_direction = TerminalCashDirection.Both;
      
      TerminalCurrencyItems = null;

      try
      {
        using (SqlTransaction _sql_trx = WGDB.Connection().BeginTransaction())
        {
          // A null id means there is no terminal row, the currency column is NULL, or the lookup
          // failed. All three cases fall back to the cage list below.
          terminal_currency_id = _terminal_currency.GetTerminalCurrencyIdByTerminalId(TerminalId, _sql_trx);

          switch (TerminalBoxType)
          {
            case TerminalBoxType.Box:
              _terminal_cash_direction = TerminalCashDirection.In;
              break;
            case TerminalBoxType.Hopper:
              _terminal_cash_direction = TerminalCashDirection.Out;
              break;
            default:
              // Throwing here leaves the transaction uncommitted. The catch below logs the message
              // and the method returns false.
              throw new Exception(string.Format("The TerminalBoxType '{0}' is invalid for the GetTerminalCurrencyItems method", TerminalBoxType.ToString()));
          }

          if (!terminal_currency_id.HasValue)
          {
            GetTerminalCurrencyItemsFromCage(CurrencyExchange.GetNationalCurrency(), _terminal_cash_direction, out terminal_currency_items, _sql_trx);
          }
          else
          {
            GetTerminalCurrencyItemsFromTerminalCurrency(terminal_currency_id.Value, _terminal_cash_direction, out terminal_currency_items, _sql_trx);
            
          }

          // Commit runs only after both reads succeed. An exception before it skips the commit,
          // and the using block disposes the transaction.
          _sql_trx.Commit();
          TerminalCurrencyItems = terminal_currency_items;

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get the bill and coin items of a terminal currency for the given direction
    /// </summary>
    /// <param name="TerminalCurrencyId"></param>
    /// <param name="TerminalCashDirection"></param>
    /// <param name="TerminalCurrencyItems"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private void GetTerminalCurrencyItemsFromTerminalCurrency(int TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, out List<TerminalCurrencyItem> TerminalCurrencyItems, SqlTransaction Trx)
    {
      TerminalCurrency _terminal_currency = new TerminalCurrency();
      TerminalCurrencyItem _terminal_currency_item;
      TerminalCurrencyInfo _terminal_currency_info = null;


      // Starts as an empty list, so a missing currency or detail list returns no items rather than
      // null.
      TerminalCurrencyItems = new List<TerminalCurrencyItem>();

      // The details come back already filtered by direction in SQL. The direction test below
      // checks the same condition again.
      _terminal_currency_info = _terminal_currency.GetTerminalCurrencyById(TerminalCurrencyId, TerminalCashDirection, Trx);

      if(_terminal_currency_info != null && _terminal_currency_info.TerminalCurrencyDetailsList != null)
      {
        foreach (TerminalCurrencyDetailsInfo _terminal_currency_deatils_info in _terminal_currency_info.TerminalCurrencyDetailsList)
        {
          if(_terminal_currency_deatils_info.TerminalCashDirection == TerminalCashDirection)
          {
            // Only Bill and Coin rows become items; rows of any other currency type are skipped.
            if (_terminal_currency_deatils_info.CurrencyType == CageCurrencyType.Bill || _terminal_currency_deatils_info.CurrencyType == CageCurrencyType.Coin)
            {
              // The initializer runs after the constructor, so Quantity ends null even when the
              // constructor set it to 1. Items without denominations read m_total for Total and
              // for their strings, so they are unaffected.
              _terminal_currency_item = new TerminalCurrencyItem(_terminal_currency_deatils_info.IsoCode,
                                                                 CurrencyExchangeType.CURRENCY,
                                                                 m_show_denominations)
              {
                Denomination = _terminal_currency_deatils_info.Denomination,
                CageCurrencyType = _terminal_currency_deatils_info.CurrencyType,
                TerminalCashDirection = TerminalCashDirection,
                Quantity = null
              };

              TerminalCurrencyItems.Add(_terminal_currency_item);
            }
          }
        }
      }      
    }

    /// <summary>
    /// Get the allowed bill and coin items of the cage for the given currency
    /// </summary>
    /// <param name="IsoCode"></param>
    /// <param name="TerminalCashDirection"></param>
    /// <param name="TerminalCurrencyItems"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private void GetTerminalCurrencyItemsFromCage(String IsoCode, TerminalCashDirection TerminalCashDirection, out List<TerminalCurrencyItem> TerminalCurrencyItems, SqlTransaction Trx)
    {
      // This method has no try block. A failed query leaves the out list null and the exception
      // reaches the caller's catch.
      TerminalCurrencyItems = null;
      List<TerminalCurrencyItem> _terminal_currency_items = new List<TerminalCurrencyItem>();
      StringBuilder _sb;
      TerminalCurrencyItem _terminal_currency_item;

      _sb = new StringBuilder();

      _sb.AppendLine("SELECT   CGC_ISO_CODE");
      _sb.AppendLine("       , CGC_DENOMINATION");
      _sb.AppendLine("       , CGC_ALLOWED");
      _sb.AppendLine("       , CGC_CAGE_CURRENCY_TYPE");
      _sb.AppendLine("  FROM   CAGE_CURRENCIES");
      _sb.AppendLine(" WHERE   CGC_ISO_CODE = @pIsoCode");
      _sb.AppendLine("   AND   CGC_ALLOWED  = @pAllowed");
      // Non-positive denominations are excluded and the largest denomination comes first, so the
      // items appear in descending value.
      _sb.AppendLine("   AND   CGC_DENOMINATION > 0");
      _sb.AppendLine(" ORDER   BY CGC_DENOMINATION DESC");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = IsoCode;
        _sql_cmd.Parameters.Add("@pAllowed", SqlDbType.Bit).Value = true;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          while (_reader.Read())
          {
            if ((CageCurrencyType)_reader[3] == CageCurrencyType.Bill || (CageCurrencyType)_reader[3] == CageCurrencyType.Coin)
            {
              _terminal_currency_item = new TerminalCurrencyItem((string)_reader[0],
                                                                 CurrencyExchangeType.CURRENCY,
                                                                 m_show_denominations)
              {
                Denomination = System.Convert.ToDecimal(_reader[1]),
                CageCurrencyType = (WELVOLIA.Common.CageCurrencyType)_reader[3],
                TerminalCashDirection = TerminalCashDirection,
                Quantity = null
              };

              _terminal_currency_items.Add(_terminal_currency_item);
            }
          }

          TerminalCurrencyItems = _terminal_currency_items;
        }
      }
    } 
    
    #endregion

  }
}
