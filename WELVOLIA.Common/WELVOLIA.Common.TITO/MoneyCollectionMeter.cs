// MoneyCollectionMeter (TITO): the money meters of a terminal's money collection, one row per collection in
// MONEY_COLLECTION_METERS (the meters of money in: tickets, coins and bills, the MCM_ columns of SAS_Meter) and
// in MONEY_COLLECTION_METERS_OUT (the hopper and the bills paid out, its MCMO_ columns).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  // Initialize keeps the terminal's readings (TERMINAL_SAS_METERS) at the opening of the collection; Close turns
  // them into what the collection took in or paid out (the closing reading less the opening one, the closing one
  // when the meter went back), and stamps the row closed so it is closed once.
  public static class MoneyCollectionMeter
  {
    #region Constants

    /// <summary>
    /// Each prefix is glued onto the fixed column names SESSION_ID, MONEY_COLLECTION_ID,
    /// TERMINAL_ID, OPENING_DATETIME and CLOSING_DATETIME. Each table must be passed with its own
    /// prefix, or the built SQL names columns of the other table.
    /// </summary>
    private const String TABLE_IN = "MONEY_COLLECTION_METERS";
    private const String PREFIX_IN = "MCM_";
    private const String TABLE_OUT = "MONEY_COLLECTION_METERS_OUT";
    private const String PREFIX_OUT = "MCMO_";

    #endregion

    #region Public Methods

    /// <summary>
    /// Inserts the session's money-in row for one collection. Close later finds it by session id
    /// and turns the readings kept here into what was taken in.
    /// </summary>
    public static Boolean InitializeMoneyCollectionMeter(Int64 CashierSessionId, Int64 MoneyCollectionId, Int32 TerminalId, SqlTransaction Trx)
    {
      return Initialize(TABLE_IN, PREFIX_IN, MetersIn(), CashierSessionId, MoneyCollectionId, TerminalId, Trx);
    } // InitializeMoneyCollectionMeter

    public static Boolean InitializeMoneyCollectionMeterOut(Int64 CashierSessionId, Int64 MoneyCollectionId, Int32 TerminalId, SqlTransaction Trx)
    {
      return Initialize(TABLE_OUT, PREFIX_OUT, SAS_Meter.GetBillsOutMetersProperties(), CashierSessionId, MoneyCollectionId, TerminalId, Trx);
    } // InitializeMoneyCollectionMeterOut

    /// <summary>
    /// Closes every still-open money-in row of the session, whichever terminal it belongs to. A
    /// second call finds no open row and returns true without changing anything.
    /// </summary>
    public static Boolean CloseMoneyCollectionMeter(Int64 CashierSessionId, SqlTransaction Trx)
    {
      return Close(TABLE_IN, PREFIX_IN, MetersIn(), CashierSessionId, Trx);
    } // CloseMoneyCollectionMeter

    public static Boolean CloseMoneyCollectionMeterOut(Int64 CashierSessionId, SqlTransaction Trx)
    {
      return Close(TABLE_OUT, PREFIX_OUT, SAS_Meter.GetBillsOutMetersProperties(), CashierSessionId, Trx);
    } // CloseMoneyCollectionMeterOut

    #endregion

    #region Private Methods

    // The meters of money in: the ticket meters and the bill meters (with the coins meter)
    private static Dictionary<Int32, SAS_Meter.MeterProperties> MetersIn()
    {
      Dictionary<Int32, SAS_Meter.MeterProperties> _meters;

      // The copy constructor makes a new dictionary, so adding the bill meters never changes the
      // ticket dictionary that SAS_Meter returned.
      _meters = new Dictionary<Int32, SAS_Meter.MeterProperties>(SAS_Meter.GetTicketsMetersProperties());
      foreach (KeyValuePair<Int32, SAS_Meter.MeterProperties> _meter in SAS_Meter.GetBillsMetersProperties())
      {
        // Add throws ArgumentException when a bill meter code is already a ticket meter code, and
        // this method has no catch of its own.
        _meters.Add(_meter.Key, _meter.Value);
      }

      return _meters;
    } // MetersIn

    private static Boolean Initialize(String Table, String Prefix, Dictionary<Int32, SAS_Meter.MeterProperties> Meters,
                                      Int64 CashierSessionId, Int64 MoneyCollectionId, Int32 TerminalId, SqlTransaction Trx)
    {
      Dictionary<Int32, Int64> _readings;
      StringBuilder _columns;
      StringBuilder _values;

      try
      {
        // ReadTerminalReadings has already logged its failure, and nothing is inserted.
        if (!ReadTerminalReadings(TerminalId, out _readings, Trx))
        {
          return false;
        }

        _columns = new StringBuilder();
        _values = new StringBuilder();

        // The meter parameters are added while the column and value lists are built, before the
        // command has its text. All three come from the same pass over Meters, so their order
        // stays aligned.
        using (SqlCommand _cmd = new SqlCommand())
        {
          foreach (KeyValuePair<Int32, SAS_Meter.MeterProperties> _meter in Meters)
          {
            // Each piece starts with a comma because the four fixed columns come first in the
            // list.
            _columns.Append(", " + _meter.Value.SqlColumn);
            _values.Append(", " + _meter.Value.SqlParameter);
            // This is the opening reading. A meter the terminal has no row for is stored as NULL,
            // which Close then turns into 0.
            _cmd.Parameters.Add(_meter.Value.SqlParameter, _meter.Value.SqlType).Value = ReadingValue(_meter.Value, _readings, _meter.Key);
          }

          _cmd.CommandText = "INSERT INTO " + Table
                           + " (" + Prefix + "SESSION_ID, " + Prefix + "MONEY_COLLECTION_ID, " + Prefix + "TERMINAL_ID, " + Prefix + "OPENING_DATETIME" + _columns.ToString() + ")"
                           + " VALUES (@pSessionId, @pMoneyCollectionId, @pTerminalId, GETDATE()" + _values.ToString() + ")";
          _cmd.Connection = Trx.Connection;
          _cmd.Transaction = Trx;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          // An INSERT ... VALUES of one row must report 1 affected row; any other count is treated
          // as a failure.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("MoneyCollectionMeter: {0} not inserted. Session={1}, MoneyCollection={2}, Terminal={3}", Table, CashierSessionId, MoneyCollectionId, TerminalId));

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Initialize

    private static Boolean Close(String Table, String Prefix, Dictionary<Int32, SAS_Meter.MeterProperties> Meters, Int64 CashierSessionId, SqlTransaction Trx)
    {
      List<KeyValuePair<Int64, Int32>> _open_rows;
      Dictionary<Int32, Int64> _readings;
      StringBuilder _sets;

      try
      {
        // The rows of the session not closed yet: their collection and terminal
        _open_rows = new List<KeyValuePair<Int64, Int32>>();
        // All open rows are read into the list, and the reader is closed before any UPDATE runs. A
        // SqlConnection without multiple active result sets cannot run another command while a
        // reader is open on it.
        using (SqlCommand _cmd = new SqlCommand("SELECT " + Prefix + "MONEY_COLLECTION_ID, " + Prefix + "TERMINAL_ID FROM " + Table
                                              + " WHERE " + Prefix + "SESSION_ID = @pSessionId AND " + Prefix + "CLOSING_DATETIME IS NULL", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _open_rows.Add(new KeyValuePair<Int64, Int32>(_reader.GetInt64(0), _reader.GetInt32(1)));
            }
          }
        }

        // Each row is closed with its own terminal's current readings. A failure stops the loop,
        // and the rows already updated stay inside Trx for whoever owns the transaction to commit
        // or roll back.
        foreach (KeyValuePair<Int64, Int32> _row in _open_rows)
        {
          if (!ReadTerminalReadings(_row.Value, out _readings, Trx))
          {
            return false;
          }

          _sets = new StringBuilder();

          using (SqlCommand _cmd = new SqlCommand())
          {
            foreach (KeyValuePair<Int32, SAS_Meter.MeterProperties> _meter in Meters)
            {
              // {0} is the column, which holds the opening reading, and {1} is the parameter with
              // the closing reading. SET expressions see the row's values from before the update,
              // so the column becomes the difference. Opening 150.00 and closing 230.00 give
              // 80.00. A closing 20.00 below an opening 500.00, where the meter went back, keeps
              // 20.00. A NULL on either side gives 0. The trailing comma is closed by the
              // CLOSING_DATETIME assignment.
              _sets.AppendFormat("{0} = CASE WHEN {1} IS NULL OR {0} IS NULL THEN 0 WHEN {1} >= {0} THEN {1} - {0} ELSE {1} END, ",
                                 _meter.Value.SqlColumn, _meter.Value.SqlParameter);
              _cmd.Parameters.Add(_meter.Value.SqlParameter, _meter.Value.SqlType).Value = ReadingValue(_meter.Value, _readings, _meter.Key);
            }

            // The CLOSING_DATETIME IS NULL condition means a row that is already closed matches
            // nothing. Its 0 affected rows then fail the count check below instead of subtracting
            // twice.
            _cmd.CommandText = "UPDATE " + Table + " SET " + _sets.ToString() + Prefix + "CLOSING_DATETIME = GETDATE()"
                             + " WHERE " + Prefix + "MONEY_COLLECTION_ID = @pMoneyCollectionId AND " + Prefix + "CLOSING_DATETIME IS NULL";
            _cmd.Connection = Trx.Connection;
            _cmd.Transaction = Trx;
            _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = _row.Key;

            if (_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("MoneyCollectionMeter: {0} not closed. Session={1}, MoneyCollection={2}", Table, CashierSessionId, _row.Key));

              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Close

    // The terminal's current machine meters (no game, no denomination), by meter code
    private static Boolean ReadTerminalReadings(Int32 TerminalId, out Dictionary<Int32, Int64> Readings, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // The dictionary is created before the try, so the out value is empty rather than null when
      // the read fails.
      Readings = new Dictionary<Int32, Int64>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TSM_METER_CODE                 ");
        _sb.AppendLine("       , TSM_METER_VALUE                ");
        _sb.AppendLine("  FROM   TERMINAL_SAS_METERS            ");
        _sb.AppendLine(" WHERE   TSM_TERMINAL_ID  = @pTerminalId ");
        // Only the terminal-wide rows are read. Readings per game or per denomination would
        // otherwise overwrite each other under the same meter code.
        _sb.AppendLine("   AND   TSM_GAME_ID      = 0           ");
        _sb.AppendLine("   AND   TSM_DENOMINATION = 0           ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // The indexer keeps the last row when a code repeats, instead of throwing.
              Readings[_reader.GetInt32(0)] = _reader.GetInt64(1);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadTerminalReadings

    // A reading as its column holds it: an amount meter counts cents, a quantity meter units; NULL when the
    // terminal does not report the meter
    private static Object ReadingValue(SAS_Meter.MeterProperties Meter, Dictionary<Int32, Int64> Readings, Int32 MeterCode)
    {
      Int64 _value;

      // A code with no reading goes into its column as NULL.
      if (!Readings.TryGetValue(MeterCode, out _value))
      {
        return DBNull.Value;
      }

      // Amount meters count cents, so 12345 becomes 123.45 as a Decimal.
      if (Meter.MeterType == SAS_Meter.METER_TYPE.AMOUNT)
      {
        return (Decimal)_value / 100;
      }

      // Other meters are converted to their column's CLR type. A value that does not fit throws
      // OverflowException, which the catch in Initialize or Close logs before returning false.
      return Convert.ChangeType(_value, Meter.SystemType);
    } // ReadingValue

    #endregion
  } // MoneyCollectionMeter
}
