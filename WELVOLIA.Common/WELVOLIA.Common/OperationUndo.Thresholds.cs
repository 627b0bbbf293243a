// OperationUndo (part): the thresholds balance an operation moved (THRESHOLD_MOVEMENTS: TM_OPERATION_ID,
// TM_ACCOUNT_ID, TM_AMOUNT, TM_DATETIME), rolled back by its undo.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The threshold movements of the operation, repeated with the opposite amount for its
    //          undo operation, as the bank transactions are (none: nothing to roll back).
    //
    private static Boolean UndoThresholdOperation(Int64 OperationId, Int64 UndoOperationId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   THRESHOLD_MOVEMENTS                                  ");
      _sb.AppendLine("             ( TM_OPERATION_ID, TM_ACCOUNT_ID, TM_AMOUNT, TM_DATETIME ) ");
      _sb.AppendLine("      SELECT   @pUndoOperationId, TM_ACCOUNT_ID, -TM_AMOUNT, @pNow   ");
      _sb.AppendLine("        FROM   THRESHOLD_MOVEMENTS                                  ");
      _sb.AppendLine("       WHERE   TM_OPERATION_ID = @pOperationId                      ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pUndoOperationId", SqlDbType.BigInt).Value = UndoOperationId;
          _cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;
          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UndoThresholdOperation
  } // OperationUndo
}
