/*
 * Reopens a closed cashier session. The work has three parts: checking whether the reopen is
 * allowed, undoing the session-close operation and its cage movements, and setting the session row
 * back to open. Subclasses supply a text description used in error messages and the reopen window
 * in minutes. CanReopenCashierSession runs its checks in a fixed order and returns the first
 * failure, which CheckIfCanReopenCashierSession turns into a localized message. The methods that
 * take a TrxOk flag do their work only when the incoming flag is true and return the updated flag,
 * so they can be chained. All SQL runs on the caller's SqlTransaction, so commit or rollback is
 * left to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.CommonA;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Cages;

namespace WELVOLIA.Common.ReopenSessions
{
  /// <summary>
  /// Base for the reopen variants. Each subclass decides how its reopen type is described and how
  /// long after closing a reopen is still allowed. The checks, the undo and the database updates
  /// live here.
  /// </summary>
  public abstract class ReopenSessions
  {
    /// <summary>
    /// Text inserted into every message built by GetReopenCheckErrorMessage, except the
    /// gaming-table mismatch message, which uses a fixed text instead.
    /// </summary>
    public abstract string GetReopenTypeDescription();

    /// <summary>
    /// Reopen window in minutes after the session's closing date, read by CanReopenByTime. A value
    /// of 0 turns the time check off entirely.
    /// </summary>
    protected abstract int MaxAllowedMinutesToReopenSession();

    /// <summary>
    /// True when the session's terminal is a gaming table, or when the session's user is the system
    /// gaming user. Used to pick the operation code for the close that is being undone.
    /// </summary>
    private Boolean IsUserGamingTable(CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      Int32 _gamingTableUserId;
      String _gamingTableUserName;

      // GetGamingTableInfo stores its result in the static GamingTablesSessions.GamingTableInfo.
      // That is why it must run before IsGamingTable is read on the next line.
      GamingTablesSessions.GetGamingTableInfo(CashierSessionInfo.TerminalId, SqlTrx);
      if (GamingTablesSessions.GamingTableInfo.IsGamingTable)
      {
        return true;
      }
      else
      {
        if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_GAMING, SqlTrx, out _gamingTableUserId, out _gamingTableUserName))
        {
          // If the system gaming user can't be found, the id falls back to 0. The comparison below
          // then matches only a session whose user id is 0.
          _gamingTableUserId = 0;
          _gamingTableUserName = String.Empty;
        }

        if (CashierSessionInfo.UserId == _gamingTableUserId)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Builds the undo request for the session-close operation OperationId. The request carries an
    /// empty CardData and the given session info. The operation code is set to the gaming-table or
    /// regular cage-close code, and a voucher is requested for the undo.
    /// </summary>
    public virtual OperationUndo.InputUndoOperation GetInputUndoOperation(Int64 OperationId, CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      OperationUndo.InputUndoOperation _inputUndoOperation;
      _inputUndoOperation = new OperationUndo.InputUndoOperation()
      {
        CardData = new CardData(),
        CashierSessionInfo = CashierSessionInfo
      };
      _inputUndoOperation.CodeOperation = IsUserGamingTable(CashierSessionInfo, SqlTrx) ? OperationCode.GAMING_TABLE_CAGE_CASHIER_SESSION_CLOSE : OperationCode.CAGE_CASHIER_SESSION_CLOSE;
      _inputUndoOperation.GenerateVoucherForUndo = true;
      // OperationId is left at 0, and the operation being undone goes in OperationIdForUndo.
      // UndoSessionCageMovementStatus and CanReopenCashierSession read that field to find the cage
      // movements.
      _inputUndoOperation.OperationId = 0;
      _inputUndoOperation.OperationIdForUndo = OperationId;

      AccountOperations.Operation _operation_back;
      OperationUndo.UndoError _error;
      OperationUndo.IsCloseCashierSessionReversible(_inputUndoOperation, SqlTrx, out _operation_back, out _error);

      return _inputUndoOperation;
    }

    /// <summary>
    /// Chain step: reverts the cage movements of the undone operation only if the earlier steps
    /// succeeded. The result of UndoSessionCageMovementStatus becomes the new flag.
    /// </summary>
    public virtual Boolean UndoCageMovement(OperationUndo.InputUndoOperation InputUndoOperation, Boolean HasDropBox, Boolean TrxOk, SqlTransaction SqlTrx)
    {
      if (TrxOk)
      {
        TrxOk = UndoSessionCageMovementStatus(InputUndoOperation, HasDropBox, SqlTrx);
      }

      return TrxOk;
    }

    /// <summary>
    /// Chain step: asks OperationUndo to undo the operation and collect its vouchers. When TrxOk is
    /// already false, nothing is undone, VoucherList is set to an empty list so the out parameter
    /// is always assigned, and false is returned.
    /// </summary>
    public virtual Boolean UndoOperation(OperationUndo.InputUndoOperation InputUndoOperation, Boolean TrxOk, SqlTransaction SqlTrx, out ArrayList VoucherList)
    {
      if (TrxOk)
      {
        TrxOk = OperationUndo.UndoOperation(InputUndoOperation, false, out VoucherList, SqlTrx);
        return TrxOk;
      }
      else
      {
        VoucherList = new ArrayList();
      }

      return false;
    }
    /// <summary>
    /// Registers an Info-severity alarm with source User and source id 0. It is timestamped with
    /// the database clock WGDB.Now and written inside the caller's transaction.
    /// </summary>
    public virtual void InsertAlarm(String SourceName, UInt32 AlarmCode, String Description, SqlTransaction SqlTrx)
    {
      Alarm.Register(AlarmSourceCode.User, 0, SourceName, AlarmCode, Description, AlarmSeverity.Info, WGDB.Now, SqlTrx);
    }

    /// <summary>
    /// Records a new open for the session through CashierSessionOpen and reports only whether it
    /// succeeded. The id of the new operation is discarded.
    /// </summary>
    public virtual Boolean OpenSession(CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      Int64 _operation_id;

      if (CashierSessionOpen(CashierSessionInfo, SqlTrx, out _operation_id))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Chain step: marks the cashier session row open again, but only when TrxOk is still true.
    /// </summary>
    public virtual Boolean ReOpenCashierSession(Int64 CashierSessionId, Boolean TrxOk, SqlTransaction SqlTrx)
    {
      if (TrxOk)
      {
        TrxOk = ReOpenCashierSessionMovement(CashierSessionId, SqlTrx);
      }

      return TrxOk;
    }

    /// <summary>
    /// Chain step: resets the collected amounts of the session, per currency and in total, but only
    /// when TrxOk is still true.
    /// </summary>
    public virtual Boolean ClearCollectedCashierSessionByCurrency(Int64 CashierSessionId, Boolean TrxOk, SqlTransaction SqlTrx)
    {
      if (TrxOk)
      {
        TrxOk = ClearCashierSessionByCurrencyMovements(CashierSessionId, SqlTrx);
      }

      return TrxOk;
    }

    public Int64 GetLastOperationId(Int64 UserId, Int32 TerminalId, Int64 GamingTableId, SqlTransaction SqlTrx)
    {
      return BaseGetLastOperationId(UserId, TerminalId, GamingTableId, SqlTrx);
    }
    public CashierSessionInfo GetLastCashierSessionInfo(Int64 UserId, Int64 TerminalId, SqlTransaction SqlTrx, Boolean ModePerTerminal = false)
    {
      return BaseGetLastCashierSessionInfo(UserId, TerminalId, SqlTrx, ModePerTerminal);
    }

    /// <summary>
    /// Returns the highest CS_SESSION_ID ever recorded for the user, whatever its status.
    /// ISNULL(MAX(...), 0) makes the query always return one row, so a user with no sessions yields
    /// 0. For example, a user with sessions 12 and 40 yields 40.
    /// </summary>
    public static Int64 GetSessionIdByUser(Int64 UserId, SqlTransaction SqlTrx)
    {
      Int64 _session_id;
      StringBuilder _sb_query;


      _sb_query = new StringBuilder();
      _sb_query.AppendLine(" SELECT    ISNULL(MAX(CS_SESSION_ID), 0) ");
      _sb_query.AppendLine("   FROM    CASHIER_SESSIONS              ");
      _sb_query.AppendLine("  WHERE    CS_USER_ID = @pUserId         ");


      _session_id = 0;

      using (SqlCommand _sql_cmd = new SqlCommand(_sb_query.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            _session_id = _reader.GetInt64(0);
          }
        }
      }

      return _session_id;
    }

    /// <summary>
    /// Loads the cashier movements of type CAGE_SESSION_CLOSE that belong to OperationId into
    /// CurrenciesTable. The selected columns are the ones UpdateCageStockProcess reads. The table
    /// is created before the query runs, so the out parameter is assigned even if the query throws.
    /// </summary>
    public void GetCageStockLastOperation(Int64 OperationId, out DataTable CurrenciesTable, SqlTransaction SqlTrx)
    {
      CurrenciesTable = new DataTable();
      StringBuilder _sql_sb;
      _sql_sb = new StringBuilder();

      _sql_sb.AppendLine("SELECT   CM_CHIP_ID                       ");
      _sql_sb.AppendLine("       , CM_INITIAL_BALANCE               ");
      _sql_sb.AppendLine("       , CM_SUB_AMOUNT                    ");
      _sql_sb.AppendLine("       , CM_ADD_AMOUNT                    ");
      _sql_sb.AppendLine("       , CM_FINAL_BALANCE                 ");
      _sql_sb.AppendLine("       , CM_AUX_AMOUNT                    ");
      _sql_sb.AppendLine("       , CM_CURRENCY_DENOMINATION         ");
      _sql_sb.AppendLine("       , CM_CAGE_CURRENCY_TYPE            ");
      _sql_sb.AppendLine("       , CM_CURRENCY_ISO_CODE             ");
      _sql_sb.AppendLine("  FROM   CASHIER_MOVEMENTS                ");
      _sql_sb.AppendLine(" WHERE   CM_OPERATION_ID = @pOperationId  ");
      _sql_sb.AppendLine("   AND   CM_TYPE = @pCageCloseSession     ");


      using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_cmd.Parameters.Add("@pCageCloseSession", SqlDbType.Int).Value = CASHIER_MOVEMENT.CAGE_SESSION_CLOSE;

        using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
        {
          _sql_da.Fill(CurrenciesTable);
        }
      }
    }

    /// <summary>
    /// Reverts the cage movements linked to the operation being undone. For each movement, it drops
    /// it from the pending list and sets its status to UnDone. When the condition below allows, it
    /// also reverts the cage stock and deletes the cage meters. If the cage is disabled, there is
    /// nothing to revert and the method succeeds.
    /// </summary>
    public static Boolean UndoSessionCageMovementStatus(OperationUndo.InputUndoOperation InputUndoOperation, Boolean HasDropBox, SqlTransaction SqlTrx)
    {
      Int64 _operation_id;
      DataTable _cage_movements;
      Int64 _user_id;
      Int64 _movement_id;
      Int64 _session_id;
      Boolean _ok;
      EnumSessionCanReopenCheckStatus _enum_session_can_reopen_check_status;

      _user_id = InputUndoOperation.CashierSessionInfo.UserId;
      _operation_id = InputUndoOperation.OperationIdForUndo;
      _session_id = InputUndoOperation.CashierSessionInfo.CashierSessionId;
      _ok = true;

      if (!Misc_Database.IsCageEnabled())
      {
        return true;
      }

      if (!GetUndoSessionCageMovements(_operation_id, out _cage_movements, SqlTrx))
      {
        return false;
      }

      // The same validation that CanReopenCashierSession runs is repeated here on the freshly read
      // rows. If any movement breaks a rule, nothing is modified.
      if (!CheckUndoSessionCageMovements(InputUndoOperation, _cage_movements, out _enum_session_can_reopen_check_status, SqlTrx))
      {
        return false;
      }

      // Rows arrive in descending movement-id order, so the newest cage movement is reverted
      // first.
      foreach (DataRow _cage_movement_row in _cage_movements.Rows)
      {
        _movement_id = (Int64)_cage_movement_row["CGM_MOVEMENT_ID"];
        Cage.DeleteFromPendingMovement(_movement_id, SqlTrx);
        _ok = Cage.UpdateCageMovementStatus(_movement_id, CageStatus.UnDone, _user_id, _session_id, SqlTrx);

        if (_ok)
        {
          // && binds tighter than ||. The stock is therefore updated when auto mode and auto-mode
          // stock are both on, or when the check status is SESSION_CAN_BE_REOPENED.
          if (Cage.IsCageAutoMode() && Cage.IsCageAutoModeCageStock()
            || _enum_session_can_reopen_check_status == EnumSessionCanReopenCheckStatus.SESSION_CAN_BE_REOPENED)
          {
            _ok = Cage.UpdateCageStock(_movement_id, SqlTrx);

            if (_ok)
            {
              // Delete Cage Meters
              _ok = CageMeters.UndoCageMeters(_movement_id, false, SqlTrx);
            }
          }
        }

        // Stops at the first failure. Movements already reverted in earlier iterations stay
        // changed inside the transaction, so the caller has to roll back.
        if (!_ok)
        {
          break;
        }
      }
      return _ok;
    }

    /// <summary>
    /// Finds the cage movements reached from the cashier movements of OperationId through
    /// CAGE_CASHIER_MOVEMENT_RELATION, keeping only those with status OK or Sent. DISTINCT
    /// collapses a cage movement that is linked to several cashier movements into one row.
    /// </summary>
    private static Boolean GetUndoSessionCageMovements(Int64 OperationId, out DataTable CageMovements, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_sb;

      CageMovements = new DataTable();

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine(" SELECT   DISTINCT CGM.CGM_MOVEMENT_ID, CGM.CGM_STATUS, CGM.CGM_TYPE");
      _sql_sb.AppendLine("   FROM   CASHIER_MOVEMENTS AS CM");
      _sql_sb.AppendLine("  INNER   JOIN CAGE_CASHIER_MOVEMENT_RELATION AS CCMR ");
      _sql_sb.AppendLine("       ON CM.CM_MOVEMENT_ID = CCMR.CM_MOVEMENT_ID");
      _sql_sb.AppendLine("  INNER   JOIN CAGE_MOVEMENTS AS CGM ");
      _sql_sb.AppendLine("       ON CCMR.CGM_MOVEMENT_ID = CGM.CGM_MOVEMENT_ID ");
      _sql_sb.AppendLine("  WHERE   CM.CM_OPERATION_ID = @pOperationId AND CGM.CGM_STATUS IN (@pStatusOK, @pStatusSent)");
      _sql_sb.AppendLine("  ORDER BY CGM.CGM_MOVEMENT_ID DESC");

      // Any SQL error is logged and reported as false. CageMovements is then an empty table, never
      // null.
      try
      {
        // Build sql query
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pStatusSent", SqlDbType.Int).Value = CageStatus.Sent;
          _sql_cmd.Parameters.Add("@pStatusOK", SqlDbType.Int).Value = CageStatus.OK;
          _sql_cmd.Parameters.Add("@pFromGamingTableDropbox", SqlDbType.Int).Value = CageOperationType.FromGamingTableCageDropBox;
          _sql_cmd.Parameters.Add("@pFromGamingTableDropboxWithExpected", SqlDbType.Int).Value = CageOperationType.FromGamingTableCageDropBoxWithExpected;
          _sql_cmd.Parameters.Add("@pFromCashierTips", SqlDbType.Int).Value = CageOperationType.FromCashierTips;
          _sql_cmd.Parameters.Add("@pFromGamingTableTips", SqlDbType.Int).Value = CageOperationType.FromGamingTableTips;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(CageMovements);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Validates a reopen against the cage state. First, the session's terminal and user must agree
    /// on being a gaming table. Then each cage movement must be in the status its rule requires. On
    /// failure, the out status tells which rule failed. On success, it stays
    /// SESSION_CAN_BE_REOPENED.
    /// </summary>
    private static Boolean CheckUndoSessionCageMovements(OperationUndo.InputUndoOperation InputUndoOperation, DataTable CageMovements, out EnumSessionCanReopenCheckStatus CanReopenCheckStatus, SqlTransaction sqlTrx)
    {
      CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.SESSION_CAN_BE_REOPENED;
      Boolean _gamingTableInSession;
      Boolean _userIsGamingTable;

      // Set if is gaming table and user type.
      GamingTablesSessions.GetGamingTableInfo(InputUndoOperation.CashierSessionInfo.TerminalId, sqlTrx);
      _gamingTableInSession = GamingTablesSessions.GamingTableInfo.IsGamingTable;

      // For an ordinary USER account, gaming-table status is decided from the cashier session
      // itself. For any other user type, only SYS_GAMING counts as a gaming table.
      if (InputUndoOperation.CashierSessionInfo.UserType == GU_USER_TYPE.USER)
      {
        _userIsGamingTable = Cage.IsGamingTable(InputUndoOperation.CashierSessionInfo.CashierSessionId);
      }
      else
      {
        _userIsGamingTable = (InputUndoOperation.CashierSessionInfo.UserType == GU_USER_TYPE.SYS_GAMING) ? true : false;
      }

      // Validates that the cashier to be reopened is not a gamingtable.
      if (_gamingTableInSession && !_userIsGamingTable)
      {
        Log.Error(Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_NOT_BE_REOPENED", Resource.String("STR_REOPEN_SESSION_TYPE_GAMBLING_TABLE_SESSION")));
        CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.INTEGRATED_CASHIER_IS_CHANGE;
        return false;
      }
      if (!_gamingTableInSession & _userIsGamingTable)
      {
        Log.Error(Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_NOT_BE_REOPENED", Resource.String("STR_REOPEN_SESSION_TYPE_GAMBLING_TABLE_SESSION")));
        CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.INTEGRATED_CASHIER_IS_CHANGE;
        return false;
      }

      foreach (DataRow _cage_movement_row in CageMovements.Rows)
      {
        // In cage auto mode, only the movement types handled in the switch are checked, and any
        // other type passes. Outside auto mode, every movement must still be Sent.
        if (Cage.IsCageAutoMode())
        {
          // Cage Auto Mode Control
          switch ((CageOperationType)_cage_movement_row["CGM_TYPE"])
          {
            // All dropboxes must be pending
            case CageOperationType.FromGamingTableCageDropBox:
              if ((CageStatus)_cage_movement_row["CGM_STATUS"] != CageStatus.Sent)
              {
                Log.Error(Resource.String("STR_REOPEN_DROPBOX_MOVEMENT_IS_NOT_PENDING"));
                CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.DROPBOX_MOVEMENT_IS_NOT_PENDING;
                return false;
              }
              break;

            // All dropboxes with expected must be already collected
            case CageOperationType.FromGamingTableCageDropBoxWithExpected:
              if ((CageStatus)_cage_movement_row["CGM_STATUS"] != CageStatus.OK)
              {
                Log.Error(Resource.String("STR_REOPEN_DROPBOX_MOVEMENT_IS_NOT_COLLECTED"));
                CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.DROPBOX_MOVEMENT_IS_NOT_COLLECTED;
                return false;
              }
              break;

            // These two numeric movement types follow the same rule as dropboxes with expected:
            // they must already be OK.
            case (CageOperationType)108:
            case (CageOperationType)109:
              if ((CageStatus)_cage_movement_row["CGM_STATUS"] != CageStatus.OK)
              {
                Log.Error(Resource.String("STR_REOPEN_CAGE_MOVEMENT_IS_NOT_COLLECTED"));
                CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.CAGE_MOVEMENT_IS_NOT_COLLECTED;
                return false;
              }
              break;
          }
        }
        // Not Cage Auto Mode Control
        else if ((CageStatus)_cage_movement_row["CGM_STATUS"] != CageStatus.Sent)
        {
          // If not cage mode, all cage movements should be pending
          Log.Error(Resource.String("STR_REOPEN_CAGE_MOVEMENT_IS_NOT_PENDING"));
          CanReopenCheckStatus = EnumSessionCanReopenCheckStatus.CAGE_MOVEMENT_IS_NOT_PENDING;
          return false;
        }

        // AcceptChanges resets the row to Unchanged, so that SetModified, which requires an
        // Unchanged row, can then mark it as Modified.
        _cage_movement_row.AcceptChanges();
        _cage_movement_row.SetModified();
      }
      return true;
    }

    /// <summary>
    /// Records an open for the session in two stages. First it inserts an operation through the
    /// operations business layer. Then it writes a SESSION_OPEN cashier movement with zero amounts
    /// under the new operation id. Failures and exceptions are logged and return false.
    /// </summary>
    private Boolean CashierSessionOpen(CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx, out Int64 OperationId)
    {
      _ = String.Empty;

      OperationId = 0;
      try
      {
        var _cm = new CashierMovementsTable(CashierSessionInfo);

        // The operation code is chosen from Cage.IsGamingTable on the session id. This uses the
        // same pair of close codes that GetInputUndoOperation chooses between.
        var operationRequest = CommonOperationsFactory.Create(CashierSessionInfo.CashierSessionId).Create(
          Cage.IsGamingTable(CashierSessionInfo.CashierSessionId)
                                ? OperationCode.GAMING_TABLE_CAGE_CASHIER_SESSION_CLOSE
                                : OperationCode.CAGE_CASHIER_SESSION_CLOSE,
          0,
          CashierSessionInfo.CashierSessionId,
          0,
          0,
          (Currency)0,
          (Currency)0,
          0,
          0,
          string.Empty);

        var response = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic
          .InsertOperation(operationRequest, SqlTrx);

        // OperationId is taken from the response before Success is checked, so after a failed
        // insert the out value holds whatever DataOut contained.
        OperationId = response.DataOut;

        if (!response.Success)
        {
          Log.Error("CashierSessionOpen: Error saving cashier movement. SessionId: " + CashierSessionInfo.CashierSessionId + ".");
          return false;
        }

        // The open movement is tied to the operation that was just inserted. That link is why the
        // insert has to succeed first.
        _cm.Add(OperationId, CASHIER_MOVEMENT.SESSION_OPEN, 0, 0, "");

        if (!_cm.Save(SqlTrx))
        {
          Log.Error("CashierSessionOpen: Error saving cashier movement. SessionId: " + CashierSessionInfo.CashierSessionId + ".");
          return false;
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Sets the session back to OPEN and clears its closing date. Exactly one row must be updated.
    /// An unknown session id updates 0 rows, which is logged and returns false.
    /// </summary>
    private Boolean ReOpenCashierSessionMovement(Int64 CashierSessionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("  UPDATE   CASHIER_SESSIONS               ");
        _sb.AppendLine("     SET   CS_CLOSING_DATE = NULL         ");
        _sb.AppendLine("         , CS_STATUS       = @pStatusOpen ");
        _sb.AppendLine("   WHERE   CS_SESSION_ID   = @pSessionId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("ReOpenCashierSessionMovement. Update Row. CashierSessionId: " + CashierSessionId.ToString());

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private Boolean ClearCashierSessionByCurrencyMovements(Int64 CashierSessionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("  UPDATE   CASHIER_SESSIONS_BY_CURRENCY    ");
        _sb.AppendLine("     SET   CSC_COLLECTED = 0               ");
        _sb.AppendLine("   WHERE   CSC_SESSION_ID   = @pSessionId  ");
        _sb.AppendLine("  UPDATE   CASHIER_SESSIONS    ");
        _sb.AppendLine("     SET   CS_COLLECTED_AMOUNT = 0               ");
        _sb.AppendLine("   WHERE   CS_SESSION_ID   = @pSessionId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          _sql_cmd.ExecuteNonQuery();
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Reads the session's closing date, or returns DateTime.MinValue when the session doesn't
    /// exist. A NULL closing date makes GetDateTime throw, so this should be called only on a
    /// closed session.
    /// </summary>
    public DateTime GetCashierSessionClosingDate(Int64 CashierSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT  CS_CLOSING_DATE             ");
      _sb.AppendLine("    FROM  CASHIER_SESSIONS            ");
      _sb.AppendLine("   WHERE  CS_SESSION_ID = @pSessionId ");
      DateTime _closing_date = DateTime.MinValue;

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            _closing_date = _reader.GetDateTime(0);
          }
        }
      }

      return _closing_date;
    }
    /// <summary>
    /// Returns the newest operation id recorded during the latest session that has CS_STATUS = 1.
    /// The SQL batch first stores that session's opening and closing dates in variables. It then
    /// picks the newest cashier movement in that window. The result is 0 when nothing matches or
    /// the bank mode is unknown.
    /// </summary>
    private Int64 BaseGetLastOperationId(Int64 UserId, Int32 TerminalId, Int64 GamingTableSessionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_sb;
      Int64 _operation_id = 0;
      // The bank mode is read once and drives three switches: the session filter, the movement
      // filter and the parameter binding. All three must choose the same branch.
      BankMode _cashier_mode = CashierMode.ReadBankMode();
      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("  DECLARE @pDateFrom AS DATETIME                                      ");
      _sql_sb.AppendLine("  DECLARE @pDateTo AS DATETIME                                        ");
      _sql_sb.AppendLine("                                                                      ");
      _sql_sb.AppendLine("  SELECT TOP 1\t@pDateFrom = CS_OPENING_DATE                          ");
      _sql_sb.AppendLine("  \t\t\t\t\t\t,\t@pDateTo = CS_CLOSING_DATE                            ");
      _sql_sb.AppendLine("  FROM CASHIER_SESSIONS WITH(INDEX(IX_cs_user_id_status_cashier_id))  ");

      // PerProvider filters sessions by user and PerUser filters them by cashier terminal. Any
      // other mode logs and returns 0 before a query is built.
      switch (_cashier_mode)
      {
        case BankMode.PerProvider: //Provider
          _sql_sb.AppendLine("  WHERE CS_USER_ID = @pUserId                                         ");
          break;
        case BankMode.PerUser: //User 
          _sql_sb.AppendLine("  WHERE CS_CASHIER_ID = @pTerminalId                                  ");
          break;
        default:
          Log.Message("Error CashierMode");

          return _operation_id;
      }

      _sql_sb.AppendLine("    AND CS_STATUS = 1                                                 ");
      _sql_sb.AppendLine("  ORDER BY CS_SESSION_ID DESC                                         ");
      _sql_sb.AppendLine("                                                                      ");
      _sql_sb.AppendLine("  SELECT TOP 1   CM_OPERATION_ID                                      ");
      _sql_sb.AppendLine("  FROM   CASHIER_MOVEMENTS  WITH (INDEX(IX_cm_date_type))             ");

      switch (_cashier_mode)
      {
        case BankMode.PerProvider: //Provider
          _sql_sb.AppendLine("  WHERE CM_USER_ID = @pUserId                                         ");
          break;
        case BankMode.PerUser: //User 
          _sql_sb.AppendLine("  WHERE CM_CASHIER_ID = @pTerminalId                                   ");
          break;
        default:
          Log.Message("Error CashierMode");

          return _operation_id;
      }

      // The window is half-open: from the opening date inclusive to the closing date exclusive. If
      // no session matched above, both variables stay NULL, every comparison fails, and 0 is
      // returned.
      _sql_sb.AppendLine("    AND CM_DATE >= @pDateFrom                                         ");
      _sql_sb.AppendLine("    AND CM_DATE < @pDateTo                                            ");
      // A positive GamingTableSessionId also restricts the movements to that session. The matching
      // parameter is added only under the same condition further down.
      if (GamingTableSessionId > 0)
      {
        _sql_sb.AppendLine("         AND   CM_SESSION_ID = @pSessionId ");
      }
      _sql_sb.AppendLine("      ORDER BY   CM_MOVEMENT_ID DESC   ");


      using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        switch (_cashier_mode)
        {
          case BankMode.PerProvider: //Provider
            _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
            break;
          case BankMode.PerUser: //User
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
            break;
          default:
            Log.Message("Error CashierMode");

            return _operation_id;
        }

        if (GamingTableSessionId > 0)
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;
        }

        // The first SELECT only assigns variables and returns no result set, so the reader's first
        // result is the movement query.
        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            _operation_id = _reader.GetInt64(0);
          }
        }
      }

      return _operation_id;
    }

    /// <summary>
    /// Returns the newest session for the user or for the cashier terminal, joined with its
    /// terminal name and user type. When nothing matches or the mode is unknown, the result is an
    /// empty CashierSessionInfo.
    /// </summary>
    private CashierSessionInfo BaseGetLastCashierSessionInfo(Int64 UserId, Int64 TerminalId, SqlTransaction SqlTrx, Boolean ModePerTerminal = false)
    {
      StringBuilder _sb;
      CashierSessionInfo _cashier_session_info = new CashierSessionInfo();
      BankMode _cashier_mode = BankMode.PerProvider;
      //ModePerTerminal = true - Session is made for the cage session - needs to get cashier session BankMode
      if (ModePerTerminal)
      {
        _cashier_mode = BankMode.PerUser; //User
      }
      else
      {
        _cashier_mode = _cashier_session_info.CashierMode;
      }

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT TOP 1    CS_SESSION_ID                ");
      _sb.AppendLine("                , CS_CASHIER_ID                ");
      _sb.AppendLine("                , CS_USER_ID                   ");
      _sb.AppendLine("                , CT_NAME                      ");
      _sb.AppendLine("                , GU_USERNAME                  ");
      _sb.AppendLine("                , ''                           ");
      _sb.AppendLine("                , 0                            ");
      _sb.AppendLine("                , GU_USER_TYPE                 ");
      _sb.AppendLine("                , CS_GAMING_DAY                ");
      _sb.AppendLine("          FROM   CASHIER_SESSIONS              ");
      _sb.AppendLine("    INNER JOIN   CASHIER_TERMINALS             ");
      _sb.AppendLine("            ON   CS_CASHIER_ID = CT_CASHIER_ID ");
      _sb.AppendLine("    INNER JOIN   GUI_USERS                     ");
      _sb.AppendLine("            ON   CS_USER_ID = GU_USER_ID       ");
      switch (_cashier_mode)
      {
        case BankMode.PerProvider: //Provider
          _sb.AppendLine("         WHERE   CS_USER_ID = @pUserId         ");
          break;
        case BankMode.PerUser: //User
          _sb.AppendLine("         WHERE   CS_CASHIER_ID = @pCashierId   ");

          // With gaming hall mode on, sessions that have a value in CS_IS_SESSION_COLLECTOR are
          // left out of the lookup.
          if (Misc.IsGamingHallModeEnabled())
          {
            _sb.AppendLine("       AND   CS_IS_SESSION_COLLECTOR IS NULL ");
          }
          break;

        default:
          Log.Message("Error CashierMode");

          return _cashier_session_info;
      }
      _sb.AppendLine("      ORDER BY   CS_SESSION_ID DESC                  ");


      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        switch (_cashier_mode)
        {
          case BankMode.PerProvider: //Provider
            _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
            break;
          case BankMode.PerUser: //User
            _sql_cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = TerminalId;
            break;
          default:
            Log.Message("Error CashierMode");

            return _cashier_session_info;
        }

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          // Only the first row, the highest session id, is read. Fields not filled from the query
          // are set to fixed defaults.
          if (_reader.Read())
          {
            _cashier_session_info.CashierSessionId = _reader.GetInt64(_reader.GetOrdinal("CS_SESSION_ID"));
            _cashier_session_info.TerminalId = _reader.GetInt32(_reader.GetOrdinal("CS_CASHIER_ID"));
            _cashier_session_info.UserId = _reader.GetInt32(_reader.GetOrdinal("CS_USER_ID"));
            _cashier_session_info.TerminalName = _reader.GetString(_reader.GetOrdinal("CT_NAME"));
            _cashier_session_info.UserName = _reader.GetString(_reader.GetOrdinal("GU_USERNAME"));
            _cashier_session_info.IsMobileBank = false;
            _cashier_session_info.AuthorizedByUserId = 0;
            _cashier_session_info.AuthorizedByUserName = string.Empty;
            _cashier_session_info.UserType = (GU_USER_TYPE)_reader.GetInt16(_reader.GetOrdinal("GU_USER_TYPE"));
            _cashier_session_info.GamingDay = _reader.GetDateTime(_reader.GetOrdinal("CS_GAMING_DAY"));
          }
        }
      }

      return _cashier_session_info;
    }
    /// <summary>
    /// Takes back from CHIPS_STOCK the quantities in the rows produced by
    /// GetCageStockLastOperation. For non-chip rows, the quantity is the initial balance divided by
    /// the denomination, e.g. 500 / 50 = 10 units, using integer division. For chip rows,
    /// CM_AUX_AMOUNT is used as the quantity directly. A zero denomination throws
    /// DivideByZeroException. Processing stops at the first row whose update fails.
    /// </summary>
    public Boolean UpdateCageStockProcess(DataTable Currencies, SqlTransaction SqlTrx)
    {
      Int64 _quantity = 0;
      Int64 _cage_currency_type = 0;
      Int64 _denomination = 0;
      Int64 _chip_id = 0;
      foreach (DataRow _currency in Currencies.Rows)
      {
        _cage_currency_type = Convert.ToInt64(_currency["CM_CAGE_CURRENCY_TYPE"]);
        _chip_id = Convert.ToInt64(_currency["CM_CHIP_ID"]);

        if (_cage_currency_type != (int)CageCurrencyType.Chips)
        {
          _denomination = Convert.ToInt64(_currency["CM_CURRENCY_DENOMINATION"]);
          _quantity = Convert.ToInt64(_currency["CM_INITIAL_BALANCE"]) / _denomination;
        }
        else
        {
          _quantity = Convert.ToInt64(_currency["CM_AUX_AMOUNT"]);
        }

        if (!UpdateCagestock(_quantity, _chip_id, SqlTrx))
        {
          return false;
        }
      }

      return true;
    }
    /// <summary>
    /// Subtracts Quantity from the stock row keyed by ChipId. Every currency row, chip or not, is
    /// applied through CM_CHIP_ID. The update must touch exactly one row, otherwise false is
    /// returned.
    /// </summary>
    private Boolean UpdateCagestock(Int64 Quantity, Int64 ChipId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  UPDATE  CHIPS_STOCK                                      ");
      _sb.AppendLine("     SET  CHSK_QUANTITY   = (CHSK_QUANTITY - @pQuantity)   ");
      _sb.AppendLine("   WHERE  CHSK_CHIP_ID    = @pChipID                       ");
      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pChipID", SqlDbType.BigInt).Value = ChipId;
        _sql_cmd.Parameters.Add("@pQuantity", SqlDbType.BigInt).Value = Quantity;

        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Runs the reopen checks. The message is filled only on failure and is left empty when the
    /// session can be reopened.
    /// </summary>
    public Boolean CheckIfCanReopenCashierSession(CashierSessionInfo CashierSessionsInfo, OperationUndo.InputUndoOperation InputUndoOperation, SqlTransaction SqlTrx, out String MessageError)
    {
      EnumSessionCanReopenCheckStatus _check_error;
      MessageError = string.Empty;
      _check_error = CanReopenCashierSession(CashierSessionsInfo, InputUndoOperation, SqlTrx);
      Boolean _continue = (_check_error == EnumSessionCanReopenCheckStatus.SESSION_CAN_BE_REOPENED);
      if (_check_error != EnumSessionCanReopenCheckStatus.SESSION_CAN_BE_REOPENED)
      {
        MessageError = GetReopenCheckErrorMessage(_check_error);
      }
      return _continue;
    }

    /// <summary>
    /// Maps a check status to its localized message, filled with the subclass's reopen description.
    /// INVALID_SESSION passes the description twice. A value not listed in the switch throws
    /// ArgumentException.
    /// </summary>
    protected String GetReopenCheckErrorMessage(EnumSessionCanReopenCheckStatus CheckError)
    {
      String _msg;
      String _operation_description;
      _msg = string.Empty;
      _operation_description = GetReopenTypeDescription();

      switch (CheckError)
      {
        case EnumSessionCanReopenCheckStatus.SESSION_CAN_BE_REOPENED:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_BE_REOPENED", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.INVALID_SESSION:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_INVALID_SESSION", _operation_description, _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.CAGE_SESSION_IS_CLOSED:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_CAGE_SESSION_IS_CLOSED", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.CASHIER_SESSION_IS_OPEN:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_CASHIER_SESSION_IS_OPEN", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.ALREADY_EXISTS_CLOSED_COLLECTION_MOVEMENTS:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_EXISTS_CLOSED_COLLECTION_MOVEMENTS", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.CURRENT_USER_DID_NOT_CLOSE_THE_SESSION:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_CURRENT_USER_DID_NOT_CLOSE_THE_SESSION", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.TIME_TO_REOPEN_SESSION_HAS_EXPIRED:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_TIME_TO_REOPEN_SESSION_HAS_EXPIRED", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.GAMING_DAY_HAS_CHANGED:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_NOT_IN_GAMING_DAY", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.DROPBOX_MOVEMENT_IS_NOT_PENDING:
          _msg = Resource.String("STR_REOPEN_DROPBOX_MOVEMENT_IS_NOT_PENDING", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.DROPBOX_MOVEMENT_IS_NOT_COLLECTED:
          _msg = Resource.String("STR_REOPEN_DROPBOX_MOVEMENT_IS_NOT_COLLECTED", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.CAGE_MOVEMENT_IS_NOT_COLLECTED:
          _msg = Resource.String("STR_REOPEN_CAGE_MOVEMENT_IS_NOT_COLLECTED", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.CAGE_MOVEMENT_IS_NOT_PENDING:
          _msg = Resource.String("STR_REOPEN_CAGE_MOVEMENT_IS_NOT_PENDING", _operation_description);
          break;

        case EnumSessionCanReopenCheckStatus.INTEGRATED_CASHIER_IS_CHANGE:
          _msg = Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_NOT_BE_REOPENED", Resource.String("STR_REOPEN_SESSION_TYPE_GAMBLING_TABLE_SESSION"));
          break;

        default:
          throw new ArgumentException("Invalid EnumSessionCanReopenCheckStatus: '" + CheckError + "'.");
      }

      return _msg;
    }

    /// <summary>
    /// Applies the checks in a fixed order and returns the first that fails. The order is: null
    /// session, still open, cage session closed, collected cage movements, different closing user,
    /// time window, gaming day, and finally the cage movement rules.
    /// </summary>
    protected EnumSessionCanReopenCheckStatus CanReopenCashierSession(CashierSessionInfo SessionInfo, OperationUndo.InputUndoOperation InputUndoOperation, SqlTransaction SqlTrx)
    {
      if (SessionInfo == null)
      {
        return EnumSessionCanReopenCheckStatus.INVALID_SESSION;
      }

      if (IsCashierSessionOpen(SessionInfo, SqlTrx)) return EnumSessionCanReopenCheckStatus.CASHIER_SESSION_IS_OPEN;

      if (!IsCageSessionOpen(SessionInfo, SqlTrx)) return EnumSessionCanReopenCheckStatus.CAGE_SESSION_IS_CLOSED;

      if (HasCageSessionCollectedMovements(SessionInfo, SqlTrx)) return EnumSessionCanReopenCheckStatus.ALREADY_EXISTS_CLOSED_COLLECTION_MOVEMENTS;

      // The user logged in now must be the same user who owns the session being reopened.
      if (!DidActiveUserCloseTheSessionToReopen(SessionInfo)) return EnumSessionCanReopenCheckStatus.CURRENT_USER_DID_NOT_CLOSE_THE_SESSION;

      if (!CanReopenByTime(SessionInfo, SqlTrx)) return EnumSessionCanReopenCheckStatus.TIME_TO_REOPEN_SESSION_HAS_EXPIRED;

      if (!IsSameGamingDay(SessionInfo)) return EnumSessionCanReopenCheckStatus.GAMING_DAY_HAS_CHANGED;

      // Get Cage movements
      DataTable _cage_movements;
      // A failed cage-movement query is reported as INVALID_SESSION rather than as a movement
      // error.
      if (GetUndoSessionCageMovements(InputUndoOperation.OperationIdForUndo, out _cage_movements, SqlTrx))
      {
        EnumSessionCanReopenCheckStatus _enum_session_can_reopen_check_status;

        if (!CheckUndoSessionCageMovements(InputUndoOperation, _cage_movements, out _enum_session_can_reopen_check_status, SqlTrx))
        {
          return _enum_session_can_reopen_check_status;
        }
      }
      else
      {
        return EnumSessionCanReopenCheckStatus.INVALID_SESSION;
      }

      return EnumSessionCanReopenCheckStatus.SESSION_CAN_BE_REOPENED;
    }

    /// <summary>
    /// Succeeds when the cage is disabled or when no cage session is linked to the cashier session.
    /// Otherwise, the linked cage session must still be open.
    /// </summary>
    private Boolean IsCageSessionOpen(CashierSessionInfo SessionInfo, SqlTransaction SqlTrx)
    {
      Int64 _cage_session_id;

      if (!Misc_Database.IsCageEnabled())
      {
        return true;
      }

      return !Cage.GetCageSessionIdFromCashierSessionId(SessionInfo.CashierSessionId, out _cage_session_id, SqlTrx)
             || Cage.IsCageSessionOpen(_cage_session_id, SqlTrx);
    }

    private Boolean IsCashierSessionOpen(CashierSessionInfo SessionInfo, SqlTransaction SqlTrx)
    {
      return Cage.IsCashierSessionOpen(SessionInfo.CashierSessionId, SqlTrx);
    }

    /// <summary>
    /// When gaming days are disabled, this check always passes. Otherwise, the session's stored
    /// gaming day must equal today's opening exactly, as a DateTime comparison.
    /// </summary>
    private Boolean IsSameGamingDay(CashierSessionInfo SessionInfo)
    {
      if (!WELVOLIA.CommonA.Misc.IsGamingDayEnabled())
      {
        return true;
      }

      return WELVOLIA.CommonA.Misc.TodayOpening().Equals(SessionInfo.GamingDay);
    }

    /// <summary>
    /// In cage auto mode this check is skipped. Collected movements are then handled by the
    /// per-type rules in CheckUndoSessionCageMovements.
    /// </summary>
    private Boolean HasCageSessionCollectedMovements(CashierSessionInfo SessionInfo, SqlTransaction SqlTrx)
    {
      if (Cage.IsCageAutoMode()) return false;

      return Cage.ExistsCollectedCageMovementsForCashierSession(SessionInfo, SqlTrx);
    }

    private Boolean DidActiveUserCloseTheSessionToReopen(CashierSessionInfo SessionInfo)
    {
      return CommonCashierInformation.UserId == SessionInfo.UserId;
    }

    /// <summary>
    /// The reopen deadline is the closing date plus the subclass's minutes, inclusive. For example,
    /// with 30 minutes and a close at 10:00, a reopen is allowed until 10:30 by WGDB.Now. A value
    /// of 0 skips the check and the closing-date query.
    /// </summary>
    private Boolean CanReopenByTime(CashierSessionInfo SessionInfo, SqlTransaction SqlTrx)
    {
      Int32 _max_allowed_minutes_to_reopen_session;
      DateTime _max_allowed_time_to_reopen_session;
      DateTime _session_closing_datetime;
      DateTime _now;
      _max_allowed_minutes_to_reopen_session = MaxAllowedMinutesToReopenSession();

      if (_max_allowed_minutes_to_reopen_session == 0)
      {
        return true;
      }
      _session_closing_datetime = GetCashierSessionClosingDate(SessionInfo.CashierSessionId, SqlTrx);
      _max_allowed_time_to_reopen_session = _session_closing_datetime.AddMinutes(_max_allowed_minutes_to_reopen_session);

      _now = WGDB.Now;

      return (_max_allowed_time_to_reopen_session >= _now);
    }
  }
}
