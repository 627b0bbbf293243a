/*
 * Works out which venue ids a user may see and defines the result codes used by the refill logic.
 * Most methods come in pairs: the overload without a transaction opens its own DB_TRX and
 * delegates to the overload that takes a SqlTransaction, which runs the query. User id 0 gets
 * every venue from the GetIdVenuesInHierarchy stored procedure. Other users get rows from a
 * hierarchy query that is narrowed to their assigned venues unless IsGlobalAdminUser reports them
 * as global admins. Query failures are logged and reported as a false return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingHall;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.CommonA.GamingHall
{
  public class GamingHallBusinessLogic
  {
    /// <summary>
    /// OK, TERMINAL_AMONUT_NOT_POPULATE and ENOUGH_MONEY_CAGE take the implicit values 0, 1 and 2,
    /// while CONTINUE and GENERIC_ERROR are fixed at 98 and 99.
    /// </summary>
    public enum RefillResult
    {
      OK,
      TERMINAL_AMONUT_NOT_POPULATE,
      ENOUGH_MONEY_CAGE,
      CONTINUE = 98,
      GENERIC_ERROR = 99,
    }

    /// <summary>
    /// Returns a constant true, so CheckBeforeRefill always runs its cashier-balance comparison.
    /// </summary>
    public static Boolean IsRefillToCashier()
    {

      return true;

    }

    public static Boolean IsCollectToCashier()
    {

      return true;

    }

    /// <summary>
    /// Fills ListVenues with the venue ids visible to idUser, where 0 means every venue in the
    /// hierarchy and any other id goes through GetVenuesByUserIdToDataTable. Returns false when the
    /// query reports failure or an exception is logged.
    /// </summary>
    public static Boolean GetVenuesIdForUser(Int64 idUser, out List<Int64> ListVenues)
    {
      ListVenues = new List<Int64>();

      try
      {
        DataTable dt;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The id 0 case returns from inside the using, so the transaction is disposed before the
          // result reaches the caller.
          if (idUser == 0)
          {
            if (!GetVenuesIdInHierarchy(_db_trx.SqlTransaction, out ListVenues))
            {

              return false;
            }

            return true;
          }

          if (!GetVenuesByUserIdToDataTable(idUser, _db_trx.SqlTransaction, out dt))
          {
            return false;
          }
        }

        // The DataTable is read after the transaction block has closed, because Fill has already
        // copied the rows into memory.
        foreach (DataRow _dr in dt.Rows)
        {
          // HV_VENUE_ID comes through a LEFT JOIN, so tree nodes without a venue produce null
          // rows, which are skipped here.
          if (_dr.IsNull("HV_VENUE_ID"))
          {
            continue;
          }
          ListVenues.Add(Int64.Parse(_dr["HV_VENUE_ID"].ToString()));
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    }

    public static Boolean GetVenuesIdInHierarchy(out List<Int64> VenuesList)
    {

      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!GetVenuesIdInHierarchy(_db_trx.SqlTransaction, out VenuesList))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Joins the hierarchy venue ids into one comma-separated string; for example, ids 3, 7 and 12
    /// become "3,7,12", and an empty list gives an empty string.
    /// </summary>
    public static Boolean GetVenuesIdInHierarchyString(SqlTransaction Trx, out String VenuesList)
    {
      List<Int64> _v_list;

      _v_list = new List<Int64>();
      VenuesList = String.Empty;

      try
      {
        GamingHallBusinessLogic.GetVenuesIdInHierarchy(Trx, out _v_list);

        VenuesList = string.Join(",", _v_list.ConvertAll<string>(i => i.ToString()).ToArray());

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Runs GetIdVenuesInHierarchy on the caller's transaction and collects its ID column. GetInt64
    /// requires that column to be bigint.
    /// </summary>
    public static Boolean GetVenuesIdInHierarchy(SqlTransaction Trx, out List<Int64> VenuesList)
    {
      VenuesList = new List<Int64>();

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("GetIdVenuesInHierarchy", Trx.Connection, Trx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          using (SqlDataReader _dr = _sql_cmd.ExecuteReader())
          {
            while (_dr.Read())
            {
              VenuesList.Add(_dr.GetInt64(_dr.GetOrdinal("ID")));
            }
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    public static Boolean GetVenuesByUserIdToDataTable(Int64 UserId, out DataTable Dt)
    {

      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!GetVenuesByUserIdToDataTable(UserId, _db_trx.SqlTransaction, out Dt))
        {

          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Selects distinct venue rows from the organisation, tree and venue tables, with HV_VENUE_ID
    /// returned twice, once under the alias HU_VENUE_ID. The user join and the WHERE clause are
    /// appended only for a non-admin user, so a global admin receives every venue row in the
    /// hierarchy.
    /// </summary>
    public static Boolean GetVenuesByUserIdToDataTable(Int64 UserId, SqlTransaction Trx, out DataTable Dt)
    {
      Dt = new DataTable();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.Append("     SELECT DISTINCT HV_VENUE_ID AS HU_VENUE_ID           ");
        _sb.Append("            , HT_ORG_ID             ");
        _sb.Append("            , HT_ID                 ");
        _sb.Append("            , HV_VENUE_ID           ");
        _sb.Append("       FROM   [HIERARCHY.ORGANIZATION]     ");
        _sb.Append(" INNER JOIN   [HIERARCHY.TREE]      ");
        _sb.Append("         ON   HT_ORG_ID = HO_ID    ");
        _sb.Append(" LEFT JOIN   [HIERARCHY.VENUES]    ");
        _sb.Append("         ON   HV_TREE_ID = HT_ID   ");

        int _userId;
        // TryParse on the string form fails for ids outside the Int32 range, which leaves _userId
        // at 0 and omits the user filter.
        if (int.TryParse(UserId.ToString(), out _userId) && !GamingHallBusinessLogic.IsGlobalAdminUser(_userId))
        {
          _sb.Append("  INNER JOIN   [HIERARCHY.USERS]    ");
          _sb.Append("         ON   HV_ID = HU_VENUE_ID   ");
          _sb.Append("      WHERE   HU_USER_ID = @pUserId ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // This check queries the database again, and each IsGlobalAdminUser call opens its own
          // DB_TRX rather than using Trx. The parameter is added whenever this second check is
          // false.
          if (!GamingHallBusinessLogic.IsGlobalAdminUser(_userId))
          {
            _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
          }

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
          {
            _sql_adap.Fill(Dt);
          }

        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Test if user is Global Admin
    /// </summary>
    public static Boolean IsGlobalAdminUser(Int32 UserId)
    {
      // Reads GUV_IS_GLOBAL_ADMIN for the user. Only the first row decides the result, and a user
      // with no row counts as not global admin. There is no catch, so database errors and a DBNull
      // value, which makes the bool cast throw, reach the caller.
      StringBuilder _sql_cmd;

      _sql_cmd = new StringBuilder();
      _sql_cmd.AppendLine(" SELECT GUV_IS_GLOBAL_ADMIN FROM GUI_USER_VENUES WHERE GUV_USER_ID = @pUserId ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sqlCmd = new SqlCommand(_sql_cmd.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
        {
          _sqlCmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          using (SqlDataReader _rd = _sqlCmd.ExecuteReader())
          {
            while (_rd.Read())
            {
              if ((bool)_rd[0])
              {
                return true;
              }
              else
              {
                return false;
              }
            }
          }
        }
      }

      return false;
    }

  } // End GamingHallBusinessLogic Class
}
