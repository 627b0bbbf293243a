// Cashier.CashierSessionData: the name of a cashier session (CASHIER_SESSIONS.CS_NAME), as the manual
// handpay movement reads it for the session that paid the handpay.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public class CashierSessionData
    {
      public String Cashier_Name { get; set; }
    } // CashierSessionData

    // False when the session does not exist or can't be read; CashierSessionData is then null.
    public static Boolean GetCashierSessionData(Int64 CashierSessionId, out CashierSessionData CashierSessionData)
    {
      Object _name;

      CashierSessionData = null;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand("SELECT CS_NAME FROM CASHIER_SESSIONS WHERE CS_SESSION_ID = @pSessionId", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
            _name = _cmd.ExecuteScalar();
          }
        }

        if (_name == null)
        {
          return false;
        }

        CashierSessionData = new CashierSessionData();
        CashierSessionData.Cashier_Name = (_name == DBNull.Value) ? String.Empty : (String)_name;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCashierSessionData
  } // Cashier
}
