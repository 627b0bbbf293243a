/*
 * Runs a background worker that wakes at the start of each minute and checks whether operations
 * are allowed under the operations schedule. It stores the allowed flag in
 * OPERATIONS_SCHEDULE_STATUS and sets or clears the automatic-block flag on every terminal. While
 * operations are not allowed, it keeps one OPERATIONS_AFTER_HOURS row for the interval. Every few
 * minutes it runs existence queries over a short look-back window and builds up an EVENT_TYPE
 * bitmask, raising an alarm and, when enabled, a mailing instance when activity first appears and
 * again when the interval closes. After startup or any failure the status becomes UNKNOWN, and the
 * next minute replays every minute since OSS_LAST_UPDATED to rebuild the missed records.
 */
using System;
using System.Threading;
using WELVOLIA.Common;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Init is the only public member; all other state lives in static fields written before or
  /// inside the worker thread, or in locals of PeriodicJobThread.
  /// </summary>
  public static class OperationsScheduleService
  {
    /// <summary>
    /// Worker thread created and started by Init.
    /// </summary>
    private static Thread m_thread;

    /// <summary>
    /// Minutes between event checks while operations are not allowed; PeriodicJobThread advances
    /// _next_check by this amount after each check.
    /// </summary>
    const Int32 EVENT_CHECK_WAIT_MINUTES      = 5;
    /// <summary>
    /// The check window starts this many minutes before the current minute, but never before the
    /// start of the current record. For example, at 03:20 with a record begun at 03:15 the window
    /// is 03:15–03:20, while with a record begun at 01:00 it is 03:10–03:20.
    /// </summary>
    const Int32 EVENT_CHECK_BACKWARDS_MINUTES = 10;

    private static StringBuilder m_str_sql_login;
    private static StringBuilder m_str_sql_gui_operation;
    private static StringBuilder m_str_sql_play_session;
    private static StringBuilder m_str_sql_cash_movement;
    private static StringBuilder m_str_sql_sas_event_operator_access;
    private static StringBuilder m_str_sql_sas_event_physical_access;

    /// <summary>
    /// Set by Init before the thread starts, and read by SendEmail to build the alarm source text.
    /// </summary>
    private static String m_service_name;

    #region Public Methods

    /// <summary>
    /// Init function for Common Service Thread
    /// </summary>
    public static void Init (String ServiceName)
    {
      // This must be assigned before Start so the worker never sees it unset.
      m_service_name = ServiceName;
      // IsBackground keeps its default of false, so this is a foreground thread and its endless
      // loop keeps the process alive.
      m_thread = new Thread (PeriodicJobThread);
      m_thread.Name = "OperationsScheduleThread";
      m_thread.Start();

      return;
    } // Init

    #endregion // Public Methods

    #region Private Methods

    /// <summary>
    /// Each member is a separate bit, so masks combine with | and test with &amp;. The six bits
    /// together give 63. CheckEvents walks Enum.GetValues, so a new member here changes its "all
    /// detected" test, and it also needs its own query branch there and a line in SendEmail.
    /// </summary>
    [Flags]
    enum EVENT_TYPE
    {
      NONE                        = 0,
      LOGIN                       = 1,
      GUI_OPERATIONS              = 2,
      PLAY_SESSION                = 4,
      CASH_MOVEMENT               = 8,
      SAS_EVENT_OPERATOR_ACCESS   = 16,
      SAS_EVENT_PHYSICAL_ACCESS   = 32
    }

    /// <summary>
    /// UNKNOWN is the resynchronise state: while it holds, the worker takes the missing-interval
    /// path on the next minute instead of the normal per-minute update.
    /// </summary>
    enum OPERATIONS_ALLOWED_STATUS
    {
      UNKNOWN     = -1,
      NOT_ALLOWED = 0,
      ALLOWED     = 1,
    }

    /// <summary>
    /// Prepare queries that will be used.
    /// </summary>
    private static void BuildQueries ()
    {
      // Reused for three of the four IN-lists, and replaced by a new list before each one.
      List<String> _list;

      #region Query for LOGIN

      m_str_sql_login = new StringBuilder ();
      
      // This query and the GUI_OPERATIONS one split GUI_AUDIT on GA_AUDIT_CODE (= 4 against <> 4),
      // so any audit row in the window sets exactly one of the two bits. The WITH(INDEX) hint
      // forces the datetime index for the range filter.
      m_str_sql_login.AppendLine (" SELECT   TOP 1 GA_AUDIT_ID                               ");
      m_str_sql_login.AppendLine ("   FROM   GUI_AUDIT WITH(INDEX(IX_gui_audit_ga_datetime)) ");
      m_str_sql_login.AppendLine ("  WHERE   GA_AUDIT_CODE = 4                               ");
      m_str_sql_login.AppendLine ("    AND   GA_DATETIME  >= @pDateFrom                      ");
      m_str_sql_login.AppendLine ("    AND   GA_DATETIME  <  @pDateTo                        ");
      #endregion

      #region Query for GUI_OPERATIONS

      m_str_sql_gui_operation = new StringBuilder ();

      m_str_sql_gui_operation.AppendLine (" SELECT   TOP 1 GA_AUDIT_ID                               ");
      m_str_sql_gui_operation.AppendLine ("   FROM   GUI_AUDIT WITH(INDEX(IX_gui_audit_ga_datetime)) ");
      m_str_sql_gui_operation.AppendLine ("  WHERE   GA_AUDIT_CODE <> 4                              ");
      m_str_sql_gui_operation.AppendLine ("    AND   GA_DATETIME   >= @pDateFrom                     ");
      m_str_sql_gui_operation.AppendLine ("    AND   GA_DATETIME   <  @pDateTo                       ");

      #endregion

      #region Query for PLAY_SESSION

      m_str_sql_play_session = new StringBuilder ();

      m_str_sql_play_session.AppendLine (" SELECT   TOP 1 PS_PLAY_SESSION_ID                         ");
      m_str_sql_play_session.AppendLine ("   FROM   PLAY_SESSIONS WITH(INDEX(IX_ps_finished_status)) ");
      // The window is taken on PS_FINISHED, so a session counts toward the interval in which it
      // finished, not the one in which it started.
      m_str_sql_play_session.AppendLine ("  WHERE   PS_STATUS IN (0, 1, 3, 4)                        ");
      m_str_sql_play_session.AppendLine ("    AND   PS_FINISHED >= @pDateFrom                        ");
      m_str_sql_play_session.AppendLine ("    AND   PS_FINISHED <  @pDateTo                          ");

      #endregion

      #region Query for CASH_MOVEMENT

      // Only the dates are sent as parameters; the user types are joined into fixed text and
      // written straight into the IN clause.
      _list = new List<String> ();

      _list.Add ("0");
      _list.Add ("1");
      _list.Add ("2");
      _list.Add ("10");
            
      String _str_user_type;
      // The join gives the text "0,1,2,10".
      _str_user_type = String.Join (",", _list.ToArray ());

      m_str_sql_cash_movement = new StringBuilder ();

      m_str_sql_cash_movement.AppendLine (" SELECT   TOP 1 CM_MOVEMENT_ID                           ");
      m_str_sql_cash_movement.AppendLine ("   FROM   CASHIER_MOVEMENTS WITH(INDEX(IX_cm_date_type)) ");
      // The inner join drops any movement whose CM_USER_ID has no GUI_USERS row, because the
      // user-type filter needs that row.
      m_str_sql_cash_movement.AppendLine ("  INNER   JOIN GUI_USERS ON CM_USER_ID = GU_USER_ID      ");
      m_str_sql_cash_movement.AppendLine ("  WHERE   CM_DATE      >= @pDateFrom                     ");
      m_str_sql_cash_movement.AppendLine ("    AND   CM_DATE      <  @pDateTo                       ");
      m_str_sql_cash_movement.AppendLine ("    AND   GU_USER_TYPE IN (" + _str_user_type + ")    ");

      #endregion

      #region Query for SAS_EVENT_OPERATOR_ACCESS

      _list = new List<String> ();

      // ToString renders each hex constant as decimal digits, which are then joined with commas
      // into the SQL IN-list.
      _list.Add (0x00010082.ToString ());
      _list.Add (0x00010083.ToString ());
      _list.Add (0x00010084.ToString ());
      _list.Add (0x00010085.ToString ());
      _list.Add (0x00010086.ToString ());
      _list.Add (0x0001003C.ToString ());
      _list.Add (0x00060013.ToString ());
      _list.Add (0x00060014.ToString ());
      _list.Add (0x00060016.ToString ());
      _list.Add (0x00060017.ToString ());
      _list.Add (0x00060018.ToString ());
      _list.Add (0x00060019.ToString ());
      _list.Add (0x0006001B.ToString ());
      _list.Add (0x0006001C.ToString ());
      _list.Add (0x0006001A.ToString ());

      String _str_alarm_code_selection;
      _str_alarm_code_selection = String.Join (",", _list.ToArray ());

      m_str_sql_sas_event_operator_access = new StringBuilder ();

      m_str_sql_sas_event_operator_access.AppendLine (" SELECT   TOP 1 AL_ALARM_ID                                               ");
      m_str_sql_sas_event_operator_access.AppendLine ("   FROM   ALARMS WITH(INDEX(IX_alarms_datetime_severity_source))          ");
      // Both SAS queries use the same source and severity filters and the same date range; they
      // differ only in the alarm-code list.
      m_str_sql_sas_event_operator_access.AppendLine ("  WHERE   AL_SOURCE_CODE IN (4, 5, 7)                                     ");
      m_str_sql_sas_event_operator_access.AppendLine ("    AND   AL_SEVERITY    IN (1, 2, 3)                                     ");
      m_str_sql_sas_event_operator_access.AppendLine ("    AND   AL_DATETIME    >= @pDateFrom                                    ");
      m_str_sql_sas_event_operator_access.AppendLine ("    AND   AL_DATETIME    <  @pDateTo                                      ");
      m_str_sql_sas_event_operator_access.AppendLine ("    AND   AL_ALARM_CODE  IN (" + _str_alarm_code_selection + ") ");

      #endregion

      #region Query for SAS_EVENT_PHYSICAL_ACCESS

      // Fresh list for the second alarm-code selection, built the same way as the first.
      _list = new List<String> ();

      _list.Add (0x00010011.ToString ());
      _list.Add (0x00010012.ToString ());
      _list.Add (0x00010013.ToString ());
      _list.Add (0x00010014.ToString ());
      _list.Add (0x00010015.ToString ());
      _list.Add (0x00010016.ToString ());
      _list.Add (0x00010019.ToString ());
      _list.Add (0x0001001A.ToString ());
      _list.Add (0x0001001B.ToString ());
      _list.Add (0x0001001C.ToString ());
      _list.Add (0x0001001D.ToString ());
      _list.Add (0x0001001E.ToString ());
      _list.Add (0x0006000C.ToString ());
      _list.Add (0x0006000D.ToString ());
      _list.Add (0x00060021.ToString ());

      String _str_alarm_code_selection_physical_access;
      _str_alarm_code_selection_physical_access = String.Join (",", _list.ToArray ());

      m_str_sql_sas_event_physical_access = new StringBuilder ();

      m_str_sql_sas_event_physical_access.AppendLine (" SELECT   TOP 1 AL_ALARM_ID                                               ");
      m_str_sql_sas_event_physical_access.AppendLine ("   FROM   ALARMS WITH(INDEX(IX_alarms_datetime_severity_source))          ");
      m_str_sql_sas_event_physical_access.AppendLine ("  WHERE   AL_SOURCE_CODE IN (4, 5, 7)                                     ");
      m_str_sql_sas_event_physical_access.AppendLine ("    AND   AL_SEVERITY    IN (1, 2, 3)                                     ");
      m_str_sql_sas_event_physical_access.AppendLine ("    AND   AL_DATETIME    >= @pDateFrom                                    ");
      m_str_sql_sas_event_physical_access.AppendLine ("    AND   AL_DATETIME    <  @pDateTo                                      ");
      m_str_sql_sas_event_physical_access.AppendLine ("    AND   AL_ALARM_CODE  IN (" + _str_alarm_code_selection_physical_access + ") ");


      #endregion

    }
    
    /// <summary>
    /// Now > OS_END, the time has come to update scheme
    /// </summary>
    private static Boolean UpdateStatus (DateTime Now,
                                         out Boolean UpdatedTerminalsEnabled,
                                         out OPERATIONS_ALLOWED_STATUS OperationsAllowedStatus)
    {
      // OperationsSchedule.OperationsAllowed decides both flags. This method then writes them in
      // one transaction: first the status row, then every terminal's block flag. The transaction
      // commits only if both succeed.
      Boolean _operations_allowed;
      StringBuilder _sb;

      // Stays UNKNOWN on every failing return, so the caller's UNKNOWN handling takes over and
      // resynchronises on the next minute.
      OperationsAllowedStatus = OPERATIONS_ALLOWED_STATUS.UNKNOWN;

      _operations_allowed = true;
      UpdatedTerminalsEnabled = true;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX ())
        {
          // A false result returns before Commit, so neither update is committed.
          if (!OperationsSchedule.OperationsAllowed (Now, out _operations_allowed, out UpdatedTerminalsEnabled, _db_trx.SqlTransaction))
          {
            return false;
          }

          _sb = new StringBuilder();
          // The <> filter changes the row only when the flag flips. OSS_LAST_UPDATED therefore
          // marks the last transition, and GetLastScheduleUpdate later reads it as the start point
          // for a replay.
          _sb.AppendLine(" UPDATE   OPERATIONS_SCHEDULE_STATUS             ");
          _sb.AppendLine("    SET   OSS_ALLOWED      = @pOperationsAllowed ");
          _sb.AppendLine("        , OSS_LAST_UPDATED = @pDateNow           ");
          _sb.AppendLine("  WHERE   OSS_ALLOWED     <> @pOperationsAllowed ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pOperationsAllowed", SqlDbType.Bit).Value = _operations_allowed;
            _sql_cmd.Parameters.Add("@pDateNow", SqlDbType.DateTime).Value = Now;

            // Zero rows (no change) and one row are both accepted; more than one updated row
            // returns false without Commit.
            if (_sql_cmd.ExecuteNonQuery() > 1)
            {
              return false;
            }
          }

          _sb = new StringBuilder();
          _sb.AppendLine(" UPDATE   TERMINAL_STATUS ");

          // Terminals not enabled: OR sets the BLOCKED_AUTOMATICALLY bit. Enabled: AND with its
          // complement clears it and leaves other bits alone. There is no WHERE, so every
          // TERMINAL_STATUS row is rewritten each minute.
          if (!UpdatedTerminalsEnabled)
          {
            _sb.AppendLine("    SET   TS_MACHINE_FLAGS = TS_MACHINE_FLAGS | @pFlag ");
          }
          else
          {
            _sb.AppendLine("    SET   TS_MACHINE_FLAGS = TS_MACHINE_FLAGS & (~@pFlag) ");
          }

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pFlag", SqlDbType.Int).Value = TerminalStatusFlags.MACHINE_FLAGS.BLOCKED_AUTOMATICALLY;

            _sql_cmd.ExecuteNonQuery();
          }

          // Status row and terminal flags commit together.
          _db_trx.Commit();

          // The status is set only after Commit, so a caller that sees ALLOWED or NOT_ALLOWED
          // knows the database holds it.
          OperationsAllowedStatus = _operations_allowed ? OPERATIONS_ALLOWED_STATUS.ALLOWED : OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED;

          return true;
        }
      }
      catch (Exception _exc)
      {
        // Any exception is logged and ends in false, which the worker turns into UNKNOWN.
        Log.Exception(_exc);
      }

      return false;
    }

    /// <summary>
    /// When UpdateStatus detect a change (Allowed or not allowed), must be insert new record into table Operation_After_Hours
    /// </summary>
    private static Boolean NewRecord (DateTime DateFrom, SqlTransaction Trx)
    {
      // Opens an after-hours row whose key is its OAH_FROM start time. Both the current columns
      // and the sent columns start at NONE and 0; OAH_TO stays unset until CloseRecord writes it.
      StringBuilder _sql_xml;

      try
      {
        _sql_xml = new StringBuilder();
        _sql_xml.AppendLine("  INSERT INTO   OPERATIONS_AFTER_HOURS                ");
        _sql_xml.AppendLine("              ( OAH_FROM                              ");
        _sql_xml.AppendLine("              , OAH_EVENT_TYPE                        ");
        _sql_xml.AppendLine("              , OAH_EVENT_TYPE_SENT                   ");
        _sql_xml.AppendLine("              , OAH_CHANGES                           ");
        _sql_xml.AppendLine("              , OAH_CHANGES_SENT                      ");
        _sql_xml.AppendLine("              )                                       ");
        _sql_xml.AppendLine("              VALUES                                  ");
        _sql_xml.AppendLine("              ( @pDateFrom                            ");
        _sql_xml.AppendLine("              , @pEventType                           ");
        _sql_xml.AppendLine("              , @pEventType                           ");
        _sql_xml.AppendLine("              , @pChanges                             ");
        _sql_xml.AppendLine("              , @pChanges                             ");
        _sql_xml.AppendLine("              )                                       ");

        using (SqlCommand _cmd = new SqlCommand(_sql_xml.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          // NONE casts to 0, so both type columns start empty even though the parameter is
          // declared BigInt.
          _cmd.Parameters.Add("@pEventType", SqlDbType.BigInt).Value = (Int32) EVENT_TYPE.NONE;
          _cmd.Parameters.Add("@pChanges", SqlDbType.Int).Value = 0;

          // Success means exactly one row was inserted.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Writes check results into the row whose OAH_FROM equals DateFrom. UpdateEvents chooses a
    /// full event update or a plain "last checked" touch. UpdateSent and UpdateFirstEventDetected
    /// add further columns only to the full form.
    /// </summary>
    private static Boolean UpdateRecord (EVENT_TYPE  EventMask, 
                                         DateTime    DateFrom,
                                         DateTime    LastChecked, 
                                         Boolean     UpdateEvents,
                                         Boolean     UpdateSent,
                                         Boolean     UpdateFirstEventDetected,
                                         SqlTransaction Trx)
    {
      StringBuilder _sql_xml;

      _sql_xml = new StringBuilder();

      // Full form: store the mask, add one to OAH_CHANGES and stamp OAH_LAST_CHECKED with
      // LastChecked.
      if (UpdateEvents)
      {
        _sql_xml.AppendLine(" UPDATE   OPERATIONS_AFTER_HOURS                     ");
        _sql_xml.AppendLine("    SET   OAH_EVENT_TYPE           = @pEventMask     ");
        _sql_xml.AppendLine("        , OAH_CHANGES              = OAH_CHANGES + 1 ");
        _sql_xml.AppendLine("        , OAH_LAST_CHECKED         = @pLastChecked   ");
        // SQL Server evaluates every right-hand side against pre-update values, so
        // OAH_CHANGES_SENT = OAH_CHANGES + 1 gives the sent counter the same new value. For
        // example, OAH_CHANGES 2 leaves both columns at 3.
        if (UpdateSent)
        {
          _sql_xml.AppendLine("      , OAH_EVENT_TYPE_SENT      = @pEventMask     ");
          _sql_xml.AppendLine("      , OAH_CHANGES_SENT         = OAH_CHANGES + 1 ");
        }
        // The first-event timestamp reuses LastChecked, which is the end of the window in which
        // the events were seen.
        if (UpdateFirstEventDetected)
        {
          _sql_xml.AppendLine("      , OAH_FIRST_EVENT_DETECTED = @pLastChecked   ");
        }
        // The match is exact, so DateFrom must equal the stored OAH_FROM to the minute; the worker
        // truncates seconds before creating and updating records.
        _sql_xml.AppendLine("  WHERE   OAH_FROM                 = @pDateFrom      ");
      }
      else
      {
        // Touch-only form used when the mask did not change, so only OAH_LAST_CHECKED advances.
        _sql_xml.AppendLine(" UPDATE   OPERATIONS_AFTER_HOURS                     ");
        _sql_xml.AppendLine("    SET   OAH_LAST_CHECKED         = @pLastChecked   ");
        _sql_xml.AppendLine("  WHERE   OAH_FROM                 = @pDateFrom      ");

      }
      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sql_xml.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pEventMask", SqlDbType.BigInt).Value = (Int64)EventMask;
          _cmd.Parameters.Add("@pLastChecked", SqlDbType.DateTime).Value = LastChecked;
          _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;

          // Returns true only when exactly one row matched; zero matches (no such start time)
          // gives false.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Ends an interval by writing OAH_TO on the row found by its start time; it needs exactly one
    /// match.
    /// </summary>
    private static Boolean CloseRecord (DateTime DateFrom, DateTime DateTo, SqlTransaction Trx)
    {
      StringBuilder _sql_xml;

      try
      {
        _sql_xml = new StringBuilder();
        _sql_xml.AppendLine("  UPDATE   OPERATIONS_AFTER_HOURS ");
        _sql_xml.AppendLine("     SET   OAH_TO   = @pDateTo    ");
        _sql_xml.AppendLine("   WHERE   OAH_FROM = @pDateFrom  ");

        using (SqlCommand _cmd = new SqlCommand(_sql_xml.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
          _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Begins from the bits already in EventMask and runs the query only for bits still clear. Each
    /// hit ORs its bit in, so NewEventMask always contains EventMask. For example, an input of
    /// LOGIN|PLAY_SESSION (5) plus a cash-movement hit returns 13.
    /// </summary>
    private static Boolean CheckEvents (DateTime DateFrom, DateTime DateTo, EVENT_TYPE EventMask, out EVENT_TYPE NewEventMask, SqlTransaction Trx)
    {
      Boolean _event_found;
      Boolean _all_events_detected;

      NewEventMask = EventMask;

      _event_found = false;

      _all_events_detected = true;

      // Enum.GetValues also yields NONE, which is skipped explicitly, since masking with 0 is
      // always 0.
      foreach (EVENT_TYPE _event in Enum.GetValues (typeof (EVENT_TYPE)))
      {
        if ((EventMask & _event) == 0 && _event != EVENT_TYPE.NONE)
        {
          _all_events_detected = false;
        }
      }

      // When all six bits are already set, no query runs.
      if (_all_events_detected)
      {
        NewEventMask = EventMask;

        return true;
      }

      // Login
      if ((EventMask & EVENT_TYPE.LOGIN) == 0)
      {
        // The first failing query returns false at once; bits found by earlier queries are already
        // ORed into NewEventMask.
        if (!ExecuteQuery (DateFrom, DateTo, m_str_sql_login.ToString (), out _event_found, Trx))
        {
          return false;
        }

        if (_event_found)
        {
          NewEventMask |= EVENT_TYPE.LOGIN;
        }
      }

      // Operations GUI
      if ((EventMask & EVENT_TYPE.GUI_OPERATIONS) == 0)
      {
        if (!ExecuteQuery (DateFrom, DateTo, m_str_sql_gui_operation.ToString(), out _event_found, Trx))
        {
          return false;
        }

        if (_event_found)
        {
          NewEventMask |= EVENT_TYPE.GUI_OPERATIONS;
        }
      }

      // PlaySession
      if ((EventMask & EVENT_TYPE.PLAY_SESSION) == 0)
      {
        if (!ExecuteQuery (DateFrom, DateTo, m_str_sql_play_session.ToString(), out _event_found, Trx))
        {
          return false;
        }

        if (_event_found)
        {
          NewEventMask |= EVENT_TYPE.PLAY_SESSION;
        }
      }

      // Cage Movements
      if ((EventMask & EVENT_TYPE.CASH_MOVEMENT) == 0)
      {
        if (!ExecuteQuery (DateFrom, DateTo, m_str_sql_cash_movement.ToString(), out _event_found, Trx))
        {
          return false;
        }

        if (_event_found)
        {
          NewEventMask |= EVENT_TYPE.CASH_MOVEMENT;
        }
      }

      // Sas Event Operator Access
      if ((EventMask & EVENT_TYPE.SAS_EVENT_OPERATOR_ACCESS) == 0)
      {
        if (!ExecuteQuery (DateFrom, DateTo, m_str_sql_sas_event_operator_access.ToString (), out _event_found, Trx))
        {
          return false;
        }

        if (_event_found)
        {
          NewEventMask |= EVENT_TYPE.SAS_EVENT_OPERATOR_ACCESS;
        }
      }

      // Sas Event Physical Access
      if ((EventMask & EVENT_TYPE.SAS_EVENT_PHYSICAL_ACCESS) == 0)
      {
        if (!ExecuteQuery (DateFrom, DateTo, m_str_sql_sas_event_physical_access.ToString (), out _event_found, Trx))
        {
          return false;
        }

        if (_event_found)
        {
          NewEventMask |= EVENT_TYPE.SAS_EVENT_PHYSICAL_ACCESS;
        }
      }

      return true;
    }

    /// <summary>
    /// The return value reports whether the query ran; EventFound reports whether it returned a
    /// row.
    /// </summary>
    private static Boolean ExecuteQuery (DateTime DateFrom, DateTime DateTo, String SqlQuery, out Boolean EventFound, SqlTransaction Trx)
    {
      Object _obj;

      EventFound = false;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SqlQuery, Trx.Connection, Trx))
        {
            _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
            _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;

          // ExecuteScalar returns null when there is no row, so any returned id, whatever its
          // value, counts as an event.
          _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            EventFound = true;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private static Boolean SendEmail (EVENT_TYPE EventMask, DateTime DateFrom, DateTime DateTo, Boolean FirstEmail)
    {
      // An empty mask sends nothing and counts as success.
      if (EventMask == EVENT_TYPE.NONE)
      {
        return true;
      }

      //We always need a valid subject
      String _mail_subject = GeneralParam.GetString("OperationsSchedule", "Subject");

      //We always need a valid Mailing List ID
      String _mailing_list_id = GeneralParam.GetString("OperationsSchedule", "MailingList");

      String _site_name = GeneralParam.GetString("Site", "Name");

      Int32 _site_id = GeneralParam.GetInt32("Site", "Identifier");

      StringBuilder _sb_body;

      _sb_body = new StringBuilder();

      // The site identifier is zero-padded to three digits, so 7 becomes "007" before " - " and
      // the site name.
      _sb_body.AppendLine (Resource.String ("STR_OPERATIONS_SCHEDULE_MAIL_INTRO", _site_id.ToString ("000") + " - " + _site_name));

      _sb_body.AppendLine();

      // A second alarm gives the DateFrom–DateTo range and a heading. A first alarm gives a single
      // line with DateTo's date and time, so its DateFrom is not printed.
      if (!FirstEmail)
      {
        _sb_body.AppendLine (Resource.String ("STR_OPERATIONS_SCHEDULE_TIME_RANGE", DateFrom, DateTo));

        _sb_body.AppendLine();

        _sb_body.AppendLine (Resource.String ("STR_OPERATIONS_SCHEDULE_ACTIVITY"));
      }
      else
      {
        _sb_body.AppendLine (Resource.String ("STR_OPERATIONS_SCHEDULE_ACTIVITY_AT", Format.CustomFormatDateTime (DateTo, false), DateTo.ToString (Format.TimeCustomFormatString (false))));
      }

      //"STR_OPERATIONS_SCHEDULE_LOGINS"
      if ((EventMask & EVENT_TYPE.LOGIN) != 0)
      {
        _sb_body.AppendLine ("  -" + Resource.String ("STR_OPERATIONS_SCHEDULE_LOGINS"));
      }
      // "STR_OPERATIONS_SCHEDULE_GUI_OPERATIONS"
      if ((EventMask & EVENT_TYPE.GUI_OPERATIONS) != 0)
      {
        _sb_body.AppendLine ("  -" + Resource.String ("STR_OPERATIONS_SCHEDULE_GUI_OPERATIONS"));
      }
      // "STR_OPERATIONS_SCHEDULE_PLAY_SESSIONS"
      if ((EventMask & EVENT_TYPE.PLAY_SESSION) != 0)
      {
        _sb_body.AppendLine ("  -" + Resource.String ("STR_OPERATIONS_SCHEDULE_PLAY_SESSIONS"));
      }
      // "STR_OPERATIONS_SCHEDULE_CASH_MOVEMENTS"
      if ((EventMask & EVENT_TYPE.CASH_MOVEMENT) != 0)
      {
        _sb_body.AppendLine ("  -" + Resource.String ("STR_OPERATIONS_SCHEDULE_CASH_MOVEMENTS"));
      }
      // "STR_OPERATIONS_SCHEDULE_SAS_EVENTS_OPERATOR_ACCESS"
      if ((EventMask & EVENT_TYPE.SAS_EVENT_OPERATOR_ACCESS) != 0)
      {
        _sb_body.AppendLine ("  -" + Resource.String ("STR_OPERATIONS_SCHEDULE_SAS_EVENTS_OPERATOR_ACCESS"));
      }
      // "STR_OPERATIONS_SCHEDULE_SAS_EVENTS_PHYSICAL_ACCESS"
      if ((EventMask & EVENT_TYPE.SAS_EVENT_PHYSICAL_ACCESS) != 0)
      {
        _sb_body.AppendLine ("  -" + Resource.String ("STR_OPERATIONS_SCHEDULE_SAS_EVENTS_PHYSICAL_ACCESS"));
      }

      // Replaces the literal four-character text backslash-r-backslash-n, as it may appear in
      // resource strings, with real line breaks.
      _sb_body = _sb_body.Replace ("\\r\\n", Environment.NewLine);

      String _initial_prefix_mail;
      _initial_prefix_mail = Resource.String ("STR_OPERATIONS_SCHEDULE_PROG_NAME");

      StringBuilder _sb_alarm;

      _sb_alarm = new StringBuilder();

      // Alarm text is the program-name prefix, " - ", the first or second alarm label, a blank
      // line and then the body.
      _sb_alarm.Append (_initial_prefix_mail + " - " );

      _sb_alarm.AppendLine (FirstEmail ? Resource.String ("STR_OPERATIONS_SCHEDULE_FIRST_ALARM")
                                       : Resource.String ("STR_OPERATIONS_SCHEDULE_SECOND_ALARM"));

      _sb_alarm.AppendLine();

      _sb_alarm.AppendLine (_sb_body.ToString ());

      String _source;

      // The C# literal gives two backslash characters between the machine name and the service
      // name.
      _source = Environment.MachineName +  "\\\\" + m_service_name;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX ())
        {
          // TrimEnd with an empty array trims trailing white space. The alarm and the optional
          // mailing instance are written in the same transaction, so both commit together.
          if (!Alarm.Register (AlarmSourceCode.System, 0L, _source, 0x00030006u, _sb_alarm.ToString ().TrimEnd (new Char[0]), AlarmSeverity.Warning, DateTime.MinValue, _db_trx.SqlTransaction))
          {
            return false;
          }

          //Register a new mailing notification instance if mailing is enabled
          if (GeneralParam.GetBoolean ("OperationsSchedule", "MailingEnabled")
              && !Mailing.DB_InsertInstance (DateTo,
                                             _initial_prefix_mail,
                                             MAILING_PROGRAMMING_TYPE.GENERAL_TEXT,
                                             _mailing_list_id,
                                             _mail_subject,
                                             _sb_body.ToString ().TrimEnd (new Char[0]),
                                             MAILING_INSTANCES_STATUS.READY,
                                             _db_trx.SqlTransaction))
          {
            return false;
          }

          _db_trx.Commit ();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } 

    /// <summary>
    /// Reads OSS_LAST_UPDATED, the start point for replaying missed minutes. There is no WHERE, so
    /// the first row returned is used. A missing row or a NULL value returns false, and the worker
    /// retries a minute later.
    /// </summary>
    private static Boolean GetLastScheduleUpdate (out DateTime LastScheduleUpdate)
    {
      StringBuilder _sql_xml;
      Object _last_update;

      LastScheduleUpdate = DateTime.MinValue;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX ())
        {
          _sql_xml = new StringBuilder ();
          _sql_xml.AppendLine (" SELECT   OSS_LAST_UPDATED           ");
          _sql_xml.AppendLine ("   FROM   OPERATIONS_SCHEDULE_STATUS ");

          // The command has no connection of its own; it is passed to DB_TRX to run.
          using (SqlCommand _cmd = new SqlCommand (_sql_xml.ToString ()))
          {
            _last_update = _db_trx.ExecuteScalar (_cmd);

            if (_last_update != null && _last_update != DBNull.Value)
            {
              LastScheduleUpdate = (DateTime)_last_update;

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    }

    /// <summary>
    /// Walks minute by minute from DateFrom to DateTo and splits the span into runs with the same
    /// allowed status. Each finished not-allowed run becomes a closed record, and a final
    /// not-allowed run stays open. The function returns the status of the last run and its start
    /// time, which the worker adopts as the current record key.
    /// </summary>
    private static Boolean ProcessMissingIntervals (DateTime DateFrom, DateTime DateTo, out OPERATIONS_ALLOWED_STATUS OperationsAllowedStatus, out EVENT_TYPE EventMask, out EVENT_TYPE FirstEmailEventMask, out DateTime RecordDateFrom)
    {
      Boolean _open_on_date_from;
      Boolean _open_on_current_date;
      // _current_date_from is the start of the current run, and _current_date is the minute being
      // tested.
      DateTime _current_date_from = DateFrom;
      DateTime _current_date = DateFrom;

      _open_on_date_from = true;
      OperationsAllowedStatus = OPERATIONS_ALLOWED_STATUS.ALLOWED;
      EventMask = EVENT_TYPE.NONE;
      FirstEmailEventMask = EVENT_TYPE.NONE;
      RecordDateFrom = DateTime.MinValue;

      Int32 _closing_time;
      OperationsSchedule.TYPE_OPERATIONS_SCHEDULE_ITEM _operations_schedule_item;

      using (DB_TRX _db_trx = new DB_TRX ())
      {
        // The schedule item is loaded for the starting day and reloaded only at each closing-time
        // boundary below.
        if (!OperationsSchedule.GetOperationsSchedule (DateFrom, out _operations_schedule_item, _db_trx.SqlTransaction))
        {
          return false;
        }

        _closing_time = GeneralParam.GetInt32 ("BralaviaGUI", "ClosingTime", -1);

        // A ClosingTime of -1 means the parameter is missing, so the replay cannot find day
        // boundaries and fails.
        if (_closing_time == -1)
        {
          return false;
        }

        if (!OperationsSchedule.OperationsAllowed (DateFrom, _operations_schedule_item, out _open_on_date_from, _db_trx.SqlTransaction))
        {
          return false;
        }

        _open_on_current_date = _open_on_date_from;

        // Trace: start 22:00 allowed, operations stop at 23:00, now 23:30. The inner loop steps to
        // 23:00, sees the change, writes no record because the run was allowed, and starts a
        // not-allowed run at 23:00. The next pass reaches 23:30 = DateTo, and the final step opens
        // a record for 23:00–23:30.
        while (_current_date < DateTo)
        {
          do
          {
            // The do-while always advances at least one minute. It stops at the first minute whose
            // status differs from the run, or at DateTo.
            _current_date = _current_date.AddMinutes (1);

            // With ClosingTime 6, the schedule item is reloaded when the walk reaches 06:00 on any
            // day.
            if (_current_date.TimeOfDay == DateTime.MinValue.AddHours (_closing_time).TimeOfDay)
            {
              // Get schedule when Current Date change the day
              if (!OperationsSchedule.GetOperationsSchedule (_current_date, out _operations_schedule_item, _db_trx.SqlTransaction))
              {
                return false;
              }
            }

            // Check status
            if (!OperationsSchedule.OperationsAllowed (_current_date, _operations_schedule_item, out _open_on_current_date, _db_trx.SqlTransaction))
            {
              return false;
            }

          } while (_open_on_current_date == _open_on_date_from && _current_date < DateTo);

          // Reaching DateTo without a change leaves the open run for the final step below.
          if (_current_date < DateTo)
          {
            // Continue reporting...
            if (!_open_on_date_from)
            {
              // Close previous record
              if (!ProcessMissingRecord (_current_date_from, _current_date, false, out EventMask, out FirstEmailEventMask, _db_trx.SqlTransaction))
              {
                return false;
              }
            }

            // Update DateFrom and status.
            _open_on_date_from = _open_on_current_date;
            _current_date_from = _current_date;
          }
        }

        // Case close reporting last records.
        if (!_open_on_date_from)
        {
          // Reporting last closed interval (can be partial)
          if (!ProcessMissingRecord (_current_date_from, DateTo, true, out EventMask, out FirstEmailEventMask, _db_trx.SqlTransaction))
          {
            return false;
          }
        }

        // SendEmail opens its own DB_TRX, so alarms raised during the replay are not tied to this
        // commit.
        _db_trx.Commit();
      }

      // EventMask and FirstEmailEventMask come only from the last ProcessMissingRecord call, and
      // stay NONE if no not-allowed run was seen.
      OperationsAllowedStatus = _open_on_date_from ? OPERATIONS_ALLOWED_STATUS.ALLOWED : OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED;

      RecordDateFrom = _current_date_from;

      return true;
    }

    /// <summary>
    /// Check if must be created a new record or reads an exists.
    /// Check for events occurred between 2 dates.
    /// Reports email when is necessary.
    /// Update record.
    /// </summary>
    private static Boolean ProcessMissingRecord(DateTime            DateFrom, 
                                                DateTime            DateTo, 
                                                Boolean             IsOpenRecord,
                                                out EVENT_TYPE      EventMask, 
                                                out EVENT_TYPE      FirstEmailEventMask,
                                                SqlTransaction      Trx)
    {
      Boolean _send_email;
      Boolean _is_first_email;
      Boolean _update_sent;
      StringBuilder _sql_xml;
      Object _obj;

      // Both masks start at NONE, so a failing return leaves them empty.
      EventMask = EVENT_TYPE.NONE;
      FirstEmailEventMask = EVENT_TYPE.NONE;
      _send_email = false;
      _is_first_email = false;
      _update_sent = false;
      try
      {
        // Select if exists record for specific DateFrom (From-To is primary Key preventing duplicity)
        _sql_xml = new StringBuilder();
        // Reads the sent mask of an existing row, so a replay does not repeat types already
        // reported.
        _sql_xml.AppendLine(" SELECT   OAH_EVENT_TYPE_SENT    ");
        _sql_xml.AppendLine("   FROM   OPERATIONS_AFTER_HOURS ");
        _sql_xml.AppendLine("  WHERE   OAH_FROM = @pDateFrom  ");

        using (SqlCommand _cmd = new SqlCommand(_sql_xml.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _obj = _cmd.ExecuteScalar();


          // No row yet: insert one, and leave FirstEmailEventMask at NONE to show that nothing has
          // been sent.
          if (_obj == null || _obj == DBNull.Value)
          {
            // The cast through Int64 requires OAH_EVENT_TYPE_SENT to come back as a bigint value.
            if (!NewRecord(DateFrom, Trx))
            {
              return false;
            }
          }
          else
          {
            // Update FirstEmailEventMask with saved status.
            FirstEmailEventMask = (EVENT_TYPE) (Int64) _obj;
          }


          // A finished run gets its end time; an open run keeps OAH_TO unset.
          if (!IsOpenRecord)
          {
            if (!CloseRecord (DateFrom, DateTo, Trx))
            {
              return false;
            }
          }

          // Get events
          if (!CheckEvents (DateFrom, DateTo, EVENT_TYPE.NONE, out EventMask, Trx))
          {
            return false;
          }

          // Cases: open with nothing sent gives a first alarm with the full mask; closed gives a
          // second alarm with the unsent bits only; open with something already sent gives no
          // alarm but still updates the events. Example: sent LOGIN (1), found LOGIN|PLAY_SESSION
          // (5), closed, so the alarm carries 4.
          if (EventMask != FirstEmailEventMask)
          {
            _send_email = true;

            // A still-running interval that never got an e-mail gets a first alarm. A closed
            // interval only reports the event types not already sent. The sent mask is updated
            // only when an e-mail goes out.
            if (IsOpenRecord && FirstEmailEventMask == EVENT_TYPE.NONE)
            {
              _update_sent = true;
              _is_first_email = true;
              if (!SendEmail (EventMask, DateFrom, DateTo, true))
              {
                return false;
              }
            }
            if (!IsOpenRecord)
            {
              _update_sent = true;
              _is_first_email = true;
              // When the found types are all already sent, the difference is NONE and SendEmail
              // returns true without raising anything.
              if (!SendEmail (EventMask & ~FirstEmailEventMask, DateFrom, DateTo, false))
              {
                return false;
              }
            }
          }

          // Update
          if (!UpdateRecord (EventMask, DateFrom, DateTo, _send_email, _update_sent, _is_first_email, Trx))
          {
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

    /// <summary>
    /// Unlike UpdateStatus, this writes both columns with no change filter and requires exactly one
    /// updated row. It is used to set the status and timestamp after a replay, and again at each
    /// opening change.
    /// </summary>
    private static Boolean ForceUpdateStatus (OPERATIONS_ALLOWED_STATUS OperationsAllowed, DateTime LastUpdated)
    {
      StringBuilder _sb;
      Boolean _operations_allowed;

      switch (OperationsAllowed)
      {
        case OPERATIONS_ALLOWED_STATUS.ALLOWED:
          _operations_allowed = true;
          break;

        case OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED:
          _operations_allowed = false;
          break;

        // UNKNOWN and any other value cannot map to a bit, so the method returns false and the
        // worker stays UNKNOWN.
        default:
        case OPERATIONS_ALLOWED_STATUS.UNKNOWN:
          return false;

      }

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb = new StringBuilder();
          _sb.AppendLine(" UPDATE   OPERATIONS_SCHEDULE_STATUS             ");
          _sb.AppendLine("    SET   OSS_ALLOWED      = @pOperationsAllowed ");
          _sb.AppendLine("        , OSS_LAST_UPDATED = @pLastUpdated       ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
          {
            _cmd.Parameters.Add("@pOperationsAllowed", SqlDbType.Bit).Value = _operations_allowed;
            _cmd.Parameters.Add("@pLastUpdated", SqlDbType.DateTime).Value = LastUpdated;

            // Commit happens only when exactly one row was updated; any other count returns false
            // without committing.
            if (_db_trx.ExecuteNonQuery(_cmd) == 1)
            {
              _db_trx.Commit ();

              return true;
            }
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
    /// Deletes DATE_RANGE schedule entries that ended before the date of the opening computed from
    /// Now and ClosingTime. A missing ClosingTime (-1) returns false.
    /// </summary>
    private static Boolean CleanOperationsSchedule (DateTime Now)
    {
      StringBuilder _sql_xml;
      int _closing_time;
      DateTime _limit_date;

      _closing_time = GeneralParam.GetInt32("BralaviaGUI", "ClosingTime", -1);
      if(_closing_time == -1)
      {
        return false;
      }

      _limit_date = Misc.Opening(Now, _closing_time, 0);

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sql_xml = new StringBuilder();
          _sql_xml.AppendLine(" DELETE FROM   OPERATIONS_SCHEDULE          ");
          _sql_xml.AppendLine("       WHERE   OS_TYPE    = @pTypeDateRange ");
          _sql_xml.AppendLine("         AND   OS_DATE_TO < @pDateTo        ");

          using (SqlCommand _cmd = new SqlCommand(_sql_xml.ToString()))
          {
            _cmd.Parameters.Add("@pTypeDateRange", SqlDbType.Int).Value = OPERATIONS_SCHEDULE_TYPE.DATE_RANGE;
            // Only the date part is used, so the cut-off falls at midnight of that opening's day.
            _cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = _limit_date.Date;

            // The deleted-row count is ignored; deleting nothing still succeeds.
            _db_trx.ExecuteNonQuery(_cmd);
          }

          _db_trx.Commit();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #region Operations Schedule Extension

    /// <summary>
    /// Runs once per minute:
    ///  - On start (or after an error) recovers the intervals missed since the last update.
    ///  - Updates the allowed status, opening new records when operations stop being allowed
    ///    and closing them when they become allowed again.
    ///  - While operations are not allowed, checks events every EVENT_CHECK_WAIT_MINUTES,
    ///    raising alarms and e-mails when new activity is detected.
    /// </summary>
    private static void PeriodicJobThread ()
    {
      TimeSpan _sleep_time;

      OPERATIONS_ALLOWED_STATUS _operations_allowed_status;
      OPERATIONS_ALLOWED_STATUS _last_operations_allowed_status;
      EVENT_TYPE _event_mask;
      // _last_event_mask holds the types detected so far in the current record; _sent_event_mask
      // holds the types reported by its first alarm.
      EVENT_TYPE _last_event_mask;
      EVENT_TYPE _sent_event_mask;
      DateTime _current_date;
      DateTime _next_check;
      DateTime _date_from_check_events;
      // Holds the OAH_FROM key of the current or most recent after-hours record, and is the lower
      // limit for the check window.
      DateTime _last_record_updated;
      DateTime _last_opening = DateTime.MinValue;
      DateTime _curr_opening = DateTime.MinValue;

      DateTime _last_scheduled_check;

      _date_from_check_events = DateTime.MinValue;

      _next_check = DateTime.MinValue;

      _last_scheduled_check = DateTime.MinValue;

      _last_record_updated = DateTime.MinValue;

      _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
      _last_operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;

      _event_mask = EVENT_TYPE.NONE;
      _last_event_mask = EVENT_TYPE.NONE;
      _sent_event_mask = EVENT_TYPE.NONE;

      // Prepare queries
      BuildQueries ();

      while (true)
      {
        _current_date = WGDB.Now;

        #region Calculate Sleep-Delay

        // Ensure received sleep complete minute
        _sleep_time = TimeSpan.FromMilliseconds(60000 - (_current_date.Second * 1000) - _current_date.Millisecond);

        Thread.Sleep(_sleep_time);

        // The sleep is added to the time already read instead of reading the clock again, so a
        // late wake-up still handles the planned minute.
        _current_date = _current_date.Add(_sleep_time);

        #endregion

        // Truncate seconds/milliseconds since query uses HH:mm and do not care about seconds/milliseconds on both side.
        // If sql command does not use HH:mm we must care of seconds/milliseconds.
        _current_date = new DateTime(_current_date.Year, _current_date.Month, _current_date.Day, _current_date.Hour, _current_date.Minute, 0);

        Boolean _alarm_and_send_is_changed;
        Boolean _alarm_and_send_push;
        Boolean _update_send;
        Boolean _record_closed;

        _record_closed = false;

        if (_operations_allowed_status == OPERATIONS_ALLOWED_STATUS.UNKNOWN)
        {
          #region Missing intervals initialization

          // On failure the status is still UNKNOWN, so this step is retried on the next minute.
          if (!GetLastScheduleUpdate(out _last_scheduled_check))
          {
            Log.Message ("OperationsScheduleService: Exception in function GetLastScheduleUpdate");
            continue;
          }

          // Rebuilds records and state from the last status transition up to now.
          if (!ProcessMissingIntervals (_last_scheduled_check, _current_date, out _operations_allowed_status, out _last_event_mask, out _sent_event_mask, out _last_record_updated))
          {
            Log.Message ("OperationsScheduleService: Exception in function ProcessMissingIntervals");
            _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
            continue;
          }

          _last_operations_allowed_status = _operations_allowed_status;

          // _next_check is set only for a not-allowed status; when allowed, it is set when the
          // next transition happens.
          if (_operations_allowed_status == OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED)
          {
            // Update next events check date
            _next_check = _current_date.AddMinutes(EVENT_CHECK_WAIT_MINUTES);
          }

          // OSS_LAST_UPDATED becomes the start of the last run, so a restart before the next
          // transition replays from that point again.
          if (!ForceUpdateStatus(_operations_allowed_status, _last_record_updated))
          {
            Log.Message ("OperationsScheduleService: Exception in function ForceUpdateStatus");
            _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
            continue;
          }

          if (!CleanOperationsSchedule(_current_date))
          {
            Log.Message ("OperationsScheduleService: Exception in function CleanOperationsSchedule");
            _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
            continue;
          }

          // Sets the opening baseline so that the first normal minute does not count as an opening
          // change.
          _last_opening = Misc.Opening(_current_date);
          _curr_opening = _last_opening;

          #endregion
        }
        else
        {
          Boolean _updated_terminals_enabled;

          // Runs every minute: it persists the status and the terminal block flags before any
          // record handling.
          if (!UpdateStatus (_current_date, out _updated_terminals_enabled, out _operations_allowed_status))
          {
            Log.Message("OperationsScheduleService: Exception in function UpdateStatus");
            _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
            continue;
          }

          #region Operation Status has changed

          // Only a change of status opens or closes a record; otherwise this block is skipped.
          if (_operations_allowed_status != _last_operations_allowed_status)
          {
            // A continue inside a case leaves the using block without Commit and starts the next
            // minute in UNKNOWN.
            using (DB_TRX _db_trx = new DB_TRX ())
            {
              switch (_operations_allowed_status)
              {
                case OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED:
                  {
                    // Record status in new record
                    if (!NewRecord (_current_date, _db_trx.SqlTransaction))
                    {
                      Log.Message ("OperationsScheduleService: Exception in function NewRecord");
                      _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                      continue;
                    }

                    // Begin a new reporting
                    _last_record_updated = _current_date;

                    // Reset event status
                    _last_event_mask = EVENT_TYPE.NONE;
                    _sent_event_mask = EVENT_TYPE.NONE;

                    // Update next events check date
                    _next_check = _current_date.AddMinutes(EVENT_CHECK_WAIT_MINUTES);
                  }
                  break;

                // The record is closed in this same minute, and _record_closed forces one last
                // event check below even though the status is now ALLOWED.
                case OPERATIONS_ALLOWED_STATUS.ALLOWED:
                  {
                    _record_closed = true;

                    // Close current record setting end timestamp
                    if (!CloseRecord (_last_record_updated, _current_date, _db_trx.SqlTransaction))
                    {
                      Log.Message ("OperationsScheduleService: Exception in function CloseRecord");
                      _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                      continue;
                    }
                  }
                  break;
              }

              _db_trx.Commit ();
            }

            // Update last status
            _last_operations_allowed_status = _operations_allowed_status;
          }
          #endregion

          // Runs once per change in the value from Misc.Opening. When allowed, OSS_LAST_UPDATED
          // moves to the current minute, so a later replay starts from here; old date-range
          // schedule entries are then purged.
          _curr_opening = Misc.Opening(_current_date);
          if (_curr_opening != _last_opening)
          {
            _last_opening = _curr_opening;

            if (_operations_allowed_status == OPERATIONS_ALLOWED_STATUS.ALLOWED)
            {
              if (!ForceUpdateStatus(OPERATIONS_ALLOWED_STATUS.ALLOWED, _current_date))
              {
                Log.Message("OperationsScheduleService: Exception in function ForceUpdateStatus");
                _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                continue;
              }
            }

            if (!CleanOperationsSchedule(_current_date))
            {
              Log.Message("OperationsScheduleService: Exception in function CleanOperationsSchedule");
              _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
              continue;
            }
          }

          // Update start date for CheckEvents
          if (_current_date.AddMinutes(EVENT_CHECK_BACKWARDS_MINUTES * -1) < _last_record_updated)
          {
            _date_from_check_events = _last_record_updated;
          }
          else
          {
            _date_from_check_events = _current_date.AddMinutes(EVENT_CHECK_BACKWARDS_MINUTES * -1);
          }

          // Outside opening hours, or the record has just been closed
          if (_operations_allowed_status == OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED || _record_closed)
          {
            // Checks run every EVENT_CHECK_WAIT_MINUTES while not allowed, and once more right
            // away when the record closes.
            if (_current_date >= _next_check || _record_closed)
            {
              // Check in table events.
              using (DB_TRX _db_trx = new DB_TRX ())
              {
                // Seeding with _last_event_mask skips types already found, so the mask builds up
                // over the whole record even though each window is short.
                if (!CheckEvents (_date_from_check_events, _current_date, _last_event_mask, out _event_mask, _db_trx.SqlTransaction))
                {
                  Log.Message ("OperationsScheduleService: Exception in function CheckEvents");
                  _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                  continue;
                }
                // NO commit is required, only reading
              }

              #region Detect new events and track records

              // Init for current loop
              _alarm_and_send_is_changed = false;
              _alarm_and_send_push = false;
              _update_send = false;

              // Reporting
              if (_event_mask != _last_event_mask)
              {
                _alarm_and_send_is_changed = true;
                // A first alarm goes out only on the change from no events to some events while
                // the record is still open. Types found later during the same record update the
                // row but raise no alarm.
                if (_last_event_mask == EVENT_TYPE.NONE)
                {
                  if (!_record_closed)
                  {
                    if (!SendEmail (_event_mask, _date_from_check_events, _current_date, true))
                    {
                      Log.Message ("OperationsScheduleService: Exception in function SendEmail");
                      _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                      continue;
                    }

                    _sent_event_mask = _event_mask;
                    _update_send = true;
                  }

                  // The first-event time is recorded even when the record has just closed and no
                  // first alarm was sent.
                  _alarm_and_send_push = true;
                }
              }

              // Report the closed record when events differ from the sent ones
              if (_record_closed && _event_mask != _sent_event_mask)
              {
                if (!SendEmail (_event_mask, _last_record_updated, _current_date, false))
                {
                  Log.Message ("OperationsScheduleService: Exception in function SendEmail");
                  _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                  continue;
                }

                _alarm_and_send_is_changed = true;
                _update_send = true;
              }

              using (DB_TRX _db_trx = new DB_TRX ())
              {
                // Runs after every check. When nothing changed, UpdateEvents is false and only
                // OAH_LAST_CHECKED moves.
                if (!UpdateRecord (_event_mask, _last_record_updated, _current_date, _alarm_and_send_is_changed, _update_send, _alarm_and_send_push, _db_trx.SqlTransaction))
                {
                  Log.Message ("OperationsScheduleService: Exception in function UpdateRecord");
                  _operations_allowed_status = OPERATIONS_ALLOWED_STATUS.UNKNOWN;
                  continue;
                }
                _db_trx.Commit ();
              }

              _last_event_mask = _event_mask;

              // Advances from the previous due time, not from now, so a check due at 23:05 and run
              // at 23:05 is next due at 23:10.
              _next_check = _next_check.AddMinutes(EVENT_CHECK_WAIT_MINUTES);

              #endregion
            }
          } // if (_operations_allowed_status == OPERATIONS_ALLOWED_STATUS.NOT_ALLOWED)

        } // if (_operations_allowed_status != OPERATIONS_ALLOWED_STATUS.UNKNOWN)

      } // while (true)

    }

    #endregion Operations Schedule Extension

    #endregion // Private Methods

  }
}
