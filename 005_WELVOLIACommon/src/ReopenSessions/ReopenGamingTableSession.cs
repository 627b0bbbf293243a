/*
 * Reopens a closed gaming table session by undoing the last operation on it. Undo finds the newest
 * session of the table and the last operation of its cashier session, then builds undo input from
 * the user's last cashier session. After checking that a reopen is allowed and whether the table
 * has a dropbox, it reopens the session, opens one for the undo and reverses the cage movement and
 * the operation. When all of that succeeds it resets the table session totals, clears the
 * collected amounts per currency and raises an alarm. One _ok flag is passed through each step,
 * and each step receives its current value.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using static WELVOLIA.Common.OperationUndo;

namespace WELVOLIA.Common.ReopenSessions
{
  /// <summary>
  /// Class to reopen a gaming tablesssion.
  /// </summary>
  public class ReopenGamingTableSession : ReopenSessions
  {
    /// <summary>
    /// Resource key for the session type name; it is also used inside the generic error message.
    /// </summary>
    private const String RESOURCE_REOPEN_TYPE_DESCRIPTION = "STR_REOPEN_SESSION_TYPE_GAMBLING_TABLE_SESSION";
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

    /// <summary>
    /// The reopen time limit is read from the GamingTables group, so gaming tables and cashiers can
    /// have separate limits.
    /// </summary>
    private const String GP_GROUP_KEY = "GamingTables";
    private const String GP_SUBJECT_KEY = "ReopenSession.MaxAllowedMinutes";
    /// <summary>
    /// Fallback of 15 minutes handed to GeneralParam.GetInt32.
    /// </summary>
    private const Int32 GP_DEFAULT_VALUE = 15;

    /// <summary>
    /// Get max allowed minutes from General Params
    /// </summary>
    /// <returns></returns>
    protected override Int32 MaxAllowedMinutesToReopenSession()
    {
      return GeneralParam.GetInt32(GP_GROUP_KEY, GP_SUBJECT_KEY, GP_DEFAULT_VALUE);
    }

    #endregion

    /// <summary>
    /// Undo an operation for a gaming table session that could not be reopened
    /// </summary>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="GamingTable"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="MessageError"></param>
    /// <param name="VoucherList"></param>
    /// <returns></returns>
    public Boolean Undo(CashierSessionInfo CashierSessionInfo, GamingTable GamingTable, SqlTransaction SqlTrx
               , out String MessageError, out ArrayList VoucherList)
    {
      Boolean _ok;
      Int64 _last_operation_id;
      Int64 _gaming_table_session_id;
      GamingTablesSessions _gaming_table_session;

      _ok = true;
      _gaming_table_session_id = 0;
      _last_operation_id = 0;

      // Assigned before the early returns because an out parameter must be set, so callers get
      // null when the reopen check or the table lookup fails.
      VoucherList = null;

      // Retrieve GamingTableSessionId
      _gaming_table_session_id = GetGamingTableSessionId(GamingTable.GamingTableId, SqlTrx);

      // Get GamingTablesSession Data
      GamingTablesSessions.GetSession(out _gaming_table_session, _gaming_table_session_id, SqlTrx);

      // Obtain last operation id
      _last_operation_id = GetLastOperationId(CashierSessionInfo.AuthorizedByUserId, _gaming_table_session.CashierSessionId, SqlTrx);

      CashierSessionInfo _last_cashier_session_info;

      _last_cashier_session_info = GetLastCashierSessionInfo(CashierSessionInfo.UserId, CashierSessionInfo.TerminalId, SqlTrx);
      // The authorizer from the caller's info is copied onto the last session info, so the undo
      // input built next carries who authorized the reopen.
      _last_cashier_session_info.AuthorizedByUserId = CashierSessionInfo.AuthorizedByUserId;
      _last_cashier_session_info.AuthorizedByUserName = CashierSessionInfo.AuthorizedByUserName;

      // Get data for undo operation
      InputUndoOperation _undo_operation_data = GetInputUndoOperation(_last_operation_id, _last_cashier_session_info, SqlTrx);

      // These values are copied before the reopen check, so CheckIfCanReopenCashierSession sees
      // the id and gaming day of the last cashier session, not the ones first passed in.
      CashierSessionInfo.CashierSessionId = _last_cashier_session_info.CashierSessionId;
      CashierSessionInfo.GamingDay = _last_cashier_session_info.GamingDay;

      if (!CheckIfCanReopenCashierSession(CashierSessionInfo, _undo_operation_data, SqlTrx, out MessageError))
      {
        return false;
      }

      Boolean _has_dropbox;

      // Refused when no gaming table info is found for the table's CashierId, and MessageError is
      // then set to the generic message.
      if (!GamingTablesSessions.GetGamingTableInfo(Convert.ToInt32(GamingTable.CashierId), SqlTrx))
      {
        MessageError = Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_NOT_BE_REOPENED", Resource.String(RESOURCE_REOPEN_TYPE_DESCRIPTION));

        return false;
      }

      // Read from the static GamingTablesSessions.GamingTableInfo right after the lookup above has
      // succeeded. This value decides whether UndoCageMovement also handles the dropbox.
      _has_dropbox = GamingTablesSessions.GamingTableInfo.HasDropbox;

      // Reopen closed gaming table session
      _ok = ReOpenCashierSession(_gaming_table_session.CashierSessionId, _ok, SqlTrx);

      // Open session for undo operation
      _ok = _ok && OpenSession(_undo_operation_data.CashierSessionInfo, SqlTrx);

      // Undo cage and dropbox movement
      _ok = UndoCageMovement(_undo_operation_data, _has_dropbox, _ok, SqlTrx);

      // Undo Operation
      _ok = UndoOperation(_undo_operation_data, _ok, SqlTrx, out VoucherList);

      // The table session totals, the per-currency clearing and the alarm are only handled when
      // the reopen and both undo steps succeeded.
      if (_ok)
      {
        Currency _is_collected_amount;

        // The session's collected amount is negated and passed along. UpdateGamingTablesSessions
        // then replaces that parameter with its own total before it writes anything.
        _is_collected_amount = _gaming_table_session.CollectedAmount * -1;
        // Update gaming table session information 
        UpdateGamingTablesSessions(_gaming_table_session_id, _is_collected_amount, SqlTrx);

        // Update de NEW isoCodes related with denominations to Zero
        _ok = ClearCollectedCashierSessionByCurrency(_gaming_table_session.CashierSessionId, _ok, SqlTrx);

        // Insert a new Alarm of type "Caja re-abierta por circunstancias especiales"
        InsertAlarm(_undo_operation_data.CashierSessionInfo.UserName + "@" + _undo_operation_data.CashierSessionInfo.TerminalName, (UInt32)WELVOLIA.Common.AlarmCode.User_ReopenCashierSession, Resource.String(RESOURCE_REOPEN), SqlTrx);
      }
      // The generic message is used only when no earlier step has already given a more specific
      // one.
      if (!_ok && String.IsNullOrEmpty(MessageError))
      {
        MessageError = Resource.String("STR_REOPEN_SESSION_ERROR_SESSION_CAN_NOT_BE_REOPENED", Resource.String(RESOURCE_REOPEN_TYPE_DESCRIPTION));
      }

      return _ok;
    } // Undo

    /// <summary>
    /// Gets the table_id for last gamingTableSession information by GamingTableId.
    /// </summary>
    /// <param name="GamingTableId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public long GetGamingTableSessionId(Int64 GamingTableId, SqlTransaction SqlTrx)
    {
      // Stays 0 when the table has no sessions at all.
      Int64 _return_value;
      _return_value = 0;

      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("   SELECT   GTS_GAMING_TABLE_SESSION_ID");
      _sb.AppendLine("     FROM   GAMING_TABLES_SESSIONS");
      _sb.AppendLine("    WHERE   GTS_GAMING_TABLE_ID = @pGamingTableId");
      // Sorting by id in descending order and reading only the first row returns the highest
      // session id, which the method treats as the table's latest session.
      _sb.AppendLine(" ORDER BY   GTS_GAMING_TABLE_SESSION_ID DESC");

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_command.Parameters.Add("@pGamingTableId", SqlDbType.BigInt).Value = GamingTableId;

        using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            // GetInt64 requires GTS_GAMING_TABLE_SESSION_ID to be a bigint column.
            _return_value = _sql_reader.GetInt64(0);
          }
        }
      }

      return _return_value;
    }

    /// <summary>
    /// Updates the gaming table session information depending on collected amount
    /// </summary>
    /// <param name="GamingTableSessionId"></param>
    /// <param name="CollectedAmount"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean UpdateGamingTablesSessions(Int64 GamingTableSessionId, Currency CollectedAmount, SqlTransaction SqlTrx)
    {
      // Whatever CollectedAmount the caller passed is overwritten by the out argument below, so
      // only the total from GetTotalCashSentToTable reaches the SQL.
      StringBuilder _sb;

      // Retrieve total cash sent from cage and set this amount as collected Amount.
      if (!GetTotalCashSentToTable(GamingTableSessionId, out CollectedAmount, SqlTrx))
      {
        // With no fill-in movements found, nothing is updated and the tips, visits and chip
        // amounts keep their values.
        return false;
      }

      _sb = new StringBuilder();

      // Tips, client visits and final chips are reset to zero, and the collected amount is set to
      // the negated fill-in total.
      _sb.AppendLine("UPDATE       GAMING_TABLES_SESSIONS");
      _sb.AppendLine("   SET       GTS_TIPS = 0");
      _sb.AppendLine("           , GTS_CLIENT_VISITS = 0");
      _sb.AppendLine("           , GTS_FINAL_CHIPS_AMOUNT = 0");
      _sb.AppendLine("           , GTS_COLLECTED_AMOUNT = @collectedAmount");
      _sb.AppendLine(" WHERE       GTS_GAMING_TABLE_SESSION_ID = @gamingTableSessionId");

      // Only the Bill rows per currency get the collected amount, in both the plain and the
      // converted column.
      _sb.AppendLine("UPDATE       GAMING_TABLES_SESSIONS_BY_CURRENCY");
      _sb.AppendLine("   SET       GTSC_COLLECTED_AMOUNT = @collectedAmount");
      _sb.AppendLine("           , GTSC_COLLECTED_AMOUNT_CONVERTED = @collectedAmount");
      _sb.AppendLine(" WHERE       GTSC_GAMING_TABLE_SESSION_ID = @gamingTableSessionId AND ");
      _sb.AppendLine("             GTSC_TYPE = @cageCurrencyType");

      // Final chip amounts are zeroed on every per-currency row of the session, whatever their
      // type.
      _sb.AppendLine("UPDATE       GAMING_TABLES_SESSIONS_BY_CURRENCY");
      _sb.AppendLine("   SET       GTSC_FINAL_CHIPS_AMOUNT = 0");
      _sb.AppendLine(" WHERE       GTSC_GAMING_TABLE_SESSION_ID = @gamingTableSessionId");

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_command.Parameters.Add("@gamingTableSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;
        _sql_command.Parameters.Add("@collectedAmount", SqlDbType.Money).Value = CollectedAmount.SqlMoney;
        _sql_command.Parameters.Add("@cageCurrencyType", SqlDbType.Int).Value = CageCurrencyType.Bill;

        return (_sql_command.ExecuteNonQuery() == 1);
      }
    }

    /// <summary>
    /// Get total amount sent from cage to gaming table session
    /// </summary>
    /// <param name="GamingTableSessionID"></param>
    /// <param name="CurrencySentfromCage"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean GetTotalCashSentToTable(Int64 GamingTableSessionID, out Currency CurrencySentfromCage, SqlTransaction SqlTrx)
    {
      // Sums the Bill-type FILLER_IN movements of the cashier session linked to the table session.
      StringBuilder _sb;

      // Set to zero first because the out parameter must be assigned even on the false path.
      CurrencySentfromCage = 0;
      _sb = new StringBuilder();

      _sb.AppendLine("SELECT       SUM(CM_ADD_AMOUNT)                                      ");
      _sb.AppendLine("  FROM       GAMING_TABLES_SESSIONS                                  ");
      _sb.AppendLine("INNER JOIN   CASHIER_MOVEMENTS                                       ");
      _sb.AppendLine("    ON       GTS_CASHIER_SESSION_ID = CM_SESSION_ID                  ");
      _sb.AppendLine(" WHERE       CM_TYPE = @movementType                                 ");
      _sb.AppendLine("             AND GTS_GAMING_TABLE_SESSION_ID = @gamingTableSessionId ");
      _sb.AppendLine("             AND CM_CAGE_CURRENCY_TYPE = @cageCurrencyType           ");

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_command.Parameters.Add("@gamingTableSessionId", SqlDbType.BigInt).Value = GamingTableSessionID;
        _sql_command.Parameters.Add("@movementType", SqlDbType.Int).Value = CASHIER_MOVEMENT.FILLER_IN;
        _sql_command.Parameters.Add("@cageCurrencyType", SqlDbType.Int).Value = CageCurrencyType.Bill;

        Object _obj;

        _obj = _sql_command.ExecuteScalar();

        // SUM gives NULL when no movements match, so a table that never received cash returns
        // false and the amount stays 0.
        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        CurrencySentfromCage = Convert.ToDecimal(_obj);

        // The sum is negated. For example, fill-ins of 500 and 300 give 800, which becomes -800
        // and is written as the collected amount.
        CurrencySentfromCage = CurrencySentfromCage * -1;
      }

      return true;
    }

  } // ReopenGamingTableSession
} // WELVOLIA.Common.ReopenSessions
