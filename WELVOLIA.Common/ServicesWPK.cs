/*
 * Reports whether the CheckInstalledWPK stored procedure runs without error inside a database
 * transaction. It returns true when execution completes, and false after logging the exception
 * message when anything throws.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ServicesWPK
  {
    public static Boolean DB_CheckInstalledWPK()
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand("CheckInstalledWPK", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.CommandType = CommandType.StoredProcedure;

            // The procedure's output is never read; only whether the call throws decides the
            // result.
            _db_trx.ExecuteNonQuery(_cmd);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message(_ex.Message);

        return false;
      }

      return true;
    } // DB_CheckInstalledWPK
  }
}
