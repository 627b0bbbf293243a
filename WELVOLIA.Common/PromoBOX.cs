/*
 * Reads functionality IDs from the WKT_FUNCTIONALITIES table inside a caller's transaction,
 * optionally narrowed to one ID and to enabled rows, and returns them as enum values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public static class PromoBOX
  {
    public enum Functionality
    {
      ALL = 0,
      DRAWS = 1,
      PROMOTIONS = 2,
      ADVERTISEMENTS = 3,
      ACTIVITY_ONLY_POINTS = 4,
      SCHEDULE_GIFT_REQUEST = 5,
      SCHEDULE_RECHARGES = 6,
      PRINT_RECHARGES_TICKET = 7,
      SCHEDULE_DRAW_NUMBERS = 8,
      DRAW_NUMBERS = 9,
      SCHEDULE_PROMOTIONS = 10
    }

    public static List<Functionality> ReadPromoBoxFunc(Functionality WhichOne, Boolean OnlyEnabled, SqlTransaction SqlTrx)
    {
      StringBuilder _sql;
      List<Functionality> _ls_funcs;

      _ls_funcs = new List<Functionality>();

      _sql = new StringBuilder();

      _sql.AppendLine(" SELECT   FUN_FUNCTION_ID                              ");
      _sql.AppendLine("   FROM   WKT_FUNCTIONALITIES                          ");

      // Add the extra conditions if required
      { 
        String _str_where;
        _str_where = "";

        // ALL adds no ID filter; the first condition added starts with WHERE and later ones with
        // AND, e.g. DRAWS with OnlyEnabled gives " WHERE FUN_FUNCTION_ID = 1 AND FUN_ENABLED = 1".
        if (WhichOne != Functionality.ALL)
        {
          _str_where += (_str_where == "") ? " WHERE" : " AND";
          _str_where += " FUN_FUNCTION_ID = " + Convert.ToInt32(WhichOne);
        }
        
        if (OnlyEnabled)
        {
          _str_where += (_str_where == "") ? " WHERE" : " AND";
          _str_where += " FUN_ENABLED = 1";
        }
        
        _sql.AppendLine( _str_where );
      }

      // The command runs on the transaction's own connection, so SqlTrx must be non-null and its
      // connection open.
      using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {
        using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
        {
          while (_sql_rd.Read())
          {
            // Values with no named member are still returned, as plain numbers of the enum type.
            _ls_funcs.Add((Functionality)_sql_rd[0]);
          }
        }  // SqlDataReader
      }  // SqlCommand

      return _ls_funcs;
    }
  }
}
