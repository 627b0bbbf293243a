// Accounts (part): the holder level of an account (ACCOUNTS.AC_HOLDER_LEVEL), as the terminal draws ask it
// for the player's gifts; 0 (anonymous) when the account doesn't exist or can't be read.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    public static Int32 GetAccountHolderLevel(Int64 AccountId)
    {
      Object _obj;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand("SELECT AC_HOLDER_LEVEL FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _obj = _sql_cmd.ExecuteScalar();
          }
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          return Convert.ToInt32(_obj);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // GetAccountHolderLevel
  } // Accounts
}
