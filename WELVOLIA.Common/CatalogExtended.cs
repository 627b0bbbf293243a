/*
 * Loads every row of V_VIEW_CHECKED_LIST, ordered by category name and then item name, into a
 * dictionary keyed by item code, and reports success as a Boolean.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Catalogs.Application.BusinessLayer.Catalogs.Dtos;
  using Bralavia.Database;
  using Bralavia.Logger;

  public class CatalogExtended
  {
    #region "Public Functions"
    /// <summary>
    /// Get All Catalogs Full
    /// </summary>
    /// <param name="CatalogDictionary"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean GetCatalogItemsFull(out Dictionary<Int32, CatalogItemListDto> CatalogDictionary, SqlTransaction SqlTrx)
    {
      // The dictionary is created before the try, so on failure the caller gets an empty or partly
      // filled dictionary rather than null.
      CatalogDictionary = new Dictionary<int, CatalogItemListDto>();
      try
      {
        StringBuilder _sb = new StringBuilder();
        // Reads through its own DB_TRX rather than the SqlTrx passed in.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb.Append(@"
							SELECT
								*
							FROM
							  V_VIEW_CHECKED_LIST t
              ORDER BY 
                t.CAT_NAME ASC, 
                t.ITEM_NAME ASC
					");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              int _count = 0;
              while (_reader.Read())
              {
                _count++;
                var _item = new CatalogItemListDto();
                // Columns are read by position: 0 is the group name, 1 is the code, read as a
                // 64-bit value and narrowed to Int32, and 2 is the item name.
                _item.GroupName = _reader.GetString(0);
                _item.Code = (Int32)_reader.GetSqlInt64(1);
                _item.Name = _reader.GetString(2);
                // Add throws when a code repeats; the general catch logs it and the method returns
                // false.
                CatalogDictionary.Add((Int32)_reader.GetSqlInt64(1), _item);
              }
            }
          }
        }

        return true;
      }
      catch (SqlException _sql_ex)
      {
        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString()
                         + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion
  }
}
