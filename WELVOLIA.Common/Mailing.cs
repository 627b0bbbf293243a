/*
 * Runs two background loops that turn scheduled mailing programmings into stored mailing instances
 * and send them by SMTP, and offers helpers that other code uses to insert and update instances.
 * The mailing loop rereads its settings and checks that this machine is in the authorized server
 * list. It then creates READY instances for enabled programmings whose slot is due, hands READY
 * instances to MailingInstance, and emails the ones left PROCESSED. The email-validation loop does
 * only the last two steps, and only for rows whose MI_TYPE is 17. Status moves are conditional
 * updates that name the expected old status, and settings live in a thread-static field, so each
 * loop uses the copy its own thread last read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.IO;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Xml;
using WELVOLIA.Common.ExtentionMethods;
using WELVOLIA.Common.GenericReport;
using WELVOLIA.Common.Helpers;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  public static class Mailing
  {
    public const Int32 SQL_COMMAND_TIMEOUT = 60; // 60 seconds
    private const Int32 WAIT_EMAIL_VALIDATION = 15000;  // 15 seconds
    /// <summary>
    /// Pause used by the mailing loop from minute 55 through minute 10 of each hour, so cycles run
    /// about once a minute around the hour boundary.
    /// </summary>
    private const Int32 WAIT_SHORT = 60000;   // 1 minute
    private const Int32 WAIT_LONG = 300000;   // 5 minutes
    /// <summary>
    /// Pause used in the other minutes of the hour. It is also added whenever this machine is not
    /// in the authorized list, on top of the loop's own sleep at the start of the next cycle.
    /// </summary>
    private const Int32 WAIT_FOR_AUTHORIZED_SERVER = 300000;  // 5 minutes
    /// <summary>
    /// Subtracted from the current time in HaveToProcess, so a slot at 10:00 is first due at 10:05.
    /// </summary>
    private const Int32 DELAY_DAILY_STATISTICS_SECS = 300;
    /// <summary>
    /// Used by CalculateSchedTime to unwrap windows that cross midnight and to map slot times back
    /// into a single day.
    /// </summary>
    private const Int32 SECONDS_IN_ONE_DAY = 86400;       // 60 * 60 * 24
    /// <summary>
    /// Retry window in minutes, measured from MI_PROG_DATE. A send that throws within this span
    /// puts the instance back to PROCESSED for another try; after it, the failure status stays.
    /// </summary>
    private const Int32 MINUTES_FOR_RETRY_EMAIL = 1440;   // 60 * 24
    /// <summary>
    /// Days back from the opening of the scheduled day that the WELVOLIA_STATISTICS attachment
    /// covers. For example, 7 gives a window that ends at that opening and starts a week earlier.
    /// </summary>
    internal const Int32 WELVOLIA_STATISTICS_DAYS_FROM = 7;
    /// <summary>
    /// Names the mailing thread and is the settings group for the scheduler. Enabled and
    /// SMTP.Enabled are always read from this group, whichever group GetMailingParameters is given.
    /// </summary>
    internal const String K_BRALAVIA_MAILING_GROUP = "Mailing";
    /// <summary>
    /// Names the validation thread and the group that supplies its server list, SMTP server and
    /// credentials.
    /// </summary>
    internal const String K_EMAIL_VALIDATION_GROUP = "EmailValidation";
    /// <summary>
    /// Holds the thread created by the latest Start or StartEmailValidation call; each call
    /// replaces the reference.
    /// </summary>
    private static Thread m_thread = null;
    [ThreadStatic]
    private static TYPE_MAILING_PARAMETERS m_mailing_parameters;

    static Mailing()
    {
    }

    public static void Start()
    {
      // The new thread runs forever and is left as a foreground thread, since IsBackground stays
      // false, so it keeps the process alive.
      m_thread = new Thread(MailingThread);
      m_thread.Name = K_BRALAVIA_MAILING_GROUP;
      m_thread.Start();
    }

    public static void StartEmailValidation()
    {
      // Same as Start but runs the validation loop, which polls more often and never creates
      // instances.
      m_thread = new Thread(EmailValidationThread);
      m_thread.Name = K_EMAIL_VALIDATION_GROUP;
      m_thread.Start();
    }

    public static Boolean ReadParameters(String MailingGroup, out TYPE_MAILING_PARAMETERS Parameters)
    {
      // Parameters gets defaults first, so on failure the caller still receives a disabled, empty
      // configuration with port 25 along with the false result.
      Parameters = new TYPE_MAILING_PARAMETERS();

      InitializeParameters(ref Parameters);

      try
      {
        // Replaces the whole struct; the defaults above survive only when this call throws.
        Parameters = GetMailingParameters(MailingGroup);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Initialize the mailing parameters
    //            
    //  PARAMS :
    //      - OUTPUT :
    //                TYPE_MAILING_PARAMETERS Parameters
    //
    // RETURNS :
    //
    //   NOTES :
    //
    private static void InitializeParameters(ref TYPE_MAILING_PARAMETERS MailingParams)
    {
      // Everything is off or empty except port 25, the usual SMTP port.
      MailingParams.authorized_server_list = "";
      MailingParams.enabled = false;
      MailingParams.smtp_enabled = false;
      MailingParams.smtp_server = "";
      MailingParams.smtp_port = 25;
      MailingParams.smtp_secured = false;
      MailingParams.smtp_username = "";
      MailingParams.smtp_password = "";
      MailingParams.smtp_domain = "";
      MailingParams.smtp_email_from = "";
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Read general parameters from DB.
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                TYPE_MAILING_PARAMETERS Mailing Parameters
    //
    private static TYPE_MAILING_PARAMETERS GetMailingParameters(String MailingConfigGroup)
    {
      TYPE_MAILING_PARAMETERS _params;

      // The two switches come from the Mailing group even when MailingConfigGroup is
      // EmailValidation. The validation loop therefore sends only while Mailing's SMTP.Enabled is
      // set, but it uses its own group's server and credentials.
      _params.enabled = GeneralParam.GetBoolean(K_BRALAVIA_MAILING_GROUP, "Enabled",  false);
      _params.smtp_enabled = GeneralParam.GetBoolean(K_BRALAVIA_MAILING_GROUP, "SMTP.Enabled", false);

      _params.authorized_server_list = GeneralParam.Value(MailingConfigGroup, "AuthorizedServerList");
      _params.smtp_server = GeneralParam.GetString(MailingConfigGroup, "SMTP.Connection.ServerAddress", String.Empty);
      _params.smtp_port = GeneralParam.GetInt32(MailingConfigGroup, "SMTP.Connection.ServerPort", 25);
      _params.smtp_secured = GeneralParam.GetBoolean(MailingConfigGroup, "SMTP.Connection.Secured", false);
      _params.smtp_username = GeneralParam.GetString(MailingConfigGroup, "SMTP.Credentials.UserName", String.Empty);
      _params.smtp_domain = GeneralParam.Value(MailingConfigGroup, "SMTP.Credentials.Domain");
      _params.smtp_email_from = GeneralParam.Value(MailingConfigGroup, "SMTP.Credentials.EMailAddress");
      // The stored password is passed through HexToString before use; the other fields are used as
      // stored.
      _params.smtp_password = WELVOLIA.CommonA.Misc.HexToString(GeneralParam.GetString(MailingConfigGroup, "SMTP.Credentials.Password", String.Empty));

      return _params;
    } // GetMailingParameters

    //------------------------------------------------------------------------------
    // PURPOSE : Send a test email.
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    public static void SendTestEmail(TYPE_MAILING_PARAMETERS MailingParams, String AddressList)
    {
      String _subject;
      String _body;

      _subject = "Test Email (Don't reply)";
      _body = "Sent only for testing purposes.";

      // Instance id 0 makes SendEmail skip ReadInstance, so the type stays STATISTICS and the text
      // goes out as plain text, in Bcc, to every address in the list.
      SendEmail(MailingParams, 0, AddressList, _subject, _body, false);
    } // SendTestEmail

    //------------------------------------------------------------------------------
    // PURPOSE : Mailing Main thread.
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    private static void MailingThread()
    {
      // BralaviaMailing loops forever on its own, so this outer loop only matters if it ever returns.
      while (true)
      {
        BralaviaMailing();
      } // while (true)
    } // MailingThread

    //------------------------------------------------------------------------------
    // PURPOSE : Mailing Main thread for Email Validation
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    private static void EmailValidationThread()
    {
      while (true)
      {
        AccountEmailValidation();
      } // while (true)
    } // EmailValidationThread

    //------------------------------------------------------------------------------
    // PURPOSE : Mailing loop: creates, processes and notifies the job instances
    //           when the server is authorized to send the emails
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    private static void BralaviaMailing()
    {
      DateTime _now = WGDB.Now;

      while (true)
      {
        _now = WGDB.Now;

        // The sleep comes before any work, so a new thread waits before its first cycle. Example:
        // at 10:57 or 10:05 the wait is one minute; at 10:30 it is five minutes.
        if (_now.Minute >= 55 || _now.Minute <= 10)
        {
          Thread.Sleep(WAIT_SHORT);
        }
        else
        {
          Thread.Sleep(WAIT_FOR_AUTHORIZED_SERVER);
        }
        
        // Settings are reread every cycle, so changes take effect without a restart. On failure
        // the cycle is skipped and the next sleep follows.
        if (!ReadParameters(K_BRALAVIA_MAILING_GROUP, out m_mailing_parameters))
        {
          Log.Error("Can't read Mailing Parameters!");
        }
        else if (!CheckAuthorizedServer(m_mailing_parameters.authorized_server_list))
        {
          // With the sleep at the top of the loop, an unauthorized machine checks again about
          // every six or ten minutes (one or five minutes plus these five).
          Thread.Sleep(WAIT_FOR_AUTHORIZED_SERVER);
        }
        else
        {
          try
          {
            // Order matters: instances created here are READY and are processed in the same cycle,
            // and any left PROCESSED are then picked up by the notify step. Processing runs even
            // with Enabled off, so instances inserted through the public DB_InsertInstance
            // overloads still move on.
            if (m_mailing_parameters.enabled)
            {
              CreateJobInstances();
            }
            
            ProcessJobInstances(false);

            if (m_mailing_parameters.smtp_enabled)
            {
              NotifyJobInstancesProcessed(false);
            }
          }
          catch (Exception ex)
          {
            // An exception ends only this cycle; the loop carries on after the next sleep.
            Log.Exception(ex);
          }
        }
      }
    } // BralaviaMailing

    //------------------------------------------------------------------------------
    // PURPOSE : Check the account's email to show ready for validate.
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    private static void AccountEmailValidation()
    {
      while (true)
      {
        // Polls every 15 seconds and has no creation step. It handles only the instances that
        // GetInstances returns for the validation filter, MI_TYPE 17.
        Thread.Sleep(15000);

        if (!ReadParameters(K_EMAIL_VALIDATION_GROUP, out m_mailing_parameters))
        {
          Log.Error("Can't read Email Validation Mailing Parameters!");
        }
        else if (!CheckAuthorizedServer(m_mailing_parameters.authorized_server_list))
        {
          Thread.Sleep(WAIT_FOR_AUTHORIZED_SERVER);
        }
        else
        {
          try
          {
            ProcessJobInstances(true);

            if (m_mailing_parameters.smtp_enabled)
            {
              NotifyJobInstancesProcessed(true);
            }
          }
          catch (Exception ex)
          {
            Log.Exception(ex);
          }
        }
      }
    } // AccountEmailValidation

    //------------------------------------------------------------------------------
    // PURPOSE : Check if the server is authorized to Send the emails
    //            
    //  PARAMS :
    //      - INPUT :
    //          - AuthorizedServerList
    //
    // RETURNS :
    //      - OUTPUT :
    //                true / false
    //
    private static Boolean CheckAuthorizedServer(String AuthorizedServerList)
    {
      String[] _list_sep = new String[1];

      try
      {

        String _machine_name = System.Environment.MachineName.Trim().ToUpper();

        _list_sep[0] = ",";

        // Names are compared trimmed and upper-cased, and empty entries are dropped. Example: a
        // list ' srv1 , SRV2,,' matches a machine named SRV1 or srv2. A null list makes Split
        // throw, and the empty catch turns that into false.
        foreach (String _server in AuthorizedServerList.Split(_list_sep, StringSplitOptions.RemoveEmptyEntries))
        {
          if (_server.Trim().ToUpper() == _machine_name)
          {
            return true;
          }
        }
      }
      catch
      { 
      }

      return false;
    } // CheckAuthorizedServer

    //------------------------------------------------------------------------------
    // PURPOSE : Creates the JobInstances depending on their schedule.
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    private static void CreateJobInstances()
    {
      DataTable _sched;
      SqlCommand _sql_cmd;
      SqlTransaction _trx;
      SqlConnection _sql_conn;
      Int64 _prog_id;
      String _prog_name;
      MAILING_PROGRAMMING_TYPE _prog_type;
      String _address_list;
      String _subject;
      Int32 _weekday;
      Int32 _time_from;
      Int32 _time_to;
      Int32 _time_step;
      DateTime _now;
      Int32 _sched_time;
      DateTime _last_process_ok;
      DateTime _sched_date;
      TimeSpan _time_since_day_opening;
      Boolean _already_processed;

      _sql_conn = null;
      try
      {
        // MP_NOW comes from the database clock, so every schedule comparison uses server time.
        // MP_LAST_PROCESS_OK is the insert time of the programming's newest instance, or one day
        // ago when it has none, so a new programming becomes due on its first matching slot.
        StringBuilder _sb_sql = new StringBuilder();
        _sb_sql.AppendLine("SELECT   MP_PROG_ID ");
        _sb_sql.AppendLine("       , MP_NAME ");
        _sb_sql.AppendLine("       , MP_TYPE ");
        _sb_sql.AppendLine("       , MP_ADDRESS_LIST ");
        _sb_sql.AppendLine("       , MP_SUBJECT ");
        _sb_sql.AppendLine("       , MP_SCHEDULE_WEEKDAY ");
        _sb_sql.AppendLine("       , MP_SCHEDULE_TIME_FROM ");
        _sb_sql.AppendLine("       , MP_SCHEDULE_TIME_TO ");
        _sb_sql.AppendLine("       , MP_SCHEDULE_TIME_STEP ");
        _sb_sql.AppendLine("       , GETDATE () AS MP_NOW ");
        _sb_sql.AppendLine("       , (SELECT   ISNULL(MAX(MI_DATETIME), GETDATE() - 1) ");
        _sb_sql.AppendLine("            FROM   MAILING_INSTANCES ");
        _sb_sql.AppendLine("           WHERE   MI_PROG_ID = MP_PROG_ID ");
        _sb_sql.AppendLine("         ) AS MP_LAST_PROCESS_OK ");
        _sb_sql.AppendLine("  FROM   MAILING_PROGRAMMING ");
        _sb_sql.AppendLine(" WHERE   MP_ENABLED = 1 ");
        _sb_sql.AppendLine("ORDER BY MP_PROG_ID ");

        // One connection serves the read and every per-row transaction; the finally disposes it.
        _sql_conn = WGDB.Connection();
        _sql_cmd = new SqlCommand(_sb_sql.ToString(), _sql_conn);

        _sched = new DataTable("PROGRAMMING");

        using (SqlDataAdapter _sql_da = new SqlDataAdapter())
        {
          _sql_da.SelectCommand = _sql_cmd;
          _sql_da.Fill(_sched);
        }

        _sql_cmd.Dispose();
        _sql_cmd = null;

        _already_processed = false;

        foreach (DataRow row in _sched.Rows)
        {
          _trx = null;

          // Each programming runs in its own try, but an exception returns from the whole method,
          // so later programmings wait for the next cycle.
          try
          {
            _prog_type = (MAILING_PROGRAMMING_TYPE)row["MP_TYPE"];

            // Check Gaming Tables licence
            switch (_prog_type)
            {
              // These two types never get instances from this schedule loop.
              case MAILING_PROGRAMMING_TYPE.WXP_MACHINE_METERS:
              case MAILING_PROGRAMMING_TYPE.EMAIL_VALIDATION:
                continue;

              case MAILING_PROGRAMMING_TYPE.HOURLY_SCORE_REPORT:

                // The hourly score report is scheduled only when both gaming-table checks pass;
                // otherwise it is skipped without a log entry.
                if (!GamingTableBusinessLogic.IsEnabledGTWinLoss() || !GamingTableBusinessLogic.IsEnabledGTPlayerTracking())
                {
                  continue;
                }

                break;

              default:
                break;
            }

            _prog_id = (Int64)row["MP_PROG_ID"];
            _prog_name = (String)row["MP_NAME"];
            _address_list = (String)row["MP_ADDRESS_LIST"];
            _subject = (String)row["MP_SUBJECT"];
            _weekday = (Int32)row["MP_SCHEDULE_WEEKDAY"];
            _time_from = (Int32)row["MP_SCHEDULE_TIME_FROM"];
            _time_to = (Int32)row["MP_SCHEDULE_TIME_TO"];
            _time_step = (Int32)row["MP_SCHEDULE_TIME_STEP"];
            _now = (DateTime)row["MP_NOW"];
            _last_process_ok = (DateTime)row["MP_LAST_PROCESS_OK"];

            // Drop seconds
            _now = new DateTime(_now.Year, _now.Month, _now.Day, _now.Hour, _now.Minute, 0);

            // Calculate the sched time of this process (today)
            _time_since_day_opening = _now.Subtract(_now.Date);
            // Seconds since midnight pick today's slot. Example: from 28800 (08:00) to 64800
            // (18:00), step 3600, now 10:30 (37800) gives 36000, a slot at 10:00.
            _sched_time = CalculateSchedTime((Int32)_time_since_day_opening.TotalSeconds,
                                    _time_from, _time_to, _time_step);

            // A negative value means no slot was found; the programming is logged and skipped for
            // this pass.
            if (_sched_time < 0)
            {
              Log.Error("WCP_Mailing: Error calculating Sched Time. ProgId: " + _prog_id + ", Name: " + _prog_name + ".");

              continue;
            }

            // The slot is today's midnight plus the slot seconds. When CalculateSchedTime wrapped
            // past midnight, its remainder already maps the slot into today; for example, a 22:00
            // to 06:00 window at 01:00 gives 00:00 today.
            _sched_date = new DateTime(_now.Year, _now.Month, _now.Day);
            _sched_date = _sched_date.AddSeconds(_sched_time);

            // An instance is due only when the weekday matches, none was inserted since the slot,
            // and the slot is at least five minutes old. Each insert gets its own transaction on
            // the shared connection. A duplicate-key insert counts as success, so the commit still
            // runs.
            if (HaveToProcess(_prog_type, _now, _sched_date, _last_process_ok, _weekday, _time_from, _time_to))
            {
              // Begin Transaction
              _trx = _sql_conn.BeginTransaction();

              // Insert Instance
              DB_InsertInstance(_prog_id, _sched_date, _prog_name, _prog_type,
                                _address_list, _subject,
                                out _already_processed,
                                _trx);

              // End Transaction
              _trx.Commit();
            } // HaveToProcess
          }
          catch (Exception ex)
          {
            Log.Exception(ex);

            return;
          }
        } // Programming
      }
      // Prevent memory leak.
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Dispose();
          _sql_conn = null;
        }
      }

      return;
    } // CreateJobInstances

    /// <summary>
    /// Process the job instance
    /// </summary>
    private static void ProcessJobInstances(Boolean IsEmailValidation)
    {
      DataTable _instances;
      MailingInstance _instance;

      // Null means the query failed and was logged; an empty table just means nothing is READY.
      _instances = GetInstances(MAILING_INSTANCES_STATUS.READY, IsEmailValidation);

      if (_instances == null)
      {
        return;
      }

      foreach (DataRow row in _instances.Rows)
      {
        try
        {
          // A null result skips the row. An exception ends the pass, leaving later READY rows for
          // the next cycle.
          _instance = MailingInstance.Create((Int64)row["MI_MAILING_INSTANCE_ID"]);

          if (_instance != null)
          {
            _instance.Process();
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);

          return;
        }
      }

      return;
    } // ProcessJobInstances

    //------------------------------------------------------------------------------
    // PURPOSE : Generates the hourly score report file for testing purposes.
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    public static void TestEmail()
    {
      String _filename;
      String _path_file;               
      DateTime _last_week_from;                                        
      DateTime _last_week_to;                                          
                                                                       
      Dictionary<String, String> _excel_header_data;
      Int32 _site_id;
      String _site_name;
      DataSet _data;

      _excel_header_data = new Dictionary<string, string>();
      _site_id = GeneralParam.GetInt32("Site", "Identifier");
      _site_name = GeneralParam.GetString("Site", "Name");
      _excel_header_data.Add("SITE", _site_id.ToString() + " - " + _site_name);
      _excel_header_data.Add("Site Id: ", _site_id.ToString());
      _excel_header_data.Add(Resource.String("STR_GENERATED"), Format.CustomFormatDateTime(WGDB.Now, true));
      _excel_header_data.Add(Resource.String("STR_GENERATED_BY"), Environment.UserName + "@" + Environment.MachineName);                                  
                                                                       
      // The window starts at the opening for 45 minutes before now, moved back two days, and ends
      // one day later.
      _last_week_from = WELVOLIA.CommonA.Misc.Opening(WGDB.Now.AddMinutes(-45));       
      _last_week_from = _last_week_from.AddDays(-2);                   
      _last_week_to = _last_week_from.AddDays(1);       
                                                                                         
      _filename = GetAttachmentFilename(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT").Replace(' ', '_').ToUpper(), _last_week_from, _last_week_to);
      _path_file = _filename + ".xml";

      // Write Attachment data to temp file.
      if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, ""))
      {
        Log.Error("SendEmail: Error writing file " + _path_file + ".");
      }

      // HourlyScoreReport.Mode 1 selects the generic loader and converter; any other value selects
      // the default pair. SendEmail's HOURLY_SCORE_REPORT case makes the same choice.
      if (GeneralParam.GetInt32("GamingTables", "HourlyScoreReport.Mode") == 1)
      {
        MailingInstance.HourlyScoreReport.LoadFormattedDataGeneric(out _data, _last_week_from);
        if (!ExcelConversion.HourlyScoreReportToExcelGeneric(_data, _last_week_from, ref _filename, _excel_header_data))
        {
          Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
        }
      }
      else
      {
        MailingInstance.HourlyScoreReport.LoadFormattedData(out _data, _last_week_from);
        if (!ExcelConversion.HourlyScoreReportToExcel(_data, _last_week_from, ref _filename, _excel_header_data))
        {
          Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
        }
      }

      Attachment _att = new Attachment(_filename, "application/octet-stream");

    } // TestEmail

    //------------------------------------------------------------------------------
    // PURPOSE : Get the MailingInstances: to be processed.
    //
    //  PARAMS :
    //      - INPUT :
    //            - Status: To SELECT
    //            - IsEmailValidation
    //
    // RETURNS :
    //      - OUTPUT :
    //                
    //      RETURNS:
    //               null: Not processed
    //               DataTable : processed ok
    //
    private static DataTable GetInstances(MAILING_INSTANCES_STATUS Status, Boolean IsEmailValidation)
    {

      DataTable _instances;
      String _email_validation_filter;

      try
      {
        // The DB_TRX is used only to read and is never committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _instances = new DataTable("INSTANCES");
          // Builds ' AND MI_TYPE = 17' for the validation loop and ' AND MI_TYPE != 17' otherwise,
          // so the two loops split the table between them with no overlap.
          _email_validation_filter = String.Format(" AND MI_TYPE {0} 17", IsEmailValidation ? "=" : "!=");

          StringBuilder _sb;
          _sb = new StringBuilder();
          _sb.AppendLine("SELECT   MI_MAILING_INSTANCE_ID ");
          _sb.AppendLine("       , MI_PROG_ID ");
          _sb.AppendLine("       , MI_PROG_DATE ");
          _sb.AppendLine("       , MI_PROG_DATA ");
          _sb.AppendLine("       , MI_TYPE ");
          _sb.AppendLine("       , MI_ADDRESS_LIST ");
          _sb.AppendLine("       , MI_SUBJECT ");
          _sb.AppendLine("       , MI_MESSAGE ");
          _sb.AppendLine("  FROM   MAILING_INSTANCES ");
          _sb.AppendLine(" WHERE   MI_STATUS = @pStatus ");
          _sb.AppendLine(_email_validation_filter);
          // Sorting by programming, then slot date, then data sends each programming's instances
          // oldest slot first.
          _sb.AppendLine("ORDER BY MI_PROG_ID ");
          _sb.AppendLine("       , MI_PROG_DATE ");
          _sb.AppendLine("       , MI_PROG_DATA ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {

            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;

            using (SqlDataAdapter _da = new SqlDataAdapter())
            {
              _da.SelectCommand = _cmd;
              _da.Fill(_instances);
            }
          }

          return _instances;
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Null is returned only after a logged exception.
      return null;
    } // GetInstances

    //------------------------------------------------------------------------------
    // PURPOSE : Send email and update status of the MailingInstance
    //            
    //  PARAMS :
    //      - INPUT :
    //                NONE
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    //
    private static void NotifyJobInstancesProcessed(Boolean IsEmailValidation)
    {
      DataTable _instances;

      _instances = GetInstances(MAILING_INSTANCES_STATUS.PROCESSED, IsEmailValidation);
      if (_instances == null)
      {
        return;
      }

      String _address_list;
      String _subject;
      String _body;

      // Rows are sent one at a time, and NotifyJobInstanceProcessed records its own send failures.
      // An exception here, such as a NULL column in the casts below, stops the remaining rows
      // until the next cycle.
      foreach (DataRow row in _instances.Rows)
      {
        // Send Email (delete or cancel mi)
        // Update (undestroy or fail mi)
        try
        {
          Int64 _mailing_instance_id;
          _mailing_instance_id = (Int64)row["MI_MAILING_INSTANCE_ID"];
          _address_list = (String)row["MI_ADDRESS_LIST"];
          _subject = (String)row["MI_SUBJECT"];
          _body = (String)row["MI_MESSAGE"];

          NotifyJobInstanceProcessed(_mailing_instance_id, _address_list, _subject, _body);
        }
        catch (Exception ex)
        {
          Log.Exception(ex);

          return;
        }
      }
    } // NotifyJobInstancesProcessed

    //------------------------------------------------------------------------------
    // PURPOSE : Calculate scheduled time of the day.
    //            
    //  PARAMS :
    //      - INPUT :
    //          - TimeNow
    //          - TimeFrom
    //          - TimeTo
    //          - TimeStep
    //
    // RETURNS :
    //      - OUTPUT :
    //          - TimeSched
    //      RETURNS:
    //               SecondsSinceStartOfDay
    //
    private static Int32 CalculateSchedTime(Int32 TimeNow, Int32 TimeFrom, Int32 TimeTo, Int32 TimeStep)
    {
      Int32 _time_top;

      // A zero step means one slot a day at TimeFrom, whatever the current time.
      if (TimeStep == 0)
      {
        return TimeFrom;
      }

      // Not allowed => 05-05 to 05-05
      // Correct     => 05-05 to 04-05

      if (TimeFrom >= TimeTo)
      {
        // Example: 22:00 to 06:00 is 79200 to 21600, so TimeTo becomes 108000. Equal bounds give a
        // full 24-hour window.
        TimeTo += SECONDS_IN_ONE_DAY; // add 1 day
      }

      if (TimeFrom > TimeNow)
      {
        // A time earlier than TimeFrom belongs to the window that began yesterday. Example: at
        // 01:00 (3600) with TimeFrom 79200, TimeNow becomes 90000.
        TimeNow += SECONDS_IN_ONE_DAY; // add 1 day
      }

      // Walks the slots from TimeFrom. With 22:00 to 06:00, step 7200 and TimeNow 90000, the
      // second slot, 86400 to 93600, contains it, and 86400 % 86400 gives 0, midnight.
      for (Int32 _time = TimeFrom; _time <= TimeTo; _time += TimeStep)
      {
        _time_top = _time + TimeStep;

        //    From                To
        // ---|-------------------|---
        //    _time   TimeNow    _time_top

        if (_time <= TimeNow && TimeNow <= _time_top)
        {
          return (_time % SECONDS_IN_ONE_DAY); // if (TimeNow == _time_top) => return 0
        }

        //    From                To
        // ---|-------------------|---
        //    _time   _time_top  TimeNow   

        if (_time_top > TimeTo)
        {
          // When TimeNow lies past the window, the last slot starting inside it is returned.
          // Example: 08:00 to 18:00, step 3600, at 05:00 (104400 after the shift) gives 64800,
          // 18:00 today, which HaveToProcess then finds still in the future.
          return (_time % SECONDS_IN_ONE_DAY); // Overflow (_time = 47:50, _time_top = 53:50)
        }
      }

      // Reached only if the loop finishes without returning.
      return -1;
    } // CalculateSchedTime

    //------------------------------------------------------------------------------
    // PURPOSE : Check if Now we have to Process
    //            
    //  PARAMS :
    //      - INPUT :
    //          - ProgType
    //          - DateNow
    //          - DateSched
    //          - DateLastProcessOk
    //          - Weekday
    //          - TimeFrom
    //          - TimeTo
    //      - OUTPUT : None
    //
    // RETURNS :
    //          True/False
    //
    private static Boolean HaveToProcess(MAILING_PROGRAMMING_TYPE ProgType,
                                          DateTime DateNow,
                                          DateTime DateSched,
                                          DateTime DateLastProcessOk,
                                          Int32 Weekday,
                                          Int32 TimeFrom,
                                          Int32 TimeTo)
    {
      Int32 _day_of_week;
      Int32 _now_time;
      TimeSpan _time_since_day_opening;

      // Reduce by delay minutes
      DateNow = DateNow.AddSeconds(-DELAY_DAILY_STATISTICS_SECS);

      // Calculate the sched time of this process (today)
      _time_since_day_opening = DateNow.Subtract(DateNow.Date);
      _now_time = (Int32)_time_since_day_opening.TotalSeconds;

      // Check Day of Week
      _day_of_week = (1 << (Int32)WELVOLIA.CommonA.Misc.Opening(DateNow).DayOfWeek);
      // Weekday is a bit mask indexed by the DayOfWeek of the opening for the delayed time: Sunday
      // is 1, Monday 2, up to Saturday 64. Example: 62 allows Monday to Friday, so on a Saturday
      // bit 64 is missing and false is returned.
      if ((Weekday & _day_of_week) != _day_of_week)
      {
        return false;
      }

      // MI_DATETIME is the insert time, so an instance inserted at or after the slot means the
      // slot is done. This stops the same slot from being inserted again each cycle.
      if (DateLastProcessOk >= DateSched)
      {
        return false;
      }

      // Example: slot 10:00 and now 10:03 give a delayed now of 09:58, so the slot is not due yet;
      // at 10:05 the delayed now is 10:00 and it is due.
      if (!(DateSched <= DateNow))
      {
        return false;
      }

      return true;

    } // HaveToProcess

    //------------------------------------------------------------------------------
    // PURPOSE : Normalize the address list separators
    //            
    //  PARAMS :
    //      - INPUT :
    //          - AddressList
    //
    // RETURNS :
    //      - OUTPUT :
    //                Comma separated address list
    //
    private static String FormatAddressList(String AddressList)
    {
      String[] list_sep = new String[2];
      // Split with no arguments breaks on any whitespace. The pieces are then split again on ';'
      // and ',' with empty pieces dropped. Example: 'A; B,,C' becomes 'A;' and 'B,,C', then
      // 'A;,B,,C', then 'A,B,C'. The result is the comma-separated form that
      // MailAddressCollection.Add accepts for several addresses.
      String[] list_of_server = AddressList.Split();
      String server_name;
      server_name = String.Join(",", list_of_server);

      list_sep[0] = ";";
      list_sep[1] = ",";

      list_of_server = server_name.Split(list_sep, StringSplitOptions.RemoveEmptyEntries);
      String sServerName = String.Join(",", list_of_server);

      return sServerName;
    } // FormatAddressList

    //------------------------------------------------------------------------------
    // PURPOSE : Send email and update instance status
    //            
    //  PARAMS :
    //      - INPUT :
    //          - Int64 MailingInstanceId
    //          - String AddressList
    //          - String Subject
    //          - String Body
    //
    // RETURNS :
    //      - OUTPUT :
    //                NONE
    // 
    private static void NotifyJobInstanceProcessed(Int64 MailingInstanceId, String AddressList, String Subject, String Body)
    {
      MAILING_INSTANCES_STATUS _old_status;
      MAILING_INSTANCES_STATUS _new_status;
      String _messages;
      Exception _inner;

      _old_status = MAILING_INSTANCES_STATUS.PROCESSED;
      _new_status = MAILING_INSTANCES_STATUS.NOTIFIED;

      // Every status change for one instance shares this transaction and is committed together at
      // the end.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        try
        {
          // Lock the instance
          if (!DB_UpdateInstance(MailingInstanceId, _old_status, _new_status, "", "", _db_trx.SqlTransaction))
          {
            // A false result means zero rows were changed or the update failed. Either way the
            // instance is not PROCESSED any more or could not be claimed, so it is left alone and
            // nothing is committed.
            return;
          }

          // From here on the row is NOTIFIED inside this transaction, so the final update must
          // name NOTIFIED as the old status. A false result from SendEmail ends in FAIL_NOT_SENT.
          // Success writes NOTIFIED again, which still matches one row and lets the commit run.
          _old_status = MAILING_INSTANCES_STATUS.NOTIFIED;
          _new_status = MAILING_INSTANCES_STATUS.FAIL_NOT_SENT;

          if (SendEmail(m_mailing_parameters, MailingInstanceId, AddressList, Subject, Body, true))
          {
            _new_status = MAILING_INSTANCES_STATUS.NOTIFIED;
          }
        }
        catch (Exception _ex)
        {
          // Only an exception thrown by SendEmail leads here, since DB_UpdateInstance catches its
          // own. FAIL_UNABLE_TO_SEND_EMAIL is turned back into PROCESSED by DB_UpdateInstance
          // while the slot is under a day old, so the send is retried next cycle.
          _messages = "                                    " + _ex.Message;
          _new_status = MAILING_INSTANCES_STATUS.FAIL_UNABLE_TO_SEND_EMAIL;

          _inner = _ex;
          // Adds each inner exception's message on its own line, outermost first.
          while (_inner.InnerException != null)
          {
            _inner = _inner.InnerException;
            _messages = _messages + "\r\n                                    " + _inner.Message;
          }

          Log.Error("   Mailing. Exception:\r\n" + _messages
                  + "\r\n                                 SendEmail: SMTP: " + m_mailing_parameters.smtp_server + ":" + m_mailing_parameters.smtp_port
                  + ", SSL: " + m_mailing_parameters.smtp_secured.ToString()
                  + ",\r\n                                 User: " + m_mailing_parameters.smtp_username
                  + ", Domain: " + m_mailing_parameters.smtp_domain
                  + ", AddressList " + AddressList + ".");
        }

        // The commit happens only when the final update changes exactly one row. Otherwise the
        // DB_TRX is disposed uncommitted, and the earlier PROCESSED to NOTIFIED step is not
        // committed either.
        if (DB_UpdateInstance(MailingInstanceId, _old_status, _new_status, "", "", _db_trx.SqlTransaction))
        {
          _db_trx.Commit();
        }
      }
    } // NotifyJobInstanceProcessed

    //------------------------------------------------------------------------------
    // PURPOSE : Read the mailing instance data
    //            
    //  PARAMS :
    //      - INPUT :
    //          - Int64 MailingInstanceId
    //      - OUTPUT :
    //          - Name
    //          - DateSched
    //          - ProgType
    //          - Subject
    //          - Body
    //
    //    RETURNS:
    //      - true:   Read ok
    //      - false:  Error
    // 

    internal static Boolean ReadInstance(Int64 MailingInstanceId, out String Name, out DateTime DateSched, out MAILING_PROGRAMMING_TYPE ProgType, out String Subject, out String Body)
    {
      SqlConnection _sql_conn;
      SqlDataReader _rd;

      // Outputs start as defaults. When no row matches, true is still returned with these values,
      // and SendEmail then treats the instance as STATISTICS.
      Name = "";
      DateSched = DateTime.MinValue;
      ProgType = MAILING_PROGRAMMING_TYPE.STATISTICS;
      Subject = "";
      Body = "";

      _sql_conn = null;
      _rd = null;

      try
      {
        _sql_conn = WGDB.Connection();
        StringBuilder _sb_sql = new StringBuilder();
        _sb_sql.AppendLine("SELECT   MI_NAME ");
        _sb_sql.AppendLine("       , MI_PROG_DATE ");
        _sb_sql.AppendLine("       , MI_TYPE ");
        _sb_sql.AppendLine("       , MI_SUBJECT ");
        _sb_sql.AppendLine("       , MI_MESSAGE ");
        _sb_sql.AppendLine("  FROM   MAILING_INSTANCES ");
        _sb_sql.AppendLine(" WHERE   MI_MAILING_INSTANCE_ID = @pMailingInstanceId ");

        using (SqlCommand _cmd = new SqlCommand(_sb_sql.ToString(), _sql_conn))
        {
          _cmd.Parameters.Add("@pMailingInstanceId", SqlDbType.BigInt).Value = MailingInstanceId;

          _rd = _cmd.ExecuteReader();

          if (_rd.Read())
          {
            // Columns are read by position in SELECT order. A NULL in any of them throws, which is
            // logged and returns false.
            Name = _rd.GetString(0);
            DateSched = _rd.GetDateTime(1);
            ProgType = (MAILING_PROGRAMMING_TYPE)_rd.GetInt32(2);
            Subject = _rd.GetString(3);
            Body = _rd.GetString(4);
          }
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
        // The reader is closed before the connection. The connection close is wrapped so that a
        // failure there cannot replace the result.
        if (_rd != null)
        {
          _rd.Close();
          _rd.Dispose();
          _rd = null;
        }

        if (_sql_conn != null)
        {
          try { _sql_conn.Close(); }
          catch { }

          _sql_conn = null;
        }
      }

    } // ReadInstance


    //------------------------------------------------------------------------------
    // PURPOSE : Get the file's name to send.
    //            
    //  PARAMS :
    //      - INPUT:
    //          - FileName
    //          - DateFrom
    //          - DateTo
    //
    // RETURNS :
    //      - OUTPUT : None
    //
    private static String GetAttachmentFilename(String FileName, DateTime DateFrom, DateTime DateTo)
    {
      Int32 _site_id;
      String _site_name;
      String _dates;

      // A non-numeric site identifier leaves _site_id at 0, which is written as '000'.
      Int32.TryParse(GeneralParam.Value("Site", "Identifier"), out _site_id);
      _site_name = GeneralParam.Value("Site", "Name");
      // Equal dates give a single date part. Example: site 5, site name S, same from and to gives
      // <dir>/NAME-005-yyyyMMdd-S; different dates give yyyyMMdd-yyyyMMdd.
      _dates = DateFrom.ToString("yyyyMMdd");
      if (DateFrom != DateTo)
      {
        _dates = _dates + "-" + DateTo.ToString("yyyyMMdd");
      }

      // The path is under the process's current directory and has no extension; callers add one.
      return Directory.GetCurrentDirectory() + System.IO.Path.DirectorySeparatorChar + FileName +
             "-" + _site_id.ToString("000") + "-" + _dates + "-" +
             _site_name;
    } // GetAttachmentFilename

    //------------------------------------------------------------------------------
    // PURPOSE : Get the file's name to send for a month.
    //            
    //  PARAMS :
    //      - INPUT:
    //          - FileName
    //          - Year
    //          - Month
    //
    // RETURNS :
    //      - OUTPUT : None
    //
    private static String GetAttachmentFilename(String FileName, Int32 Year, Int32 Month)
    {
      Int32 _site_id;
      String _site_name;
      String _dates;

      Int32.TryParse(GeneralParam.Value("Site", "Identifier"), out _site_id);
      _site_name = GeneralParam.Value("Site", "Name");
      // The month name follows the current culture; month 3 of year Y under English gives 'March
      // Y', so the name contains a space.
      _dates = new DateTime(Year, Month, 1).ToString("MMMM yyyy");

      return Directory.GetCurrentDirectory() + System.IO.Path.DirectorySeparatorChar + FileName +
             "-" + _site_id.ToString("000") + "-" + _dates + "-" +
             _site_name;
    } // GetAttachmentFilename


    #region insertar programacion en BBDD

    // PURPOSE :    Insert mailing values

    //  PARAMS :
    //      - INPUT :
    //          - ProgID
    //          - DateSched
    //          - ProgType
    //          - AddressList
    //          - Subject
    //          - SqlTrx
    //      - OUTPUT :
    //
    // RETURNS :        true / false
    //

    /// <summary>
    /// Mailing Insert data
    /// </summary>

    private static Boolean DB_InsertInstance(Int64 ProgId, DateTime DateSched, String ProgName, MAILING_PROGRAMMING_TYPE ProgType,
                                            String AddressList, String Subject,
                                            out Boolean AlreadyProcessed,
                                            SqlTransaction SqlTrx)
    {
      // Scheduler form: the programming's real id, READY status, an empty body and ProgData 0.
      String Body = "";
      Int64 ProgData = 0;

      return DB_InsertInstance(ProgId, DateSched, ProgName, ProgType,
                                AddressList, Subject, Body, MAILING_INSTANCES_STATUS.READY, ProgData,
                                out AlreadyProcessed,
                                SqlTrx);
    }

    public static Boolean DB_InsertInstance(DateTime DateSched, String ProgName, MAILING_PROGRAMMING_TYPE ProgType,
                                             String AddressList, String Subject, String Body,
                                             MAILING_INSTANCES_STATUS Status, SqlTransaction SqlTrx)
    {
      // Inserts with MI_PROG_ID -1 and discards the duplicate flag.
      Int64 ProgId = -1;
      Boolean AlreadyProcessed;
      Int64 ProgData = 0;

      return DB_InsertInstance(ProgId, DateSched, ProgName, ProgType,
                                AddressList, Subject, Body, Status, ProgData,
                                out AlreadyProcessed,
                                SqlTrx);
    }

    public static Boolean DB_InsertInstance(DateTime DateSched, String ProgName, MAILING_PROGRAMMING_TYPE ProgType,
                                            String AddressList, String Subject, String Body,
                                            MAILING_INSTANCES_STATUS Status, Int64 ProgData, SqlTransaction SqlTrx)
    {
      Boolean _already_processed;
      // Same as the previous overload, but ProgData is passed through; the core overload keeps it
      // only for two types.
      return DB_InsertInstance(-1, DateSched, ProgName, ProgType,
                                AddressList, Subject, Body, Status, ProgData,
                                out _already_processed,
                                SqlTrx);
    }

    /// <summary>
    /// Mailing Insert data V2
    /// </summary>
    public static Boolean DB_InsertInstance(DateTime DateSched, MAILING_PROGRAMMING_TYPE ProgType, String Body,
                                            MAILING_INSTANCES_STATUS Status, SqlTransaction SqlTrx)
    {
      Int64 _prog_id;
      String _address_list;
      String _prog_name;
      String _subject;
      String _site_id;
      String _site_name;
      Boolean _already_processed;
      Int64 _prog_data;
      _prog_data = 0;
      try
      {
        //access the mailing configuration
        StringBuilder _sb_sql = new StringBuilder();
        // The newest enabled programming of the given type supplies the id, recipients, name and
        // subject template.
        _sb_sql.AppendLine("SELECT   TOP 1 ");
        _sb_sql.AppendLine("         MP_PROG_ID ");
        _sb_sql.AppendLine("       , MP_ADDRESS_LIST ");
        _sb_sql.AppendLine("       , MP_NAME ");
        _sb_sql.AppendLine("       , MP_SUBJECT ");
        _sb_sql.AppendLine("  FROM   MAILING_PROGRAMMING ");
        _sb_sql.AppendLine(" WHERE   MP_TYPE    = @pProgType ");
        _sb_sql.AppendLine("   AND   MP_ENABLED = 1");
        _sb_sql.AppendLine("ORDER BY MP_PROG_ID DESC ");

        using (SqlCommand _cmd = new SqlCommand(_sb_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pProgType", SqlDbType.Int).Value = ProgType;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              // When no enabled programming of this type exists, nothing is inserted and true is
              // returned.
              return true;
            }
            _prog_id = _reader.GetInt64(0);
            _address_list = _reader.GetString(1);
            _prog_name = _reader.GetString(2);
            _subject = _reader.GetString(3);
          }
        }


        // Site values and the slot feed FormatMsgSubject, which can rewrite _subject through ref
        // before it is stored.
        _site_id = GeneralParam.Value("Site", "Identifier");
        _site_name = GeneralParam.Value("Site", "Name");

        //format the email subject
        MailingInstance.FormatMsgSubject(ProgType, _prog_name, _site_id, _site_name, DateTime.MinValue, DateSched, ref _subject);

        //insert the instance
        return DB_InsertInstance(_prog_id, DateSched, _prog_name, ProgType,
                                   _address_list, _subject, Body, Status, _prog_data,
                                   out _already_processed,
                                   SqlTrx);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    /// <summary>
    /// Mailing Insert data
    /// </summary>

    private static Boolean DB_InsertInstance(Int64 ProgId, DateTime DateSched, String ProgName, MAILING_PROGRAMMING_TYPE ProgType,
                                             String AddressList, String Subject, String Body,
                                             MAILING_INSTANCES_STATUS Status, Int64 ProgData,
                                             out Boolean AlreadyProcessed,
                                             SqlTransaction SqlTrx)
    {
      Int64 _aux_prog_data = 0;
      AlreadyProcessed = false;

      try
      {
        // MI_PROG_DATA keeps the given value only for PLAIN_TEXT_DATA_REPORT and
        // HOURLY_SCORE_REPORT; every other type stores 0.
        if (ProgType == MAILING_PROGRAMMING_TYPE.PLAIN_TEXT_DATA_REPORT || ProgType == MAILING_PROGRAMMING_TYPE.HOURLY_SCORE_REPORT)
        {
          _aux_prog_data = ProgData;
        }

        StringBuilder _sb_sql = new StringBuilder();
        _sb_sql.AppendLine("INSERT INTO MAILING_INSTANCES (MI_PROG_ID ");
        _sb_sql.AppendLine("                             , MI_PROG_DATE ");
        _sb_sql.AppendLine("                             , MI_PROG_DATA ");
        _sb_sql.AppendLine("                             , MI_NAME ");
        _sb_sql.AppendLine("                             , MI_TYPE ");
        _sb_sql.AppendLine("                             , MI_DATETIME ");
        _sb_sql.AppendLine("                             , MI_ADDRESS_LIST ");
        _sb_sql.AppendLine("                             , MI_SUBJECT ");
        _sb_sql.AppendLine("                             , MI_MESSAGE ");
        _sb_sql.AppendLine("                             , MI_STATUS ");
        _sb_sql.AppendLine("                              ) ");
        _sb_sql.AppendLine("                       VALUES (@pProgId ");
        _sb_sql.AppendLine("                             , @pProgDate ");
        _sb_sql.AppendLine("                             , @pProgData ");
        _sb_sql.AppendLine("                             , @pName ");
        _sb_sql.AppendLine("                             , @pType ");
        _sb_sql.AppendLine("                             , GETDATE () ");
        _sb_sql.AppendLine("                             , @pAddressList ");
        _sb_sql.AppendLine("                             , @pSubject ");
        _sb_sql.AppendLine("                             , @pBody ");
        _sb_sql.AppendLine("                             , @pStatus ) ");

        // MI_DATETIME is set to the database time of insert; CreateJobInstances reads its maximum
        // back as the last processing time.
        using (SqlCommand _cmd = new SqlCommand(_sb_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pProgId", SqlDbType.BigInt).Value = ProgId;
          _cmd.Parameters.Add("@pProgDate", SqlDbType.DateTime).Value = DateSched;
          _cmd.Parameters.Add("@pProgData", SqlDbType.BigInt).Value = _aux_prog_data;
          _cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = ProgName;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = ProgType;
          _cmd.Parameters.Add("@pAddressList", SqlDbType.NVarChar).Value = AddressList;
          _cmd.Parameters.Add("@pSubject", SqlDbType.NVarChar).Value = Subject;
          _cmd.Parameters.Add("@pBody", SqlDbType.NVarChar).Value = Body;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;

          // True only when exactly one row was inserted.
          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (SqlException _sql_ex)
      {
        // Already processed => Primary Key Violation
        if (_sql_ex.Number == 2601 || _sql_ex.Number == 2627) // PK violation Or unique constraint/indes violated
        {
          // Errors 2601 and 2627 are SQL Server duplicate-key errors. The instance already exists,
          // which counts as success with AlreadyProcessed set, so a second insert for the same
          // slot does not fail the caller.
          AlreadyProcessed = true;

          return true;
        }

        Log.Exception(_sql_ex);

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // DB_InsertInstance

    /// <summary>
    /// Mailing Update data
    /// </summary>
    internal static Boolean DB_UpdateInstance(Int64 MailingInstanceId
                                            , MAILING_INSTANCES_STATUS InstanceOldStatus
                                            , MAILING_INSTANCES_STATUS InstanceNewStatus
                                            , String Subject
                                            , String Body
                                            , SqlTransaction SqlTrx)
    {
      try
      {
            
        SqlCommand _sql_cmd = new SqlCommand();
        String _subject_body_string = "";
        StringBuilder _sb_sql;

        // Only the move to PROCESSED rewrites subject and message, and the notify step later reads
        // them from there.
        if (InstanceNewStatus == MAILING_INSTANCES_STATUS.PROCESSED)
        {
          _subject_body_string = ""
                                + "      , MI_SUBJECT             = @pSubject "
                                + "      , MI_MESSAGE             = @pMessage ";

          _sql_cmd.Parameters.Add("@pSubject", SqlDbType.NVarChar).Value = Subject;
          _sql_cmd.Parameters.Add("@pMessage", SqlDbType.NVarChar).Value = Body;
        }
            
        _sb_sql = new StringBuilder();
        _sb_sql.AppendLine("UPDATE   MAILING_INSTANCES ");

        // Example: with MI_PROG_DATE at 10:00, a failure at 14:00 the same day is 240 minutes, not
        // over 1440, so the row goes back to PROCESSED. A failure 25 hours later (1500 minutes)
        // keeps FAIL_UNABLE_TO_SEND_EMAIL. Because of ABS, a slot date in the future is measured
        // the same way.
        if (InstanceNewStatus == MAILING_INSTANCES_STATUS.FAIL_UNABLE_TO_SEND_EMAIL)
        {
          _sb_sql.AppendLine("   SET   MI_STATUS = CASE WHEN ABS(DATEDIFF(minute, MI_PROG_DATE, GETDATE())) > @pMinutesForRetryEmail THEN @pNewStatus ELSE @pReadyStatus END ");
        }
        else
        {
          _sb_sql.AppendLine("   SET   MI_STATUS              = @pNewStatus ");
        }

        _sb_sql.AppendLine( _subject_body_string );
        _sb_sql.AppendLine(" WHERE   MI_MAILING_INSTANCE_ID = @pMailingInstanceId ");
        // The old-status condition makes the update a compare-and-set: it changes zero rows when
        // another update has already moved the instance.
        _sb_sql.AppendLine("   AND   MI_STATUS              = @pOldStatus ");
        
        _sql_cmd.CommandText = _sb_sql.ToString();
        _sql_cmd.Connection = SqlTrx.Connection;
        _sql_cmd.Transaction = SqlTrx;

        _sql_cmd.Parameters.Add("@pMailingInstanceId", SqlDbType.BigInt).Value = MailingInstanceId;
        _sql_cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = InstanceOldStatus;
        _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = InstanceNewStatus;

        if (InstanceNewStatus == MAILING_INSTANCES_STATUS.FAIL_UNABLE_TO_SEND_EMAIL)
        {
          _sql_cmd.Parameters.Add("@pMinutesForRetryEmail", SqlDbType.Int).Value = MINUTES_FOR_RETRY_EMAIL;
          // The parameter named ready status carries PROCESSED, the status the notify step
          // selects.
          _sql_cmd.Parameters.Add("@pReadyStatus", SqlDbType.Int).Value = MAILING_INSTANCES_STATUS.PROCESSED;
        }

        // True only for exactly one row; zero rows, a logged error or a timeout all return false.
        return (_sql_cmd.ExecuteNonQuery() == 1);
      }
      catch (SqlException _sql_ex)
      {
        // Timeouts (-2) return false without a log entry; other SQL errors are logged as warnings.
        if (_sql_ex.Number != -2) // Timeout
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateInstance

    #endregion

    #region Mailing Auxiliar Methods

    /// <summary>
    /// Send Mail
    /// </summary>
    private static Boolean SendEmail(TYPE_MAILING_PARAMETERS MailingParams,
                                    Int64 MailingInstanceId,
                                    String AddressList, String Subject, String Body,
                                    Boolean IsBodyHtml)
    {
      Boolean _bool_to_return = false;
      SmtpClient _smtp_client;
      MailAddress _from;
      MailMessage _email;
      Attachment _att;
      String _path_file = "";
      String _compress_path_file = "";
      String _filename = "";
      String _name;
      DateTime _period_from = DateTime.MinValue;
      DateTime _period_to = DateTime.MinValue;
      DateTime _last_week_from;
      DateTime _last_week_to;
      String _body_file;
      String _ext;
      DateTime _prog_data;
      MAILING_PROGRAMMING_TYPE _prog_type;
      DataSet _data;
      String _subject;
      Dictionary<String, String> _excel_header_data;
      Int32 _site_id;
      String _site_name;

      // Header rows shared by every Excel attachment: site, site id, generation time and the
      // user@machine that made it.
      _subject = "";
      _excel_header_data = new Dictionary<string, string>();
      _site_id = GeneralParam.GetInt32("Site", "Identifier");
      _site_name = GeneralParam.GetString("Site", "Name");
      _excel_header_data.Add("SITE", _site_id.ToString() + " - " + _site_name);
      _excel_header_data.Add("Site Id: ", _site_id.ToString());
      _excel_header_data.Add(Resource.String("STR_GENERATED"), Format.CustomFormatDateTime(WGDB.Now, true));
      _excel_header_data.Add(Resource.String("STR_GENERATED_BY"), Environment.UserName + "@" + Environment.MachineName);

      _prog_type = MAILING_PROGRAMMING_TYPE.STATISTICS;
      _last_week_from = DateTime.MinValue;
      _path_file = "";
      _ext = "";
      _email = null;
      // Defaults for a send with no instance: type STATISTICS and the current time.
      _prog_data = WGDB.Now;

      try
      {
        // Id 0 from SendTestEmail skips the instance read, so _last_week_from stays at
        // DateTime.MinValue.
        if (MailingInstanceId > 0)
        {
          if (!ReadInstance(MailingInstanceId, out _name, out _prog_data, out _prog_type, out _subject, out _body_file))
          {
            Log.Error("SendEmail: Error reading mailing instance " + MailingInstanceId + ".");
            return false;
          }
          // Start of most date windows: the opening for the slot date with its minutes taken off;
          // for example, an opening at 08:30 gives 08:00.
          _last_week_from = WELVOLIA.CommonA.Misc.Opening(_prog_data);
          _last_week_from = _last_week_from.AddMinutes(-_last_week_from.Minute);
        }

        ServicePointManagerHelper.ApplySecurityProtocolFromDb();

        // Server, port, SSL and credentials come from the MailingParams passed in, so each loop
        // sends through its own group's server.
        _smtp_client = new SmtpClient();
        _smtp_client.Host = MailingParams.smtp_server;
        _smtp_client.Port = MailingParams.smtp_port;
        _smtp_client.EnableSsl = MailingParams.smtp_secured;
        _smtp_client.DeliveryMethod = SmtpDeliveryMethod.Network;
        _smtp_client.Credentials = new System.Net.NetworkCredential(MailingParams.smtp_username, MailingParams.smtp_password, MailingParams.smtp_domain);

        _from = new MailAddress(MailingParams.smtp_email_from);

        _email = new MailMessage();
        _email.From = _from;
        // All recipients go in Bcc, so none of them sees the others.
        _email.Bcc.Add(FormatAddressList(AddressList));
        _email.Subject = Subject;
        _email.SubjectEncoding = System.Text.Encoding.UTF8;

        // Text types put Body straight into the message. Report types write Body to a temp .xml,
        // convert it to Excel and attach the result with an empty body. Any return false skips
        // Send, and the finally block still runs.
        switch (_prog_type)
        {
          case MAILING_PROGRAMMING_TYPE.EMAIL_VALIDATION:   // 17
            {
              // Validation mails are always HTML, whatever IsBodyHtml says.
              _email.Body = Body;
              _email.BodyEncoding = System.Text.Encoding.UTF8;
              _email.IsBodyHtml = true;
            }
            break;

          case MAILING_PROGRAMMING_TYPE.STATISTICS: // 1
            {
              _email.Body = Body;
              _email.BodyEncoding = System.Text.Encoding.UTF8;
              // STATISTICS follows IsBodyHtml: the notify path passes true and the test mail
              // passes false.
              _email.IsBodyHtml = IsBodyHtml;
            }
            break;

          case MAILING_PROGRAMMING_TYPE.BIRTHDAY: // 16
            {
              DateTime _date_filter_to;

              // With Reports.Birthday on (the default) the window is now through seven days later.
              // Off, it is the current week, with bounds taken from the GUI language setting.
              if (GeneralParam.GetBoolean("Reports", "Birthday", true))
              {
                _last_week_from = WGDB.Now;
                _date_filter_to = WGDB.Now;
                _date_filter_to = _date_filter_to.AddDays(+7);
                _last_week_to = _date_filter_to;
              }
              else
              {
                _last_week_from = WGDB.Now.FirstDayOfWeek(GeneralParam.GetString("BralaviaGUI", "Language"));
                _last_week_to = WGDB.Now.LastDayOfWeek(GeneralParam.GetString("BralaviaGUI", "Language"));
              }
              _filename = GetAttachmentFilename("BIRTHDAY_REPORT", _last_week_from, _last_week_to);
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _data_xml = new DataSet();
              _data_xml.ReadXml(_path_file);
              // DataSetToExcel picks the extension and returns it in _ext, which is then appended
              // to the attachment name.
              if (!ExcelConversion.DataSetToExcel(_data_xml, _filename, _excel_header_data, out _ext))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _filename += _ext;
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.WELVOLIA_STATISTICS: // 2:
            {
              // Covers the WELVOLIA_STATISTICS_DAYS_FROM days that end at the opening of the
              // scheduled day.
              _last_week_to = _last_week_from;
              _last_week_from = _last_week_from.AddDays(-WELVOLIA_STATISTICS_DAYS_FROM);
              _filename = GetAttachmentFilename("WELVOLIA_STATISTICS", _last_week_from, _last_week_to);
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _statistics_data_xml = new DataSet();
              _statistics_data_xml.ReadXml(_path_file);
              if (!ExcelConversion.GameStatisticsToExcel(_statistics_data_xml, _last_week_from, _last_week_to, ref _filename, _excel_header_data))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.CONNECTED_TERMINALS: // 3:
            {
              // First day of the slot's month, keeping its time of day, then one month back;
              // _period_to is one month later. Example: a slot opening in month M gives the first
              // of M-1 to the first of M.
              _period_from = new DateTime(_last_week_from.AddDays(-(_last_week_from.Day - 1)).Ticks);
              _period_from = _period_from.AddMonths(-1);
              _period_to = _period_from.AddMonths(1);
              // Gaming tables change only the file name prefix.
              if (FeatureChips.IsGamingTablesEnabled())
              {
                _filename = GetAttachmentFilename("CONNECTED_TERMINALS_TABLES", _period_from, _period_to.AddMonths(1).AddDays(-1));
              }
              else
              {
                _filename = GetAttachmentFilename("CONNECTED_TERMINALS", _period_from, _period_to.AddMonths(1).AddDays(-1));
              }
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _data_xml = new DataSet();
              _data_xml.ReadXml(_path_file);
              if (!ExcelConversion.ConnectedTerminalsToExcel(_data_xml, _period_from, _period_to, ref _filename, _excel_header_data, ExcelConversion.CalledFrom.Mailing))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.GAMINGHALL_CONNECTED_TERMINALS: // 18
            {
              // Same month window as CONNECTED_TERMINALS.
              _period_from = new DateTime(_last_week_from.AddDays(-(_last_week_from.Day - 1)).Ticks);
              _period_from = _period_from.AddMonths(-1);
              _period_to = _period_from.AddMonths(1);
              _filename = GetAttachmentFilename("GAMINGHALL_CONNECTED_TERMINALS", _period_from, _period_to.AddMonths(1).AddDays(-1));

              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _data_xml = new DataSet();
              _data_xml.ReadXml(_path_file);
              if (!ExcelConversion.GamingHallConnectedTerminalsToExcel(_data_xml, _period_from, _period_to, ref _filename, _excel_header_data, ExcelConversion.CalledFrom.Mailing))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.ACCOUNT_MOVEMENTS: // 4:
            {
              // Covers the single day before the slot opening, so the file name holds one date.
              _period_from = _last_week_from.AddDays(-1);
              _period_to = _period_from;
              _path_file = GetAttachmentFilename("ACCOUNT_MOVEMENTS", _period_from, _period_to);
              _path_file += ".xml";
              _compress_path_file = _path_file + ".compressed";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }
              // Compression runs as an external batch file. Waiting for it to exit means the batch
              // has finished before the compressed file is attached; the .xml and the compressed
              // file are both deleted in finally.
              using (System.Diagnostics.Process _compress_process = System.Diagnostics.Process.Start("WELVOLIA.Compress.bat ", "\"" + _path_file + "\" \"" + _compress_path_file))
              {
                _compress_process.WaitForExit();
              }

              _email.Body = "";
              _att = new Attachment(_compress_path_file, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.TERMINALS_WITHOUT_ACTIVITY: // 5:
            {
              // The same date as from and to gives a name with a single date.
              _filename = GetAttachmentFilename("TERMINALS_WITHOUT_ACTIVITY", _last_week_from, _last_week_from);
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _data_xml = new DataSet();
              _data_xml.ReadXml(_path_file);
              if (!ExcelConversion.TerminalsWithoutActivityToExcel(_data_xml, ref _filename, _excel_header_data))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.PLAIN_TEXT_REPORT: // 6
          case MAILING_PROGRAMMING_TYPE.PLAIN_TEXT_DATA_REPORT: // 9
            {
              _email.Body = Body;
              _email.BodyEncoding = System.Text.Encoding.UTF8;
              _email.IsBodyHtml = false;
            }
            break;

          case MAILING_PROGRAMMING_TYPE.HTML_REPORT: // 7
            {
              _email.Body = Body;
              _email.BodyEncoding = System.Text.Encoding.UTF8;
              _email.IsBodyHtml = true;
            }
            break;

          case MAILING_PROGRAMMING_TYPE.WXP_MACHINE_METERS: // 8:
            {
              DataSet _data_xml = new DataSet();
              // Body is parsed in memory with its schema; no temp .xml is written, so _path_file
              // stays empty.
              Misc.DataSetFromXml(_data_xml, Body, XmlReadMode.ReadSchema);

              _filename = GetAttachmentFilename("WXP_MACHINE_METERS", _prog_data, _prog_data);

              // The Generated header shows the instance slot date instead of the current time.
              _excel_header_data[Resource.String("STR_GENERATED")] = Format.CustomFormatDateTime(_prog_data, true);

              if (!ExcelConversion.WxpMachineMetersToExcel(_data_xml, ref _filename, _excel_header_data))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.TITO_TICKETS_OUT_REPORT: // 10:
            {
              // The window runs from yesterday at the BralaviaGUI closing time to the same time
              // today, based on today's date, not on the instance. Example: ClosingTime 8 and
              // ClosingTimeMinutes 30 give yesterday 08:30 to today 08:30. The report data is
              // reloaded for this window rather than taken from Body.
              DateTime _working_day = WGDB.Now.Date;
              _last_week_from = _working_day.AddDays(-1);

              _last_week_from = _last_week_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime"));
              _last_week_from = _last_week_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes"));
              _last_week_to = _last_week_from.AddDays(1);

              _filename = GetAttachmentFilename("TICKET_OUT_REPORT", _last_week_from, _last_week_to);
              ExcelConversion.SetFileExtensionAndMaxRows(null, ref _filename);

              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              // Get Report data
              MailingInstance.TITOTicketOutReport.LoadFormattedData(out _data, _last_week_from, _last_week_to);

              // Convert to excel file.
              if (!ExcelConversion.DataSetToExcel(_data, _filename, _excel_header_data))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.MACHINE_AND_GAME_REPORT: // 11:
            {
              // The window runs from the day before the slot opening to the opening. The name gets
              // .xlsx, and the temp file becomes .xlsx.xml.
              _period_from = _last_week_from.AddDays(-1);
              _period_to = _last_week_from;

              _filename = GetAttachmentFilename("MACHINE_AND_GAME_REPORT", _period_from, _period_to);
              _filename += ".xlsx";
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _data_xml = new DataSet();
              _data_xml.ReadXml(_path_file);
              if (!ExcelConversion.MachineAndGameReportToExcel(_data_xml, ref _filename, _excel_header_data, _period_from))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.CUSTOM_REPORT: // 12
            {
              _email.Body = Body;
              _email.BodyEncoding = System.Text.Encoding.UTF8;
              _email.IsBodyHtml = IsBodyHtml;
            }
            break;

          case MAILING_PROGRAMMING_TYPE.WIN_UP_FEEDBACK_REPORT: // 13:
            {
              // Same closing-time window as TITO_TICKETS_OUT_REPORT, with the data reloaded for
              // it.
              DateTime _working_day = WGDB.Now.Date;
              _last_week_from = _working_day.AddDays(-1);

              _last_week_from = _last_week_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime"));
              _last_week_from = _last_week_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes"));
              _last_week_to = _last_week_from.AddDays(1);

              _filename = GetAttachmentFilename("WIN_UP_FEEDBACK_REPORT", _last_week_from, _last_week_to);
              ExcelConversion.SetFileExtensionAndMaxRows(null, ref _filename);

              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }
              MailingInstance.WINUPFeedbackReport.LoadFormattedData(out _data, _last_week_from, _last_week_to);

              // Convert to excel file.
              if (!ExcelConversion.DataSetToExcel(_data, _filename, _excel_header_data, true))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.HOURLY_SCORE_REPORT: // 14:
            {
              DateTime _working_day;
              DateTime _play_session_opening_time;

              _working_day = WGDB.Now;
              // The report covers the opening for 45 minutes before now, named as that opening
              // through one day later. The window comes from the current time, not the instance.
              _play_session_opening_time = WELVOLIA.CommonA.Misc.Opening(_working_day.AddMinutes(-45));

              _filename = GetAttachmentFilename(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT").Replace(' ', '_').ToUpper(), _play_session_opening_time, _play_session_opening_time.AddDays(1) );
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              if (GeneralParam.GetInt32("GamingTables", "HourlyScoreReport.Mode") == 1)
              {
                // A load failure returns false here without its own log entry.
                if (!MailingInstance.HourlyScoreReport.LoadFormattedDataGeneric(out _data, _play_session_opening_time))
                {
                  return false;
                }

                if (!ExcelConversion.HourlyScoreReportToExcelGeneric(_data, _play_session_opening_time, ref _filename, _excel_header_data))
                {
                  Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                  return false;
                }
              }
              else
              {
                if (!MailingInstance.HourlyScoreReport.LoadFormattedData(out _data, _play_session_opening_time))
                {
                  return false;
                }

                if (!ExcelConversion.HourlyScoreReportToExcel(_data, _play_session_opening_time, ref _filename, _excel_header_data))
                {
                  Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                  return false;
                }
              }
                             

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          case MAILING_PROGRAMMING_TYPE.OPERATIONS_PENDING_PAYMENT_REPORT://15
            {
              _email.Body = Body;
              _email.BodyEncoding = System.Text.Encoding.UTF8;
              _email.IsBodyHtml = true;
            }
            break;

          case MAILING_PROGRAMMING_TYPE.CHIP_STOCK_ON_FLOOR_REPORT://22
            {
              // Chip stock covers the current week, with bounds taken from the GUI language.
              _last_week_from = WGDB.Now.FirstDayOfWeek(GeneralParam.GetString("BralaviaGUI", "Language"));
              _last_week_to = WGDB.Now.LastDayOfWeek(GeneralParam.GetString("BralaviaGUI", "Language"));
              _filename = GetAttachmentFilename("CURRENT_CHIP_STOCK_ON_FLOOR_REPORT", _last_week_from, _last_week_to);
              _path_file = _filename + ".xml";

              // Write Attachment data to temp file.
              if (!WELVOLIA.CommonA.Misc.WriteStringToFile(_path_file, Body))
              {
                Log.Error("SendEmail: Error writing file " + _path_file + ".");
                return false;
              }

              DataSet _chips_stock_on_floor_xml = new DataSet();
              _chips_stock_on_floor_xml.ReadXml(_path_file);
              if (!ExcelConversion.CurrentChipStockOnFloorToExcel(_chips_stock_on_floor_xml, ref _filename, _excel_header_data))
              {
                Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                return false;
              }

              _email.Body = "";
              _att = new Attachment(_filename, "application/octet-stream");
              _email.Attachments.Add(_att);
            }
            break;

          default:
            {
              // Types 101 to 199 are report-tool reports. Body is XML holding data tables plus an
              // optional parameters_report table of name/value rows.
              if ((Int32)_prog_type > 100 && (Int32)_prog_type < 200)
              {
                DateTime _now = DateTime.Today;
                DateTime _start_date = new DateTime(_now.Year, _now.Month, _now.Day, 8, 0, 0);
                Dictionary<String, String> _tool_report_header_data = new Dictionary<string, string>();
                ReportToolFilterType _report_filter_type = ReportToolFilterType.MonthYear;
                DateTime _report_date_from = DateTime.MinValue;
                DateTime _report_date_to = DateTime.MaxValue;
                String _site_title = "Site - " + _site_id.ToString("000 ") + _site_name;
                String _report_name = "ReportTool";
                // Fallbacks when parameters are missing: year 1 from DateTime.MinValue, month 12
                // from DateTime.MaxValue, and an unbounded date range.
                int _year = _report_date_from.Year;
                int _month = _report_date_to.Month;
                Boolean _exist_params = false;
                Boolean _excel_flag;
                _data = new DataSet();

                _tool_report_header_data = new Dictionary<string, string>();
                // The mail body header shows the site title and a range from today 08:00 to now,
                // both in MM/dd/yyyy hh:mm tt.
                String _date_from = _start_date.ToString("MM/dd/yyyy hh:mm tt");
                String _date_to = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                String _html_head = GenerateHtml(_site_title, _date_from, _date_to);

                _email.Body = _html_head;
                _email.BodyEncoding = System.Text.Encoding.UTF8;
                _email.IsBodyHtml = IsBodyHtml;
                // The body is always HTML for these reports, since this assignment follows the one
                // above.
                _email.IsBodyHtml = true;

                XmlTextReader _xml_reader = new XmlTextReader(new StringReader(Body));
                // A null XmlResolver stops the reader from resolving external resources named in
                // the XML.
                _xml_reader.XmlResolver = null;
                _data.ReadXml(_xml_reader);

                foreach (DataTable _table in _data.Tables)
                {
                  if (_table.TableName == "parameters_report")
                  {
                    _exist_params = true;
                    foreach (DataRow _row in _table.Rows)
                    {
                      // Known keys set the name, filter type, month, year and date range; unknown
                      // keys are ignored. Enum.Parse and the conversions throw on bad values,
                      // which leaves SendEmail through the finally block.
                      switch (_row[0].ToString())
                      {
                        case "nameReport":
                          _report_name = _row[1].ToString().Replace(' ', '_');
                          break;
                        case "typeFilter":
                          _report_filter_type = (ReportToolFilterType)Enum.Parse(typeof(ReportToolFilterType), _row[1].ToString());
                          break;
                        case "Month":
                          _month = Convert.ToInt32(_row[1].ToString());
                          break;
                        case "Year":
                          _year = Convert.ToInt32(_row[1].ToString());
                          break;
                        case "dateFrom":
                          _report_date_from = Convert.ToDateTime(_row[1].ToString());
                          break;
                        case "dateTo":
                          _report_date_to = Convert.ToDateTime(_row[1].ToString());
                          break;
                      }
                    }
                    // Only the first parameters_report table is read.
                    break;
                  }
                }

                // FromToDate names the file by date range; other filter types name it by month and
                // year.
                if (_report_filter_type == ReportToolFilterType.FromToDate)
                {
                  _filename = GetAttachmentFilename(_report_name, _report_date_from, _report_date_to);
                }
                else
                {
                  _filename = GetAttachmentFilename(_report_name, _year, _month);
                }

                _filename = ExcelConversion.GetFullFileName(_filename);
                if (_exist_params)
                {
                  //remove parameters table
                  DataTable _parameters_report = _data.Tables["parameters_report"];

                  // The parameters table is removed so that only data tables are converted; if it
                  // cannot be removed, nothing is sent.
                  if (_data.Tables.CanRemove(_parameters_report))
                  {
                    _data.Tables.Remove(_parameters_report);
                  }
                  else
                  {
                    Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                    return false;
                  }
                }
                // With no data tables left nothing is sent: a warning names the filter used, and
                // false is returned.
                if (_data == null || _data.Tables.Count == 0)
                {
                  if (_report_filter_type == ReportToolFilterType.FromToDate)
                  {
                    Log.Warning("SendEmail: Not Data for Report " + _report_name.Replace('_',' ') + " in filters dates " + _report_date_from.ToString() + " and " + _report_date_to.ToString());
                  }
                  if (_report_filter_type == ReportToolFilterType.MonthYear)
                  {
                    Log.Warning("SendEmail: Not Data for Report " + _report_name.Replace('_', ' ') + " in filters Year " + _year.ToString() + " and Month " + _month.ToString());
                  }
                  if (_report_filter_type == ReportToolFilterType.CustomFilters)
                  {
                    Log.Warning("SendEmail: Not Data for Report " + _report_name.Replace('_', ' ') + " in filters ");
                  }              
                  return false;
                }
                
                // Convert to excel file.
                if (!ExcelConversion.DataSetToExcel(_data, _filename, out _excel_flag, _tool_report_header_data, true, true))
                {
                  Log.Error("SendEmail: Error creating Excel file " + _filename + ".");
                  return false;
                }

                _att = new Attachment(_filename, "application/octet-stream");
                _email.Attachments.Add(_att);               
              }
              else
              {
                // Any other type outside 101 to 199 is logged and not sent.
                Log.Error("SendEmail: Mailing Type not known '" + _prog_type + "'.");
                return false;
              }
            }
            break;
        } // switch (_prog_type)

        // Send errors are not caught here. They reach NotifyJobInstanceProcessed, which records
        // FAIL_UNABLE_TO_SEND_EMAIL and so allows a retry within the day.
        _smtp_client.Send(_email);
        _bool_to_return = true;
      }
      finally
      {
        // Disposing the message also disposes its attachments, which releases the files before
        // they are deleted below.
        if (_email != null)
        {
          _email.Dispose();
        }


        // Temp files are removed only when a temp .xml path was set. The deletes run in turn, and
        // the first error stops the rest.
        if (_path_file != "")
        {
          try
          {
            System.IO.File.Delete(_path_file);

            if (_filename != "")
            {
              System.IO.File.Delete(_filename);
            }

            if (_compress_path_file != "")
            {
              System.IO.File.Delete(_compress_path_file);
            }
          }
          catch (System.Exception _ex)
          {
            Log.Error("SendEmail: Error deleting attachment file " + _filename != "" ? _compress_path_file : _filename + ".");
            Log.Exception(_ex);
          }
        }

      }


      return _bool_to_return; // true;
    } // SendEmail
     

    // PURPOSE : Generates a html string with the correct html format
    //
    //  PARAMS :
    //      - INPUT :
    //                      attributes
    //
    // RETURNS
    //          - OUTPUT: html string
    //
    // 
    private static String GenerateHtml(String siteId, String dateFrom, String dateTo)
    {
      // The site title and dates are placed into the markup as given, inside a fixed 210-pixel
      // table.
      return "\n<html>\n    <head>\n        <title>Statistics Report</title>\n        <style type='text/css'>\n            table { font: normal 12px arial; }\n        </style>\n    </head>\n    <body>\n        <table width='210'>\n            <tr>\n                <td>\n                    <b>" + siteId + "</b>\n                    <br /><br />\n                    <table width='100%'>\n                        <tr>\n                            <td>From:</td>\n                            <td align='right'>" + dateFrom + "</td>\n                        </tr>\n                        <tr>\n                            <td>To:</td>\n                            <td align='right'>" + dateTo + "</td>\n                        </tr>\n                    </table>\n                    <br />\n                </td>\n            </tr>\n        </table>\n    </body>\n</html>";
    } // GenerateHtml

    #endregion
  } // Mailing
}
