/*
 * Reads the detail rows of one money collection and turns each row into a national-currency item
 * marked as cash input. The overload without a transaction opens a DB_TRX for the duration of the
 * read and delegates to the transactional overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Cages = Bralavia.Constants.Legacy.Cages;

namespace WELVOLIA.Common.GamingHall
{
  partial class TerminalDenominationsDAO
  {
    public List<TerminalCurrencyItem> GetDenominationsCollected(long? Money_collection_Id)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return GetDenominationsCollected(Money_collection_Id, _trx.SqlTransaction);
      }
    }

    public List<TerminalCurrencyItem> GetDenominationsCollected(long? Money_collection_Id, SqlTransaction Trx)
    {
      List<TerminalCurrencyItem> _list;
      TerminalCurrencyItem _currency;
      StringBuilder _sql_command;

      _list = new List<TerminalCurrencyItem>();

      _sql_command = new StringBuilder();
      _sql_command.AppendLine("SELECT      MCD_FACE_VALUE, MCD_NUM_COLLECTED");
      _sql_command.AppendLine(" FROM       MONEY_COLLECTION_DETAILS");
      _sql_command.AppendLine("WHERE       MCD_COLLECTION_ID = @pMoneyCollection");
      try
      {
        string _nat_code;
        bool _show_mode_denominations;
        using (SqlCommand _cmd = new SqlCommand(_sql_command.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pMoneyCollection", SqlDbType.Int).Value = Money_collection_Id;

          using (SqlDataReader _data_reader = _cmd.ExecuteReader())
          {
            // The national currency and the show mode are read once per call, after the reader
            // opens, and apply to every row.
            _nat_code = CurrencyExchange.GetNationalCurrency();
            _show_mode_denominations = WELVOLIA.CommonA.Misc.CageDenominationsShowMode() == Cages.ShowDenominationsMode.BilllsAndCoins;

            while (_data_reader.Read())
            {
              _currency = new TerminalCurrencyItem(_nat_code, CurrencyExchangeType.CURRENCY, _show_mode_denominations);
              _currency.Denomination = (Decimal)_data_reader[0];
              Decimal _quantity = (Decimal)_data_reader[1];
              // In bills-and-coins mode the collected number becomes an Int32 quantity, truncating
              // any fraction (7.0 gives 7); otherwise the same value is stored as the item's Total
              // amount.
              if (_show_mode_denominations)
              {
                _currency.Quantity = (Int32)_quantity;
              }
              else
              {
                _currency.Total = _quantity;
              }
              _currency.TerminalCashDirection = TerminalCashDirection.INPUT;

              _list.Add(_currency);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged, not rethrown, so the caller gets the rows built before the failure,
        // possibly none.
        Log.Exception(_ex);
      }

      return _list;
    }
  }
}
