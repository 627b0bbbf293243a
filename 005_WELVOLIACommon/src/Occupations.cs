/*
 * Keeps the occupations list for the configured country in a static DataTable and answers lookups
 * by id or code from it. CloneTable and every public method first call LoadOccupations. That
 * method reuses the cached table for 300 * 1000 ticks after the last successful read and otherwise
 * queries OCCUPATIONS again. If the first read fails, the table stays null and the lookups return
 * their empty defaults. Update adds the holder's occupation to a caller's table when that table
 * does not already contain it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public static class Occupations
  {
    /// <summary>
    /// Null until a load succeeds; after that it is only ever replaced by a new table, never
    /// edited.
    /// </summary>
    private static DataTable m_occupations = null;
    /// <summary>
    /// Tick count of the last successful load, checked with GetElapsedTicks to decide when the
    /// cache expires.
    /// </summary>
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
      LoadOccupations();

      // Copy duplicates the rows, so callers can change the result without touching the cache.
      if (m_occupations != null) { return m_occupations.Copy(); }
      return new DataTable();
    } // CloneTable

    // PURPOSE: Read from db
    // 
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //

    private static void LoadOccupations()
    {
      try
      {
        // A null table is never reused, so a failed first load is retried on every call.
        if (m_occupations != null)
        {
          // 5 minutes
          if (WELVOLIA.Common.Misc.GetElapsedTicks(m_tick_read) < 300 * 1000)
          {
            return;
          }
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          DataTable _dt;
          StringBuilder _sql;

          _dt = new DataTable();

          _sql = new StringBuilder();
          _sql.AppendLine("   SELECT   OC_ID                         ");
          _sql.AppendLine("          , OC_DESCRIPTION                ");
          _sql.AppendLine("          , OC_CODE                       ");
          _sql.AppendLine("          , OC_ENABLED                    ");
          _sql.AppendLine("     FROM   OCCUPATIONS                   ");
          // Rows are limited to Resource.CountryISOCode2 and sorted by OC_ORDER and then by
          // description, and the cache keeps that order.
          _sql.AppendLine("    WHERE   OC_COUNTRY_ISO_CODE2 = @pCountry_iso_code ");
          _sql.AppendLine(" ORDER BY   OC_ORDER, OC_DESCRIPTION      ");

          using (DB_TRX _db1_trx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db1_trx.SqlTransaction.Connection, _db1_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = Resource.CountryISOCode2;

              using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
              {
                _da.Fill(_dt);
              }
            }
          }

          // The cache and its tick change only after Fill succeeds; an exception leaves the older
          // table in use.
          m_occupations = _dt;
          m_tick_read = Misc.GetTickCount();
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed, so callers see either the older table or null.
        Log.Exception(_ex);
      }
    }

    // PURPOSE: Get description and code of occupation option
    // 
    //  PARAMS:
    //      - INPUT:
    //          - Int32: OccupationId
    //      - OUTPUT:
    //          - Description
    //          - Code
    // RETURNS:
    //
    public static void GetOccupationInfo(Int32 Id, out String Description, out String Code)
    {

      DataRow[] _rows;

      // Both outputs are set before any early return, so an unknown id or a failed load yields
      // empty strings.
      Description = String.Empty;
      Code = String.Empty;

      LoadOccupations();

      if (m_occupations == null)
      {
        return;
      }

      // An Int32 formats as digits with an optional sign, so the filter needs no quoting; only the
      // first match is used.
      _rows = m_occupations.Select("OC_ID = " + Id.ToString());

      if (_rows != null && _rows.Length > 0)
      {
        Description = (String)_rows[0]["OC_DESCRIPTION"];
        Code = (String)_rows[0]["OC_CODE"];
      }
    }

    /// <summary>
    /// Looks up an occupation by OC_CODE instead of by id, and returns 0 as the id when nothing
    /// matches.
    /// </summary>
    public static void GetOccupationInfoByCode(String Code, out String Description, out Int32 Id)
    {

      DataRow[] _rows;

      Description = String.Empty;
      Id = 0;

      LoadOccupations();

      if (m_occupations == null)
      {
        return;
      }

      // The code is quoted, so the filter compares it as a string literal in a DataTable
      // expression.
      _rows = m_occupations.Select("OC_CODE = '" + Code.Replace("'", "''") + "'");

      if (_rows != null && _rows.Length > 0)
      {
        Description = (String)_rows[0]["OC_DESCRIPTION"];
        Id = (Int32)_rows[0]["OC_ID"];
      }
    }

    /// <summary>
    /// DataSource is cast to DataTable. The method returns without changes when the id is not in
    /// the cache or is already in the table.
    /// </summary>
    public static void Update(Object DataSource, Int32 HolderOccupationId, Int32 PositionToInsert)
    {
      DataTable _table;
      DataRow _row;
      DataRow[] _rows;
      DataRow[] _table_rows;

      String _col_id;
      String _col_name;

      LoadOccupations();

      if (m_occupations == null)
      {
        return;
      }

      _rows = m_occupations.Select("OC_ID = " + HolderOccupationId.ToString());

      if (_rows == null || _rows.Length == 0)
      {
        return;
      }


      _table = (DataTable)DataSource;

      _col_id = "OC_ID";
      _col_name = "OC_DESCRIPTION";

      // Support different formats
      if (!_table.Columns.Contains(_col_id))
      {
        // Tables without an OC_ID column are expected to have Id and Name columns instead.
        _col_id = "Id";
        _col_name = "Name";
      }

      _table_rows = _table.Select(_col_id + " = " + HolderOccupationId.ToString());

      if (_table_rows != null && _table_rows.Length > 0)
      {
        return;
      }

      // Insert occupation
      _row = _table.NewRow();
      // Only the id and name columns are filled; the other columns of the new row keep their
      // defaults.
      _row[_col_id] = HolderOccupationId;
      // InsertAt adds the row at the end when PositionToInsert is greater than the row count.
      _row[_col_name] = _rows[0]["OC_DESCRIPTION"];

      // Add to memory
      _table.Rows.InsertAt(_row, PositionToInsert);
    }

  }
}
