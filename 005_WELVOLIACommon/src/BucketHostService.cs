/*
 * Reads and writes the host user assigned to an account. GetHosts lists the selectable hosts, and
 * GetHost reads an account's current assignment. Save writes a new assignment only after
 * IsChangedHostAccount, which calls GetHost, finds a difference. Each method opens its own DB_TRX,
 * logs any exception and carries on, so callers get a default or partial result instead of an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public class BucketHostService : IBucketHostService
  {
    public IList<HostAccount> GetHosts()
    {
      IList<HostAccount> hosts;
      StringBuilder sql_txt;
      const Int32 hostProgram = 744; //Id of Host program
      // Only users whose type and block reason both equal 0 are listed, in addition to the join
      // requiring their profile to include form 744.
      const int userTypeUser = 0;
      const int blockReasonNone = 0;

      sql_txt = new StringBuilder();
      sql_txt.AppendLine("SELECT GU_USER_ID, GU_FULL_NAME, GU_USERNAME   ");
      sql_txt.AppendLine("FROM GUI_USERS                                 ");
      sql_txt.AppendLine("INNER JOIN GUI_PROFILE_FORMS                   ");
      sql_txt.AppendLine("ON GU_PROFILE_ID = GPF_PROFILE_ID              ");
      sql_txt.AppendLine("WHERE GPF_FORM_ID = @pHostProgram              ");
      sql_txt.AppendLine("AND GU_USER_TYPE = @pUserType                  ");
      sql_txt.AppendLine("AND GU_BLOCK_REASON = @pBlockReason            ");
      sql_txt.AppendLine("ORDER BY GU_FULL_NAME                          ");

      // The list starts with a sentinel entry with user id -1, which Save treats as clearing the
      // assignment. That entry is present even when the query fails.
      hosts = new List<HostAccount>();

      // First the Not specify
      hosts.Add(HostAccountFactory.Create(-1, Resource.String("STR_HOST_PROGRAM_UNSPECIFIED")));

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand sql_cmd = new SqlCommand(sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            sql_cmd.CommandType = CommandType.Text;
            sql_cmd.Parameters.Add("@pHostProgram", SqlDbType.Int).Value = hostProgram;
            sql_cmd.Parameters.Add("@pUserType", SqlDbType.SmallInt).Value = userTypeUser;
            sql_cmd.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = blockReasonNone;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(sql_cmd))
            {
              using (DataTable dt = new DataTable())
              {
                _sql_da.Fill(dt);
                foreach (DataRow _row in dt.Rows)
                {
                  // Assigned is set to the time of this read rather than to a stored date.
                  // IsChangedHostAccount compares it, so saving such an entry counts as a change
                  // unless the dates match exactly.
                  hosts.Add(HostAccountFactory.Create((Int32)_row["GU_USER_ID"], 
                                                      (String)_row["GU_FULL_NAME"],
                                                      DateTime.Now));
                }

              }

            }
          }
        }
      }
      catch (Exception ex)
      {
        // The error is only logged, and the sentinel plus any rows already added are still
        // returned.
        Log.Exception(ex);
      }

      return hosts;
    }

    public HostAccount GetHost(long accountID)
    {
      StringBuilder sql_txt;
      HostAccount _host;
      // These ordinals must match the SELECT column order: id, then date, then name.
      const int _position_id = 0;
      const int _position_date = 1;
      const int _position_name = 2;

      sql_txt = new StringBuilder();

      sql_txt.AppendLine("SELECT                                   ");
      sql_txt.AppendLine("  AC_HOST_ASSIGNED_ID                    ");
      sql_txt.AppendLine(", AC_HOST_ASSIGNED_DATE                  ");
      sql_txt.AppendLine(", GU_FULL_NAME                           ");
      sql_txt.AppendLine("FROM ACCOUNTS                            ");
      // The inner join drops accounts with no assigned host, so those accounts read as the default
      // -1 result.
      sql_txt.AppendLine("INNER JOIN GUI_USERS                     ");
      sql_txt.AppendLine("ON AC_HOST_ASSIGNED_ID = GU_USER_ID      ");
      sql_txt.AppendLine("WHERE AC_ACCOUNT_ID = @pAccountID        ");

      // The default has UserID -1, an empty name and DateTime.MinValue, and it is returned when no
      // row matches or the query fails.
      _host = HostAccountFactory.Create();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand sql_cmd = new SqlCommand(sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            sql_cmd.CommandType = CommandType.Text;
            sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;

            using (SqlDataReader _reader = sql_cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                _host = HostAccountFactory.Create((Int32)_reader.GetValue(_position_id),
                                                  (String)_reader.GetValue(_position_name),
                                                  (DateTime)_reader.GetValue(_position_date));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      
      return _host;
    }

    public void Save(long accountID, HostAccount hostAccount)
    {
      StringBuilder sql_txt;

      // Nothing is written for a non-positive account id, a null host or an unchanged assignment.
      // The change check costs an extra read in its own transaction.
      if (accountID > 0 && hostAccount != null && IsChangedHostAccount(accountID, hostAccount))
      {
        sql_txt = new StringBuilder();

        sql_txt.AppendLine("UPDATE ACCOUNTS                                   ");
        sql_txt.AppendLine("SET AC_HOST_ASSIGNED_ID = @pHostAssignedID        ");
        sql_txt.AppendLine("  , AC_HOST_ASSIGNED_DATE = @pHostAssignedDate    ");
        sql_txt.AppendLine("WHERE AC_ACCOUNT_ID = @pAccountID                 ");

        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand sql_cmd = new SqlCommand(sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              sql_cmd.CommandType = CommandType.Text;
              sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;

              // The -1 sentinel sets both columns to NULL instead of storing -1.
              if (hostAccount.UserID != -1)
              {
                sql_cmd.Parameters.Add("@pHostAssignedID", SqlDbType.Int).Value = hostAccount.UserID;
                sql_cmd.Parameters.Add("@pHostAssignedDate", SqlDbType.DateTime).Value = hostAccount.Assigned;
              }
              else
              {
                sql_cmd.Parameters.Add("@pHostAssignedID", SqlDbType.Int).Value = DBNull.Value;
                sql_cmd.Parameters.Add("@pHostAssignedDate", SqlDbType.DateTime).Value = DBNull.Value;
              }

              sql_cmd.ExecuteNonQuery();
            }

            // The commit follows the update in the same transaction. An exception before it skips
            // the commit and is only logged.
            _db_trx.Commit();
          }

        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }
      }
    }

    public bool IsChangedHostAccount(long accountID, HostAccount newHost)
    {
      HostAccount actual;

      bool changed = false;

      actual = GetHost(accountID);

      // Name is ignored, and a difference in either id or date counts as a change. For example, an
      // account with no host reads as -1 with MinValue. The GetHosts sentinel also carries -1 with
      // MinValue, so choosing it for that account writes nothing.
      if (actual.UserID != newHost.UserID || actual.Assigned != newHost.Assigned)
      {
        return true;
      }

      return changed;
    }
  }
}
