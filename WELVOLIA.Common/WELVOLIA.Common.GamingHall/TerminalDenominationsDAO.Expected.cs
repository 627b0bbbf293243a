using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

// TerminalDenominationsDAO, part read by TerminalDenominations.LoadDenominationsBefore: the expected denominations
// of a money collection, built like the collected ones (national currency, input direction, the display mode
// deciding whether the stored number is a piece count or an amount).
namespace WELVOLIA.Common.GamingHall
{
  partial class TerminalDenominationsDAO
  {
    /// <summary>
    /// The expected denominations (MONEY_COLLECTION_DETAILS.MCD_NUM_EXPECTED) with their cage currency type (bill
    /// or coin), read in a transaction of its own.
    /// </summary>
    public List<TerminalCurrencyItem> GetDenominationsExpected(long? Money_collection_Id)
    {
      return ReadDenominations("SELECT MCD_FACE_VALUE, MCD_NUM_EXPECTED, ISNULL(MCD_CAGE_CURRENCY_TYPE, 0) FROM MONEY_COLLECTION_DETAILS " +
                               "WHERE MCD_COLLECTION_ID = @pMoneyCollection AND MCD_NUM_EXPECTED IS NOT NULL", Money_collection_Id);
    } // GetDenominationsExpected

    /// <summary>
    /// The denominations a query gives (face value, number) for the collection, read in a transaction of its own.
    /// Errors are logged and swallowed, so a failure returns a partial or empty list rather than throwing.
    /// </summary>
    private static List<TerminalCurrencyItem> ReadDenominations(String Sql, long? Money_collection_Id)
    {
      List<TerminalCurrencyItem> _list;
      TerminalCurrencyItem _currency;

      _list = new List<TerminalCurrencyItem>();

      try
      {
        string _nat_code;
        bool _show_mode_denominations;
        using (DB_TRX _trx = new DB_TRX())
        using (SqlCommand _cmd = new SqlCommand(Sql, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pMoneyCollection", SqlDbType.BigInt).Value = Money_collection_Id;

          using (SqlDataReader _data_reader = _cmd.ExecuteReader())
          {
            _nat_code = CurrencyExchange.GetNationalCurrency();
            _show_mode_denominations = WELVOLIA.CommonA.Misc.CageDenominationsShowMode() == Bralavia.Constants.Legacy.Cages.ShowDenominationsMode.BilllsAndCoins;

            while (_data_reader.Read())
            {
              _currency = new TerminalCurrencyItem(_nat_code, CurrencyExchangeType.CURRENCY, _show_mode_denominations);
              _currency.Denomination = (Decimal)_data_reader[0];
              Decimal _quantity = (Decimal)_data_reader[1];
              if (_show_mode_denominations)
              {
                _currency.Quantity = (Int32)_quantity;
              }
              else
              {
                _currency.Total = _quantity;
              }
              _currency.TerminalCashDirection = TerminalCashDirection.INPUT;
              // A query that gives the cage currency type as third column keeps coins apart from bills.
              if (_data_reader.FieldCount > 2)
              {
                _currency.CageCurrencyType = (CageCurrencyType)Convert.ToInt32(_data_reader[2]);
              }

              _list.Add(_currency);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _list;
    } // ReadDenominations
  } // TerminalDenominationsDAO
}
