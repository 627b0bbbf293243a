// Accounts: ExistsAccount, whether an account id is in ACCOUNTS.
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
    /// The return value only says whether the query ran. Exists says whether the row was found. On
    /// an exception the method logs it and returns false, and Exists stays false. It runs on the
    /// caller's transaction and never commits it.
    /// </summary>
    public static Boolean ExistsAccount(Int64 AccountId, out Boolean Exists, SqlTransaction SqlTrx)
    {
      Exists = false;
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT  1                              ");
      _sb.AppendLine("   FROM  ACCOUNTS                       ");
      _sb.AppendLine("  WHERE  AC_ACCOUNT_ID = @pAccountId    ");

      try
      {
        Object _res;

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _res = _sql_cmd.ExecuteScalar();

          // ExecuteScalar gives null when no row matches. A missing account therefore still
          // returns true, with Exists left false.
          if (_res != null && _res != DBNull.Value)
          {
            Exists = true;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }
  } // Accounts
}
