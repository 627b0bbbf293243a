// Accounts: ReadAccountsSessionData, the account counts of the
// mailing's cash information (created in the period, active 30/90/180 days, inactive).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Get data accounts
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <param name="AccountsSessionData"></param>
    /// <returns></returns>
    public static Boolean ReadAccountsSessionData(SqlTransaction SqlTrx, DateTime DateFrom, DateTime DateTo, ref TYPE_ACCOUNTS_SESSION_STATS AccountsSessionData)
    {
      // The ref value is replaced with a new instance at the start. On failure, the caller gets
      // default counts plus any that were filled before the exception, never its old data.
      AccountsSessionData = new TYPE_ACCOUNTS_SESSION_STATS();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   COUNT(*) ");
        _sb.AppendLine("   FROM   ACCOUNTS ");
        // The period is half-open: DateFrom is included and DateTo is not. For example, day 1
        // 00:00 to day 2 00:00 counts exactly the accounts created on day 1.
        _sb.AppendLine("  WHERE   AC_CREATED >= @pCreatedFrom ");
        _sb.AppendLine("    AND   AC_CREATED < @pCreatedTo ");
        // Virtual cashier and virtual terminal accounts are not counted as created accounts.
        _sb.AppendLine("    AND   AC_TYPE NOT IN ( @pTypeVirtualCashier, @pTypeVirtualTerminal )");
        
        using (SqlCommand _cmd1 = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd1.Parameters.Add("@pCreatedFrom", SqlDbType.DateTime).Value = DateFrom;
          _cmd1.Parameters.Add("@pCreatedTo", SqlDbType.DateTime).Value = DateTo;
          _cmd1.Parameters.Add("@pTypeVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
          _cmd1.Parameters.Add("@pTypeVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;
          
          Object _obj;
          
          _obj = _cmd1.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            AccountsSessionData.accounts_created = (int)_obj;
          }
        }

        using (SqlCommand _cmd2 = new SqlCommand("CustomersActivitySummary", SqlTrx.Connection, SqlTrx))
        {
          _cmd2.CommandType = CommandType.StoredProcedure;
          // The limit is 60 seconds, twice SqlCommand's default of 30.
          _cmd2.CommandTimeout = 60;
          _cmd2.Parameters.Add("@v_FECHAINI", SqlDbType.DateTime).Value = DBNull.Value;
          using (SqlDataReader _sql_reader = _cmd2.ExecuteReader())
          {
            // Only the first row is read, and its columns 1, 3, 5 and 7 hold the 30-, 90- and
            // 180-day active counts and the inactive count. A null column leaves its count at the
            // default.
            if (_sql_reader.Read())
            {
              if (!_sql_reader.IsDBNull(1))
              {
                AccountsSessionData.accounts_active30 = _sql_reader.GetInt32(1);
              }
              if (!_sql_reader.IsDBNull(3))
              {

                AccountsSessionData.accounts_active90 = _sql_reader.GetInt32(3);
              }
              if (!_sql_reader.IsDBNull(5))
              {
                AccountsSessionData.accounts_active180 = _sql_reader.GetInt32(5);
              }
              if (!_sql_reader.IsDBNull(7))
              {
                AccountsSessionData.accounts_inactive = _sql_reader.GetInt32(7);
              }
            }
          }
        }

        // This also returns true when the procedure returns no row, in which case the activity
        // counts keep their defaults.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadAccountsSessionData
  } // Accounts
}
