// PinPadTransactions, part: the control number of an operation's pin-pad payment (PINPAD_TRANSACTIONS), and the
// undo operation that a queued cancellation of it belongs to (UNDO_PIN_PAD_TRANSACTION.UPPT_OPERATION_ID).
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common.PinPad
{
  public partial class PinPadTransactions
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The control number of the latest pin-pad payment of an operation; empty when there is none.
    //
    public static String GetControlNumberByOperationId(Int64 OperationId, SqlTransaction SqlTrx)
    {
      PinPadTransactions _transaction;
      Object _obj;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT TOP 1 PT_ID FROM PINPAD_TRANSACTIONS WHERE PT_OPERATION_ID = @pOperationId ORDER BY PT_ID DESC", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          _obj = _sql_cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          _transaction = new PinPadTransactions();
          _transaction.Id = Convert.ToInt64(_obj);

          if (_transaction.DB_GetById(SqlTrx) && _transaction.ControlNumber != null)
          {
            return _transaction.ControlNumber;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return String.Empty;
    } // GetControlNumberByOperationId

    //------------------------------------------------------------------------------
    // PURPOSE: Ties the queued cancellation of a control number to the undo operation that asked for it.
    //
    public static Boolean UpdateUndoPinpadByControlNumber(String ControlNumber, Int64 UndoOperationId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("UPDATE UNDO_PIN_PAD_TRANSACTION SET UPPT_OPERATION_ID = @pOperationId WHERE UPPT_CONTROL_NUMBER = @pControlNumber", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pControlNumber", SqlDbType.NVarChar).Value = ControlNumber;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = UndoOperationId;

          return _sql_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("UpdateUndoPinpadByControlNumber not saved Control Number = " + ControlNumber);
        Log.Exception(_ex);
      }

      return false;
    } // UpdateUndoPinpadByControlNumber
  } // PinPadTransactions
}
