using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.CreditLines
{
  // CreditLineMovements: the log of a credit line's changes (CREDIT_LINE_MOVEMENTS, named as CREDIT_LINES'
  // CL_ columns), one row per change with its type, old and new values, the operation that made it and who
  // made it.
  public static class CreditLineMovements
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Writes one change of a credit line in the caller's transaction.
    //
    // RETURNS: False when the row can't be written (CreditLinesBusinessLogic.CreateMovements then fails).
    //
    public static Boolean CreateCreditLineMovement(CreditLineAction Action, Int64 CreditLineId, Int64 OperationId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   CREDIT_LINE_MOVEMENTS     ");
        _sb.AppendLine("             ( CLM_CREDIT_LINE_ID        ");
        _sb.AppendLine("             , CLM_OPERATION_ID          ");
        _sb.AppendLine("             , CLM_TYPE                  ");
        _sb.AppendLine("             , CLM_OLD_VALUE             ");
        _sb.AppendLine("             , CLM_NEW_VALUE             ");
        _sb.AppendLine("             , CLM_CREATION_USER         ");
        _sb.AppendLine("             , CLM_CREATION )            ");
        _sb.AppendLine("      VALUES ( @pCreditLineId            ");
        _sb.AppendLine("             , @pOperationId             ");
        _sb.AppendLine("             , @pType                    ");
        _sb.AppendLine("             , @pOldValue                ");
        _sb.AppendLine("             , @pNewValue                ");
        _sb.AppendLine("             , @pCreationUser            ");
        _sb.AppendLine("             , GETDATE() )               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCreditLineId", SqlDbType.BigInt).Value = CreditLineId;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Action.MovementType;
          _cmd.Parameters.Add("@pOldValue", SqlDbType.NVarChar).Value = (Object)Action.OldValue ?? DBNull.Value;
          _cmd.Parameters.Add("@pNewValue", SqlDbType.NVarChar).Value = (Object)Action.NewValue ?? DBNull.Value;
          _cmd.Parameters.Add("@pCreationUser", SqlDbType.NVarChar).Value = (Object)Action.CreationUser ?? DBNull.Value;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("CreateCreditLineMovement: credit line {0}, operation {1}", CreditLineId, OperationId));
        Log.Exception(_ex);
      }

      return false;
    } // CreateCreditLineMovement
  } // CreditLineMovements
}
