/*
 * Runs the background email service: Start and StartEmailValidation each launch an endless worker
 * thread that polls the database, loads SMTP settings from GeneralParam into its own copy of
 * TYPE_MAILING_PARAMETERS, and does work only when this machine's name is in the configured
 * authorized server list. On each pass the main thread turns due MAILING_PROGRAMMING schedules
 * into PENDING rows of MAILING_INSTANCES, hands PENDING rows to MailingInstance, and then emails
 * READY rows. The validation thread does the last two steps only, for rows whose MI_TYPE is 17.
 * Status changes made here go through DB_UpdateInstance, which changes a row only while it still
 * has the expected old status, so a READY row ends SENT, ERROR_CONVERSION or ERROR_SENDING, and
 * failed sends go back to READY for a day. SendEmail builds each message by programming type,
 * turning XML bodies into Excel or compressed attachments in the working directory and deleting
 * them afterwards.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Helpers;
using System.Xml;
using WELVOLIA.Common.ExtentionMethods;

namespace WELVOLIA.Common
{
  public static class Mailing
  {
    public const Int32 SQL_COMMAND_TIMEOUT = 60;

    /// <summary>
    /// Pause between passes of the email-validation loop, which has no hour-based timing.
    /// </summary>
    private const Int32 WAIT_EMAIL_VALIDATION = 15000; // 15 seconds
    /// <summary>
    /// BralaviaMailing waits WAIT_SHORT from minute 55 through minute 10 of each hour and WAIT_LONG
    /// for the rest of the hour.
    /// </summary>
    private const Int32 WAIT_SHORT = 60000; // 1 minuto
    private const Int32 WAIT_LONG = 300000; // 5 minutos
    /// <summary>
    /// Extra pause when this machine is not in the authorized list, added on top of the loop's
    /// normal wait before the list is checked again.
    /// </summary>
    private const Int32 WAIT_FOR_AUTHORIZED_SERVER = 300000; // 5 minutos

    /// <summary>
    /// HaveToProcess moves the current time back by this many seconds, so a scheduled slot only
    /// becomes due five minutes after its own time.
    /// </summary>
    private const Int32 DELAY_DAILY_STATISTICS_SECS = 300; // Compatible with 5 min when use mailing

    /// <summary>
    /// Used by CalculateSchedTime to carry a window end or the current time past midnight and to
    /// bring the result back into a single day.
    /// </summary>
    private const Int32 SECONDS_IN_ONE_DAY = 86400;

    internal const Int32 WELVOLIA_STATISTICS_DAYS_FROM = 7;

    /// <summary>
    /// Name of the main thread and the GeneralParam group for its settings; the Enabled and
    /// SMTP.Enabled flags are always read from this group, even when the validation thread loads
    /// its parameters.
    /// </summary>
    internal const String K_BRALAVIA_MAILING_GROUP = "Mailing";
    /// <summary>
    /// Name of the validation thread and the GeneralParam group that holds its own authorized
    /// server list, SMTP connection and credentials.
    /// </summary>
    internal const String K_EMAIL_VALIDATION_GROUP = "EmailValidation";

    /// <summary>
    /// DB_UpdateInstance puts a failed send back to READY while the scheduled date is within this
    /// many minutes of the server time, and leaves it as ERROR_SENDING after that.
    /// </summary>
    private const Int32 MINUTES_FOR_RETRY_EMAIL = 1440;   // 24h = 24h * 60min = 1,440 minutes.

    /// <summary>
    /// Holds the thread most recently started by Start or StartEmailValidation.
    /// </summary>
    private static Thread m_thread;
    /// <summary>
    /// ThreadStatic gives each worker thread its own copy, so the two loops can hold different
    /// groups at once; NotifyJobInstanceProcessed reads this field, so it only sees loaded settings
    /// on a thread that has called ReadParameters.
    /// </summary>
    [ThreadStatic]
    private static TYPE_MAILING_PARAMETERS m_mailing_parameters;

    /// <summary>
    /// Each call creates a new thread running the endless main loop, names it after the Mailing
    /// group and stores it in m_thread.
    /// </summary>
    public static void Start()
    {
      m_thread = new Thread(MailingThread);
      m_thread.Name = K_BRALAVIA_MAILING_GROUP;
      m_thread.Start();
    } // Start

    /// <summary>
    /// Each call creates a new thread running the endless validation loop, names it after the
    /// EmailValidation group and stores it in m_thread.
    /// </summary>
    public static void StartEmailValidation()
    {
      m_thread = new Thread(EmailValidationThread);
      m_thread.Name = K_EMAIL_VALIDATION_GROUP;
      m_thread.Start();
    } // StartEmailValidation

    /// <summary>
    /// Fills Parameters with the defaults from InitializeParameters, then replaces them with the
    /// values read for MailingGroup. If reading throws, the assignment never happens: the exception
    /// is logged, false is returned and Parameters keeps the defaults, with mailing and SMTP
    /// disabled and port 25.
    /// </summary>
    public static Boolean ReadParameters(string MailingGroup, out TYPE_MAILING_PARAMETERS Parameters)
    {
      Parameters = new TYPE_MAILING_PARAMETERS();

      InitializeParameters(ref Parameters);

      try
      {
        Parameters = GetMailingParameters(MailingGroup);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    } // ReadParameters

    private static void InitializeParameters(ref TYPE_MAILING_PARAMETERS MailingParams)
    {
      MailingParams.authorized_server_list = "";
      MailingParams.enabled = false;
      MailingParams.smtp_enabled = false;
      MailingParams.smtp_server = "";
      MailingParams.smtp_port = 25; // default
      MailingParams.smtp_secured = false;
      MailingParams.smtp_username = "";
      MailingParams.smtp_password = "";
      MailingParams.smtp_domain = "";
      MailingParams.smtp_email_from = "";
    }

    /// <summary>
    /// Reads every field of the settings struct from GeneralParam. The local is never initialized,
    /// so C# requires each field to be assigned before the return, and a field added to
    /// TYPE_MAILING_PARAMETERS has to be read here as well.
    /// </summary>
    private static TYPE_MAILING_PARAMETERS GetMailingParameters(String MailingConfigGroup)
    {
      TYPE_MAILING_PARAMETERS _mailing_params;

      // Both switches come from the main group whatever MailingConfigGroup is, so turning SMTP off
      // there also stops the validation thread from sending.
      _mailing_params.enabled = GeneralParam.GetBoolean(K_BRALAVIA_MAILING_GROUP, "Enabled", false);
      _mailing_params.smtp_enabled = GeneralParam.GetBoolean(K_BRALAVIA_MAILING_GROUP, "SMTP.Enabled", false);

      // AuthorizedServerList
      _mailing_params.authorized_server_list = GeneralParam.Value(MailingConfigGroup, "AuthorizedServerList");

      // SMTPConnection: ServerAddress | ServerPort | Secured
      _mailing_params.smtp_server = GeneralParam.GetString(MailingConfigGroup, "SMTP.Connection.ServerAddress", String.Empty);
      _mailing_params.smtp_port = GeneralParam.GetInt32(MailingConfigGroup, "SMTP.Connection.ServerPort", 25);
      _mailing_params.smtp_secured = GeneralParam.GetBoolean(MailingConfigGroup, "SMTP.Connection.Secured", false);

      // SMTPCredentials: Username | Password | Domain
      _mailing_params.smtp_username = GeneralParam.GetString(MailingConfigGroup, "SMTP.Credentials.UserName", String.Empty);
      _mailing_params.smtp_domain = GeneralParam.Value(MailingConfigGroup, "SMTP.Credentials.Domain");     // None

      _mailing_params.smtp_email_from = GeneralParam.Value(MailingConfigGroup, "SMTP.Credentials.EMailAddress");     // None

      // The stored setting goes through Misc.HexToString before use, so it must hold the form that
      // helper expects, not the plain password.
      _mailing_params.smtp_password = Misc.HexToString(GeneralParam.GetString(MailingConfigGroup, "SMTP.Credentials.Password", String.Empty));

      return _mailing_params;
    } // GetMailingParameters

    /// <summary>
    /// Sends a fixed plain-text message with the given settings. Instance id 0 skips ReadInstance
    /// in SendEmail, so the message takes the CASH_INFORMATION branch, and IsBodyHtml false keeps
    /// it plain text; SMTP or address errors reach the caller as exceptions.
    /// </summary>
    public static void SendTestEmail(TYPE_MAILING_PARAMETERS MailingParams, String AddressList)
    {
      String _subject;
      String _body;

      _subject = "Test Email (Don't reply)";
      _body = "Sent only for testing purposes.";

      SendEmail(MailingParams, 0, AddressList, _subject, _body, false);
    } // SendTestEmail

    /// <summary>
    /// Re-enters BralaviaMailing if it ever returns; BralaviaMailing itself loops forever.
    /// </summary>
    private static void MailingThread()
    {
      while (true)
      {
        BralaviaMailing();
      } // Thread
    } // MailingThread

    /// <summary>
    /// Re-enters AccountEmailValidation if it ever returns; that method loops forever as well.
    /// </summary>
    private static void EmailValidationThread()
    {
      while (true)
      {
        AccountEmailValidation();
      } // Thread
    } // EmailValidationThread

    /// <summary>
    /// Each pass waits first, then reloads settings, checks the authorized list, and runs schedule
    /// creation, processing and sending in that order.
    /// </summary>
    private static void BralaviaMailing()
    {
      DateTime _now;

      _now = WGDB.Now;
      while (true)
      {
        _now = WGDB.Now;

        // At 10:57 or 11:08 the wait is one minute; at 10:30 it is five minutes, so the loop polls
        // more often around the top of the hour.
        if (_now.Minute >= 55 || _now.Minute <= 10)
        {
          // Next processing time is near. 
          Thread.Sleep(WAIT_SHORT);
        }
        else
        {
          Thread.Sleep(WAIT_LONG);
        }

        // Settings are reread on every pass, so GeneralParam changes take effect without a
        // restart; a failed read only skips this pass.
        if (!ReadParameters(K_BRALAVIA_MAILING_GROUP, out m_mailing_parameters))
        {
          Log.Error("Can't read Mailing Parameters!");

          continue;
        }

        // A machine whose name is not in the list does no work and waits an extra five minutes
        // before it checks again.
        if (!CheckAuthorizedServer(m_mailing_parameters.authorized_server_list))
        {
          Thread.Sleep(WAIT_FOR_AUTHORIZED_SERVER);

          continue;
        }

        try
        {
          // Instances are created before processing, so slots that became due in this pass are
          // already PENDING when ProcessJobInstances runs.
          if (m_mailing_parameters.enabled)
          {
            CreateJobInstances();
          }

          // PENDING rows are processed even when Enabled is false; that flag only stops new rows
          // from being scheduled.
          ProcessJobInstances(false);

          // With SMTP disabled, READY rows stay READY until a later pass runs with it enabled.
          if (m_mailing_parameters.smtp_enabled)
          {
            NotifyJobInstancesProcessed(false);
          }
        }
        catch (Exception _ex)
        {
          // Any exception ends only this pass; the loop goes on with the next wait.
          Log.Exception(_ex);
        }
      }
    } // BralaviaMailing

    /// <summary>
    /// Works like BralaviaMailing for the EmailValidation group: it polls every 15 seconds, never
    /// creates instances from schedules, and handles only rows whose MI_TYPE is 17.
    /// </summary>
    private static void AccountEmailValidation()
    {
      while (true)
      {
        // Simulate continues execution
        Thread.Sleep(WAIT_EMAIL_VALIDATION);

        // Get the values of the parameters from the BD
        if (!ReadParameters(K_EMAIL_VALIDATION_GROUP, out m_mailing_parameters))
        {
          Log.Error("Can't read Email Validation Mailing Parameters!");

          continue;
        }

        if (!CheckAuthorizedServer(m_mailing_parameters.authorized_server_list))
        {
          Thread.Sleep(WAIT_FOR_AUTHORIZED_SERVER);

          continue;
        }

        try
        {
          // Process the emails pending of send
          ProcessJobInstances(true);

          // Comprobate if the service of the mail is activated to send the email's 
          if (m_mailing_parameters.smtp_enabled)
          {
            NotifyJobInstancesProcessed(true);
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
    } // AccountEmailValidation

    /// <summary>
    /// Compares each comma-separated entry, trimmed and upper-cased, with this machine's name, so
    /// 'srv1, Srv2' matches a machine named SRV2. An empty list gives false; a null list makes
    /// Split throw, which is swallowed and also gives false.
    /// </summary>
    private static Boolean CheckAuthorizedServer(String AuthorizedServerList)
    {
      String[] _separator;

      try
      {
        String _machine_name = Environment.MachineName.Trim().ToUpper();

        _separator = new String[] { "," };

        foreach (String _server_name in AuthorizedServerList.Split(_separator, StringSplitOptions.RemoveEmptyEntries))
        {
          if (_server_name.Trim().ToUpper() == _machine_name)
          {
            return true;
          }
        }
      }
      catch { }

      return false;
    } // CheckAuthorizedServer

    /// <summary>
    /// Scans the enabled programmings and inserts one PENDING instance for each schedule slot that
    /// is due and has no instance created since. GETDATE from the server is used as the current
    /// time, so the slots follow database time, not this machine's clock.
    /// </summary>
    private static void CreateJobInstances()
    {
      DataTable _instances;
      SqlCommand _sql_cmd;
      SqlTransaction _db_trx;

      Int64 _prog_id;
      String _prog_name;
      String _mi_address_list;
      String _mi_subject;
      MAILING_PROGRAMMING_TYPE _mi_type;
      Int32 _weekday;
      Int32 _time_from;
      Int32 _time_to;
      Int32 _time_step;
      DateTime _now;
      DateTime _last_process_ok;
      TimeSpan _span;
      DateTime _date_sched;
      Boolean _already_processed;

      Int32 _new_time_sched;

      using (SqlConnection _sql_conn = WGDB.Connection())
      {
        try
        {
          StringBuilder _new_instances_sb;
          _new_instances_sb = new StringBuilder();
          _new_instances_sb.AppendLine("SELECT   MP_PROG_ID ");
          _new_instances_sb.AppendLine("       , MP_NAME ");
          _new_instances_sb.AppendLine("       , MP_TYPE ");
          _new_instances_sb.AppendLine("       , MP_ADDRESS_LIST ");
          _new_instances_sb.AppendLine("       , MP_SUBJECT ");
          _new_instances_sb.AppendLine("       , MP_SCHEDULE_WEEKDAY ");
          _new_instances_sb.AppendLine("       , MP_SCHEDULE_TIME_FROM ");
          _new_instances_sb.AppendLine("       , MP_SCHEDULE_TIME_TO ");
          _new_instances_sb.AppendLine("       , MP_SCHEDULE_TIME_STEP ");
          _new_instances_sb.AppendLine("       , GETDATE () AS MP_NOW ");
          // MI_DATETIME is set to GETDATE when a row is inserted, so this is when the latest
          // instance was created, not its scheduled time; a programming with no instances counts
          // as last processed one day ago.
          _new_instances_sb.AppendLine("       , (SELECT   ISNULL(MAX(MI_DATETIME), GETDATE() - 1) ");
          _new_instances_sb.AppendLine("            FROM   MAILING_INSTANCES ");
          _new_instances_sb.AppendLine("           WHERE   MI_PROG_ID = MP_PROG_ID ");
          _new_instances_sb.AppendLine("         ) AS MP_LAST_PROCESS_OK ");
          _new_instances_sb.AppendLine("  FROM   MAILING_PROGRAMMING ");
          _new_instances_sb.AppendLine(" WHERE   MP_ENABLED = 1 ");
          _new_instances_sb.AppendLine("ORDER BY MP_PROG_ID ");

          _sql_cmd = new SqlCommand(_new_instances_sb.ToString(), _sql_conn);
          _instances = new DataTable("PROGRAMMING");
          SqlDataAdapter _sql_da = new SqlDataAdapter();
          _sql_da.SelectCommand = _sql_cmd;
          _sql_da.Fill(_instances);
          _sql_cmd.Dispose();
          _sql_da.Dispose();

          foreach (DataRow _inst_row in _instances.Rows)
          {
            _db_trx = null;

            try
            {
              // MP_TYPE is unboxed straight to the enum, so the column must hold the enum's
              // underlying integer type.
              _mi_type = (MAILING_PROGRAMMING_TYPE)_inst_row["MP_TYPE"];

              // WXP_MACHINE_METERS and MAILING_VALIDATION programmings are never scheduled here,
              // and SCORE_REPORT is skipped unless gaming-table win/loss and player tracking are
              // both enabled; continue inside the switch moves on to the next row.
              switch (_mi_type)
              {
                case MAILING_PROGRAMMING_TYPE.WXP_MACHINE_METERS:
                  continue;

                case MAILING_PROGRAMMING_TYPE.SCORE_REPORT:
                  if (!GamingTableBusinessLogic.IsEnabledGTWinLoss() || !GamingTableBusinessLogic.IsEnabledGTPlayerTracking()) { continue; }
                  break;
                case MAILING_PROGRAMMING_TYPE.MAILING_VALIDATION:
                  continue;

                default:
                  break;
              }

              // These are direct casts, so a NULL in any of these columns throws, which logs and
              // ends the whole scan.
              _prog_id = (Int64)_inst_row["MP_PROG_ID"];
              _prog_name = (String)_inst_row["MP_NAME"];
              _mi_address_list = (String)_inst_row["MP_ADDRESS_LIST"];
              _mi_subject = (String)_inst_row["MP_SUBJECT"];
              _weekday = (Int32)_inst_row["MP_SCHEDULE_WEEKDAY"];
              _time_from = (Int32)_inst_row["MP_SCHEDULE_TIME_FROM"];
              _time_to = (Int32)_inst_row["MP_SCHEDULE_TIME_TO"];
              _time_step = (Int32)_inst_row["MP_SCHEDULE_TIME_STEP"];
              _now = (DateTime)_inst_row["MP_NOW"];
              _last_process_ok = (DateTime)_inst_row["MP_LAST_PROCESS_OK"];

              // Seconds are dropped, so the time of day passed on is a whole minute: 10:37:42
              // becomes 38220 seconds.
              _now = new DateTime(_now.Year, _now.Month, _now.Day, _now.Hour, _now.Minute, 0);
              _span = _now.Subtract(_now.Date);
              // Calculate next process time in seconds.
              _new_time_sched = CalculateSchedTime((Int32)_span.TotalSeconds,
                                                   _time_from,
                                                   _time_to,
                                                   _time_step);
              // A negative result means no slot was found; the programming is logged and skipped
              // for this pass.
              if (_new_time_sched < 0)
              {
                Log.Error("WCP_Mailing: Error calculating Sched Time. ProgId: " + _prog_id
                            + ", Name: " + _prog_name + ".");

                continue;
              }
              // Schedule Date
              _date_sched = new DateTime(_now.Year, _now.Month, _now.Day);
              // The slot is placed on today's date: slot 36000 gives a scheduled time of today at
              // 10:00.
              _date_sched = _date_sched.AddSeconds(_new_time_sched);

              // Have to create new instance?
              if (HaveToProcess(_mi_type, _now, _date_sched, _last_process_ok, _weekday, _time_from, _time_to))
              {
                // Each insert has its own transaction and is committed at once, so earlier
                // instances stay even if a later programming fails. DB_InsertInstance reports a
                // duplicate key as success, so a slot inserted before is committed without error.
                _db_trx = _sql_conn.BeginTransaction();
                DB_InsertInstance(_prog_id,
                                  _date_sched,
                                  _prog_name,
                                  _mi_type,
                                  _mi_address_list,
                                  _mi_subject,
                                  out _already_processed,
                                  _db_trx);
                _db_trx.Commit();
              }
            }
            catch (Exception ex)
            {
              // The first failure logs and ends the whole scan; programmings after it wait for the
              // next pass.
              Log.Exception(ex);

              return;
            }
          } // foreach DataRow ...

          return;
        }

        finally
        {
          if (_sql_conn != null)
          {
            _sql_conn.Dispose();
          }
        }
      }
    } // CreateJobInstances

    /// <summary>
    /// Loads PENDING rows on this thread's side of the MI_TYPE split and lets
    /// MailingInstance.Create and Process handle each one; a null from Create skips the row. The
    /// first exception logs and stops the pass, and later rows are left for the next one.
    /// </summary>
    private static void ProcessJobInstances(Boolean IsEmailValidation)
    {
      DataTable _instances;
      if (!GetInstances(MAILING_INSTANCES_STATUS.PENDING, IsEmailValidation, out _instances))
      {
        return;
      }

      MailingInstance _mailing_inst = null;

      foreach (DataRow _inst in _instances.Rows)
      {
        try
        {
          _mailing_inst = MailingInstance.Create((Int64)_inst["MI_MAILING_INSTANCE_ID"]);
          if (_mailing_inst != null)
          {
            _mailing_inst.Process();
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);

          return;
        }
      } // foreach DataRow
    } // ProcessJobInstances

    /// <summary>
    /// Sends every READY row on this thread's side of the split. Address list, subject and message
    /// are cast straight to String, so a NULL column throws, which logs and ends the pass.
    /// </summary>
    private static void NotifyJobInstancesProcessed(Boolean IsEmailValidation)
    {
      DataTable _instances;
      if (!GetInstances(MAILING_INSTANCES_STATUS.READY, IsEmailValidation, out _instances))
      {
        return;
      }

      Int64 _mailing_instance_id;
      String _mi_address_list;
      String _mi_subject;
      String _mi_message;

      foreach (DataRow _inst in _instances.Rows)
      {
        try
        {
          _mailing_instance_id = (Int64)_inst["MI_MAILING_INSTANCE_ID"];
          _mi_address_list = (String)_inst["MI_ADDRESS_LIST"];
          _mi_subject = (String)_inst["MI_SUBJECT"];
          _mi_message = (String)_inst["MI_MESSAGE"];

          NotifyJobInstanceProcessed(_mailing_instance_id, _mi_address_list, _mi_subject, _mi_message);
        }
        catch (Exception ex)
        {
          Log.Exception(ex);

          return;
        }
      } // foreach DataRow
    } // NotifyJobInstancesProcessed

    /// <summary>
    /// Returns, in seconds after midnight, the start of the slot that TimeNow falls in, or the last
    /// slot when TimeNow is past the window; step 0 means one daily run at TimeFrom. Example: From
    /// 28800 (08:00), To 64800 (18:00), Step 3600, Now 37800 (10:30): the loop passes 08:00 and
    /// 09:00 and returns 36000 (10:00). With Now 72000 (20:00) it returns 64800, the last slot.
    /// </summary>
    private static Int32 CalculateSchedTime(Int32 TimeNow, Int32 TimeFrom, Int32 TimeTo, Int32 TimeStep)
    {
      if (TimeStep == 0)
      {
        return TimeFrom;
      }

      // A window that ends at or before its start crosses midnight, so its end moves into the next
      // day: From 79200 (22:00) and To 7200 (02:00) give To 93600.
      if (TimeFrom >= TimeTo)
      {
        TimeTo += SECONDS_IN_ONE_DAY;
      }

      // A time before the window start is taken as the next day's: 01:30 becomes 91800, and with
      // the window above the loop returns 90000 % 86400 = 3600 (01:00).
      if (TimeFrom > TimeNow)
      {
        TimeNow += SECONDS_IN_ONE_DAY;
      }

      for (Int32 _i = TimeFrom; _i <= TimeTo; _i += TimeStep)
      {
        Int32 _j = _i + TimeStep;
        // Both ends are inclusive, so a time exactly on a boundary gives the earlier slot: at
        // 11:00 with hourly slots the result is 10:00, and from 11:01 it is 11:00.
        if (_i <= TimeNow && TimeNow <= _j)
        {
          return (_i % SECONDS_IN_ONE_DAY);
        }

        // When the next slot would pass the window end, this is the last slot, and it is returned
        // even if TimeNow lies beyond it.
        if (_j > TimeTo)
        {
          return (_i % SECONDS_IN_ONE_DAY);
        }
      }

      // With a positive step this is reached only if the loop never runs, that is, when TimeFrom
      // is still above TimeTo after the midnight adjustment.
      return -1;
    } // CalculateSchedTime

    /// <summary>
    /// A slot needs a new instance when the Misc.Opening day of the shifted time is flagged in the
    /// Weekday bitmask, the slot is later than the latest instance's creation, and it is no later
    /// than five minutes ago.
    /// </summary>
    private static Boolean HaveToProcess(MAILING_PROGRAMMING_TYPE ProgType, DateTime DateNow,
                                         DateTime DateSched, DateTime DateLastProcessOk,
                                         Int32 Weekday, Int32 TimeFrom, Int32 TimeTo)
    {
      Int32 _date_orig;
      Int32 _weekday_flag;

      DateNow = DateNow.AddSeconds(-DELAY_DAILY_STATISTICS_SECS);

      _date_orig = (Int32)(DateNow.Subtract(DateNow.Date)).TotalSeconds;
      // Bit n stands for DayOfWeek n, with Sunday 0: a Monday gives 2, so a mask of 62 (Monday to
      // Friday) passes and 65 (Saturday and Sunday) does not.
      _weekday_flag = 1 << ((Int32)Misc.Opening(DateNow).DayOfWeek);

      // Check weekday
      if ((Weekday & _weekday_flag) != _weekday_flag)
      {
        return false;
      }

      // Example: at 10:07 the shifted time is 10:02, so a 10:00 slot whose latest instance was
      // created at 09:06 is due. At 10:04 (shifted to 09:59) it is not due yet, and once an
      // instance is created at 10:07 the slot is no longer later than the last creation.
      return (DateLastProcessOk < DateSched && DateSched <= DateNow);
    } // HaveToProcess

    /// <summary>
    /// Loads instances with the given status into Instances, ordered by programming, scheduled date
    /// and data. Any error is logged and gives false, and callers then skip the pass.
    /// </summary>
    private static Boolean GetInstances(MAILING_INSTANCES_STATUS Status, Boolean IsEmailValidation, out DataTable Instances)
    {
      Instances = null;
      String _replace_condition;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        try
        {
          Instances = new DataTable("INSTANCES");

          // Splits rows between the two threads by MI_TYPE: the validation thread gets only type
          // 17 and the main thread every other type, so a row is never handled by both.
          _replace_condition = String.Format(" AND MI_TYPE {0} 17", IsEmailValidation ? "=" : "!=");

          StringBuilder _instances;
          _instances = new StringBuilder();
          _instances.AppendLine("SELECT   MI_MAILING_INSTANCE_ID ");
          _instances.AppendLine("       , MI_PROG_ID ");
          _instances.AppendLine("       , MI_PROG_DATE ");
          _instances.AppendLine("       , MI_PROG_DATA ");
          _instances.AppendLine("       , MI_TYPE ");
          _instances.AppendLine("       , MI_ADDRESS_LIST ");
          _instances.AppendLine("       , MI_SUBJECT ");
          _instances.AppendLine("       , MI_MESSAGE ");
          _instances.AppendLine("  FROM   MAILING_INSTANCES ");
          _instances.AppendLine(" WHERE   MI_STATUS = @pStatus ");

          _instances.AppendLine(_replace_condition);

          _instances.AppendLine("ORDER BY MI_PROG_ID ");
          _instances.AppendLine("       , MI_PROG_DATE ");
          _instances.AppendLine("       , MI_PROG_DATA ");

          using (SqlCommand _cmd = new SqlCommand(_instances.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;

            using (SqlDataAdapter _da = new SqlDataAdapter())
            {
              _da.SelectCommand = _cmd;
              _da.Fill(Instances);
            }
          }

          return true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return false;
    } // GetInstances

    //------------------------------------------------------------------------------
    // PURPOSE: Send email and updates the status in DataBase
    //
    //  PARAMS:
    //      - INPUT: Mailing_InstanceId, 
    //               AddressList, 
    //               Subject, 
    //               Body, 
    //
    private static void NotifyJobInstanceProcessed(Int64 MailingInstanceId, String AddressList, String Subject, String Body)
    {
      // Sends one READY instance inside a single DB_TRX and records the outcome; the transaction
      // is committed only when the final status update changes exactly one row.
      MAILING_INSTANCES_STATUS _old_status;
      MAILING_INSTANCES_STATUS _new_status;
      String _ex_msg;

      _old_status = MAILING_INSTANCES_STATUS.READY;
      _new_status = MAILING_INSTANCES_STATUS.SENT;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        try
        {
          // Change status first (SENDING), if next status is ERROR_SENDING and uses BD Retry
          if (!DB_UpdateInstance(MailingInstanceId, _old_status, _new_status, "", "", _db_trx.SqlTransaction))
          {
            // No row moved from READY to SENT, so the instance was already taken or changed
            // elsewhere; it is left alone and nothing is committed.
            return;
          }

          // From here the row is SENT inside the open transaction, so the final update starts from
          // SENT. A false result from SendEmail leaves ERROR_CONVERSION, and a successful send
          // writes SENT over itself.
          _old_status = MAILING_INSTANCES_STATUS.SENT;
          _new_status = MAILING_INSTANCES_STATUS.ERROR_CONVERSION;

          // Perform the WebAccess only if the previous update was correct
          if (SendEmail(m_mailing_parameters, MailingInstanceId, AddressList, Subject, Body, true))
          {
            _new_status = MAILING_INSTANCES_STATUS.SENT;
          }
        }
        catch (Exception ex)
        {
          // An exception such as an SMTP failure becomes ERROR_SENDING. The message and each inner
          // exception message are logged on indented lines, with the SMTP server, port, SSL flag,
          // user, domain and address list, but not the password.
          _ex_msg = "                                    " + ex.Message;
          _new_status = MAILING_INSTANCES_STATUS.ERROR_SENDING;
          while (ex.InnerException != null)
          {
            ex = ex.InnerException;
            _ex_msg += "\r\n                                    " + ex.Message;
          }
          Log.Error("   Mailing. Exception:\r\n" + _ex_msg
                  + "\r\n                                 SendEmail: SMTP: " + m_mailing_parameters.smtp_server + ":" + m_mailing_parameters.smtp_port
                  + ", SSL: " + m_mailing_parameters.smtp_secured.ToString() + ",\r\n"
                  + "                                 User: " + m_mailing_parameters.smtp_username + ", Domain: " + m_mailing_parameters.smtp_domain
                  + ", AddressList " + AddressList + ".");
        }

        // For ERROR_SENDING, DB_UpdateInstance turns the row back to READY while it is within
        // MINUTES_FOR_RETRY_EMAIL of its scheduled date, so a later pass retries it. If this
        // update changes no row, the earlier move to SENT is not committed either.
        if (DB_UpdateInstance(MailingInstanceId, _old_status, _new_status, "", "", _db_trx.SqlTransaction))
        {
          _db_trx.Commit();
        }
      }
    } // NotifyJobInstanceProcessed

    //------------------------------------------------------------------------------
    // PURPOSE: Send email 
    //
    //  PARAMS:
    //      - INPUT: Mailing_InstanceId, 
    //               AddressList, 
    //               Subject, 
    //               Body, 
    //
    // RETURNS:
    //      - true:  Email sent
    //      - false: Error building or sending the email.
    //
    private static Boolean SendEmail(TYPE_MAILING_PARAMETERS MailingParams, Int64 MailingInstanceId, String AddressList,
                                     String Subject, String Body, Boolean IsBodyHtml)
    {
      SmtpClient _smtp_client;
      MailAddress _address_from;
      MailMessage _message;
      Attachment _attachment;
      String _excel_filename;
      String _filename;
      String _compressed_filename;
      DateTime _date_from;
      DateTime _date_to;
      MAILING_PROGRAMMING_TYPE _type;
      String _name;
      DateTime _opening;
      Dictionary<String, String> _html_parameters;
      Int32 _identifier;
      String _site_name;

      // Header values shown in generated Excel files: the site identifier and name, the generation
      // time and user@machine.
      _html_parameters = new Dictionary<String, String>();

      _identifier = GeneralParam.GetInt32("Site", "Identifier");
      _site_name = GeneralParam.GetString("Site", "Name");
      _html_parameters.Add("SITE", _identifier.ToString() + " - " + _site_name);
      _html_parameters.Add(Resource.String("STR_GENERATED"), Format.CustomFormatDateTime(WGDB.Now, true));
      _html_parameters.Add(Resource.String("STR_GENERATED_BY"),
                                   Environment.UserName + "@" + Environment.MachineName);
      // Defaults used when no instance is read: type CASH_INFORMATION, which sends Body as it is.
      _type = MAILING_PROGRAMMING_TYPE.CASH_INFORMATION;
      _opening = DateTime.MinValue;
      _filename = "";
      _excel_filename = "";
      _compressed_filename = "";
      _message = null;
      _date_from = WGDB.Now;

      try
      {
        // Only a positive id reads the instance; its scheduled date and type pick the branch
        // below, while the body always comes from the caller. ReadInstance also returns true for a
        // missing row, leaving type CASH_INFORMATION and date DateTime.MinValue.
        if (MailingInstanceId > 0)
        {
          if (!ReadInstance(MailingInstanceId, out _name, out _date_from, out _type, out _name, out _name))
          {
            Log.Error("SendEmail: Error reading mailing instance " + MailingInstanceId + ".");

            return false;
          }
          _opening = Misc.Opening(_date_from);
          // The opening time is cut to the whole hour, so an opening at 08:30 becomes 08:00; the
          // report date ranges below start from it.
          _opening = _opening.AddMinutes(-_opening.Minute);
        }


        WELVOLIA.Common.Helpers.ServicePointManagerHelper.ApplySecurityProtocolFromDb();

        _smtp_client = new SmtpClient();
        _smtp_client.Host = MailingParams.smtp_server;
        _smtp_client.Port = MailingParams.smtp_port;
        _smtp_client.EnableSsl = MailingParams.smtp_secured;
        _smtp_client.DeliveryMethod = SmtpDeliveryMethod.Network;
        // Host, port, SSL and credentials come straight from the settings; an empty sender address
        // makes the MailAddress constructor throw, and an empty host makes Send throw, both
        // surfacing as exceptions.
        _smtp_client.Credentials = new NetworkCredential(MailingParams.smtp_username, MailingParams.smtp_password, MailingParams.smtp_domain);

        _address_from = new MailAddress(MailingParams.smtp_email_from);
        _message = new MailMessage();
        _message.From = _address_from;
        // Recipients go in Bcc, so they do not see each other; FormatAddressList produces the
        // comma-separated form that MailAddressCollection.Add parses.
        _message.Bcc.Add(FormatAddressList(AddressList));
        _message.Subject = Subject;
        _message.SubjectEncoding = System.Text.Encoding.UTF8;

        // Text types send Body directly. Report types write Body to a temporary .xml file, convert
        // it to an Excel or compressed file, attach that file and send an empty body. Every false
        // return before sending still runs the cleanup in finally.
        switch (_type)
        {
          // Mailing validation.
          case MAILING_PROGRAMMING_TYPE.MAILING_VALIDATION:
            // Validation mails are always HTML, whatever IsBodyHtml says.
            _message.Body = Body;
            _message.BodyEncoding = System.Text.Encoding.UTF8;
            _message.IsBodyHtml = true;
            break;

          case MAILING_PROGRAMMING_TYPE.CASH_INFORMATION:
            // Test emails come here with IsBodyHtml false, so they go out as plain text.
            _message.Body = Body;
            _message.BodyEncoding = System.Text.Encoding.UTF8;
            _message.IsBodyHtml = IsBodyHtml;
            break;

          case MAILING_PROGRAMMING_TYPE.BIRTHDAY_REPORT:
            DateTime _birthday_date_from;
            DateTime _birthday_date_to;

            // Reports.Birthday true covers today and the next seven days; false covers the
            // calendar week, with its first and last day set by the GUI language.
            if (GeneralParam.GetBoolean("Reports", "Birthday", true))
            {
              _birthday_date_from = WGDB.Now;
              _birthday_date_to = WGDB.Now.AddDays(7); //Only for the next week
            }
            else
            {
              _birthday_date_from = WELVOLIA.Common.ExtentionMethods.ExtentionMethods.FirstDayOfWeek(WGDB.Now, GeneralParam.GetString("BralaviaGUI", "Language"));
              _birthday_date_to = WELVOLIA.Common.ExtentionMethods.ExtentionMethods.LastDayOfWeek(WGDB.Now, GeneralParam.GetString("BralaviaGUI", "Language"));
            }

            // The base name has no extension: the XML copy of Body is base.xml, and the
            // converter's output, attached below, is base.xlsx.
            _excel_filename = GetAttachmentFilename("BIRTHDAY_REPORT", _birthday_date_from, _birthday_date_to);
            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            // The DataSet is read back from the written file, so Body must be XML that
            // DataSet.ReadXml accepts.
            DataSet _ds = new DataSet();
            _ds.ReadXml(_filename);

            if (!ExcelConversion.DataSetToExcel(_ds, _excel_filename, _html_parameters))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _excel_filename = _excel_filename + ".xlsx";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.WELVOLIA_STATISTICS:

            // Covers the seven days up to the hourly opening time; the converter may change the
            // file name through ref, and the final name is the one attached and later deleted.
            _birthday_date_from = _opening.AddDays(-7);
            _birthday_date_to = _opening;

            _excel_filename = GetAttachmentFilename("WELVOLIA_STATISTICS", _birthday_date_from, _birthday_date_to);
            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            DataSet _game_ds = new DataSet();
            _game_ds.ReadXml(_filename);

            if (!ExcelConversion.GameStatisticsToExcel(_game_ds, _birthday_date_from, _birthday_date_to, ref _excel_filename, _html_parameters))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);
            break;

          case MAILING_PROGRAMMING_TYPE.CONNECTED_TERMINALS:

            // First day of the opening's month, then one month earlier, with the hour kept: an
            // opening on the 15th at 08:00 gives the 1st of the previous month at 08:00, and
            // _date_to the 1st of the current month.
            _date_from = _opening.AddDays(-_opening.Day + 1);
            _date_from = _date_from.AddMonths(-1);
            _date_to = _date_from.AddMonths(1);

            // The file name prefix depends on whether gaming tables are enabled.
            if (FeatureChips.IsGamingTablesEnabled)
            {
              _excel_filename = GetAttachmentFilename("CONNECTED_TERMINALS_TABLES", _date_from, _date_to.AddMonths(1).AddDays(-1));
            }
            else
            {
              _excel_filename = GetAttachmentFilename("CONNECTED_TERMINALS", _date_from, _date_to.AddMonths(1).AddDays(-1));
            }

            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            DataSet _connected_terminals = new DataSet();
            _connected_terminals.ReadXml(_filename);

            // The converter is told it is called from mailing and may rename the output through
            // ref.
            if (!ExcelConversion.ConnectedTerminalsToExcel(_connected_terminals, _date_from, _date_to, ref _excel_filename, _html_parameters, ExcelConversion.CalledFrom.Mailing))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.ACCOUNT_MOVEMENTS:

            // Covers only the day before the opening; passing the same date twice puts a single
            // date in the file name.
            _date_from = _opening.AddDays(-1);
            _date_to = _date_from;

            _filename = GetAttachmentFilename("ACCOUNT_MOVEMENTS", _date_from, _date_to);
            _filename += ".xml";
            // The compressed file is the .xml name plus .compressed; _excel_filename stays empty,
            // so cleanup removes just these two files.
            _compressed_filename = _filename + ".compressed";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            // The batch file is started with the input and output paths as arguments, and its exit
            // is awaited before the output is attached.
            using (System.Diagnostics.Process _compress_process = System.Diagnostics.Process.Start("WELVOLIA.Compress.bat ", "\"" + _filename + "\" \"" + _compressed_filename))
            {
              _compress_process.WaitForExit();
            }


            _message.Body = "";
            _attachment = new Attachment(_compressed_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.TERMINALS_WITHOUT_ACTIVITY:

            // Dated on the opening only, so the file name has one date.
            _excel_filename = GetAttachmentFilename("TERMINALS_WITHOUT_ACTIVITY", _opening, _opening);
            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            DataSet _terminals_without_activity = new DataSet();
            _terminals_without_activity.ReadXml(_filename);

            if (!ExcelConversion.TerminalsWithoutActivityToExcel(_terminals_without_activity, ref _excel_filename, _html_parameters))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.GENERAL_TEXT:
          case MAILING_PROGRAMMING_TYPE.PATTERNS:          
            // Both types send a plain-text body.
            _message.Body = Body;
            _message.BodyEncoding = System.Text.Encoding.UTF8;
            _message.IsBodyHtml = false;
            break;

          case MAILING_PROGRAMMING_TYPE.GENERAL_HTML:
            _message.Body = Body;
            _message.BodyEncoding = System.Text.Encoding.UTF8;
            _message.IsBodyHtml = true;
            break;

          case MAILING_PROGRAMMING_TYPE.WXP_MACHINE_METERS:
            DataSet _wxp_machine_meters;

            _wxp_machine_meters = new DataSet();
            // The body is parsed in memory with its inline schema and no .xml file is written, so
            // _filename stays empty and the cleanup in finally deletes nothing for this type.
            Misc.DataSetFromXml(_wxp_machine_meters, Body, XmlReadMode.ReadSchema);

            _excel_filename = GetAttachmentFilename("WXP_MACHINE_METERS", _date_from, _date_from);
            // The generated header shows the instance's scheduled date instead of the current
            // time.
            _html_parameters[Resource.String("STR_GENERATED")] = Format.CustomFormatDateTime(_date_from, true);

            if (!ExcelConversion.WxpMachineMetersToExcel(_wxp_machine_meters, ref _excel_filename, _html_parameters))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);
            break;

          case MAILING_PROGRAMMING_TYPE.TITO_TICKET_OUT_REPORT:
            DataSet _ds_buffer;

            _date_to = WGDB.Now.Date;

            _date_from = _date_to.AddDays(-1);
            // The window runs from yesterday at the closing time to today at the closing time:
            // ClosingTime 6 and ClosingTimeMinutes 30 give yesterday 06:30 to today 06:30.
            _date_from = _date_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime"));
            _date_from = _date_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes"));
            _date_to = _date_from.AddDays(1);

            _excel_filename = GetAttachmentFilename("TICKET_OUT_REPORT", _date_from, _date_to);

            // Called with a null DataSet, it may adjust the name through ref before the .xml name
            // is derived from it.
            ExcelConversion.SetFileExtensionAndMaxRows(null, ref _excel_filename);

            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {

              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            // The Excel data comes from LoadFormattedData for the window; the written .xml file is
            // only removed in cleanup.
            MailingInstance.TITOTicketOutReport.LoadFormattedData(out _ds_buffer, _date_from, _date_to);

            if (!ExcelConversion.DataSetToExcel(_ds_buffer, _excel_filename, _html_parameters))
            {

              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.MACHINE_AND_GAME_REPORT:

            _birthday_date_from = _opening.AddDays(-1);
            _birthday_date_to = _opening;
            _excel_filename = GetAttachmentFilename("MACHINE_AND_GAME_REPORT", _birthday_date_from, _birthday_date_to);
            // Covers the day before the opening; .xlsx is added before the .xml name is derived,
            // so the temporary file is named base.xlsx.xml.
            _excel_filename += ".xlsx";
            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            DataSet _games_and_machines = new DataSet();
            _games_and_machines.ReadXml(_filename);

            if (!ExcelConversion.MachineAndGameReportToExcel(_games_and_machines, ref _excel_filename, _html_parameters, _birthday_date_from))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }


            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);
            break;

          case MAILING_PROGRAMMING_TYPE.TITO_HOLD_VS_WIN:
            // Follows IsBodyHtml, which is true when called from NotifyJobInstanceProcessed.
            _message.Body = Body;
            _message.BodyEncoding = System.Text.Encoding.UTF8;
            _message.IsBodyHtml = IsBodyHtml;
            break;

          case MAILING_PROGRAMMING_TYPE.WIN_UP_FEEDBACK:
            DataSet _ds_winup_buffer;

            // Same closing-time window as the ticket-out report; DataSetToExcel below gets an
            // extra true flag.
            _date_to = WGDB.Now.Date;

            _date_from = _date_to.AddDays(-1);
            _date_from = _date_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime"));
            _date_from = _date_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes"));
            _date_to = _date_from.AddDays(1);

            _excel_filename = GetAttachmentFilename("WIN_UP_FEEDBACK_REPORT", _date_from, _date_to);

            ExcelConversion.SetFileExtensionAndMaxRows(null, ref _excel_filename);

            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            MailingInstance.WINUPFeedbackReport.LoadFormattedData(out _ds_winup_buffer, _date_from, _date_to);

            if (!ExcelConversion.DataSetToExcel(_ds_winup_buffer, _excel_filename, _html_parameters, true))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.SCORE_REPORT:
            DataSet _gt_score;
            Boolean _success;

            _date_from = WGDB.Now;
            // The window starts at the Misc.Opening value for the time 45 minutes ago and runs for
            // one day.
            _opening = Misc.Opening(_date_from.AddMinutes(-45));
            _date_to = _opening.AddDays(1);

            // The file prefix is the localized report title, with spaces replaced by underscores
            // and upper-cased.
            _excel_filename = GetAttachmentFilename(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT").Replace(' ', '_').ToUpper(), _opening, _date_to);

            _filename = _excel_filename + ".xml";

            if (!Misc.WriteStringToFile(_filename, Body))
            {
              Log.Error("SendEmail: Error writing file " + _filename + ".");

              return false;
            }

            // A failed load returns false with no log entry here, and NotifyJobInstanceProcessed
            // records that as ERROR_CONVERSION.
            _success = MailingInstance.HourlyScoreReport.LoadFormattedData(out _gt_score, _opening);
            if (!_success)
            {
              return false;
            }

            if (!ExcelConversion.HourlyScoreReportToExcel(_gt_score, _opening, ref _excel_filename, _html_parameters))
            {
              Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

              return false;
            }

            _message.Body = "";
            _attachment = new Attachment(_excel_filename, "application/octet-stream");
            _message.Attachments.Add(_attachment);

            break;

          case MAILING_PROGRAMMING_TYPE.TAKE_OUT_REPORT:
            _message.Body = Body;
            _message.BodyEncoding = System.Text.Encoding.UTF8;
            _message.IsBodyHtml = true;
            break;

          default:
            // Types 101 to 199 are report-tool reports whose Body is a DataSet in XML; any other
            // type not handled above is logged and fails.
            if ((Int32)_type > 100 && (Int32)_type < 200)
            {
              GenericReport.ReportToolFilterType __filter_type;

              // Defaults when the body has no parameters: month/year filter, name ReportTool, year
              // 1 (from DateTime.MinValue) and month 12 (from DateTime.MaxValue), which name the
              // file 'December 0001' in an English culture.
              __filter_type = GenericReport.ReportToolFilterType.MonthYear;
              _date_from = DateTime.MinValue;
              _date_to = DateTime.MaxValue;

              _name = "ReportTool";
              var __year = _date_from.Year;
              var __month = _date_to.Month;
              // The header values built above are replaced by an empty set for report-tool files.
              _html_parameters = new Dictionary<string, string>();

              DataSet ds = new DataSet();
              Boolean __hasFilterinBody = false;

              using (System.IO.StringReader reader = new System.IO.StringReader(Body))
              {
                System.Xml.XmlTextReader xml_reader = new System.Xml.XmlTextReader(reader);
                // A null XmlResolver keeps the reader from resolving external resources named in
                // the body.
                xml_reader.XmlResolver = null;
                ds.ReadXml(xml_reader);
              }

              foreach (DataTable table in ds.Tables)
              {
                if (table.TableName == "parameters_report")
                {
                  __hasFilterinBody = true;
                  foreach (DataRow row in table.Rows)
                  {
                    // Rows hold a key in the first column and a value in the second, and keys not
                    // listed are ignored. Spaces in nameReport become underscores, and an unknown
                    // typeFilter name or a value that does not convert throws, which reaches the
                    // caller as an exception.
                    switch (row[0].ToString())
                    {
                      case "nameReport":
                        _name = row[1].ToString().Replace(' ', '_');
                        break;
                      case "typeFilter":
                        __filter_type = (GenericReport.ReportToolFilterType)Enum.Parse(typeof(GenericReport.ReportToolFilterType), row[1].ToString());
                        break;
                      case "Month":
                        __month = Convert.ToInt32(row[1].ToString());
                        break;
                      case "Year":
                        __year = Convert.ToInt32(row[1].ToString());
                        break;
                      case "dateFrom":
                        _date_from = Convert.ToDateTime(row[1].ToString());
                        break;
                      case "dateTo":
                        _date_to = Convert.ToDateTime(row[1].ToString());
                        break;
                    }
                  }
                  // Only the first parameters_report table is read.
                  break;
                }
              }

              // Only FromToDate names the file by date range; MonthYear and every other filter
              // type use the month and year.
              if (__filter_type == GenericReport.ReportToolFilterType.FromToDate)
              {
                _excel_filename = GetAttachmentFilename(_name, _date_from, _date_to);
              }
              else
              {
                _excel_filename = GetAttachmentFilename(_name, __year, __month);
              }

              _excel_filename = ExcelConversion.GetFullFileName(_excel_filename);

              if (__hasFilterinBody)
              {
                DataTable table_parameters = ds.Tables["parameters_report"];

                // The parameters table is removed so that only data tables go into the workbook;
                // if it cannot be removed, the report fails.
                Boolean __operationDone = ds.Tables.CanRemove(table_parameters);
                if (__operationDone)
                {
                  ds.Tables.Remove(table_parameters);
                }
                else
                {
                  Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

                  return false;
                }


              }

              // With no data tables left the report is not sent: a warning names the filters, and
              // false makes the instance ERROR_CONVERSION.
              if (ds == null || ds.Tables.Count == 0)
              {
                if (__filter_type == GenericReport.ReportToolFilterType.FromToDate)
                {
                  Log.Warning("SendEmail: Not Data for Report " + _name.Replace('_', ' ') + " in filters dates " + _date_from.ToString() + " and " +
                    _date_to.ToString());
                }
                if (__filter_type == GenericReport.ReportToolFilterType.MonthYear)
                {
                  Log.Warning("SendEmail: Not Data for Report " + _name.Replace('_', ' ') + " in filters Year " + __year.ToString() + " and Month " + __month.ToString());
                }

                if (__filter_type == GenericReport.ReportToolFilterType.CustomFilters)
                {
                  Log.Warning("SendEmail: Not Data for Report " + _name.Replace('_', ' ') + " in filters ");
                }

                return false;
              }

              Boolean __isWithStyles;
              // The remaining tables are exported with both extra flags set.
              if (!ExcelConversion.DataSetToExcel(ds, _excel_filename, out __isWithStyles, _html_parameters, true, true))
              {
                Log.Error("SendEmail: Error creating Excel file " + _excel_filename + ".");

                return false;
              }

              _message.Body = "";
              _attachment = new Attachment(_excel_filename, "application/octet-stream");
              _message.Attachments.Add(_attachment);
            }
            else
            {
              Log.Error("SendEmail: Mailing Type not known '" + _type + "'.");

              return false;
            }
            break;
        }

        // Send throws on SMTP failure, and NotifyJobInstanceProcessed turns that into
        // ERROR_SENDING.
        _smtp_client.Send(_message);

        return true;

      }
      finally
      {
        // The message is disposed first so that its attachments release their files before the
        // files are deleted.
        if (_message != null)
        {
          _message.Dispose();
        }

        // Delete Excel file attached if exist
        if (_filename != "")
        {
          // Deletion runs only when _filename was set. File.Delete ignores files that do not
          // exist, so a branch that failed before the Excel file was created still cleans up, and
          // delete errors are logged without changing the result.
          try
          {
            File.Delete(_filename);
            if (_excel_filename != "")
            {
              File.Delete(_excel_filename);
            }
            if (_compressed_filename != "")
            {
              File.Delete(_compressed_filename);
            }
          }
          catch (Exception _ex)
          {
            Log.Error("SendEmail: Error deleting attachment file "
                    + (_compressed_filename != "" ? _compressed_filename : _excel_filename) + ".");

            Log.Exception(_ex);
          }
        }
      }
    } // SendEmail

    //------------------------------------------------------------------------------
    // PURPOSE: Insert new mailing instance
    //
    //  PARAMS:
    //      - INPUT: ProgId, 
    //               DateSched, 
    //               ProgName, 
    //               ProgType, 
    //               AddressList, 
    //               Subject, 
    //
    // RETURNS:
    //      - true:  Instance inserted or already processed
    //      - false: Error inserting the instance.
    //
    private static Boolean DB_InsertInstance(Int64 ProgId, DateTime DateSched, String ProgName,
                                             MAILING_PROGRAMMING_TYPE ProgType, String AddressList,
                                             String Subject, out Boolean AlreadyProcessed,
                                             SqlTransaction SqlTrx)
    {
      String _body;
      Int64 _prog_data;

      // Used by CreateJobInstances: empty body, PENDING status and data 0.
      _body = "";
      _prog_data = 0;

      return DB_InsertInstance(ProgId, DateSched, ProgName, ProgType, AddressList, Subject,
                               _body, MAILING_INSTANCES_STATUS.PENDING,
                               _prog_data,
                               out AlreadyProcessed, SqlTrx);
    } // DB_InsertInstance

    /// <summary>
    /// For instances not tied to a programming: programming id -1 and data 0 with the caller's body
    /// and status; the duplicate flag is discarded, and a duplicate still returns true.
    /// </summary>
    public static Boolean DB_InsertInstance(DateTime DateSched, String ProgName,
                                             MAILING_PROGRAMMING_TYPE ProgType, String AddressList,
                                             String Subject, String Body, MAILING_INSTANCES_STATUS Status,
                                             SqlTransaction SqlTrx)
    {
      Int64 _prog_id;
      Boolean _already_processed;
      Int64 _prog_data;

      _prog_id = -1;
      _prog_data = 0;

      return DB_InsertInstance(_prog_id, DateSched, ProgName, ProgType, AddressList, Subject,
                               Body, Status, _prog_data,
                               out _already_processed, SqlTrx);
    } // DB_InsertInstance

    /// <summary>
    /// Same as the overload above but passes ProgData on, which the core insert keeps only for
    /// PATTERNS and SCORE_REPORT.
    /// </summary>
    public static Boolean DB_InsertInstance(DateTime DateSched, String ProgName,
                                             MAILING_PROGRAMMING_TYPE ProgType, String AddressList,
                                             String Subject, String Body, MAILING_INSTANCES_STATUS Status, Int64 ProgData,
                                             SqlTransaction SqlTrx)
    {
      Boolean _already_processed;

      return DB_InsertInstance(-1, DateSched, ProgName, ProgType, AddressList, Subject,
                               Body, Status, ProgData,
                               out _already_processed, SqlTrx);
    } // DB_InsertInstance

    /// <summary>
    /// Finds the newest enabled programming of ProgType (highest MP_PROG_ID) and inserts an
    /// instance with its id, name and address list, and a subject formatted by
    /// MailingInstance.FormatMsgSubject from the site identifier and name. If no enabled
    /// programming has that type, nothing is inserted and true is returned; any exception is logged
    /// and gives false.
    /// </summary>
    public static Boolean DB_InsertInstance(DateTime DateSched, MAILING_PROGRAMMING_TYPE ProgType,
                                              String Body, MAILING_INSTANCES_STATUS Status, SqlTransaction SqlTrx)
    {
      Int64 _prog_id;
      String _prog_name;
      String _mi_address_list;
      String _mi_subject;

      Int64 _prog_data;
      String _institution;
      String _institution_name;


      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TOP 1 ");
        _sb.AppendLine("         MP_PROG_ID ");
        _sb.AppendLine("       , MP_ADDRESS_LIST ");
        _sb.AppendLine("       , MP_NAME ");
        _sb.AppendLine("       , MP_SUBJECT ");
        _sb.AppendLine("  FROM   MAILING_PROGRAMMING ");
        _sb.AppendLine(" WHERE   MP_TYPE    = @pProgType ");
        _sb.AppendLine("   AND   MP_ENABLED = 1");
        _sb.AppendLine("ORDER BY MP_PROG_ID DESC ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pProgType", SqlDbType.Int).Value = ProgType;

          using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
          {
            if (!_sql_rd.Read())
            {
              return true;
            }

            _prog_id = _sql_rd.GetInt64(0);
            _mi_address_list = _sql_rd.GetString(1);
            _prog_name = _sql_rd.GetString(2);
            _mi_subject = _sql_rd.GetString(3);
          }// using SqlDataReader
        } // using SqlCommand

        _institution = GeneralParam.Value("Site", "Identifier");
        _institution_name = GeneralParam.Value("Site", "Name");

        Boolean _already_processed;
        _prog_data = 0;

        MailingInstance.FormatMsgSubject(ProgType, _prog_name, _institution, _institution_name,
                                         DateTime.MinValue, DateSched, ref _mi_subject);

        return DB_InsertInstance(_prog_id, DateSched, _prog_name, ProgType, _mi_address_list, _mi_subject, Body, Status,
                                  _prog_data,
                                  out _already_processed, SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // DB_InsertInstance

    /// <summary>
    /// Inserts one MAILING_INSTANCES row within SqlTrx and returns true when exactly one row is
    /// inserted. MI_DATETIME is the server's GETDATE, which CreateJobInstances later reads as the
    /// latest creation time.
    /// </summary>
    private static Boolean DB_InsertInstance(Int64 ProgId, DateTime DateSched, String ProgName,
                                             MAILING_PROGRAMMING_TYPE ProgType, String AddressList,
                                             String Subject, String Body, MAILING_INSTANCES_STATUS Status,
                                             Int64 ProgData, out Boolean AlreadyProcessed,
                                              SqlTransaction SqlTrx)
    {
      AlreadyProcessed = false;

      try
      {
        Int64 _prog_data;

        // ProgData is stored only for PATTERNS and SCORE_REPORT; every other type is stored with
        // data 0.
        if (ProgType == MAILING_PROGRAMMING_TYPE.PATTERNS
          || ProgType == MAILING_PROGRAMMING_TYPE.SCORE_REPORT)
        {
          _prog_data = ProgData;
        }
        else
        {
          _prog_data = 0;
        }

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO MAILING_INSTANCES (MI_PROG_ID ");
        _sb.AppendLine("                             , MI_PROG_DATE ");
        _sb.AppendLine("                             , MI_PROG_DATA ");
        _sb.AppendLine("                             , MI_NAME ");
        _sb.AppendLine("                             , MI_TYPE ");
        _sb.AppendLine("                             , MI_DATETIME ");
        _sb.AppendLine("                             , MI_ADDRESS_LIST ");
        _sb.AppendLine("                             , MI_SUBJECT ");
        _sb.AppendLine("                             , MI_MESSAGE ");
        _sb.AppendLine("                             , MI_STATUS ");
        _sb.AppendLine("                              ) ");
        _sb.AppendLine("                       VALUES (@pProgId ");
        _sb.AppendLine("                             , @pProgDate ");
        _sb.AppendLine("                             , @pProgData ");
        _sb.AppendLine("                             , @pName ");
        _sb.AppendLine("                             , @pType ");
        _sb.AppendLine("                             , GETDATE () ");
        _sb.AppendLine("                             , @pAddressList ");
        _sb.AppendLine("                             , @pSubject ");
        _sb.AppendLine("                             , @pBody ");
        _sb.AppendLine("                             , @pStatus ) ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _sql_cmd.Parameters.Add("@pProgId", SqlDbType.BigInt).Value = ProgId;
          _sql_cmd.Parameters.Add("@pProgDate", SqlDbType.DateTime).Value = DateSched;
          _sql_cmd.Parameters.Add("@pProgData", SqlDbType.BigInt).Value = _prog_data;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = ProgName;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = ProgType;
          _sql_cmd.Parameters.Add("@pAddressList", SqlDbType.NVarChar).Value = AddressList;
          _sql_cmd.Parameters.Add("@pSubject", SqlDbType.NVarChar).Value = Subject;
          _sql_cmd.Parameters.Add("@pBody", SqlDbType.NVarChar).Value = Body;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;

          return (_sql_cmd.ExecuteNonQuery() == 1);
        } // using
      }
      catch (SqlException _ex)
      {
        // Primary Key or Index Violation
        if (_ex.Number == 2601 || _ex.Number == 2627)
        {
          // (PK) Duplicate entry. Already processed ...
          AlreadyProcessed = true;

          // Reporting success here lets callers such as CreateJobInstances commit and move on
          // instead of logging a failure for a row that already exists.
          return true;
        }
        // Any other SQL error is logged and gives false.
        Log.Exception(_ex);

        return false;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // DB_InsertInstance

    //------------------------------------------------------------------------------
    // PURPOSE: Update Mailing Instance 
    //
    //  PARAMS:
    //      - INPUT: MailingInstanceId
    //               InstanceOldStatus
    //               InstanceNewStatus
    //               Subject
    //               Body
    //               SqlTrx
    //
    // RETURNS:
    //      - true:  One instance updated
    //      - false: Otherwise.
    //
    internal static Boolean DB_UpdateInstance(Int64 MailingInstanceId, MAILING_INSTANCES_STATUS InstanceOldStatus,
                                              MAILING_INSTANCES_STATUS InstanceNewStatus, String Subject,
                                              String Body, SqlTransaction SqlTrx)
    {

      try
      {
        // The WHERE clause also requires the old status, so the update works as a compare-and-set:
        // if another pass or thread has already moved the row, nothing changes and false is
        // returned.
        SqlCommand _sql_cmd = new SqlCommand();

        String _set_subject_and_message;

        _set_subject_and_message = "";
        // Subject and message are written only on a move to READY; for other statuses the Subject
        // and Body arguments are ignored.
        if (InstanceNewStatus == MAILING_INSTANCES_STATUS.READY)
        {
          _set_subject_and_message = "      , MI_SUBJECT             = @pSubject "
                                   + "      , MI_MESSAGE             = @pMessage ";
          _sql_cmd.Parameters.Add("@pSubject", SqlDbType.NVarChar).Value = Subject;
          _sql_cmd.Parameters.Add("@pMessage", SqlDbType.NVarChar).Value = Body;
        }

        StringBuilder _update_instances;
        _update_instances = new StringBuilder();
        _update_instances.AppendLine("UPDATE   MAILING_INSTANCES ");

        // Change to Ready status if the status is ERROR_SENDING
        if (InstanceNewStatus == MAILING_INSTANCES_STATUS.ERROR_SENDING)
        {
          // More than MINUTES_FOR_RETRY_EMAIL minutes between the scheduled date and now keeps
          // ERROR_SENDING; otherwise the row goes back to READY. Scheduled at 08:00, a failure at
          // 10:00 is 120 minutes and gives READY; a failure at 08:30 the next day is 1470 minutes
          // and gives ERROR_SENDING. ABS makes a scheduled date in the future count the same way.
          _update_instances.AppendLine("   SET   MI_STATUS = CASE WHEN ABS(DATEDIFF(minute, MI_PROG_DATE, GETDATE())) > @pMinutesForRetryEmail THEN @pNewStatus ELSE @pReadyStatus END ");
        }
        else
        {
          _update_instances.AppendLine("   SET   MI_STATUS              = @pNewStatus ");
        }

        _update_instances.AppendLine(_set_subject_and_message);
        _update_instances.AppendLine(" WHERE   MI_MAILING_INSTANCE_ID = @pMailingInstanceId ");
        _update_instances.AppendLine("   AND   MI_STATUS              = @pOldStatus ");

        _sql_cmd.CommandText = _update_instances.ToString();
        _sql_cmd.Connection = SqlTrx.Connection;
        _sql_cmd.Transaction = SqlTrx;
        _sql_cmd.Parameters.Add("@pMailingInstanceId", SqlDbType.BigInt).Value = MailingInstanceId;
        _sql_cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = InstanceOldStatus;
        _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = InstanceNewStatus;

        // Cancel the sent of the mail after 24h
        if (InstanceNewStatus == MAILING_INSTANCES_STATUS.ERROR_SENDING)
        {
          _sql_cmd.Parameters.Add("@pMinutesForRetryEmail", SqlDbType.Int).Value = MINUTES_FOR_RETRY_EMAIL;
          _sql_cmd.Parameters.Add("@pReadyStatus", SqlDbType.Int).Value = MAILING_INSTANCES_STATUS.READY;
        }

        // True only when exactly one row changed.
        return (_sql_cmd.ExecuteNonQuery() == 1);
      }
      catch (SqlException _sql_ex)
      {
        // Error -2 is the client timeout and is not logged; other SQL errors log a warning with
        // the stack trace, and both give false.
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message
                    + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateInstance

    //------------------------------------------------------------------------------
    // PURPOSE: Format AddressList comma separated
    //
    //  PARAMS:
    //      - INPUT: AddressList
    //
    // RETURNS:
    //      - AddressList formatted
    //
    private static String FormatAddressList(String AddressList)
    {
      // Accepts addresses separated by whitespace, semicolons or commas and returns them
      // comma-separated with empty entries removed. Example: 'one; two', a line break and 'three'
      // become 'one;,two,,three' after the first join and 'one,two,three' at the end. A null list
      // throws.
      String[] _arr;

      // Adapt to semicolon separator.
      _arr = AddressList.Split();
      AddressList = String.Join(",", _arr);
      _arr = AddressList.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

      return String.Join(",", _arr);
    } // FormatAddressList

    /// <summary>
    /// Reads one instance's name, scheduled date, type, subject and message on its own connection.
    /// A missing row still returns true with the defaults set at the top; a NULL column or any
    /// other error is logged and returns false. The reader and connection are closed in finally
    /// either way.
    /// </summary>
    internal static Boolean ReadInstance(Int64 MailingInstanceId, out String Name, out DateTime DateSched,
                                         out MAILING_PROGRAMMING_TYPE ProgType, out String Subject,
                                         out String Body)
    {
      Name = "";
      DateSched = DateTime.MinValue;
      ProgType = MAILING_PROGRAMMING_TYPE.CASH_INFORMATION;
      Subject = "";
      Body = "";

      SqlConnection _sql_conn = null;
      SqlDataReader _sql_dr = null;

      try
      {
        _sql_conn = WGDB.Connection();

        StringBuilder _instances;
        _instances = new StringBuilder();
        _instances.AppendLine("SELECT   MI_NAME ");
        _instances.AppendLine("       , MI_PROG_DATE ");
        _instances.AppendLine("       , MI_TYPE ");
        _instances.AppendLine("       , MI_SUBJECT ");
        _instances.AppendLine("       , MI_MESSAGE ");
        _instances.AppendLine("  FROM   MAILING_INSTANCES ");
        _instances.AppendLine(" WHERE   MI_MAILING_INSTANCE_ID = @pMailingInstanceId ");

        SqlCommand _sql_cm = new SqlCommand(_instances.ToString(), _sql_conn);
        _sql_cm.Parameters.Add("@pMailingInstanceId", SqlDbType.BigInt).Value = MailingInstanceId;
        _sql_dr = _sql_cm.ExecuteReader();

        if (_sql_dr.Read())
        {
          Name = _sql_dr.GetString(0);
          DateSched = _sql_dr.GetDateTime(1);
          ProgType = (MAILING_PROGRAMMING_TYPE)_sql_dr.GetInt32(2);
          Subject = _sql_dr.GetString(3);
          Body = _sql_dr.GetString(4);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        // Close _sql_DataReader   
        if (_sql_dr != null)
        {
          _sql_dr.Close();
          _sql_dr.Dispose();
          _sql_dr = null;
        }

        // Close SqlConnection
        if (_sql_conn != null)
        {
          try
          {
            // Errors from Close are swallowed so they cannot replace the method's result.
            _sql_conn.Close();
          }
          catch { }
          _sql_conn = null;
        }
      }
    } // ReadInstance

    /// <summary>
    /// Builds a path in the process's current directory from the prefix, the site identifier padded
    /// to three digits, the date range and the site name, with no extension: prefix
    /// BIRTHDAY_REPORT, identifier 7 and two different dates give
    /// BIRTHDAY_REPORT-007-yyyyMMdd-yyyyMMdd- followed by the site name. An identifier that does
    /// not parse becomes 000.
    /// </summary>
    private static String GetAttachmentFilename(String FileName, DateTime DateFrom, DateTime DateTo)
    {
      Int32 _identifier;
      Int32.TryParse(GeneralParam.Value("Site", "Identifier"), out _identifier);
      String _name = GeneralParam.Value("Site", "Name");
      String _from_to_dates = DateFrom.ToString("yyyyMMdd");
      // Equal dates give a single yyyyMMdd part.
      if (DateFrom != DateTo)
      {
        _from_to_dates = _from_to_dates + "-" + DateTo.ToString("yyyyMMdd");
      }

      return Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar +
            FileName + "-" +
            _identifier.ToString("000") + "-" +
            _from_to_dates + "-" +
            _name;
    } // GetAttachmentFilename

    /// <summary>
    /// In the month/year form the date part is the full month name and four-digit year in the
    /// current culture, so it contains a space; a Month outside 1 to 12 makes the DateTime
    /// constructor throw.
    /// </summary>
    private static String GetAttachmentFilename(String FileName, Int32 Year, Int32 Month)
    {
      Int32 _identifier;
      Int32.TryParse(GeneralParam.Value("Site", "Identifier"), out _identifier);
      String _name = GeneralParam.Value("Site", "Name");
      String _from_to_dates;
      DateTime _date_filter = new DateTime(Year, Month, 1);

      _from_to_dates = _date_filter.ToString("MMMM yyyy");

      return Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar +
            FileName + "-" +
            _identifier.ToString("000") + "-" +
            _from_to_dates + "-" +
            _name;
    } // GetAttachmentFilename

  } // Mailing
} // WELVOLIA.Common
