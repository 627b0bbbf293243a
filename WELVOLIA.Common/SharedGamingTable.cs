/*
 * Looks up one gaming table inside the caller's transaction, filtering by whichever of floor,
 * table code and name are non-empty in the request. Trx_GetGamingTableInfo builds the SQL text,
 * runs it on Trx's connection, and copies the first row into a new GamingTableInfo. That same
 * object, left with default values, is also returned when nothing matches or when an error occurs.
 */
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public static class SharedGamingTable
  {
    #region Public Methods

    #region "TITO"

    public static GamingTableInfo Trx_GetGamingTableInfo(GamingTableInfo request, SqlTransaction Trx)
    {
      StringBuilder _sb;
      GamingTableInfo _gamingTableInfo = new GamingTableInfo();

      try
      {
        _sb = new StringBuilder();
        _sb.Length = 0;
        _sb.AppendLine(" SELECT TOP 1 GT_GAMING_TABLE_ID, GT_NAME, GT_FLOOR_ID, GT_CUR_ISO_CODE ");
        _sb.AppendLine(" FROM GAMING_TABLES ");
        // 1 = 1 lets each optional filter start with AND. With all three filters empty, the query
        // returns the first row of the whole table.
        _sb.AppendLine(" WHERE 1 = 1 ");
        if (!string.IsNullOrEmpty(request.FloorId))
        {
          _sb.AppendLine(" AND GT_FLOOR_ID = @pFloorId ");
        }
        if (!string.IsNullOrEmpty(request.TableCode))
        {
          _sb.AppendLine(" AND GT_CODE = @pTableCode ");
        }
        if (!string.IsNullOrEmpty(request.Name))
        {
          _sb.AppendLine(" AND GT_NAME = @pGamingTableName ");
        }


        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // All three parameters are always added; any that the built text does not reference
          // simply go unused.
          _cmd.Parameters.Add("@pFloorId", System.Data.SqlDbType.NVarChar).Value = request.FloorId ?? "";
          // Like the others, a null TableCode is passed as empty; it is only used in the query when
          // non-empty.
          _cmd.Parameters.Add("@pTableCode", System.Data.SqlDbType.NVarChar).Value = request.TableCode ?? "";
          _cmd.Parameters.Add("@pGamingTableName", System.Data.SqlDbType.NVarChar).Value = request.Name ?? "";

          using (SqlDataReader _data_reader = _cmd.ExecuteReader())
          {
            if (!_data_reader.Read())
            {
              return _gamingTableInfo;
            }
            _gamingTableInfo.GamingTableId = _data_reader.IsDBNull(0) ? 0 : _data_reader.GetInt32(0);
            _gamingTableInfo.Name = _data_reader.IsDBNull(1) ? null : _data_reader.GetString(1);
            _gamingTableInfo.FloorId = _data_reader.IsDBNull(2) ? null : _data_reader.GetString(2);
            // A null currency falls back to the national currency.
            _gamingTableInfo.CurrencyCode = _data_reader.IsDBNull(3) ? CurrencyExchange.GetNationalCurrency() : _data_reader.GetString(3);
          }
          return _gamingTableInfo;
        }
      }
      catch(System.Exception _ex)
      {
        // Errors are logged and swallowed. The caller gets the default object with GamingTableId 0
        // and cannot tell an error from no match.
        Bralavia.Logger.Log.Exception(_ex);

        return _gamingTableInfo;
      }
    } 
    #endregion

    #endregion

    #region Request/Response

    /// <summary>
    /// Serves as both the request filter and the result. TableCode is only read as a filter and is
    /// never filled from the row.
    /// </summary>
    public class GamingTableInfo
    {

      #region Public Properties
      public int GamingTableId { get; set; }
      public string Name { get; set; }
      public string FloorId { get; set; }
      public string CurrencyCode { get; set; }
      public string TableCode { get; set; }

      #endregion
    }
    #endregion


  }
}
