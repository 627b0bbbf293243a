/*
 * Reads PromoBOX functionality ids from WKT_FUNCTIONALITIES inside the caller's SQL transaction,
 * optionally narrowed to one functionality and to enabled rows. It returns them as Functionality
 * enum values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public static class PromoBOX
  {

    //------------------------------------------------------------------------------
    // PURPOSE : Enum to identified represtent every functionality for the PromoBOX
    //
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

    public static List<PromoBOX.Functionality> ReadPromoBoxFunc(PromoBOX.Functionality WhichOne, Boolean OnlyEnabled, SqlTransaction SqlTrx)
    {
      List<PromoBOX.Functionality> _list = new List<PromoBOX.Functionality>();

      StringBuilder _sql_txt = new StringBuilder();
      _sql_txt.AppendLine(" SELECT FUN_FUNCTION_ID");
      _sql_txt.AppendLine("   FROM WKT_FUNCTIONALITIES");
      String _where = "";
      if (WhichOne != 0)
      {
        _where += _where == "" ? " WHERE" : " AND";
        _where += " FUN_FUNCTION_ID = @pFunctionId";
      }
      if(OnlyEnabled)
      {
        _where += _where == "" ? " WHERE" : " AND";
        _where += " FUN_ENABLED = 1";
      }
      _sql_txt.AppendLine(_where);

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pFunctionId", SqlDbType.Int).Value = Convert.ToInt32(WhichOne);

        using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
        {
          while(_sql_rd.Read())
          {
            // Column 0 is unboxed straight to the enum, so the database must return it as a 32-bit
            // integer.
            _list.Add((PromoBOX.Functionality)_sql_rd[0]);
          }
          return _list;
        }
      } 
    }

  }
}
