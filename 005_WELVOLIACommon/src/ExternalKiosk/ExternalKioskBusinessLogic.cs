using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.ExternalKiosk
{
  /// <summary>
  /// Answers whether an operation id appears in the countr_transaction table.
  /// </summary>
  public static class ExternalKioskBusinessLogic
  {
    /// <summary>
    /// Check if a operation has been made by the External Kiosk
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean IsExternalKioskOperation(Int64 OperationId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.AppendLine(" SELECT 1     ");
        _sql_sb.AppendLine("   FROM countr_transaction           ");
        _sql_sb.AppendLine("  WHERE crt_operation_id = @pOperationId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The parameter is typed Int, so an id beyond the Int32 range fails when the command
          // runs and is then reported as false.
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.Int).Value = OperationId;

          // A row with SELECT 1 returns a value; no row returns null.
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
    /// Check if a operation has been made by the External Kiosk
    /// </summary>
    /// <param name="OperationId"></param>
    /// <returns></returns>
    public static Boolean IsExternalKioskOperation(Int64 OperationId)
    {
      using (DB_TRX _db_trx = new DB_TRX(null))
      {
          return IsExternalKioskOperation(OperationId, _db_trx.SqlTransaction);
      }
    }

  } // ExternalKiosKBusinessLogic
}
