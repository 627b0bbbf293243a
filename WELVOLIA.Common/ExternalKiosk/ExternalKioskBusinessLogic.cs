using System;
using Bralavia.Database;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.ExternalKiosk
{
  public static class ExternalKioskBusinessLogic
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Checks if the operation is a Kiosk one
    //
    //  PARAMS:
    //
    //      - INPUT:
    //              - OperationId, the operation Id to check
    //              
    //              - SqlTransaction, the transaction
    //
    //      - OUTPUT:
    // 
    // RETURNS:
    //          - True, if it is a Kiosk operation
    //          - False, if it is not a kiosk one
    //
    public static Boolean IsExternalKioskOperation(Int64 OperationId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" SELECT 1     ");
        _sb.AppendLine("   FROM countr_transaction           ");
        _sb.AppendLine("  WHERE crt_operation_id = @pOperationId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          // SELECT 1 gives null when no row matches, so any matching row makes this true; a query
          // error is logged and reads as false.
          if (_sql_cmd.ExecuteScalar() != null)
          {
            return true;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;

    }
    /// <summary>
    /// Opens its own transaction just for this read.
    /// </summary>
    public static Boolean IsExternalKioskOperation(Int64 OperationId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return IsExternalKioskOperation(OperationId, _db_trx.SqlTransaction);
      }
    }
  }
}
