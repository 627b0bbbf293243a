/*
 * Moves a list of play sessions from their own accounts onto one account given at construction,
 * and records which user made the change. Assign drives the work: for each session it opens its
 * own database transaction and runs, in order, the origin and target account movements, the
 * assignment history row, the bucket recalculations, and the updates of play sessions, plays and
 * handpays, all inside that transaction. Each helper logs its exception and returns false rather
 * than throwing, so a single false at any step makes Assign roll that session back. When history
 * statistics are enabled and the session ended before today, the affected days, months and years
 * are queued for reprocessing before the commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.CommonA;


namespace WELVOLIA.Common
{
  public class AssignSessions
  {
    /// <summary>
    /// Sessions to move. It is null after the parameterless constructor, in which case Assign
    /// throws inside its try and returns false.
    /// </summary>
    private List<SelectSession> m_list_sessions;
    /// <summary>
    /// Account that receives the sessions. It is written as the target in the history row and as
    /// the new owner in PLAY_SESSIONS and PLAYS.
    /// </summary>
    private Int64 m_account_Id;
    /// <summary>
    /// Name stored as the authorizing user in the history row and in the cashier information of
    /// every movement.
    /// </summary>
    private String m_current_user_name;
    const String EXCEPTION_WCP_ACCOUNT_HISTORY_UPDATE_TASK = "Exception into class AssignSessions.";
    const String EXCEPTION_MESSAGE = ". Message: ";


    public AssignSessions(List<SelectSession> ListSessions, Int64 AccountId, String CurrentUserName)
    {
      this.m_list_sessions = ListSessions;
      this.m_account_Id = AccountId;
      this.m_current_user_name = CurrentUserName;

    } // AssignSessions

    /// <summary>
    /// Leaves every field unset; Assign needs the list, account and user that the other constructor
    /// supplies.
    /// </summary>
    public AssignSessions()
    {
    } // AssignSessions

    /// <summary>
    /// Returns the outcome of the last session processed only, because the flag is reset for each
    /// session. Earlier sessions stay committed even if a later one fails, and an empty list
    /// returns false because the loop never runs. An exception stops the loop, so the remaining
    /// sessions are not processed.
    /// </summary>
    public bool Assign()
    {
      bool _everything_is_ok = false;

      try
      {
        foreach(SelectSession session in this.m_list_sessions)
        {
          // Reset so that a failure anywhere in the condition chains below leaves false and leads
          // to a rollback of this session only.
          _everything_is_ok = false;

          // Each session gets its own transaction, so a failure rolls back only that session's
          // movements, history and table updates.
          using (DB_TRX _db_trx = new DB_TRX())
          {
            // The three origin steps short-circuit: if the movement fails, the history and bucket
            // steps are not attempted. The origin movement and its bucket recalculation both use
            // the receiving account m_account_Id, while the target steps below use the session's
            // own account.
            if (AddMovementSession(MovementType.AssignSessionOrigin, this.m_account_Id, session.IdSession, session.IdTerminal, 0, 0, 0, 0, 0, OperationCode.NOT_SET, _db_trx.SqlTransaction)
              && InsertRegistryInHistory(session, _db_trx.SqlTransaction)
              && RecalculateBuckets(session, MovementType.AssignSessionOrigin, _db_trx.SqlTransaction))
            {
              if (AddMovementSession(MovementType.AssignSessionTarget, session.IdAccount, session.IdSession, session.IdTerminal, 0, 0, 0, 0, 0, OperationCode.NOT_SET, _db_trx.SqlTransaction))
              {
                // Only an exact String.Empty name skips the recalculation for the session's own
                // account and counts as success; a null name still goes through
                // RecalculateBuckets.
                if (session.AccountName != String.Empty)
                {
                  _everything_is_ok = RecalculateBuckets(session, MovementType.AssignSessionTarget, _db_trx.SqlTransaction);
                }
                else
                {
                  _everything_is_ok = true;
                }
              }
              // Related tables are updated only after both movements and the required
              // recalculations have succeeded.
              if (_everything_is_ok)
              {
                _everything_is_ok = UpdateRelatedTables(session, _db_trx.SqlTransaction);
              }
            }

            if (_everything_is_ok)
            {
              // Only sessions that ended on an earlier day than WGDB.Now are queued, because the
              // SQL loop stops before today. Errors are logged inside
              // InsertDateToProcessHistorification and do not prevent the commit.
              if (WELVOLIA.CommonA.Misc.IsHistoryStatsEnabled())
              {
                if (session.EndSession.Date < WGDB.Now.Date)
                {
                  InsertDateToProcessHistorification(session.EndSession, _db_trx.SqlTransaction);
                }
              }

              _db_trx.SqlTransaction.Commit();
            }
            else
            {
              _db_trx.SqlTransaction.Rollback();
            }
          }
        }

      }
      catch (Exception _ex)
      {
        // By the time this runs, the DB_TRX of the failing session has already been disposed
        // without an explicit commit or rollback.
        Log.Exception(_ex);

        _everything_is_ok = false;
      }

      return _everything_is_ok;
    }

    private string SqlHistorification()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("	DECLARE @_gamingDay AS DATETIME	");
      _sb.AppendLine("	DECLARE @_lastDayMonth AS DATETIME ");
      _sb.AppendLine("	DECLARE @_lastDayYear AS DATETIME	");
      _sb.AppendLine("  DECLARE @_lastyear AS BIT ");
      _sb.AppendLine("  DECLARE @_lastmonth AS BIT ");
      _sb.AppendLine("	DECLARE @_datestring AS NVARCHAR(10) ");
      _sb.AppendLine(" ");
      _sb.AppendLine("	SET @_datestring = @pDateString	");
      // @pDateString arrives as yyyyMMdd digits, a form that CONVERT parses the same way under any
      // language setting.
      _sb.AppendLine("	SET @_gamingDay = CONVERT(DATETIME, @_datestring ) ");
      _sb.AppendLine("	");
      _sb.AppendLine("	WHILE dbo.DateTimeToInt(@_gamingDay) < dbo.DateTimeToInt(GETDATE())	");
      _sb.AppendLine("	BEGIN	");

      _sb.AppendLine("		SET @_lastyear = 0 ");
      _sb.AppendLine("		SET @_lastmonth = 0	");
      // Days history
      _sb.AppendLine("		IF NOT EXISTS (SELECT 1 FROM HISTORY_STATS_TO_WORK WHERE HSW_DAY_TO_PROCESS = dbo.DateTimeToInt(CONVERT(DATETIME, @_gamingDay )) AND HSW_TYPE = 'ACCOUNTS' ) ");
      _sb.AppendLine("		BEGIN	");
      _sb.AppendLine("			INSERT INTO HISTORY_STATS_TO_WORK (HSW_DAY_TO_PROCESS, HSW_TYPE) ");
      _sb.AppendLine("			VALUES (dbo.DateTimeToInt(CONVERT(DATETIME, @_gamingDay)), 'ACCOUNTS') ");
      _sb.AppendLine("		END ");
      _sb.AppendLine("	");
      // Adding the number of months since 1900 plus the current month to day -1 (the day before
      // the base date) lands on the last day of the current month. The year line does the same
      // with whole years.
      _sb.AppendLine("		SELECT @_lastDayMonth = DATEADD(month, ((YEAR(@_gamingDay) - 1900) * 12) + MONTH(@_gamingDay), -1) ");
      _sb.AppendLine("		SELECT @_lastDayYear = DATEADD(yy, DATEDIFF(yy, 0, @_gamingDay) + 1, -1) ");
      _sb.AppendLine(" ");
      // On the last day of December this comparison is false, because January is numerically
      // smaller; the year check below then sets both flags, so the month row is still queued.
      _sb.AppendLine("		IF MONTH(@_gamingDay) < MONTH(DATEADD(day,1,@_gamingDay)) ");
      _sb.AppendLine("		BEGIN	");
      _sb.AppendLine("			SET @_lastmonth = 1	");
      _sb.AppendLine("		END	");
      _sb.AppendLine("	");
      _sb.AppendLine("		IF YEAR(@_gamingDay) < YEAR(DATEADD(day,1,@_gamingDay)) ");
      _sb.AppendLine("		BEGIN	");
      _sb.AppendLine("			SET @_lastyear = 1 ");
      _sb.AppendLine("			SET @_lastmonth = 1	");
      _sb.AppendLine("		END	");
      _sb.AppendLine("	");
      // Months history
      _sb.AppendLine("		IF dbo.DateTimeToInt(@_gamingDay) = dbo.DateTimeToInt(@_lastDayMonth) or @_lastmonth = 1 ");
      _sb.AppendLine("		BEGIN	");
      _sb.AppendLine("	");
      // The month key keeps the first six digits of the day key and appends 00, so 12345678
      // becomes 12345600. The year key below keeps four digits and appends 0000, giving 12340000.
      _sb.AppendLine("			IF NOT EXISTS (SELECT 1 FROM HISTORY_STATS_TO_WORK WHERE HSW_DAY_TO_PROCESS = CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 6) + '00') AND HSW_TYPE = 'ACCOUNTS' ) ");
      _sb.AppendLine("			BEGIN	");
      _sb.AppendLine("				INSERT INTO HISTORY_STATS_TO_WORK (HSW_DAY_TO_PROCESS, HSW_TYPE) ");
      _sb.AppendLine("				VALUES (CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 6) + '00') , 'ACCOUNTS') ");
      _sb.AppendLine("			END ");
      _sb.AppendLine("		END	");
      _sb.AppendLine("	");
      // Years history
      _sb.AppendLine("		IF dbo.DateTimeToInt(@_gamingDay) = dbo.DateTimeToInt(@_lastDayYear) or @_lastyear = 1 ");
      _sb.AppendLine("		BEGIN	");
      _sb.AppendLine("			IF NOT EXISTS (SELECT 1 FROM HISTORY_STATS_TO_WORK WHERE HSW_DAY_TO_PROCESS = CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 4) + '0000') AND HSW_TYPE = 'ACCOUNTS' ) ");
      _sb.AppendLine("			BEGIN	");
      _sb.AppendLine("				INSERT INTO HISTORY_STATS_TO_WORK (HSW_DAY_TO_PROCESS, HSW_TYPE) ");
      _sb.AppendLine("				VALUES (CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 4) + '0000') , 'ACCOUNTS') ");
      _sb.AppendLine("			END ");
      _sb.AppendLine("		END ");

      // Advancing one day per pass ends the loop once the day key reaches today's key.
      _sb.AppendLine("		SET @_gamingDay = DATEADD(day,1,@_gamingDay) ");
      _sb.AppendLine("	END	");

      return _sb.ToString();
    }


    /// <summary>
    /// Queues history reprocessing from EndSessionDate up to yesterday inside the caller's
    /// transaction. Errors are logged and swallowed, so the caller cannot tell whether any rows
    /// were queued.
    /// </summary>
    public void InsertDateToProcessHistorification(DateTime EndSessionDate, SqlTransaction Trx)
    {
      String _sql_txt = "";
      _sql_txt = SqlHistorification();

      try
      {
        using (SqlCommand _sql_comm = new SqlCommand(_sql_txt, Trx.Connection, Trx))
        {
          // Formatted as yyyyMMdd to fit the 10-character parameter that the batch converts back
          // into a date.
          _sql_comm.Parameters.Add("@pDateString", SqlDbType.NVarChar, 10).Value = EndSessionDate.ToString("yyyyMMdd");
          _sql_comm.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class AssignSessions.InsertDayToProcess. Message: {0} - {1} .", _ex.Message, WGDB.Now));
      }
    }

    /// <summary>
    /// Runs the three updates in order with short-circuit evaluation, so a false from one skips the
    /// rest. The handpay call receives the session's own account first and the receiving account
    /// second.
    /// </summary>
    private Boolean UpdateRelatedTables(SelectSession Session, SqlTransaction SqlTrx)
    {
      Handpays _handpays = new Handpays();

      // Update play_sessions and plays tables
      // Update in handpays
      return UpdatePlaySessionAccount(m_account_Id, Session, SqlTrx)
        && UpdatePlayAccount(Session, SqlTrx)
        && _handpays.ChangeAccountInHandPayRegisterPendingToPay(Session.IdAccount, m_account_Id, Session.IdSession, Session.IdTerminal, SqlTrx);
    }

    /// <summary>
    /// Records the assignment with the session's account as origin and the receiving account as
    /// target, stamped with this machine's local time and name. Returns true only when a row was
    /// inserted; an exception is logged and yields false.
    /// </summary>
    private Boolean InsertRegistryInHistory(SelectSession session, SqlTransaction SqlTrx)
    {
      Boolean _everything_is_ok = false;
      StringBuilder _ins_session = new StringBuilder();

      try
      {
        _ins_session.AppendLine("  INSERT INTO PLAY_SESSIONS_ASSIGNMENTS_HISTORY  ");
        _ins_session.AppendLine("            (psa_account_id_origin               ");
        _ins_session.AppendLine("            ,psa_play_session_id                 ");
        _ins_session.AppendLine("            ,psa_account_id_target               ");
        _ins_session.AppendLine("            ,psa_terminal_id                     ");
        _ins_session.AppendLine("            ,psa_datetime                        ");
        _ins_session.AppendLine("            ,psa_authorized_by_user              ");
        _ins_session.AppendLine("            ,psa_machine_name                    ");
        _ins_session.AppendLine("            ,psa_play_session_type)              ");
        _ins_session.AppendLine("      VALUES                                     ");
        _ins_session.AppendLine("            (@pAccountIdOrigin                   ");
        _ins_session.AppendLine("            ,@pPlaySessionId                     ");
        _ins_session.AppendLine("            ,@pAccountIdTarget                   ");
        _ins_session.AppendLine("            ,@pTerminalId                        ");
        _ins_session.AppendLine("            ,@pDateTimeNow                       ");
        _ins_session.AppendLine("            ,@pCurrentUser                       ");
        _ins_session.AppendLine("            ,@pMachineName                       ");
        _ins_session.AppendLine("            ,@pSessionType)                      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_ins_session.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountIdOrigin", SqlDbType.BigInt).Value = session.IdAccount;
          _sql_cmd.Parameters.Add("@pAccountIdTarget", SqlDbType.BigInt).Value = m_account_Id;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = session.IdSession;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = session.IdTerminal;
          _sql_cmd.Parameters.Add("@pDateTimeNow", SqlDbType.DateTime).Value = DateTime.Now;
          _sql_cmd.Parameters.Add("@pCurrentUser", SqlDbType.NVarChar).Value = m_current_user_name;
          _sql_cmd.Parameters.Add("@pMachineName", SqlDbType.NVarChar).Value = Environment.MachineName;
          _sql_cmd.Parameters.Add("@pSessionType", SqlDbType.Int).Value = 1;
          _everything_is_ok = _sql_cmd.ExecuteNonQuery() > 0;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _everything_is_ok;
    }

    /// <summary>
    /// Treats holder level 0 as anonymous. A missing account, a NULL level or a query error all
    /// return false, so such accounts go through the full non-anonymous path.
    /// </summary>
    private Boolean AccountIsAnonymous(long AccountId, SqlTransaction SqlTrx)
    {
      Boolean _is_anonymous = false;
      StringBuilder _sql_str = new StringBuilder();

      try
      {
        _sql_str.AppendLine("SELECT AC_HOLDER_LEVEL FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          Object _holder_level = _sql_cmd.ExecuteScalar();
          if (_holder_level != null && _holder_level != DBNull.Value)
          {
            _is_anonymous = Convert.ToInt16(_holder_level) == 0;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _is_anonymous;
    }

    /// <summary>
    /// Moves one play session to AccountId and keeps the session's previous account in
    /// PS_ORIGINAL_ACCOUNT. When the receiving account is anonymous, the computed and awarded
    /// points are cleared in the same statement. Returns false when no PLAY_SESSIONS row matches or
    /// an error occurs.
    /// </summary>
    private Boolean UpdatePlaySessionAccount(Int64 AccountId, SelectSession Session, SqlTransaction SqlTrx)
    {
      Boolean _play_session_updated = false;
      StringBuilder _update_ps = new StringBuilder();

      try
      {
        _update_ps.AppendLine(" UPDATE PLAY_SESSIONS SET PS_ACCOUNT_ID = @pAccountId, PS_ORIGINAL_ACCOUNT = @pOriginalAccountId "); // Assign session to target account
        // The lookup runs on the same transaction, so it sees the account as it stands within this
        // assignment.
        if (AccountIsAnonymous(AccountId, SqlTrx))
        {
          _update_ps.AppendLine(",PS_COMPUTED_POINTS = NULL, PS_AWARDED_POINTS = NULL");
        }

        _update_ps.AppendLine(" WHERE PS_PLAY_SESSION_ID = @pPlaySessionId");  // Only this play session id

        using (SqlCommand _sql_cmd = new SqlCommand(_update_ps.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pOriginalAccountId", SqlDbType.BigInt).Value = Session.IdAccount;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = Session.IdSession;

          _play_session_updated = _sql_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _play_session_updated;
    } // UpdatePlaySessionAccount

    /// <summary>
    /// Reassigns every play of the session to the receiving account. Success does not depend on the
    /// row count, so a session without plays still returns true; only an exception gives false.
    /// </summary>
    private Boolean UpdatePlayAccount(SelectSession Session, SqlTransaction SqlTrx)
    {
      Boolean _play_updated = false;
      StringBuilder _update_plays = new StringBuilder();

      try
      {
        _update_plays.AppendLine(" UPDATE PLAYS SET PL_ACCOUNT_ID = @pAccountId ");
        _update_plays.AppendLine(" WHERE PL_PLAY_SESSION_ID = @pPlaySessionId");  // Only this play session id

        using (SqlCommand _sql_cmd = new SqlCommand(_update_plays.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = this.m_account_Id;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = Session.IdSession;

          _sql_cmd.ExecuteNonQuery();
          _play_updated = true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _play_updated;
    } // UpdatePlayAccount

    /// <summary>
    /// Recalculates the promotional buckets for one side of the assignment by passing the session's
    /// bet amount and play count to Trx_PlaySessionToPending, with a flag that tells it whether
    /// this is the target side. The target side uses the session's own account and the origin side
    /// uses the receiving account. Anonymous accounts return true without any recalculation.
    /// </summary>
    private Boolean RecalculateBuckets(SelectSession Session, MovementType MovementType, SqlTransaction SqlTrx)
    {
      Boolean _success;

      //
      // RECALCULATE MULTILIMITS : called after insert movement to always take new balance
      // 
      try
      {
        MultiPromos.PlaySessionCloseParameters playSessionCloseParams = new MultiPromos.PlaySessionCloseParameters();

        if (MovementType == MovementType.AssignSessionTarget)
        {
          playSessionCloseParams.AccountId = Session.IdAccount;
        }
        else
        {
          playSessionCloseParams.AccountId = Convert.ToInt64(this.m_account_Id);
        }

        if (AccountIsAnonymous(playSessionCloseParams.AccountId, SqlTrx))
        {
          _success = true;
          return _success;
        }

        // One-minute timeout for Trx_PlaySessionToPending; the output object it receives is not
        // read afterwards.
        TimeSpan timeout = new TimeSpan(0, 1, 0);
        MultiPromos.EndSessionOutput dummy_output = new MultiPromos.EndSessionOutput();
        TerminalTypes type = GetTerminalType(Session.IdTerminal, SqlTrx);

        playSessionCloseParams.PlaySessionId = Session.IdSession;
        playSessionCloseParams.TerminalId = Session.IdTerminal;
        // Only the bet amount goes into the first balance slot; the other two slots are zero.
        playSessionCloseParams.Played = new MultiPromos.AccountBalance(Session.BetAmount, 0, 0);
        playSessionCloseParams.NumPlayed = Session.PlayedCount;
        playSessionCloseParams.BalanceMismatch = GetBalanceMismatchSession(Session, SqlTrx);

        _success = WELVOLIA.CommonA.MultiPromos.Trx_PlaySessionToPending(timeout, playSessionCloseParams, dummy_output, type, MovementType == MovementType.AssignSessionTarget, SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _success = false;
      }

      // The retry message is logged for every failure, whether it came from the call's result or
      // from an exception.
      if (!_success)
      {
        Log.Message("Operation 'RecalculateBuckets' can not be performed now. Please try again later");
      }

      return _success;
    }

    /// <summary>
    /// Reads the session's PS_BALANCE_MISMATCH flag. A missing row, a NULL value or an error all
    /// yield false.
    /// </summary>
    private Boolean GetBalanceMismatchSession(SelectSession session, SqlTransaction SqlTrx)
    {
      bool _result = false;
      StringBuilder _str_bld = new StringBuilder();

      try
      {
        _str_bld.AppendLine("SELECT PS_BALANCE_MISMATCH FROM PLAY_SESSIONS WHERE PS_PLAY_SESSION_ID = @PSessionId");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@PSessionId", SqlDbType.BigInt).Value = session.IdSession;

          Object _result_obj = _sql_cmd.ExecuteScalar();
          if (_result_obj != null && _result_obj != DBNull.Value)
          {
            _result = Convert.ToBoolean(_result_obj);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _result;
    }

    /// <summary>
    /// Returns the terminal's type, or -1 cast to TerminalTypes when the terminal is missing, its
    /// type is NULL or the query fails. That value is passed unchanged to Trx_PlaySessionToPending.
    /// </summary>
    private TerminalTypes GetTerminalType(Int64 TerminalId, SqlTransaction SqlTrx)
    {
      StringBuilder _str_bld = new StringBuilder();

      _str_bld.AppendLine("SELECT TE_TERMINAL_TYPE FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          Object _terminal_type = _sql_cmd.ExecuteScalar();
          if (_terminal_type != null && _terminal_type != DBNull.Value)
          {
            return (TerminalTypes)Convert.ToInt32(_terminal_type);
          }

          return (TerminalTypes)(-1);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return (TerminalTypes)(-1);
      }
    }

    /// <summary>
    /// Insert an account movement.
    /// </summary>
    /// <param name="MovementType">Type of movement to Add</param>
    /// <param name="AccountId">Account Id for movement</param>
    /// <param name="SessionId">Session Id for play Session movements</param>
    /// <param name="Amount">Card Deposit Amount</param>
    /// <param name="InitialBalance">Account Balance previous to the Withdraw.</param>
    /// <param name="SubAmount">Reemitted amount</param>
    /// <param name="AddAmount">Recharge amount</param>
    /// <param name="FinalBalance">Account Balance after the Withdraw.</param>
    /// <param name="SqlTrx">Sql transaction</param>
    /// <returns>If operation is performed successfully</returns>
    private Boolean AddMovementSession(MovementType MovementType,
                                       Int64 AccountId,
                                       Int64 SessionId,
                                       int TerminalId,
                                       Decimal Amount,
                                       Decimal InitialBalance,
                                       Decimal SubAmount,
                                       Decimal AddAmount,
                                       Decimal FinalBalance,
                                       OperationCode Operation_Code,
                                       SqlTransaction SqlTrx)
    {

      Boolean _result = true;
      AccountMovementsTable _am_table;
      OperationCode _operation_code = Operation_Code;

      try
      {
        // Cashier information is built on every call with the current user, this machine's name
        // and cashier session 0, and is attached to the movements table.
        CashierSessionInfo _cashier_session_info = CommonCashierInformation.CashierSessionInfo();
        _cashier_session_info.AuthorizedByUserName = m_current_user_name;
        _cashier_session_info.TerminalName = Environment.MachineName;
        _cashier_session_info.CashierSessionId = 0;

        _am_table = new AccountMovementsTable(_cashier_session_info);

        Int64 _operation_id = 0;

        // When no code is given, the two assignment movement types pick their matching operation
        // codes. Any other type keeps NOT_SET, and then no operation or movement is written while
        // the method still returns true.
        if (_operation_code == OperationCode.NOT_SET)
        {
          switch (MovementType)
          {
            case MovementType.AssignSessionOrigin:
              _operation_code = OperationCode.ASSIGN_SESSION_FROM;
              break;

            case MovementType.AssignSessionTarget:
              _operation_code = OperationCode.ASSIGN_SESSION_TO;
              break;

            default:
              break;
          }
        }

        if (_operation_code != OperationCode.NOT_SET)
        {
          InsertOperationRequestDto _operation =
            CommonOperationsFactory.Create(SessionId).Create(_operation_code, AccountId, SessionId, 0, 0, Amount, 0, 0, 0, string.Empty);

          // The operation is inserted first because its id is stored on the movement. A failed
          // response returns false before any movement is added.
          ResponseDto<long> _response = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(_operation, SqlTrx);
          _operation_id = _response.DataOut;

          if (!_response.Success)
          {
            _result = false;
          }
          else if (_am_table.Add(_operation_id, // required for PSA
                                 AccountId,
                                 MovementType,
                                 InitialBalance,
                                 SubAmount,
                                 AddAmount,
                                 FinalBalance,
                                 string.Empty,  // voucher Id
                                 TerminalId,
                                 string.Empty,  // Terminal name
                                  string.Empty,  // Terminal provider
                                 SessionId))
          {
            // Save is given the caller's transaction, so the movement is written within the same
            // transaction that Assign later commits or rolls back.
            _result = _am_table.Save(SqlTrx);
          }
          else
          {
            _result = false;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _result = false;
      }

      return _result;

    } // AddMovementSession
  }
}
