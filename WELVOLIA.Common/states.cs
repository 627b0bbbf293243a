/*
 * Reads states from FEDERAL_STATES and caches them in static tables. States for the configured
 * country live in one cache and those for a single other country in a second, one-entry cache;
 * each is reloaded once 300000 ticks have passed since its load. Lookups by id or by name go
 * through these caches, while GetStateNameById and Abbreviation query the database on every call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public static class States
  {
    /// <summary>
    /// Cache for the configured country, or for the last country passed explicitly to LoadStates;
    /// GetStates has already UTF-8 encoded the names.
    /// </summary>
    private static DataTable m_states;
    private static int m_tick_read;
    private static DataTable m_other_states;
    /// <summary>
    /// Country code that m_other_states belongs to; a lookup for a different country replaces both.
    /// </summary>
    private static string m_other_iso_code;
    private static int m_other_tick_read;


    internal static DataTable CloneTable()
    {
      LoadStates();
      // Returns a copy so callers cannot alter the shared cache, or an empty table with no columns
      // if loading has never succeeded.
      if (m_states != null)
      {
        return m_states.Copy();
      }

      return new DataTable();
    }

    public static Boolean GetStates(out DataTable States, String CountryISOCode, Boolean NoEncode = false)
    {

      // The table gets its three columns before the query runs, so on failure the caller still
      // receives a table, possibly partly filled, together with false.
      States = new DataTable();
      States.Columns.Add("FS_STATE_ID", Type.GetType("System.Int32"));
      States.Columns.Add("FS_NAME", Type.GetType("System.String"));
      States.Columns.Add("FS_COUNTRY_ISO_CODE2", Type.GetType("System.String"));

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sb = new StringBuilder();

          _sb.AppendLine("  SELECT FS_STATE_ID                               ");
          _sb.AppendLine("       , FS_NAME                                   ");
          _sb.AppendLine("       , FS_COUNTRY_ISO_CODE2                      ");
          _sb.AppendLine("    FROM FEDERAL_STATES                            ");

          // A null or empty code reads the states of every country.
          if (!string.IsNullOrEmpty(CountryISOCode))
          {
            _sb.AppendLine("   WHERE FS_COUNTRY_ISO_CODE2 = @pCountry_iso_code ");
          }

          _sb.AppendLine("ORDER BY FS_NAME         ");

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            if (!string.IsNullOrEmpty(CountryISOCode))
            {
              _sql_command.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = CountryISOCode;
            }

            using (SqlDataReader _reader = _sql_command.ExecuteReader())
            {
              while (_reader.Read())
              {
                DataRow _state = States.NewRow();

                _state[0] = (int)_reader[0];

                // The name goes through EncodeStringToUTF8 unless NoEncode is set, with a DBNull
                // name passed on as null; the NoEncode path casts the value directly.
                if (!NoEncode)
                {
                  _state[1] = WELVOLIA.CommonA.Misc.EncodeStringToUTF8(_reader.IsDBNull(1) ? null : (string)_reader[1]);
                }
                else
                {
                  _state[1] = (string)_reader[1];
                }

                _state[2] = (string)_reader[2];

                States.Rows.Add(_state);
              }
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
    }

    private static void LoadStates(string countryIsoCode = null)
    {
      try
      {
        // An explicit country always bypasses the cache and replaces m_states with that country's
        // states; only the default call is subject to the age check.
        if (String.IsNullOrEmpty(countryIsoCode) &&
          m_states != null &&
          Tools.GetElapsedTicks(m_tick_read) < 300000)
        {
          // Reload only when 5 min are expired.
          return;
        }

        countryIsoCode = String.IsNullOrEmpty(countryIsoCode) ? Resource.CountryISOCode2 : countryIsoCode;

        DataTable _states;
        // On failure the previous cache and its timestamp stay in place, so the old table keeps
        // being served and the reload is retried on the next call.
        if (!GetStates(out _states, countryIsoCode, false))
        {
          return;
        }

        m_states = _states;
        m_tick_read = Tools.GetTickCount();

        return;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }
    private static DataTable LoadOtherStates(string countryIsoCode)
    {
      // Single-slot cache: asking for another country reloads it and evicts the previous one, so
      // alternating between two foreign codes queries the database on every call. Returns null if
      // loading fails.
      DataTable _states = m_other_states;
      if (_states != null &&
        m_other_iso_code == countryIsoCode &&
        Tools.GetElapsedTicks(m_other_tick_read) < 300000)
      {
        return _states;
      }

      if (!GetStates(out _states, countryIsoCode, false))
      {
        return null;
      }

      m_other_states = _states;
      m_other_iso_code = countryIsoCode;
      m_other_tick_read = Tools.GetTickCount();

      return _states;
    }
    public static String StateName(Int32 StateId, string countryIsoCode = null)
    {
      DataTable _states;
      // Codes equal to the configured country, ignoring case, use the main cache; every other code
      // uses the second one.
      if (String.IsNullOrEmpty(countryIsoCode) ||
        String.Equals(countryIsoCode, Resource.CountryISOCode2, StringComparison.OrdinalIgnoreCase))
      {
        LoadStates();
        _states = m_states;
      }
      else
      {
        _states = LoadOtherStates(countryIsoCode);
      }

      if (_states == null)
        return string.Empty;

      // Returns the first matching row's name, in the encoded form stored in the cache, or an
      // empty string.
      DataRow[] _rows = _states.Select("FS_STATE_ID = " + StateId.ToString());
      if (_rows != null && _rows.Length > 0)
      {
        return (string)_rows[0]["FS_NAME"];
      }

      return string.Empty;
    }
    public static Int32 StateId(String StateName)
    {
      LoadStates();

      if (m_states == null)
        return -1;

      // Matches the cached, encoded name exactly. Single quotes are doubled for the Select filter,
      // so a'b becomes 'a''b'. -1 means either not found or nothing loaded.
      DataRow[] _rows = m_states.Select("FS_NAME = '" + (StateName ?? String.Empty).Replace("'", "''") + "'");
      if (_rows != null && _rows.Length > 0)
      {
        return (Int32)_rows[0]["FS_STATE_ID"];
      }

      return -1;
    }

    public static string GetStateNameById(Int32 StateId)
    {
      string state = string.Empty;
      StringBuilder _sb = new StringBuilder();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb.AppendLine("  SELECT FS_NAME                                   ");
          _sb.AppendLine("  FROM FEDERAL_STATES                              ");
          _sb.AppendLine("  WHERE FS_STATE_ID = @stateID                     ");

          using (SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _command.Parameters.Add("@stateID", SqlDbType.Int).Value = StateId;

            // Bypasses both the cache and the UTF-8 encoding. For an unknown id ExecuteScalar
            // returns null, which the cast passes through as null; an exception leaves the empty
            // string.
            state = (string)_command.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return state;
    }

    internal static string Abbreviation(int stateID)
    {
      string stateName = string.Empty;
      var _sb = new StringBuilder();

      try
      {
        using (var db_trx = new DB_TRX())
        {
          _sb.AppendLine("  SELECT FS_ABBREVIATION                           ");
          _sb.AppendLine("  FROM FEDERAL_STATES                              ");
          _sb.AppendLine("  WHERE FS_STATE_ID = @stateID                     ");

          using (SqlCommand _command = new SqlCommand(_sb.ToString(), db_trx.SqlTransaction.Connection, db_trx.SqlTransaction))
          {
            _command.Parameters.Add("@stateID", SqlDbType.Int).Value = stateID;

            // Same pattern as GetStateNameById, reading FS_ABBREVIATION instead of the name.
            stateName = (string)_command.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return stateName;
    }
  }

}
