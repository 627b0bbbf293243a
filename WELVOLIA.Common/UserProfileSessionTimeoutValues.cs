/*
 * Reads and saves per-profile session timeouts in GUI_USER_SESSION_TIMEOUT within a caller's
 * transaction. GetUserProfileSessionTimeout returns one row per timeout type 1 to 3 for a profile,
 * using stored values where present and general defaults otherwise.
 * InsertOrUpdateUserProfileSessionTimeout takes such a table back: it updates rows that have an id
 * and inserts rows whose id is 0. Both methods log any exception and return false instead of
 * throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class UserProfileSessionTimeoutValues
  {
    /// <summary>
    /// datatable is created before the try, so it is never null, even when false is returned. It
    /// has no rows for an unknown profile id, because the WHERE on GUI_USER_PROFILES filters
    /// everything out.
    /// </summary>
    public static Boolean GetUserProfileSessionTimeout(Int32 profileUserId, out DataTable datatable, SqlTransaction sqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      datatable = new DataTable();

      try
      {
        // The CTE supplies the three type ids, so each type appears in the result even when no row
        // is stored for it.
        _sb.Append("       WITH  IdTypes AS (                                                            ");
        _sb.Append("             SELECT 1 AS GUST_ID_TYPE                                                ");
        _sb.Append("             UNION ALL                                                               ");
        _sb.Append("             SELECT 2 AS GUST_ID_TYPE                                                ");
        _sb.Append("             UNION ALL                                                               ");
        _sb.Append("             SELECT 3 AS GUST_ID_TYPE                                                ");
        _sb.Append("             )                                                                       ");
        // A missing stored row gives GUST_ID 0, which the save method treats as a row to insert.
        _sb.Append("     SELECT  ISNULL(t.GUST_ID, 0) AS GUST_ID,                                        ");
        _sb.Append("             p.GUST_ID_TYPE,                                                         ");
        // Types 1 and 2 default to the GUI timeout and type 3 to the cashier timeout. Example: a
        // profile with only a type 3 row stored yields that row plus two rows with GUST_ID 0
        // carrying the GUI default.
        _sb.Append("             ISNULL(t.GUST_VALUE, CASE                                               ");
        _sb.Append("                 WHEN p.GUST_ID_TYPE = 1 OR p.GUST_ID_TYPE = 2 THEN @pGuiTimeoutGP   ");
        _sb.Append("                 WHEN p.GUST_ID_TYPE = 3 THEN @pCashierTimeoutGP                     ");
        _sb.Append("                 END) AS GUST_VALUE                                                  ");
        _sb.Append("       FROM  GUI_USER_PROFILES u                                                     ");
        _sb.Append(" CROSS JOIN  IdTypes p                                                               ");
        _sb.Append("  LEFT JOIN  GUI_USER_SESSION_TIMEOUT t ON u.GUP_PROFILE_ID = t.GUST_PROFILE_USER_ID ");
        _sb.Append("             AND p.GUST_ID_TYPE = t.GUST_ID_TYPE                                     ");
        _sb.Append("      WHERE  u.GUP_PROFILE_ID = @pProfileUserId                                      ");
        _sb.Append("   GROUP BY  GUST_ID, p.GUST_ID_TYPE, GUST_VALUE                                     ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_command.Parameters.Add("@pProfileUserId", SqlDbType.Int).Value = profileUserId;
          _sql_command.Parameters.Add("@pGuiTimeoutGP", SqlDbType.Int).Value = WELVOLIA.CommonA.Misc.SessionTimeoutGui();
          _sql_command.Parameters.Add("@pCashierTimeoutGP", SqlDbType.Int).Value = WELVOLIA.CommonA.Misc.SessionTimeoutCashier();

          using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
          {
            _sql_adapter.Fill(datatable);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }
    /// <summary>
    /// Each row needs GUST_ID (cast to Int64, so it must hold a long), GUST_ID_TYPE,
    /// GUST_PROFILE_USER_ID and GUST_VALUE. Rows run one at a time. If one fails, changes from
    /// earlier rows stay in the transaction, and the caller decides whether to roll back.
    /// </summary>
    public static Boolean InsertOrUpdateUserProfileSessionTimeout(DataTable datatable, SqlTransaction sqlTrx)
    {
      try
      {
        foreach (DataRow _data in datatable.Rows)
        {
          Int64 _id = (Int64)_data["GUST_ID"];
          StringBuilder _sb = new StringBuilder();

          if (_id == 0)
          {
            // GUP_MASTER_ID is stored into a BIT, so any non-zero master id counts as 1. If the
            // profile row is missing, @isMaster stays NULL and neither multisite branch matches.
            _sb.AppendLine("     DECLARE  @isMaster BIT                                                              ");
            _sb.AppendLine("      SELECT  @isMaster = ISNULL(GUP_MASTER_ID, 0)                                       ");
            _sb.AppendLine("        FROM  GUI_USER_PROFILES                                                          ");
            _sb.AppendLine("       WHERE  GUP_PROFILE_ID = @pProfileUserId                                           ");
            // An insert happens only in three cases: not a multisite center and the type is GUI or
            // cashier; a multisite center, a profile without a master id, and type multisite GUI;
            // or a multisite center with a profile that has a master id, for any type. Any other
            // row is skipped without error.
            _sb.AppendLine("          IF  (@pIsMultisite = 0 AND @pTypeId IN (@pTypeGui, @pTypeCashier)) OR ");
            _sb.AppendLine("              (@pIsMultisite = 1 AND @isMaster = 0 AND @pTypeId = @pTypeMultisiteGui) OR ");
            _sb.AppendLine("              (@pIsMultisite = 1 AND @isMaster = 1)                                      ");
            _sb.AppendLine("       BEGIN  INSERT INTO  GUI_USER_SESSION_TIMEOUT (                                    ");
            _sb.AppendLine("                           GUST_ID_TYPE,                                                 ");
            _sb.AppendLine("                           GUST_PROFILE_USER_ID,                                         ");
            _sb.AppendLine("                           GUST_VALUE)                                                   ");
            _sb.AppendLine("                   VALUES  (                                                             ");
            _sb.AppendLine("                           @pTypeId,                                                     ");
            _sb.AppendLine("                           @pProfileUserId,                                              ");
            _sb.AppendLine("                           @pValue)                                                      ");
            _sb.AppendLine("         END                                                                             ");
          }
          else
          {
            // The update rewrites type and profile as well as value, locating the row by its id
            // alone.
            _sb.AppendLine(" UPDATE  GUI_USER_SESSION_TIMEOUT                ");
            _sb.AppendLine("    SET  GUST_ID_TYPE = @pTypeId,                ");
            _sb.AppendLine("         GUST_PROFILE_USER_ID = @pProfileUserId, ");
            _sb.AppendLine("         GUST_VALUE = @pValue                    ");
            _sb.AppendLine("  WHERE  GUST_ID = @pId                          ");
          }

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), sqlTrx.Connection, sqlTrx))
          {
            // @pId is referenced only in the update text, so it is added only for that branch.
            if (_id != 0)
            {
              _sql_command.Parameters.Add("@pId", SqlDbType.BigInt).Value = _id;
            }

            _sql_command.Parameters.Add("@pTypeId", SqlDbType.Int).Value = _data["GUST_ID_TYPE"];
            _sql_command.Parameters.Add("@pProfileUserId", SqlDbType.Int).Value = _data["GUST_PROFILE_USER_ID"];
            _sql_command.Parameters.Add("@pValue", SqlDbType.Int).Value = _data["GUST_VALUE"];
            // The multisite and type parameters are added for both branches, but only the insert
            // text uses them.
            _sql_command.Parameters.Add("@pIsMultisite", SqlDbType.Bit).Value = WELVOLIA.CommonA.Misc.IsMultisiteCenter();
            _sql_command.Parameters.Add("@pTypeGui", SqlDbType.Int).Value = (int)UserProfileSessionTimeoutType.GUI;
            _sql_command.Parameters.Add("@pTypeCashier", SqlDbType.Int).Value = (int)UserProfileSessionTimeoutType.CASHIER;
            _sql_command.Parameters.Add("@pTypeMultisiteGui", SqlDbType.Int).Value = (int)UserProfileSessionTimeoutType.MULTISITE_GUI;
            _sql_command.ExecuteNonQuery();
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }
  }
}
