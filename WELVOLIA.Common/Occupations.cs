/*
 * Keeps a static cache of the OCCUPATIONS rows for the configured country and reloads it once it
 * is older than 300000 ticks as measured by Tools. Lookups by id or by code read this cache.
 * Update adds the holder's occupation to a caller's list when that list does not contain it. Each
 * public method calls LoadOccupations first and returns defaults when no table has ever loaded.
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
  public static class Occupations
  {
    /// <summary>
    /// Null until the first successful load; m_tick_read is the tick at which that load happened.
    /// </summary>
    static DataTable m_occupations = null;
    static int m_tick_read = 0;

    #region Public Methods

    /// <summary>
    /// Returns a deep copy of the internal DataTable
    /// </summary>
    /// <returns></returns>
    internal static DataTable CloneTable()
    {
      // Returns a copy, so callers can change it without touching the shared cache.
      LoadOccupations();
      if (m_occupations != null)
        return m_occupations.Copy();
      else
        return new DataTable();
    } // CloneTable

    /// <summary>
    /// Auxiliary method for loading all occupations into a DataTable
    /// </summary>
    private static void LoadOccupations()
    {
      try
      {
        // A cached table younger than 300000 ticks is reused without a query.
        if (m_occupations != null
          && Tools.GetElapsedTicks(m_tick_read) < 300000)
          return;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          DataTable _dt = new DataTable();

          StringBuilder _sb = new StringBuilder();

          _sb.AppendLine("   SELECT   OC_ID                         ");
          _sb.AppendLine("          , OC_DESCRIPTION                ");
          _sb.AppendLine("          , OC_CODE                       ");
          _sb.AppendLine("          , OC_ENABLED                    ");
          _sb.AppendLine("     FROM   OCCUPATIONS                   ");
          _sb.AppendLine("    WHERE   OC_COUNTRY_ISO_CODE2 = @pCountry_iso_code ");
          _sb.AppendLine(" ORDER BY   OC_ORDER, OC_DESCRIPTION      ");
          using (DB_TRX _db_tx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_tx.SqlTransaction.Connection, _db_tx.SqlTransaction))
            {
              // Only occupations of the country from Resource.CountryISOCode2 are loaded.
              _sql_cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = Resource.CountryISOCode2;

              using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
              {
                _da.Fill(_dt);
              }
            }
          }
          // Assigned only after Fill succeeds, so a failed reload keeps the previous table and
          // tick, and the next call tries again.
          m_occupations = _dt;
          m_tick_read = Tools.GetTickCount();

        }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed; callers test m_occupations for null instead.
        Log.Exception(ex);
      }
    } // LoadOccupations

    /// <summary>
    /// Returns the description and code of an occupation by its Id
    /// </summary>
    /// <param name="Id">Occupation Id</param>
    /// <param name="Description">Occupation Description</param>
    /// <param name="Code">Occupation Code</param>
    public static void GetOccupationInfo(int Id, out string Description, out string Code)
    {
      Description = string.Empty;
      Code = string.Empty;

      LoadOccupations();
      if (m_occupations == null)
        return;

      DataRow[] rows = m_occupations.Select("OC_ID = " + Id.ToString());
      if (rows != null && rows.Length > 0)
      {
        // The string casts throw if the column holds NULL.
        Description = (string)rows[0]["OC_DESCRIPTION"];
        Code = (string)rows[0]["OC_CODE"];
      }
    } // GetOccupationInfo

    /// <summary>
    /// Returns the description and Id of an occupation by its code
    /// </summary>
    /// <param name="Code">Occupation Code</param>
    /// <param name="Description">Occupation Description</param>
    /// <param name="Id">Occupation Id</param>
    public static void GetOccupationInfoByCode(string Code, out string Description, out int Id)
    {
      Description = string.Empty;
      Id = 0;

      LoadOccupations();
      if (m_occupations == null)
        return;

      // Doubling single quotes keeps the code inside the filter literal, for example O'B becomes
      // 'O''B'; Code must not be null.
      DataRow[] rows = m_occupations.Select("OC_CODE = '" + Code.Replace("'", "''") + "'");
      if (rows != null && rows.Length > 0)
      {
        Description = (string)rows[0]["OC_DESCRIPTION"];
        Id = (int)rows[0]["OC_ID"];
      }
    } // GetOccupationInfoByCode

    /// <summary>
    /// DataSource must be a DataTable using either OC_ID/OC_DESCRIPTION or Id/Name columns, chosen
    /// by whether OC_ID exists.
    /// </summary>
    public static void Update(object DataSource, int HolderOccupationId, int PositionToInsert)
    {
      LoadOccupations();
      DataTable _dt_source;
      DataRow[] _rows;
      DataRow[] _source_rows;
      DataRow _new_row;

      if (m_occupations == null)
        return;

      _rows = m_occupations.Select("OC_ID = " + HolderOccupationId.ToString());
      // Nothing is added when the holder's id is not in the cache, for example from another
      // country.
      if (_rows == null || _rows.Length == 0)
        return;

      _dt_source = (DataTable)DataSource;

      string _id_column_name = "OC_ID";
      string _description_column_name = "OC_DESCRIPTION";

      if (!_dt_source.Columns.Contains(_id_column_name))
      {
        _id_column_name = "Id";
        _description_column_name = "Name";
      }

      _source_rows = _dt_source.Select(_id_column_name + " = " + HolderOccupationId.ToString());
      // Already listed, so no duplicate row is added.
      if (_source_rows != null && _source_rows.Length > 0)
        return;

      _new_row = _dt_source.NewRow();
      _new_row[_id_column_name] = HolderOccupationId;
      _new_row[_description_column_name] = _rows[0]["OC_DESCRIPTION"];
      // DataRowCollection.InsertAt appends the row when PositionToInsert is greater than the row
      // count.
      _dt_source.Rows.InsertAt(_new_row, PositionToInsert);
    }

    #endregion
  } // Occupations
} // WELVOLIA.Common
