/*
 * Reads federal states from FEDERAL_STATES and keeps them in a static cache for lookups by id and
 * by name. GetStates runs the query for any country and reports success through its return value.
 * LoadStates fills the cache through GetStates and uses the configured country when none is given.
 * When StateName is given a country, the expiry check is skipped and the shared cache is replaced
 * with that country's states, which later calls without a country keep using until the cache
 * expires. Abbreviation skips the cache and runs a query each time it is called.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public static class States
  {
    /// <summary>
    /// Shared by all lookups; it holds the states of whichever country was loaded last and is null
    /// until a load succeeds.
    /// </summary>
    private static DataTable m_states = null;
    private static Int32 m_tick_read;

    // PURPOSE: Clone the internal table
    // 
    //  PARAMS:
    //      - INPUT:
    //          
    //          - (Undefined)
    //           
    //      - OUTPUT:
    //
    //  RETURNS:
    //      - a copy of the table, or an empty Table
    //
    internal static DataTable CloneTable()
    {
      // Loads without a country, so the configured country applies.
      LoadStates();

      if (m_states != null) { return m_states.Copy(); }
      return new DataTable();
    } // CloneTable

    // PURPOSE: Read from db 
    // 
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //        - DataTable
    //
    //  RETURNS
    //      - Boolean
    //

    public static bool GetStates(out DataTable States, string CountryISOCode)
    {
      // Assigned first, so a failed query still returns an empty table together with false.
      States = new DataTable();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sql;

          _sql = new StringBuilder();

          _sql.AppendLine("  SELECT FS_STATE_ID     ");
          _sql.AppendLine("       , FS_NAME         ");
          _sql.AppendLine("    FROM FEDERAL_STATES  ");
          _sql.AppendLine("   WHERE FS_COUNTRY_ISO_CODE2 = @pCountry_iso_code");
          _sql.AppendLine("ORDER BY FS_NAME         ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = CountryISOCode;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              States = new DataTable();
              _da.Fill(States);

              // The method returns true only after Fill completes; any exception goes to the catch
              // and the result is false.
              return true;
            }
          }
        }

      }
      catch (Exception e)
      {
        Log.Exception(e);
      }

      return false;
    }

    // PURPOSE: Read states from db
    // 
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    //  RETURNS:
    //
    private static void LoadStates(string countryIsoCode = null)
    {
      try
      {
        // The cache is reused only when no country is given and it is younger than 300 * 1000
        // ticks; an explicit country always causes a reread.
        if (string.IsNullOrEmpty(countryIsoCode) && m_states != null)
        {
          if (WELVOLIA.Common.Misc.GetElapsedTicks(m_tick_read) < 300 * 1000)
          {
            return;
          }
        }

        // A null or empty country falls back to Resource.CountryISOCode2.
        countryIsoCode = string.IsNullOrEmpty(countryIsoCode) ? Resource.CountryISOCode2 : countryIsoCode;

        DataTable _dt;
        // On failure the cache and its tick stay as they were, so the older table stays in use.
        if (!GetStates(out _dt, countryIsoCode))
        {
          return;
        }

        m_states = _dt;
        m_tick_read = Misc.GetTickCount();


      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    // PURPOSE: Get state name
    // 
    //  PARAMS:
    //      - INPUT:
    //          - StateId
    //      - OUTPUT:
    //
    //
    // RETURNS:
    //      - State Name
    //             
    public static String StateName(Int32 StateId, string countryIsoCode = null)
    {
      DataRow[] _rows;

      LoadStates(countryIsoCode);

      if (m_states == null)
      {
        return String.Empty;
      }

      // An Int32 formats as digits with an optional sign, so the filter needs no quoting.
      _rows = m_states.Select("FS_STATE_ID = " + StateId.ToString());

      if (_rows != null && _rows.Length > 0)
      {
        return (String)_rows[0]["FS_NAME"];
      }

      // A missing id and a failed load both give String.Empty.
      return String.Empty;
    }

    // PURPOSE: Get state Id
    // 
    //  PARAMS:
    //      - INPUT:
    //          - StateName
    //      - OUTPUT:
    //
    // RETURNS:
    //      - State Id
    public static Int32 StateId(String StateName)
    {
      DataRow[] _rows;

      // Uses the cache as it stands, so the match may come from a country that StateName loaded
      // recently.
      LoadStates();

      if (m_states == null)
      {
        // This method reports no match as -1, while the occupation lookups use 0.
        return -1;
      }

      // A null name is treated as empty, and single quotes are doubled, so X'Y becomes 'X''Y'. The
      // Select comparison ignores case unless the table's CaseSensitive is set.
      _rows = m_states.Select("FS_NAME = '" + (StateName ?? String.Empty).Replace("'", "''") + "'");

      if (_rows != null && _rows.Length > 0)
      {
        return (Int32)_rows[0]["FS_STATE_ID"];
      }

      return -1;
    }

    //PURPOSE: Get a state´s abbreviation from its ID
    //
    //PARAMS:
    //   - INPUT:
    //          - StateID
    //   - OUTPUT:
    //          - 
    //RETURNS:
    //       - abbreviation
    //
    internal static string Abbreviation(int stateID)
    {
      // ExecuteScalar gives null when no row matches, so an unknown id returns null rather than an
      // empty string.
      string _res;
      StringBuilder _sql;

      _res = string.Empty;
      _sql = new StringBuilder();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sql.AppendLine("  SELECT FS_ABBREVIATION                           ");
          _sql.AppendLine("  FROM FEDERAL_STATES                              ");
          _sql.AppendLine("  WHERE FS_STATE_ID = @stateID                     ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@stateID", SqlDbType.Int).Value = stateID;
            _res = (string)_sql_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        // The error is logged and swallowed; the result stays string.Empty.
        Log.Exception(_ex);
      }

      return _res;
    }
  }
}
