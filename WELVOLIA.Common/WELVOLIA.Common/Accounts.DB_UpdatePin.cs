// Accounts.DB_UpdatePin: stores the new PIN a player chose at a kiosk (WCP UpdatePin request).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Sets AC_PIN of the account in its own transaction; true only when the account row changed.
    /// </summary>
    public static Boolean DB_UpdatePin(Int64 AccountId, String NewPin)
    {
      StringBuilder _sb;
      Int32 _rows_updated;

      if (String.IsNullOrEmpty(NewPin))
      {
        return false;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_PIN         = @pPin       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pPin", SqlDbType.NVarChar, 12).Value = NewPin;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            _rows_updated = _sql_cmd.ExecuteNonQuery();
          }

          if (_rows_updated != 1)
          {
            Log.Error("DB_UpdatePin. Account not updated. AccountId: " + AccountId);

            return false;
          }

          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdatePin
  } // Accounts
}
