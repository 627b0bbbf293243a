// OperationUndo (part): the shorter UndoOperation overloads the callers use; they hand on to the
// full UndoOperation.
using System;
using System.Collections;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Undo of an operation, reporting only whether it was done.
    //
    public static Boolean UndoOperation(InputUndoOperation Input, Boolean UndoFromGUI, out ArrayList VoucherList, SqlTransaction Trx, Int64 VoucherIdLps = 0)
    {
      UndoError _error;
      Int64 _undo_operation_id;

      return UndoOperation(Input, UndoFromGUI, out VoucherList, out _error, out _undo_operation_id, Trx, VoucherIdLps: VoucherIdLps);
    } // UndoOperation

    //------------------------------------------------------------------------------
    // PURPOSE: Undo of an operation, with the reason when it can't be done.
    //
    public static Boolean UndoOperation(InputUndoOperation Input, Boolean UndoFromGUI, out ArrayList VoucherList, out UndoError Error, SqlTransaction Trx)
    {
      Int64 _undo_operation_id;

      return UndoOperation(Input, UndoFromGUI, out VoucherList, out Error, out _undo_operation_id, Trx);
    } // UndoOperation

    #endregion
  } // OperationUndo
}
