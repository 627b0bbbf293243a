using System;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common.CreditLines
{
  // CreditLineMovements: the log of a credit line's changes, one entry per change with its old and new
  // values, the operation that made it and who made it. The first commit's SQL names no table for this log
  // (only CREDIT_LINES), so no entry can be written: the call reports failure.
  public static class CreditLineMovements
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Writes one change of a credit line. No table of the first commit holds it: logs the change
    //          and returns false (CreditLinesBusinessLogic.CreateMovements then fails the action).
    //
    public static Boolean CreateCreditLineMovement(CreditLineAction Action, Int64 CreditLineId, Int64 OperationId, SqlTransaction SqlTrx)
    {
      Log.Error(String.Format("CreateCreditLineMovement: credit line {0}, operation {1}, type {2}: no credit line movements table is known; not written.",
                              CreditLineId, OperationId, (Action == null) ? "-" : Action.MovementType.ToString()));

      return false;
    } // CreateCreditLineMovement
  } // CreditLineMovements
}
