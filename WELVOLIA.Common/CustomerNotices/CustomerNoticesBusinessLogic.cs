/*
 * Loads a customer's active notices from the database and maps notice statuses to display text.
 * GetActiveNoticesForCustomer first asks HasToReturnNotices whether to query at all. In
 * popup-existence mode, ExistsActivePopups converts the priority option into a flag with
 * GetFlagsFromPriorityOption and counts matching active notices. Each query opens its own DB_TRX.
 * Database errors are logged and become an empty table, false or an empty string, but an unknown
 * return mode throws to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.CustomerNotices;

namespace WELVOLIA.Common.CustomerNotices
{
  public static class CustomerNoticesBusinessLogic
  {
    /// <summary>
    /// Check if customer notices have general flag enabled
    /// </summary>
    /// <returns>enabled</returns>
    public static Boolean IsCustomerNoticesEnabled()
    {
      return GeneralParam.GetBoolean("Notices", "Enabled", true);
    }

    /// <summary>
    /// Returns an data table with all customer notices
    /// </summary>
    public static DataTable GetActiveNoticesForCustomer(Int64 AccountId, CustomerNoticesPriorityOptions Option, CustomerNoticesReturnMode ReturnMode)
    {
      StringBuilder sb = new StringBuilder();
      // The table is created before the existence check so an early return still hands back a
      // table named CUSTOMER_NOTICES, but with no columns and no rows, since only Fill defines its
      // columns.
      DataTable _dt_notices = new DataTable("CUSTOMER_NOTICES");

      if (!HasToReturnNotices(AccountId, Option, ReturnMode))
      {
        return _dt_notices;
      }

      sb.AppendLine("     SELECT   CN_NOTICE_ID                                                         ");
      sb.AppendLine("          ,   CNP_PRIORITY_ID                                                      ");
      sb.AppendLine("          ,   CNP_PRIORITY_NAME                                                    ");
      sb.AppendLine("          ,   ISNULL(CN_LAST_UPDATE_DATE, CN_CREATION_DATE)     AS  CN_DATE        ");
      sb.AppendLine("          ,   GU_USERNAME                                       AS  CN_USER        ");
      sb.AppendLine("          ,   CN_TEXT                                                              ");
      sb.AppendLine("          ,   CN_HEADER                                                            ");
      sb.AppendLine("          ,   CAST(CN_STATUS  AS INT)                           AS  CN_STATUS      ");
      // CN_STATUS_DESC and CN_MODIFIED are not stored in CUSTOMER_NOTICES; they come back as NULL
      // and 0 so the table already has those columns for values set after loading.
      sb.AppendLine("          ,   CAST(NULL  AS NVARCHAR(50))                       AS  CN_STATUS_DESC ");
      sb.AppendLine("          ,   CAST(0  AS BIT)                                   AS  CN_MODIFIED    ");
      // The rowversion is cast to VARBINARY(8) so it arrives as a byte array; the persistence
      // logic reads it back from the row, and its update succeeds only while it still matches the
      // stored value.
      sb.AppendLine("          ,   CAST(CN_TIMESTAMP  AS VARBINARY(8))               AS  CN_TIMESTAMP   ");
      sb.AppendLine("          ,   CN_CUSTOMER_ID                                                       ");
      sb.AppendLine("       FROM   CUSTOMER_NOTICES                                                     ");
      sb.AppendLine(" INNER JOIN   CUSTOMER_NOTICES_PRIORITY                                            ");
      sb.AppendLine("         ON   CNP_PRIORITY_ID = CN_PRIORITY_ID                                     ");
      // Being an inner join, a notice whose creating or updating user has no GUI_USERS row is left
      // out of the result.
      sb.AppendLine(" INNER JOIN   GUI_USERS GU                                                         ");
      sb.AppendLine("         ON   GU_USER_ID = ISNULL(CN_LAST_UPDATE_USER_ID, CN_CREATION_USER_ID)     ");
      sb.AppendLine("      WHERE   CN_STATUS = @pStatus                                                 ");
      sb.AppendLine("        AND   CN_CUSTOMER_ID = @pAccountId                                         ");
      sb.AppendLine("   ORDER BY   CNP_PRIORITY_ORDER ASC                                               ");
      sb.AppendLine("          ,   ISNULL(CN_LAST_UPDATE_DATE, CN_CREATION_DATE) DESC                   ");

      try
      {
        using (var _db_trx = new DB_TRX())
        using (var _cmd = new SqlCommand(sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = CustomerNoticesStatus.Active; // STATUS = ACTIVE
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            // Fill creates the columns from the query and, with the adapter's default settings,
            // accepts the rows as Unchanged, so each Original version equals the loaded values
            // that IsRowModified later compares against.
            _da.Fill(_dt_notices);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _dt_notices;
    }


    /// <summary>
    /// Get the notice status description
    /// </summary>
    /// <param name="NoticeStatus">notice status</param>
    public static String GetNoticeStatusDescription(CustomerNoticesStatus NoticeStatus)
    {
      switch (NoticeStatus)
      {
        case CustomerNoticesStatus.Deactive:
          return Resource.String("STR_CUSTOMER_NOTICES_STATUS_DEACTIVE");
        case CustomerNoticesStatus.Active:
          return Resource.String("STR_CUSTOMER_NOTICES_STATUS_ACTIVE");
        default:
          return Resource.String("STR_CUSTOMER_NOTICES_STATUS_UNKNOWN");
      }
    }

    /// <summary>
    /// DEFAULT always queries; POPUPS_ONLY_EXISTENCE queries only if ExistsActivePopups finds a
    /// match for Option; any other mode throws ArgumentException. GetActiveNoticesForCustomer calls
    /// this outside its try block, so that exception reaches its caller.
    /// </summary>
    private static Boolean HasToReturnNotices(Int64 AccountId, CustomerNoticesPriorityOptions Option, CustomerNoticesReturnMode ReturnMode)
    {
      switch (ReturnMode)
      {
        case CustomerNoticesReturnMode.DEFAULT:
          return true;
        case CustomerNoticesReturnMode.POPUPS_ONLY_EXISTENCE:
          return ExistsActivePopups(AccountId, Option);
        default:
          throw new ArgumentException(String.Format("Invalid CustomerNoticesReturnMode: '{0}' in HasToReturnNotices.", ReturnMode.ToString()));
      }
    }

    /// <summary>
    /// True only when at least one active notice of the account has a priority whose flags share a
    /// bit with the option's flag. A null result, a zero count and any exception give false,
    /// including the ArgumentException from GetFlagsFromPriorityOption, raised inside the try here
    /// and only logged.
    /// </summary>
    private static Boolean ExistsActivePopups(Int64 AccountId, CustomerNoticesPriorityOptions Option)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine(" SELECT   COUNT(*)                              ");
      sb.AppendLine("   FROM   CUSTOMER_NOTICES                      ");
      sb.AppendLine("   JOIN   CUSTOMER_NOTICES_PRIORITY             ");
      sb.AppendLine("     ON   CNP_PRIORITY_ID = CN_PRIORITY_ID      ");
      sb.AppendLine("  WHERE   CN_STATUS = @pStatus                  ");
      sb.AppendLine("    AND   CN_CUSTOMER_ID = @pAccountId          ");
      // A priority passes when any flag bit matches: flags 6 with an option flag of 2 give 6 & 2 =
      // 2 and pass, while an option flag of 1 gives 0 and is filtered out; T-SQL evaluates &
      // before !=.
      sb.AppendLine("    AND   (CNP_FLAGS & @pFlagOption != 0)       ");

      try
      {
        using (var _db_trx = new DB_TRX())
        using (var _cmd = new SqlCommand(sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = CustomerNoticesStatus.Active; // STATUS = ACTIVE
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pFlagOption", SqlDbType.Int).Value = GetFlagsFromPriorityOption(Option);

          Object _obj_result = _db_trx.ExecuteScalar(_cmd);

          if (_obj_result == null)
          {
            return false;
          }

          return ((int)_obj_result > 0) ? true : false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static CustomerNoticesPriorityFlags GetFlagsFromPriorityOption(CustomerNoticesPriorityOptions Option)
    {
      switch (Option)
      {
        case CustomerNoticesPriorityOptions.HIGH_PRIORITY:
          return CustomerNoticesPriorityFlags.HighPriority;
        case CustomerNoticesPriorityOptions.LOW_PRIORITY:
          return CustomerNoticesPriorityFlags.LowPriority;
        case CustomerNoticesPriorityOptions.NORMAL_PRIORITY:
          return CustomerNoticesPriorityFlags.NormalPriority;
        default:
          throw new ArgumentException(String.Format("Invalid CustomerNoticesPriorityOptions: '{0}' in GetFlagsFromPriorityOption.", Option.ToString()));
      }
    }

    /// <summary>
    /// Obtains the Header of a Customer notice
    /// </summary>
    /// <param name="NoticeId">Identifier of a customer notice</param>
    /// <returns>Header of the customer notice. Empty string if error</returns>
    public static string GetCustomerNoticeHeader(Int64 NoticeId)
    {
      // With no matching row ExecuteScalar gives null and the method falls through to the empty
      // string, also returned after a logged exception, so callers cannot tell a missing notice
      // from a failure or an empty header.
      StringBuilder sb = new StringBuilder();
      sb.AppendLine(" SELECT   CN_HEADER                    ");
      sb.AppendLine("   FROM   CUSTOMER_NOTICES             ");
      sb.AppendLine("  WHERE   CN_NOTICE_ID  = @pNoticeId   ");

      try
      {
        using (var _db_trx = new DB_TRX())
        using (var _cmd = new SqlCommand(sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pNoticeId", SqlDbType.BigInt).Value = NoticeId;

          Object _obj_result = _db_trx.ExecuteScalar(_cmd);

          if (_obj_result != null)
          {
            return (string)_obj_result;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return string.Empty;
    }
  }
}
