/*
 * Builds the list of denomination items for a terminal's cash-in or cash-out box.
 * GetTerminalCurrencyItems opens its own transaction and looks up the terminal's configured
 * currency id. It then loads items either from that TERMINAL_CURRENCY configuration or, when the
 * terminal has none, from the allowed national-currency denominations in CAGE_CURRENCIES. Only
 * bill and coin rows become items, each created with a null Quantity, the CURRENCY exchange type
 * and DECLARED_PRE_COLLECTION. The m_show_denominations value, fixed by the constructor, is passed
 * to every item and decides whether the items work per denomination or as totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.CommonA;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Enums.TerminalConfiguration.Entities;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingHall
{
  public class TerminalCurrencyOperation
  {
    /// <summary>
    /// Passed as UseDenominations to each item that is built.
    /// </summary>
    private Boolean m_show_denominations;

    public TerminalCurrencyOperation()
    {
      // True only when the cage setting shows all denominations.
      m_show_denominations = Misc.CageDenominationsShowMode().Equals(ShowDenominationsMode.ShowAllDenominations);
    }

    

    public TerminalCurrencyOperation(Boolean TerminalShowDenominations)
    {
      // Either the cage setting or the terminal's own flag turns per-denomination items on.
      m_show_denominations = Misc.CageDenominationsShowMode().Equals(ShowDenominationsMode.ShowAllDenominations) || TerminalShowDenominations;
    }

    /// <summary>
    /// This method will obtain the list of the terminal currency items
    /// </summary>
    public Boolean GetTerminalCurrencyItems(Int32 TerminalId, TerminalBoxType TerminalBoxType, out List<TerminalCurrencyItem> TerminalCurrencyItems)
    {
      TerminalCurrency _terminal_currency;

      // Declared outside the try so that the code after the catch can check it.
      SqlTransaction _sql_trx = null;
      Int32? _terminal_currency_id;
      List<TerminalCurrencyItem> _terminal_currency_item = new List<TerminalCurrencyItem>();
      _terminal_currency = new TerminalCurrency();
      // Starts as CashIn and is overwritten by the box-type check below.
      TerminalCashDirection _terminal_cash_direction = TerminalCashDirection.CashIn;

      TerminalCurrencyItems = null;

      try
      {
        using (_sql_trx = WGDB.Connection().BeginTransaction())
        {

          // The lookup runs before the box type is validated, and a lookup error comes back as a
          // null id. A null id sends the method to the cage path.
          _terminal_currency_id = _terminal_currency.GetTerminalCurrencyIdByTerminalId(TerminalId, _sql_trx);

          // Only CashIn and CashOut are accepted. Any other box type throws, the exception is
          // logged, and the method returns false with a null list.
          if (TerminalBoxType == TerminalBoxType.CashIn)
          {
            _terminal_cash_direction = TerminalCashDirection.CashIn;
          }
          else if (TerminalBoxType == TerminalBoxType.CashOut)
          {
            _terminal_cash_direction = TerminalCashDirection.CashOut;
          }
          else
          {
            throw new Exception(string.Format("The TerminalBoxType '{0}' is invalid for the GetTerminalCurrencyItems method", TerminalBoxType.ToString()));
          }

          // A terminal with no configured currency falls back to the national currency's cage
          // denominations for the chosen direction.
          if (!_terminal_currency_id.HasValue)
          {
            //get registers from CAGE_CURRENCIES table...
            GetTerminalCurrencyItemsFromCage(CurrencyExchange.GetNationalCurrency(), _terminal_cash_direction, out _terminal_currency_item, _sql_trx);
          }
          else
          {
            //get registers from TERMINAL_CURRENCY table...
            GetTerminalCurrencyItemsFromTerminalCurrency((Int32)_terminal_currency_id, _terminal_cash_direction, out _terminal_currency_item, _sql_trx);
          }

          // The transaction only reads data. The items are exposed only after the commit succeeds.
          _sql_trx.Commit();
          TerminalCurrencyItems = _terminal_currency_item;
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after an exception, when the transaction still reports a connection.
      if (null != _sql_trx && null != _sql_trx.Connection)
      {
        _sql_trx.Rollback();
      }

      return false;
    }


    /// <summary>
    /// This method will get the list of terminal currency items from terminal currency configuration...
    /// </summary>
    private void GetTerminalCurrencyItemsFromTerminalCurrency(Int32 TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, out List<TerminalCurrencyItem> TerminalCurrencyItems, SqlTransaction Trx)
    {

      // If the currency or its detail list is null, the result is an empty list rather than null.
      // The direction is re-checked per row, although the details query already filters by it.
      TerminalCurrency _terminal_currency = new TerminalCurrency();
      TerminalCurrencyInfo _terminal_currency_info = null;
      TerminalCurrencyItems = new List<TerminalCurrencyItem>();

      _terminal_currency_info = _terminal_currency.GetTerminalCurrencyById(TerminalCurrencyId, TerminalCashDirection, Trx);

      if (_terminal_currency_info != null && _terminal_currency_info.TerminalCurrencyDetailsList != null)
      {
        foreach (TerminalCurrencyDetailsInfo _terminal_currency_details_info in _terminal_currency_info.TerminalCurrencyDetailsList)
        {
          if (_terminal_currency_details_info.TerminalCashDirection == TerminalCashDirection)
          {
            // Currency types other than Bill and Coin are skipped.
            if (_terminal_currency_details_info.CurrencyType == CageCurrencyType.Bill ||
            _terminal_currency_details_info.CurrencyType == CageCurrencyType.Coin)
            {
              TerminalCurrencyItem _cashier_op_details = new TerminalCurrencyItem(_terminal_currency_details_info.IsoCode
                                                                                , CurrencyExchangeType.CURRENCY
                                                                                , m_show_denominations)
              {
                Denomination = _terminal_currency_details_info.Denomination,
                CageCurrencyType = _terminal_currency_details_info.CurrencyType,
                TerminalCashDirection = TerminalCashDirection,
                Quantity = null,
                CollectionType = CollectionType.DECLARED_PRE_COLLECTION
              };

              TerminalCurrencyItems.Add(_cashier_op_details);
            }
          }
        }
      }
    }


    /// <summary>
    /// This method get the currency items from the CAGE...
    /// </summary>
    private void GetTerminalCurrencyItemsFromCage(String IsoCode, TerminalCashDirection TerminalCashDirection, out List<TerminalCurrencyItem> TerminalCurrencyItems, SqlTransaction Trx)
    {
      // This method has no try block, so SQL or cast errors propagate to GetTerminalCurrencyItems,
      // which logs them and returns false.
      TerminalCurrencyItems = null;
      List<TerminalCurrencyItem> _terminal_currency_item = new List<TerminalCurrencyItem>();

      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CGC_ISO_CODE");
      _sb.AppendLine("       , CGC_DENOMINATION");
      _sb.AppendLine("       , CGC_ALLOWED");         
      _sb.AppendLine("       , CGC_CAGE_CURRENCY_TYPE");
      _sb.AppendLine("  FROM   CAGE_CURRENCIES");
      _sb.AppendLine(" WHERE   CGC_ISO_CODE = @pIsoCode");
      _sb.AppendLine("   AND   CGC_ALLOWED  = @pAllowed");
      _sb.AppendLine("   AND   CGC_DENOMINATION > 0");
      // Only allowed rows with a positive denomination are returned, largest denomination first,
      // so the item list keeps that order.
      _sb.AppendLine(" ORDER   BY CGC_DENOMINATION DESC");


      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        // The ISO code parameter is limited to 3 characters.
        _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = IsoCode;
        _sql_cmd.Parameters.Add("@pAllowed", SqlDbType.Bit).Value = true;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          while (_reader.Read())
          {
            if ((CageCurrencyType)_reader["CGC_CAGE_CURRENCY_TYPE"] == CageCurrencyType.Bill
              || (CageCurrencyType)_reader["CGC_CAGE_CURRENCY_TYPE"] == CageCurrencyType.Coin)
            {
              TerminalCurrencyItem _cashier_op_details = new TerminalCurrencyItem((String)_reader["CGC_ISO_CODE"]
                                                                                  , CurrencyExchangeType.CURRENCY
                                                                                  , m_show_denominations)
              {
                Denomination = Convert.ToDecimal(_reader["CGC_DENOMINATION"]),

                CageCurrencyType = (CageCurrencyType)_reader["CGC_CAGE_CURRENCY_TYPE"],
                TerminalCashDirection = TerminalCashDirection,
                Quantity = null,
                CollectionType = CollectionType.DECLARED_PRE_COLLECTION
              };

              _terminal_currency_item.Add(_cashier_op_details);
            }
          }

          // Assigned after the loop, so zero matching rows give an empty list.
          TerminalCurrencyItems = _terminal_currency_item;
        }
      }
    }
  }
}
