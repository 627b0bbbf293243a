// Accounts (part): ExistsAccount that also tells whether the account is anonymous (no user type or level 0, the
// rule of the PrizeAwards query), as the bucket expiry (Buckets.cs) asks it. A missing account is
// logged as a warning when LogMissing is set. The form with AnonymousExists, as FoodAndBeverage asks it, can leave
// the anonymous accounts out.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    public static Boolean ExistsAccount(Int64 AccountId, out Boolean IsAnonymous, SqlTransaction SqlTrx, Boolean LogMissing)
    {
      StringBuilder _sb;

      IsAnonymous = false;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT  CASE WHEN AC_USER_TYPE <> 0 AND AC_HOLDER_LEVEL <> 0 THEN 0 ELSE 1 END ");
      _sb.AppendLine("   FROM  ACCOUNTS                       ");
      _sb.AppendLine("  WHERE  AC_ACCOUNT_ID = @pAccountId    ");

      try
      {
        Object _res;

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _res = _sql_cmd.ExecuteScalar();
        }

        if (_res == null || _res == DBNull.Value)
        {
          if (LogMissing)
          {
            Log.Warning(String.Format("ExistsAccount: account {0} not found.", AccountId));
          }

          return false;
        }

        IsAnonymous = Convert.ToInt32(_res) == 1;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ExistsAccount

    // AnonymousExists: true counts an anonymous account as found, as the other forms do; false finds only personal ones.
    public static Boolean ExistsAccount(Int64 AccountId, out Boolean IsAnonymous, SqlTransaction SqlTrx, Boolean LogMissing, Boolean AnonymousExists)
    {
      if (!ExistsAccount(AccountId, out IsAnonymous, SqlTrx, LogMissing))
      {
        return false;
      }

      return AnonymousExists || !IsAnonymous;
    } // ExistsAccount

  } // Accounts
}
