// MoneyCollectionDAO, part for the gaming hall's meters: the final meters of a collection with how they were
// read, the deltas of its out meters (MC_OUT_BILLS, MC_OUT_COINS, MC_OUT_CENTS) and the total its meters moved.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;
using WELVOLIA.CommonA.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  internal partial class MoneyCollectionDAO
  {
    //------------------------------------------------------------------------------
    // PURPOSE : Update the final meters of a money collection with how they were read (MC_METER_READING_STATUS);
    //           TerminalId 0 takes the collection of any terminal, another only that terminal's.
    //
    // RETURNS :
    //  True: OK.
    //      False: not found or error (Database error).

    public Boolean DB_UpdateFinalMetersById(Int64 MoneyCollectionId, String FinalMeters, GamingHallLocalCollectionBL.MeterReadingStatus MeterReadingStatus, SqlTransaction Trx, Int32 TerminalId)
    {
      StringBuilder _sb_SQL;

      try
      {
        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                                     ");
        _sb_SQL.AppendLine("     SET   MC_FINAL_METERS         = @pMeters                    ");
        _sb_SQL.AppendLine("         , MC_METER_READING_STATUS = @pReadingStatus             ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID        = @pCollectionId              ");
        _sb_SQL.AppendLine("     AND   (@pTerminalId = 0 OR MC_TERMINAL_ID = @pTerminalId)   ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pMeters", SqlDbType.Xml).Value = FinalMeters;
          _db_cmd.Parameters.Add("@pReadingStatus", SqlDbType.Int).Value = (Int32)MeterReadingStatus;
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _db_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          return _db_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateFinalMetersById

    //------------------------------------------------------------------------------
    // PURPOSE : Write the deltas of the collection's out meters: MC_OUT_BILLS, MC_OUT_COINS and MC_OUT_CENTS each
    //           from the delta of the meter code its GamingHall.SasMeter parameter names; a code with no delta
    //           leaves its column as it is.
    //
    // RETURNS :
    //  True: OK (also when no out meter has a delta).
    //      False: not found or error (Database error).

    public Boolean Db_UpdateMeterDeltasInMoneyCollectionById(Int64 MoneyCollectionId, Dictionary<Int32, Decimal> MeterDeltas, SqlTransaction Trx)
    {
      StringBuilder _sets;
      Decimal _delta;
      String[] _columns = { "MC_OUT_BILLS", "MC_OUT_COINS", "MC_OUT_CENTS" };
      Int32[] _codes = OutMeterCodes();

      try
      {
        using (SqlCommand _db_cmd = new SqlCommand())
        {
          _sets = new StringBuilder();

          for (Int32 _idx = 0; _idx < _columns.Length; _idx++)
          {
            if (MeterDeltas == null || !MeterDeltas.TryGetValue(_codes[_idx], out _delta))
            {
              continue;
            }

            _sets.Append((_sets.Length == 0 ? "" : ", ") + _columns[_idx] + " = @p" + _idx);
            _db_cmd.Parameters.Add("@p" + _idx, SqlDbType.Money).Value = _delta;
          }

          if (_sets.Length == 0)
          {
            return true;
          }

          _db_cmd.CommandText = "UPDATE MONEY_COLLECTIONS SET " + _sets.ToString() + " WHERE MC_COLLECTION_ID = @pCollectionId";
          _db_cmd.Connection = Trx.Connection;
          _db_cmd.Transaction = Trx;
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          return _db_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Db_UpdateMeterDeltasInMoneyCollectionById

    //------------------------------------------------------------------------------
    // PURPOSE : What the terminal's meters moved since the collect's initial meters (EditableMeters less
    //           InitialMeters, each meter's positive move only; a meter with no initial reading from 0, an unread
    //           one, -1, left out), added up over its out meters (the GamingHall.SasMeter codes and the SAS bill
    //           out and hopper meters) when Flag is false, over the others (its inputs) when Flag is true.
    //
    // RETURNS : The total.

    public static Decimal CalculationTheTotalInputsOrOutputsOfMeters(GamingHallTerminalCollect GamingHallTerminalCollect, Boolean Flag)
    {
      Dictionary<Int32, Int64> _initial;
      Dictionary<Int32, Int64> _final;
      Int32[] _out_codes;
      Int64 _initial_value;
      Boolean _is_out;
      Decimal _total;

      _initial = ReadMetersXml(GamingHallTerminalCollect.InitialMeters);
      _final = ReadMetersXml(GamingHallTerminalCollect.EditableMeters);
      _out_codes = OutMeterCodes();
      _total = 0;

      foreach (KeyValuePair<Int32, Int64> _meter in _final)
      {
        _is_out = Array.IndexOf(_out_codes, _meter.Key) >= 0 || SAS_Meter.GetBillsOutMeterProperties(_meter.Key) != null;
        if (_is_out == Flag || _meter.Value < 0)
        {
          continue;
        }

        if (!_initial.TryGetValue(_meter.Key, out _initial_value))
        {
          _initial_value = 0;
        }

        if (_initial_value >= 0 && _meter.Value > _initial_value)
        {
          _total += _meter.Value - _initial_value;
        }
      }

      return _total;
    } // CalculationTheTotalInputsOrOutputsOfMeters

    // The meter codes of the out bills, coins and cents (general params GamingHall.SasMeter)
    private static Int32[] OutMeterCodes()
    {
      return new Int32[] { GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutBills", 0),
                           GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutCoins", 0),
                           GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutCents", 0) };
    } // OutMeterCodes

    // The values of the <Meter Code Value> elements of a meters XML; none for an empty or unreadable one
    private static Dictionary<Int32, Int64> ReadMetersXml(String MetersXml)
    {
      Dictionary<Int32, Int64> _meters;
      XmlDocument _xml;
      Int64 _value;

      _meters = new Dictionary<Int32, Int64>();

      if (String.IsNullOrEmpty(MetersXml))
      {
        return _meters;
      }

      try
      {
        _xml = new XmlDocument();
        _xml.LoadXml(MetersXml);

        foreach (XmlNode _meter in _xml.GetElementsByTagName("Meter"))
        {
          if (_meter.Attributes["Code"] == null || _meter.Attributes["Value"] == null
              || !Int64.TryParse(_meter.Attributes["Value"].Value, out _value))
          {
            continue;
          }

          _meters[Convert.ToInt32(_meter.Attributes["Code"].Value)] = _value;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _meters;
    } // ReadMetersXml
  } // MoneyCollectionDAO
}
