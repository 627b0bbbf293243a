/*
 * Reads and writes the host user assigned to an account, running SQL through DB_TRX transactions.
 * GetHosts lists unblocked normal users whose profile includes form 744, after an "unspecified"
 * entry with UserID -1. GetHost reads an account's current assignment. Save writes a new one only
 * when IsChangedHostAccount, which calls GetHost, sees a different user or date. UserID -1 marks
 * no host: GetHost returns it when nothing is found, and Save stores it as NULL. Database errors
 * are logged and swallowed, so callers receive defaults or partial lists instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class BucketHostService : IBucketHostService
  {
    /// <summary>
    /// Form ID that a user's profile must include for the user to appear in GetHosts.
    /// </summary>
    private const Int32 HOST_REPORT_FORM_ID = 744;  

    public IList<HostAccount> GetHosts()
    {
      IList<HostAccount> _hosts;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("SELECT GU_USER_ID, GU_FULL_NAME, GU_USERNAME   ");
      _sb.AppendLine("FROM GUI_USERS                                 ");
      _sb.AppendLine("INNER JOIN GUI_PROFILE_FORMS                   ");
      _sb.AppendLine("ON GU_PROFILE_ID = GPF_PROFILE_ID              ");
      _sb.AppendLine("WHERE GPF_FORM_ID = @pHostProgram              ");
      _sb.AppendLine("AND GU_USER_TYPE = @pUserType                  ");
      _sb.AppendLine("AND GU_BLOCK_REASON = @pBlockReason            ");
      _sb.AppendLine("ORDER BY GU_FULL_NAME                          ");

      _hosts = new List<HostAccount>();
      // Added before the query, so the list is never empty and still holds this entry if the query
      // fails.
      _hosts.Add(HostAccountFactory.Create(-1, Resource.String("STR_HOST_PROGRAM_UNSPECIFIED")));

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.CommandType = CommandType.Text;
            _cmd.Parameters.Add("@pHostProgram", SqlDbType.Int).Value = HOST_REPORT_FORM_ID;

            //Usuario Normal
            _cmd.Parameters.Add("@pUserType", SqlDbType.SmallInt).Value = 0;

            //No bloqueado
            _cmd.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = 0;

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
            {
              using (DataTable _results = new DataTable())
              {
                _adapter.Fill(_results);

                foreach (DataRow _item in _results.Rows)
                {
                  // Each listed host gets the current time as Assigned, so a host picked from this
                  // list always differs by date from the stored one and Save writes it.
                  _hosts.Add(HostAccountFactory.Create((Int32)_item["GU_USER_ID"], (String)_item["GU_FULL_NAME"], DateTime.Now));
                }
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _hosts;
    }

    /// <summary>
    /// Because of the inner join, a missing account or one with a NULL host returns the default
    /// host: UserID -1, empty name and Assigned at DateTime.MinValue.
    /// </summary>
    public HostAccount GetHost(Int64 accountID)
    {
      StringBuilder _sb;
      HostAccount _host;
      // Ordinals follow the SELECT column order, so the date is column 1 and the name is column 2.
      const Int32 HOST_ASSIGNED = 0;
      const Int32 ASSIGNED_DATE = 1;
      const Int32 NAME = 2;

      _sb = new StringBuilder();
      _host = HostAccountFactory.Create();

      _sb.AppendLine("SELECT                                   ");
      _sb.AppendLine("  AC_HOST_ASSIGNED_ID                    ");
      _sb.AppendLine(", AC_HOST_ASSIGNED_DATE                  ");
      _sb.AppendLine(", GU_FULL_NAME                           ");
      _sb.AppendLine("FROM ACCOUNTS                            ");
      _sb.AppendLine("INNER JOIN GUI_USERS                     ");
      _sb.AppendLine("ON AC_HOST_ASSIGNED_ID = GU_USER_ID      ");
      _sb.AppendLine("WHERE AC_ACCOUNT_ID = @pAccountID        ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.CommandType = CommandType.Text;
            _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                _host = HostAccountFactory.Create((Int32)_reader.GetValue(HOST_ASSIGNED), 
                                                    (String)_reader.GetValue(NAME), 
                                                    (DateTime)_reader.GetValue(ASSIGNED_DATE));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _host;
    }

    /// <summary>
    /// Each call costs an extra GetHost read for the change check before any update.
    /// </summary>
    public void Save(Int64 accountID, HostAccount hostAccount)
    {
      StringBuilder _sb;

      //Cuenta válida, host account no es nulo y ha cambiado
      if (accountID > 0 && hostAccount != null && IsChangedHostAccount(accountID, hostAccount))
      {
        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE ACCOUNTS                                   ");
        _sb.AppendLine("SET AC_HOST_ASSIGNED_ID = @pHostAssignedID        ");
        _sb.AppendLine("  , AC_HOST_ASSIGNED_DATE = @pHostAssignedDate    ");
        _sb.AppendLine("WHERE AC_ACCOUNT_ID = @pAccountID                 ");

        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.CommandType = CommandType.Text;
              _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;

              // UserID -1 clears both host columns to NULL, so a later GetHost returns the default
              // host again.
              if (hostAccount.UserID != -1)
              { 
                _cmd.Parameters.Add("@pHostAssignedID", SqlDbType.Int).Value = hostAccount.UserID;
                _cmd.Parameters.Add("@pHostAssignedDate", SqlDbType.DateTime).Value = hostAccount.Assigned;
              }
              else
              {
                _cmd.Parameters.Add("@pHostAssignedID", SqlDbType.Int).Value = DBNull.Value;
                _cmd.Parameters.Add("@pHostAssignedDate", SqlDbType.DateTime).Value = DBNull.Value;
              }

              _cmd.ExecuteNonQuery();
            }

            // The update is committed only after ExecuteNonQuery succeeds; an exception skips the
            // commit and is only logged.
            _db_trx.Commit();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
    }

    /// <summary>
    /// Picking "unspecified" (-1, MinValue date) for an account with no host matches the default
    /// from GetHost, so nothing is written; a failed GetHost also yields that default.
    /// </summary>
    public bool IsChangedHostAccount(long accountID, HostAccount newHost)
    {
      HostAccount _host;
      Boolean _result = false;

      _host = GetHost(accountID);
      if (_host.UserID != newHost.UserID || _host.Assigned != newHost.Assigned)
      {
        return true;
      }
      return _result;
    }
  }
}
