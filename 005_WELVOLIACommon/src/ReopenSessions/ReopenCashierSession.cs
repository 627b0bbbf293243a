using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WELVOLIA.Common;
using static WELVOLIA.Common.OperationUndo;

namespace WELVOLIA.Common.ReopenSessions
{
  /// <summary>
  /// Class to reopen a cashier session.
  /// </summary>
  public class ReopenCashierSession : ReopenSessions
  {
    /// <summary>
    /// Both keys name string resources looked up through Resource.String, not literal text to show.
    /// </summary>
    private const String RESOURCE_REOPEN_TYPE_DESCRIPTION = "STR_REOPEN_SESSION_TYPE_CASHIER_SESSION";
    private const String RESOURCE_REOPEN = "STR_REOPEN_SESSION";

    /// <summary>
    /// Get the reopen type description resource to show
    /// </summary>
    /// <returns></returns>
    public override String GetReopenTypeDescription()
    {
      return Resource.String(RESOURCE_REOPEN_TYPE_DESCRIPTION);
    }

    #region MaxAllowedMinutes

    private const String GP_GROUP_KEY = "Cashier";
    private const String GP_SUBJECT_KEY = "ReopenSession.MaxAllowedMinutes";
    private const Int32 GP_DEFAULT_VALUE = 15;

    /// <summary>
    /// Get max allowed minutes from General Params
    /// </summary>
    /// <returns></returns>
    protected override Int32 MaxAllowedMinutesToReopenSession()
    {
      // Minutes a closed cashier session can still be reopened. The value is 15 when Cashier /
      // ReopenSession.MaxAllowedMinutes is not configured.
      return GeneralParam.GetInt32(GP_GROUP_KEY, GP_SUBJECT_KEY, GP_DEFAULT_VALUE);
    }


    #endregion

    /// <summary>
    /// Undo an operation for a cashier session that could not be reopened.
    /// </summary>
    /// <param name="CashierSessionsInfo"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="MessageError"></param>
    /// <param name="VoucherList"></param>
    /// <returns></returns>
    public Boolean Undo(CashierSessionInfo CashierSessionsInfo, SqlTransaction SqlTrx
  , out String MessageError, out ArrayList VoucherList)
    {
      Boolean _ok;
      Int64 _last_operation_id;
      // The list starts empty, so the caller gets a list even when the reopen check refuses.
      VoucherList = new ArrayList();
      MessageError = String.Empty;
      _ok = true;
      _last_operation_id = 0;

      // Obtener ultimo idoperation
      _last_operation_id = GetLastOperationId(CashierSessionsInfo.UserId, CashierSessionsInfo.TerminalId, 0, SqlTrx);

      // Get data for undo operation
      InputUndoOperation _undo_operation_data = GetInputUndoOperation(_last_operation_id, CashierSessionsInfo, SqlTrx);

      // All checks run before any write. A refused reopen returns false with MessageError set, and
      // nothing has been changed in SqlTrx.
      if (!CheckIfCanReopenCashierSession(CashierSessionsInfo, _undo_operation_data, SqlTrx, out MessageError))
      {
        return false;
      }

      // Reopen closed cashier session
      _ok = ReOpenCashierSession(CashierSessionsInfo.CashierSessionId, _ok, SqlTrx);

      // Open session for undo operation
      _ok = _ok && OpenSession(_undo_operation_data.CashierSessionInfo, SqlTrx);

      // Undo cage movement
      _ok = UndoCageMovement(_undo_operation_data, false, _ok, SqlTrx);

      // Undo Operation
      _ok = UndoOperation(_undo_operation_data, _ok, SqlTrx, out VoucherList);

      // Update de NEW isoCodes related with denominations to Zero
      _ok = ClearCollectedCashierSessionByCurrency(CashierSessionsInfo.CashierSessionId, _ok, SqlTrx);

      // delete reconciliation type RE movements
      _ok = Withdrawal.DeleteReconciliationMovements(_undo_operation_data.OperationIdForUndo, _ok, SqlTrx);

      // Insert a new Alarm of type "Caja reabierta por circunstancias especiales"
      InsertAlarm(CashierSessionsInfo.UserName + "@" + CashierSessionsInfo.TerminalName, (UInt32)Bralavia.Constants.Legacy.AlarmCode.User_CashierSessionReopened, Resource.String(RESOURCE_REOPEN), SqlTrx);

      // A step can fail without filling MessageError. The generic "can not be reopened" text then
      // gives the caller a message to show. Commit or rollback of SqlTrx is left to the caller.
      if (!_ok && String.IsNullOrEmpty(MessageError))
      {
        MessageError = Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_NOT_BE_REOPENED", Resource.String(RESOURCE_REOPEN_TYPE_DESCRIPTION));
      }

      return _ok;
    } // Undo
  } // ReopenCashierSession
} // WELVOLIA.Common.ReopenSessions
