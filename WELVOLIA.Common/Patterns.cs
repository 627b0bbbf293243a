/*
 * Runs a background loop that reads new alarms in blocks, matches them per source identifier
 * against the active alarm patterns, and raises a new alarm for each pattern instance that
 * completes. Each pass loads the active templates and the open instances saved by the previous
 * pass, and drops instances whose template is gone. It then offers every alarm of the block first
 * to the open instances and then to the templates that may start a new one, and writes all results
 * in one transaction. A completed instance is fed back as a synthetic alarm with a negative
 * temporary id, so patterns can be built from other patterns. These temporary ids are replaced by
 * real alarm ids when the alarms are registered in completion order. The saved state is the last
 * processed alarm id plus the still open instances as XML; mails can be queued for completed
 * patterns, and public helpers list pattern dependencies between alarm codes.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Threading;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Constants;
  using Bralavia.Constants.Legacy;
  using Bralavia.Logger;
  using System.Text;
  using Bralavia.Database;
  using System.IO;
  using System.Xml.Serialization;
  using System.Data.SqlTypes;
  using System.Xml;
  using Bralavia.Domain.BusinessLayer.Dtos;
  using Bralavia.Permissions.Application.BusinessLayer.Dtos;
  using Bralavia.Permissions.Application.Controllers;
  using Bralavia.Permissions.Application.Controllers.Interfaces;

  /// <summary>
  /// All members are static, and the only non-constant field is the worker thread; everything a
  /// pass needs from the one before it is read back from the database.
  /// </summary>
  public class Patterns
  {
    #region Constants and Members

    /// <summary>
    /// Holds the worker started by Init; each Init call starts a new thread and replaces this
    /// reference.
    /// </summary>
    private static Thread m_thread;
    /// <summary>
    /// Default block size for one pass; the general parameter Thread.NumberAlarmsToProcess sets it
    /// within the MIN and MAX bounds that follow.
    /// </summary>
    private const Int32 NUMBER_OF_ALARMS_TO_PROCESS          = 500;
    private const Int32 NUMBER_OF_ALARMS_TO_PROCESS_MIN      = 1;
    private const Int32 NUMBER_OF_ALARMS_TO_PROCESS_MAX      = 10000;
    /// <summary>
    /// Default pattern lifetime in minutes, since ProcessOpenPatterns adds it with AddMinutes; the
    /// general parameter Pattern.LifeTime is also the cap for each pattern's own lifetime.
    /// </summary>
    public const Int32 PATTERN_LIFE_TIME                     = 5;
    public const Int32 PATTERN_LIFE_TIME_MIN                 = 1;
    public const Int32 PATTERN_LIFE_TIME_MAX                 = 60;
    /// <summary>
    /// Seconds to wait between passes when no block was processed; the value is read again from
    /// Thread.WaitSeconds after every sleep.
    /// </summary>
    private const Int32 PATTERN_WAIT_SECONDS                 = 20;
    private const Int32 PATTERN_WAIT_SECONDS_MIN             = 10;
    private const Int32 PATTERN_WAIT_SECONDS_MAX             = 30;
 

    #region AlarmColumns
    /// <summary>
    /// Column aliases of the alarm block query; PatternLookUp reads each row by these names.
    /// </summary>
    private const String ALARM_COLUMN_ID                 = "ALARM_ID";
    private const String ALARM_COLUMN_IDENTIFIER         = "ELEMENT_IDENTIFIER";
    private const String ALARM_COLUMN_IDENTIFIER_NAME    = "ELEMENT_IDENTIFIER_NAME";
    private const String ALARM_COLUMN_ALARM_CODE         = "ALARM_CODE";
    private const String ALARM_COLUMN_ALARM_NAME         = "ALARM_NAME";
    private const String ALARM_COLUMN_ALARM_CREATION_TIME  = "ALARM_REPORTED";

    /// <summary>
    /// The detection time drives schedules, lifetimes and the time of the generated alarm; the
    /// reported time is read into the block but not used in matching.
    /// </summary>
    private const String ALARM_COLUMN_ALARM_DETECTION_TIME = "ALARM_DATETIME";
    #endregion

    #region PatternColumns
    /// <summary>
    /// Aliases of the pattern query; GetPatterns reads the columns by ordinal, so the order of the
    /// SELECT matters more than these names.
    /// </summary>
    private const String PATTERN_COLUMN_ID               = "PATTERN_ID";
    private const String PATTERN_COLUMN_NAME             = "PATTERN_NAME";
    private const String PATTERN_COLUMN_ELEMENTS         = "PATTERN_ELEMENTS";
    private const String PATTERN_COLUMN_ALARM_CODE       = "ALARM_CODE";
    private const String PATTERN_COLUMN_ALARM_NAME       = "ALARM_NAME";
    private const String PATTERN_COLUMN_ALARM_DESCRIPTION  = "ALARM_DESCRIPTION";
    private const String PATTERN_COLUMN_ALARM_SEVERITY   = "ALARM_SEVERITY";
    private const String PATTERN_COLUMN_ALARM_TYPE       = "ALARM_TYPE";
    private const String PATTERN_COLUMN_LIFE_TIME        = "PATTERN_LIFE_TIME";
    private const String PATTERN_COLUMN_TIME_FROM        = "PATTERN_COLUMN_TIME_FROM";
    private const String PATTERN_COLUMN_TIME_TO          = "PATTERN_COLUMN_TIME_TO";
    private const String PATTERN_COLUMN_TERMINALS        = "PATTERN_COLUMN_TERMINALS";
    private const String PATTERN_COLUMN_MAILING_ACTIVE   = "PATTERN_COLUMN_MAILING_ACTIVE";
    private const String PATTERN_COLUMN_MAILING_ADDRESS  = "PATTERN_COLUMN_MAILING_ADDRESS";
    private const String PATTERN_COLUMN_MAILING_SUBJECT  = "PATTERN_COLUMN_MAILING_SUBJECT";

    #endregion

    #region TerminalPatternsColumns
    /// <summary>
    /// PATTERN_ID has the same value as PATTERN_COLUMN_ID, so the filter built in GetPatterns with
    /// that constant works on the terminal table.
    /// </summary>
    public const String TERMINAL_COLUMN_PATTERN_ID       = "PATTERN_ID";
    public const String TERMINAL_COLUMN_TERMINAL_ID      = "TERMINAL_ID";
    #endregion

    #region GameAlarms
    /// <summary>
    /// Every alarm code in this inclusive range is mapped to the start value before matching, so a
    /// pattern element equal to START_RANGE_GAME_ALARMS matches any of them; e.g. code 136000
    /// becomes 135169.
    /// </summary>
    private const Int32 START_RANGE_GAME_ALARMS = 135169;
    private const Int32 END_RANGE_GAME_ALARMS = 139263;
    #endregion

    #region Mailing
    /// <summary>
    /// Program name and column names of the in-memory mailing table that GetMailDataTable builds,
    /// SavePatterns fills and AlarmsToMail reads.
    /// </summary>
    private const String MAILING_NAME                      = "Alarm mailing pattern";
    private const String MAILING_COLUMN_UNIQUE             = "AM_UNIQUE_ID";
    private const String MAILING_COLUMN_PROG_NAME          = "AM_PROG_NAME";
    private const String MAILING_COLUMN_ADDRESS_LIST       = "AM_ADDRESS_LIST";
    private const String MAILING_COLUMN_SUBJECT            = "AM_SUBJECT";
    private const String MAILING_COLUMN_BODY               = "AM_BODY";
    private const String MAILING_COLUMN_SCHEDULED          = "AM_SCHEDULED";
    private const String MAILING_COLUMN_ALARM_ID           = "AM_ALARM_ID";

    #endregion
    #endregion

    /// <summary>
    /// Stored as Int32 in PendingPattern.State. CREATED is open and collecting elements, CLOSED is
    /// complete, and DELETE is expired or broken and gets removed. PENDING is a complete NO_ORDER
    /// instance that still counts as open until the current alarm row has been processed.
    /// </summary>
    public enum PATTERN_STATE
    {
      CREATED = 0,
      CLOSED = 1,
      DELETE = 2,
      PENDING = 3,
    }

    /// <summary>
    /// CONSECUTIVE needs the elements in order, and any alarm of the same identifier that is not
    /// the next expected code ends it. NO_CONSECUTIVE_WITH_ORDER needs the order but ignores other
    /// codes. The NO_ORDER kinds accept elements in any order, and only NO_ORDER allows just one
    /// open instance per pattern and identifier. UNKNOWN never starts an instance.
    /// </summary>
    public enum PATTERN_TYPE
    {
      UNKNOWN = 0,
      CONSECUTIVE = 1,
      NO_CONSECUTIVE_WITH_ORDER = 2,
      NO_ORDER = 3,
      NO_ORDER_WITH_REPETITION = 4,

    }

    /// <summary>
    /// IsBackground is left false, so this thread alone keeps the process alive; its loop never
    /// returns.
    /// </summary>
    public static void Init()
    {
        m_thread = new Thread(PatternSearchThread);
        m_thread.Name = "PatternSearchThread";
        m_thread.Start();
    }

    /// <summary>
    /// Each pass reads its state in a first transaction, matches in memory, then writes in a second
    /// transaction. An exception is logged and the loop goes on, so the next pass starts from
    /// whatever PATTERNS_INFORMATION holds at that time.
    /// </summary>
    private static void PatternSearchThread()
    {
      DataTable _dt_alarms;
      Dictionary<String, PendingPattern> _pending_patterns;
      Dictionary<Int64, PatternTemplate> _patterns;
      Int64 _last_alarm_id;
      Int32 _current_sleep_in_msec;

      // The first pass waits the default 20 seconds, because the general parameter is only read
      // after a sleep.
      _current_sleep_in_msec = PATTERN_WAIT_SECONDS * 1000;

      while (true)
      {
        // After a pass that processed a block this is 0, so a backlog is read block after block
        // without waiting; the value is set again from the parameter right after.
        Thread.Sleep(_current_sleep_in_msec);

        //New value of sleep
        _current_sleep_in_msec = GeneralParam.GetInt32("Pattern", "Thread.WaitSeconds", PATTERN_WAIT_SECONDS, PATTERN_WAIT_SECONDS_MIN, PATTERN_WAIT_SECONDS_MAX) * 1000;

        //At the moment only needed on principal WCP
        if (!Bralavia.CommonExtended.Services.IsPrincipal("WCP"))
        {
          // Only the principal WCP service runs the search; the others keep sleeping and checking.
          continue;
        }

        //Pattern enabled
        if (!GeneralParam.GetBoolean("Pattern", "Enabled", true))
        {
          continue;
        }

        //Thread enabled
        if (!GeneralParam.GetBoolean("Pattern", "Thread.Enabled", true))
        {
          continue;
        }

        try
        {
          // Reads happen in this first transaction, which ends before the in-memory matching
          // starts.
          using (DB_TRX _db_trx = new DB_TRX())
          {

            if (!GetPatterns(_db_trx.SqlTransaction, out _patterns))
            {
              // With no active pattern, or on a read error, the pass ends and the saved last alarm
              // id does not move, so the alarms stay to be processed once patterns exist.
              continue;
            }

            if (!GetPendingPatterns(_db_trx.SqlTransaction, out _last_alarm_id, out _pending_patterns))
            {
              continue;
            }

            // Zero means there is no saved state or the saved sequence is 0. The search then
            // starts after the newest alarm, so older alarms are never scanned; with an empty
            // ALARMS table this branch runs again on the next pass.
            if (_last_alarm_id == 0)
            {
              if (!GetLastAlarmID(_db_trx.SqlTransaction, out _last_alarm_id))
              {
                continue;
              }

              //Save first InitAlarm and commit.
              List<PendingPattern> _Patterns_template;
              _Patterns_template = new List<PendingPattern>();
              // Saves the starting point with no open patterns and commits it at once, so the
              // start position is kept even when the block read that follows finds nothing.
              SavePatternInformation(_last_alarm_id, _Patterns_template, _db_trx.SqlTransaction);
              
              _db_trx.Commit();
            }

            // No alarm after the last id ends the pass, and the regular wait applies next time.
            if (!GetAlarmBlock(_last_alarm_id, _db_trx.SqlTransaction, out _dt_alarms))
            {
              continue;
            }
          }
          // A block was read, so the next pass starts without waiting.
          _current_sleep_in_msec = 0;

          #region Lifetime for old pending Patterns

          // This has to run before PatternLookUp, because ProcessOpenPatterns indexes the template
          // dictionary by each open instance's pattern id and would throw for a template that is
          // no longer loaded.
          LifeTimePendingPatterns(_patterns, ref _pending_patterns);

          #endregion

          #region Pattern lookup

          Stack<String> _ordered_list = new Stack<String>();

          // Fills _ordered_list with the keys of the instances completed in this block, in
          // completion order.
          PatternLookUp(_dt_alarms, _patterns, ref _pending_patterns, ref _ordered_list);
          #endregion

          #region Save Detected patterns, Generated Alarms, Mailing, LastAlarm

          // The next run resumes after the highest id in this block. The block is ordered by id,
          // so it holds the lowest ids after the last run.
          _last_alarm_id = (Int64)_dt_alarms.Compute("MAX(ALARM_ID)", String.Empty);

          // Generated alarms, history rows, queued mails and the new saved state all go into this
          // one transaction, committed at the end.
          using (DB_TRX _db_trx = new DB_TRX())
          {
            DataTable _dt_mailing = GetMailDataTable();

            SavePatterns(_last_alarm_id, ref _pending_patterns, _ordered_list, _db_trx.SqlTransaction, ref _dt_mailing);

            // SavePatterns fills the mail rows whatever this flag is; the flag only decides
            // whether they are queued.
            if (GeneralParam.GetBoolean("Pattern", "MailingAlarm.Enabled", true))
            {
              AlarmsToMail(_dt_mailing, _db_trx.SqlTransaction);
            }

            _db_trx.Commit();
          }

          // Nothing is carried in memory between passes; the next pass rebuilds all of it from the
          // database.
          _pending_patterns.Clear();
          _patterns.Clear();
          _ordered_list.Clear();

          #endregion
        }
        catch (Exception _ex)
        {
          // If the failure came after a block was read, the sleep is already 0, so the next pass
          // starts at once.
          Log.Exception(_ex);
        }
      }
    }

    #region MOVER
    /// <summary>
    /// Removes open instances marked DELETE, and those whose pattern id is not among the templates
    /// just loaded (inactive, removed, or skipped for having no elements). Keys are collected first
    /// because removing entries while enumerating Values would throw.
    /// </summary>
    private static void LifeTimePendingPatterns(Dictionary<Int64, PatternTemplate> PatternTemplate, ref Dictionary<String, PendingPattern> PatternList)
      {
            List<String> _invalidate_pendings;

            _invalidate_pendings = new List<String>();

            try
            {
              foreach (PendingPattern _pending in PatternList.Values)
              {
                if (_pending.State == (Int32)Patterns.PATTERN_STATE.DELETE)
                {
                  _invalidate_pendings.Add(_pending.Key);

                  continue;
                }

                //If a pattern is deleted from the DB, it will also be deleted from the Pending Pattern DataTable
                if (!PatternTemplate.ContainsKey(_pending.pattern_id))
                {
                  _invalidate_pendings.Add(_pending.Key);
                }
              }

              foreach (String _key in _invalidate_pendings)
              {
                PatternList.Remove(_key);
              }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
      }
    /// <summary>
    /// Builds the templates keyed by PT_ID from the active patterns. It returns false when there is
    /// none or on an error, which makes the caller skip the pass.
    /// </summary>
    private static Boolean GetPatterns(SqlTransaction SqlTrx, out Dictionary<Int64, PatternTemplate> PatternTemplate)
    {
      PatternTemplate = new Dictionary<Int64, PatternTemplate>();
      try
      {
        PatternTemplate _new_PatternTemplateRow;
        String _filter;
        Int32 _general_pattern_lifetime;
        DataTable _dt_pattern_terminals;
        StringBuilder _sb;

        _dt_pattern_terminals = new DataTable();
        // One query fetches the terminals of all active patterns; each template then takes its own
        // filtered copy.
        GetPatternTerminals(SqlTrx, out _dt_pattern_terminals);

        //Default Lifetime
        _general_pattern_lifetime = GeneralParam.GetInt32("Pattern", "Pattern.LifeTime", PATTERN_LIFE_TIME, PATTERN_LIFE_TIME_MIN, PATTERN_LIFE_TIME_MAX);

        // READ ACTIVE PATTERNS

        _sb = new StringBuilder();
        // The reads that follow use ordinals 0 to 14, so the position of each line in this SELECT
        // has to match the index used for it.
        _sb.AppendLine(" SELECT    PT_ID AS " + PATTERN_COLUMN_ID);
        _sb.AppendLine("         , PT_NAME AS " + PATTERN_COLUMN_NAME);
        _sb.AppendLine("         , PT_PATTERN AS " + PATTERN_COLUMN_ELEMENTS);
        _sb.AppendLine("         , PT_AL_CODE AS " + PATTERN_COLUMN_ALARM_CODE);
        _sb.AppendLine("         , PT_AL_NAME AS " + PATTERN_COLUMN_ALARM_NAME);
        _sb.AppendLine("         , PT_AL_DESCRIPTION AS " + PATTERN_COLUMN_ALARM_DESCRIPTION);
        _sb.AppendLine("         , PT_AL_SEVERITY AS " + PATTERN_COLUMN_ALARM_SEVERITY);
        _sb.AppendLine("         , PT_TYPE AS " + PATTERN_COLUMN_ALARM_TYPE);
        _sb.AppendLine("         , PT_LIFE_TIME AS " + PATTERN_COLUMN_LIFE_TIME);
        _sb.AppendLine("         , PT_SCHEDULE_TIME_FROM AS " + PATTERN_COLUMN_TIME_FROM);
        _sb.AppendLine("         , PT_SCHEDULE_TIME_TO AS " + PATTERN_COLUMN_TIME_TO);
        _sb.AppendLine("         , PT_RESTRICTED_TO_TERMINAL_LIST AS " + PATTERN_COLUMN_TERMINALS);
        _sb.AppendLine("         , PT_ACTIVE_MAILING AS " + PATTERN_COLUMN_MAILING_ACTIVE);
        _sb.AppendLine("         , PT_ADDRESS_LIST AS " + PATTERN_COLUMN_MAILING_ADDRESS);
        _sb.AppendLine("         , PT_SUBJECT AS " + PATTERN_COLUMN_MAILING_SUBJECT);
        _sb.AppendLine("   FROM  PATTERNS");
        _sb.AppendLine("  WHERE  PT_ACTIVE = 1");
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No active pattern gives false, so the pass is skipped.
            if (!_reader.HasRows)
            {
              return false;
            }

            while (_reader.Read())
            {
              _new_PatternTemplateRow = new PatternTemplate();

              #region READING COLUMNS
              _new_PatternTemplateRow.pattern_id = _reader.GetInt64(0);
              _new_PatternTemplateRow.pattern_name = _reader.GetString(1);
              if (!_reader.IsDBNull(2))
              {
                _new_PatternTemplateRow.pattern_elements = _new_PatternTemplateRow.toArray(_reader.GetString(2));
              }
              // Patterns with no elements are left out, so LifeTimePendingPatterns drops any open
              // instance of them.
              if (_new_PatternTemplateRow.pattern_elements == null || _new_PatternTemplateRow.pattern_elements.Length == 0)
              {
                continue;
              }

              _new_PatternTemplateRow.alarm_code = _reader.GetInt32(3);
              _new_PatternTemplateRow.alarm_name = _reader.GetString(4);
              _new_PatternTemplateRow.alarm_description = _reader.GetString(5);
              _new_PatternTemplateRow.alarm_severity = (AlarmSeverity)_reader.GetInt32(6);
              _new_PatternTemplateRow.pattern_type = (Patterns.PATTERN_TYPE)_reader.GetInt32(7);

              // The lifetime in minutes is the pattern's own value or the parameter default, and
              // never above the parameter; e.g. with the parameter at 5, PT_LIFE_TIME 10 gives 5,
              // NULL gives 5 and 3 stays 3.
              if (!_reader.IsDBNull(8))
              {
                _new_PatternTemplateRow.life_time = _reader.GetInt32(8);
              }
              else
              {
                _new_PatternTemplateRow.life_time = _general_pattern_lifetime;
              }
              //Only apply GP max lifetime
              if (_new_PatternTemplateRow.life_time > _general_pattern_lifetime)
              {
                _new_PatternTemplateRow.life_time = _general_pattern_lifetime;
              }

              // NULL schedule bounds become 0; ProcessOpenPatterns skips its schedule check when
              // both bounds are 0.
              _new_PatternTemplateRow.time_from = 0;
              if (!_reader.IsDBNull(9))
              {
                _new_PatternTemplateRow.time_from = _reader.GetInt32(9);
              }

              _new_PatternTemplateRow.time_to = 0;
              if (!_reader.IsDBNull(10))
              {
                _new_PatternTemplateRow.time_to = _reader.GetInt32(10);
              }

              // 0 means no terminal restriction in TerminalInPattern. Otherwise the list type read
              // from the XML is stored, and only whether it is nonzero matters there.
              _new_PatternTemplateRow.terminal_list_type = 0;
              if (!_reader.IsDBNull(11))
              {
                TerminalList _terminal_list;
                _terminal_list = new TerminalList();
                _terminal_list.FromXml(_reader.GetString(11));
                _new_PatternTemplateRow.terminal_list_type = (Int32)_terminal_list.ListType;
              }

              // Address and subject default to empty strings, so a NULL column never reaches the
              // mailing row as null.
              _new_PatternTemplateRow.mailing_enabled = false;
              _new_PatternTemplateRow.mailing_address = String.Empty;
              _new_PatternTemplateRow.mailing_subject = String.Empty;
              _new_PatternTemplateRow.mailing_enabled = _reader.GetBoolean(12);
              if (!_reader.IsDBNull(13))
              {
                _new_PatternTemplateRow.mailing_address = _reader.GetString(13);
              }
              if (!_reader.IsDBNull(14))
              {
                _new_PatternTemplateRow.mailing_subject = _reader.GetString(14);
              }

              // The filter keeps this pattern's rows of the shared terminal table; ToTable copies
              // them, so each template owns its own list sorted by terminal id.
              _filter = PATTERN_COLUMN_ID + " = " + _new_PatternTemplateRow.pattern_id.ToString();
              _new_PatternTemplateRow.terminal_list = new DataView(_dt_pattern_terminals, _filter, "TERMINAL_ID ASC", DataViewRowState.CurrentRows).ToTable();
              #endregion
              // A repeated PT_ID would make Add throw, which the catch turns into false.
              PatternTemplate.Add(_new_PatternTemplateRow.pattern_id, _new_PatternTemplateRow);
            }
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
    /// Reads the newest saved state row: PTI_SEQUENCE is the last alarm id processed and
    /// PTI_OPEN_PATTERNS is the XML of the instances still open. An empty table returns true with 0
    /// and no instances, which the caller treats as a first run.
    /// </summary>
    private static Boolean GetPendingPatterns(SqlTransaction SqlTrx, out Int64 InitialAlarm, out Dictionary<String, PendingPattern> PendingPatterns)
    {
      PendingPatterns = new Dictionary<String, PendingPattern>();
      InitialAlarm = 0;
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   TOP  1");
        _sb.AppendLine("            PTI_SEQUENCE, PTI_OPEN_PATTERNS");
        _sb.AppendLine("     FROM   PATTERNS_INFORMATION");
        _sb.AppendLine(" ORDER BY   PTI_ID DESC");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return true; // It is empty, is Init
            }

            InitialAlarm = _reader.GetInt64(0);
            if (!_reader.IsDBNull(1))
            {
              List<PendingPattern> _pendings;
              // A list that cannot be deserialized comes back empty, so the pass goes on with no
              // open instances. Duplicate keys in the list make the dictionary step throw, and the
              // method then returns false.
              _pendings = PatternsListFromXML(_reader.GetString(1));
              PendingPatterns = PatternsListToDictionary(_pendings);
            }

            return true;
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
    /// Returns the highest alarm id, or true with 0 when the table is empty; an error returns
    /// false.
    /// </summary>
    private static Boolean GetLastAlarmID(SqlTransaction SqlTrx, out Int64 InitialAlarm)
    {
      InitialAlarm = 0;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   TOP  1");
        _sb.AppendLine("            AL_ALARM_ID");
        _sb.AppendLine("     FROM   ALARMS");
        _sb.AppendLine(" ORDER BY   AL_ALARM_ID DESC");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return true; // It is empty, is Init
            }

            InitialAlarm = _reader.GetInt64(0);
            return true;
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
    /// Reads up to N alarms with ids above InitialAlarm in ascending id order, with N from
    /// Thread.NumberAlarmsToProcess (default 500, bounds 1 to 10000). It returns false both when
    /// there is nothing new and on an error, and either way the caller skips the pass.
    /// </summary>
    private static Boolean GetAlarmBlock(Int64 InitialAlarm, SqlTransaction SqlTrx, out DataTable dtAlarms)
    {
      dtAlarms = new DataTable();

      try
      {
        Int32 _num_alarms;
        StringBuilder _sb;

        _num_alarms = GeneralParam.GetInt32("Pattern", "Thread.NumberAlarmsToProcess", NUMBER_OF_ALARMS_TO_PROCESS, NUMBER_OF_ALARMS_TO_PROCESS_MIN, NUMBER_OF_ALARMS_TO_PROCESS_MAX);

        _sb = new StringBuilder();
        // The count is an Int32 from the parameter, so it is concatenated into TOP, while the id
        // goes in as a parameter.
        _sb.AppendLine(" SELECT   TOP  " + _num_alarms);
        _sb.AppendLine("            AL_ALARM_ID AS " + ALARM_COLUMN_ID);
        _sb.AppendLine("          , AL_SOURCE_ID AS " + ALARM_COLUMN_IDENTIFIER);
        _sb.AppendLine("          , AL_SOURCE_NAME AS " + ALARM_COLUMN_IDENTIFIER_NAME);
        _sb.AppendLine("          , AL_ALARM_CODE AS " + ALARM_COLUMN_ALARM_CODE);
        _sb.AppendLine("          , AL_ALARM_NAME AS " + ALARM_COLUMN_ALARM_NAME);
        _sb.AppendLine("          , AL_REPORTED AS " + ALARM_COLUMN_ALARM_CREATION_TIME);
        _sb.AppendLine("          , AL_DATETIME AS " + ALARM_COLUMN_ALARM_DETECTION_TIME);
        _sb.AppendLine("   FROM   ALARMS");
        _sb.AppendLine("  WHERE   AL_ALARM_ID > @pInitialAlarm");
        _sb.AppendLine(" ORDER BY   AL_ALARM_ID ASC");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pInitialAlarm", SqlDbType.BigInt).Value = InitialAlarm;
          using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
          {
            _adapter.Fill(dtAlarms);
            if (dtAlarms.Rows.Count == 0)
            {
              return false;
            }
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
    /// Lists terminal and pattern id pairs from the terminal groups whose element is an active
    /// pattern, selected by the PATTERN element type. Columns are TERMINAL_ID and PATTERN_ID; an
    /// error returns false.
    /// </summary>
    public static Boolean GetPatternTerminals(SqlTransaction Trx, out DataTable PatternTerminals)
    {
      StringBuilder _sb;
      PatternTerminals = new DataTable();

      _sb = new StringBuilder();
      try
      {

        _sb.AppendLine(" SELECT   TG.TG_TERMINAL_ID AS " + TERMINAL_COLUMN_TERMINAL_ID);
        _sb.AppendLine("        , PT.PT_ID AS " + TERMINAL_COLUMN_PATTERN_ID);
        _sb.AppendLine("   FROM   TERMINAL_GROUPS AS TG INNER JOIN PATTERNS AS PT");
        _sb.AppendLine("          ON TG.TG_ELEMENT_ID = PT.PT_ID");
        _sb.AppendLine("  WHERE   TG.TG_ELEMENT_TYPE = @pElementType");
        _sb.AppendLine("    AND   PT.PT_ACTIVE = 1");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PATTERN;
          using (SqlDataAdapter _sql_ad = new SqlDataAdapter(_sql_cmd))
          {
            _sql_ad.Fill(PatternTerminals);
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
    #endregion

    #region LOOKUP
    /// <summary>
    /// Offers the alarms in block order, one row at a time, first to the open instances and then to
    /// the templates, with one temporary id counter for the whole block. Through OrderedList it
    /// returns the keys of every instance completed in this block, with the first completed coming
    /// out first.
    /// </summary>
    public static Boolean PatternLookUp(DataTable dtAlarms, Dictionary<Int64, PatternTemplate> PatternTemplate, ref Dictionary<String, PendingPattern> PatternList, ref Stack<String> OrderedList)
    {
      // The caller's stack is replaced here, not reused.
      OrderedList = new Stack<String>();
      try
      {
        Int32 _code;
        Int64 _code_value;
        Int64 _temp_alarm_id;
        Int64 _identifier;
        String _identifier_name;
        DateTime _detection_time;
        SortedList<Int64, String> _sorted;
        List<String> _delete_pending;
        Dictionary<String, PendingPattern> _new_pattern;

        _sorted = new SortedList<Int64, String>();
        // Temporary ids run -1, -2 and so on, one for each completion in this block; each stands
        // for an alarm not yet registered.
        _temp_alarm_id = 0;


        foreach (DataRow _dr in dtAlarms.Rows)
        {
          // The cast unboxes ALARM_CODE as an int, so the column has to come back as int.
          _code = (Int32)_dr[ALARM_COLUMN_ALARM_CODE];
          if (_code >= START_RANGE_GAME_ALARMS && _code <= END_RANGE_GAME_ALARMS)
          {
            _code = START_RANGE_GAME_ALARMS;
          }
          _code_value = (Int64)_dr[ALARM_COLUMN_ID];
          _identifier = (Int64)_dr[ALARM_COLUMN_IDENTIFIER];
          _identifier_name = (String)_dr[ALARM_COLUMN_IDENTIFIER_NAME];
          _detection_time = (DateTime)_dr[ALARM_COLUMN_ALARM_DETECTION_TIME];
          // New and deleted instances are collected per row and applied after both calls, because
          // the calls enumerate PatternList and adding or removing entries during that would
          // throw.
          _delete_pending = new List<String>();
          _new_pattern = new Dictionary<String, PendingPattern>();

          // Open instances go first, so an alarm that completes one can, through the recursion,
          // also feed or start others in the same row.
          ProcessOpenPatterns(_code, _code_value, _identifier, _detection_time, PatternTemplate, ref PatternList, ref _temp_alarm_id, ref _delete_pending, ref _new_pattern);
          ProcessNewPatterns(_code, _code_value, _identifier, _identifier_name, _detection_time, PatternTemplate, ref PatternList, ref _temp_alarm_id, ref _delete_pending, ref _new_pattern);

          foreach (PendingPattern _new_per_pattern in _new_pattern.Values)
          {
            // An instance whose key is already in the list is not replaced.
            if (!PatternList.ContainsKey(_new_per_pattern.Key))
            {
              PatternList.Add(_new_per_pattern.Key, _new_per_pattern);
            }
          }

          foreach (String _key_to_delete in _delete_pending)
          {
            if (PatternList.ContainsKey(_key_to_delete))
            {
              PatternList.Remove(_key_to_delete);
            }
          }

          // PENDING lasts only for the row. It keeps a completed NO_ORDER instance counted as open
          // while this alarm is processed, so ProcessNewPatterns does not start another from the
          // same alarm; afterwards it is CLOSED.
          foreach (PendingPattern _closed_pattern in PatternList.Values)
          {
            if (_closed_pattern.State == (Int32)Patterns.PATTERN_STATE.PENDING)
            {
              _closed_pattern.State = (Int32)Patterns.PATTERN_STATE.CLOSED;
            }
          }
        }

        // Only completed instances carry a temporary id, while CREATED ones keep 0. The ids are
        // unique, so SortedList.Add never meets a duplicate.
        foreach (PendingPattern _pattern in PatternList.Values)
        {
          if (!(_pattern.temp_alarm_id == 0))
          {
            _sorted.Add(_pattern.temp_alarm_id, _pattern.Key);
          }
        }

        // SortedList goes ascending (-3, -2, -1) and the stack gives them back in reverse, so
        // enumerating it yields -1, -2, -3, the completion order. SavePatterns relies on this to
        // register a sub-pattern before a pattern whose slots hold its temporary id.
        foreach (KeyValuePair<Int64, String> _kvp in _sorted)
        {
          OrderedList.Push(_kvp.Value);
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
    /// Runs Trx_GetPatternList in a DB_TRX of its own, for callers that have no transaction.
    /// </summary>
    public static Boolean GetPatternsList(out DataTable DtPatterns)
    {
      DtPatterns = new DataTable();
      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          if (!Trx_GetPatternList(_trx.SqlTransaction, out DtPatterns))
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
    /// Returns one row per pattern element: PT_AL_CODE (the alarm the pattern raises) and
    /// ChildAlarmCodes (the element id as text). Only patterns whose first element is a type 1
    /// catalog code in the current language are included, and DISTINCT drops repeated pairs.
    /// </summary>
    private static Boolean Trx_GetPatternList(SqlTransaction Trx, out DataTable dtPatterns)
    {
      dtPatterns = new DataTable();
      StringBuilder _sb;

      _sb = new StringBuilder();
      try
      {
        _sb.AppendLine("  WITH ALARM_CATALOG_VALUES AS                                              ");
        _sb.AppendLine("        (                                                                   ");
        _sb.AppendLine("      SELECT\tALCG_ALARM_CODE                                               ");
        _sb.AppendLine("        FROM\tALARM_CATALOG                                                 ");
        _sb.AppendLine("        WHERE\tALCG_TYPE = 1                                                 ");
        _sb.AppendLine("          AND ALCG_LANGUAGE_ID  = @pLanguageID                              ");
        _sb.AppendLine("  )                                                                         ");
        _sb.AppendLine("      SELECT  DISTINCT PT_AL_CODE,                                          ");
        _sb.AppendLine("              p.value('(./Id)[1]', 'VARCHAR(80)') AS ChildAlarmCodes        ");
        _sb.AppendLine("        FROM                                                                ");
        _sb.AppendLine("      (                                                                     ");
        _sb.AppendLine("        SELECT\tPT_AL_CODE,PT_PATTERN                                       ");
        _sb.AppendLine("    FROM   PATTERNS                                                         ");
        _sb.AppendLine("         WHERE\tPT_PATTERN.value('(Pattern/Element/Id)[1]', 'VARCHAR(80)')  ");
        _sb.AppendLine("            IN\t(SELECT * FROM ALARM_CATALOG_VALUES)                        ");
        _sb.AppendLine("      )     AS  t                                                           ");
        // CROSS APPLY over /Pattern/Element yields one row for each element of each kept pattern.
        _sb.AppendLine("   CROSS APPLY  PT_PATTERN.nodes('/Pattern/Element') pt (p)                 ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pLanguageID", SqlDbType.Int).Value = Resource.LanguageId;

          using (SqlDataAdapter _sql_ad = new SqlDataAdapter(_sql_cmd))
          {
            _sql_ad.Fill(dtPatterns);
          }
        }
      }
      catch (Exception _ex)
      {
          Log.Exception(_ex);
      }
      return true;
    }
    #endregion



    /// <summary>
    /// Walks upward from Id: each visited code adds the raising codes of the patterns that list it
    /// as an element, until no new code appears. E.g. if the list query returns pattern 500 with
    /// elements 100 and 200, and pattern 600 with elements 500 and 300, starting at 100 gives 100,
    /// 500 and 600.
    /// </summary>
    public static Boolean GetForbiddenPatterns(Int64 Id, out DataTable dtForbidden)
    {
      dtForbidden = new DataTable();
      try
      {
        var _to_visit = new Stack<Int64>();
        Int64 _childd_id, _child;
        DataTable _dtPatterns = new DataTable();

        //Find the main pattern
        //Add the pattern element
        dtForbidden.Columns.Add("Id", Type.GetType("System.Int64"));
        // The primary key lets Rows.Find spot codes already visited, so patterns that refer to
        // each other cannot make the walk loop forever.
        dtForbidden.PrimaryKey = new DataColumn[] { dtForbidden.Columns[0] };

        GetPatternsList(out _dtPatterns);

        //Must Start with the selected id
        _to_visit.Push(Id);

        while (_to_visit.Count > 0)
        {
          _childd_id = _to_visit.Pop();

          if (dtForbidden.Rows.Find(_childd_id) == null)
          {
            dtForbidden.Rows.Add(_childd_id);

            // These are the parents of the current code, the rows where it appears as an element.
            DataRow[] _drRows = _dtPatterns.Select("ChildAlarmCodes = " + _childd_id);
            foreach (DataRow _dr in _drRows)
            {
              // PT_AL_CODE is unboxed as Int32, so that column has to come back as int.
              _child = (Int32)_dr["PT_AL_CODE"];
              if (dtForbidden.Rows.Find(_child) == null)
              {
                _to_visit.Push(_child);
              }
            }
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
    #region PRIVATE FUNCTIONS

    /// <summary>
    /// Tries to start a new instance of each template for one alarm, real or synthetic. The
    /// template has to accept the identifier's terminal and the detection time. Ordered kinds start
    /// only on their first element; unordered kinds start on any element, with the alarm id put in
    /// the first slot holding that code. New instances go into NewPatterns, not PatternList.
    /// </summary>
    private static void ProcessNewPatterns(Int32 Code, Int64 CodeValue, Int64 Identifier, String IdentifierName, DateTime DetectionTime, Dictionary<Int64, PatternTemplate> PatternTemplate, ref Dictionary<String, PendingPattern> PatternList, ref Int64 TempAlarmId, ref List<String> DeletePendings, ref Dictionary<String, PendingPattern> NewPatterns)
    {
        PendingPattern _new_pending;
        Int32 _key_value = 0;
        try
        {
          foreach (PatternTemplate _model in PatternTemplate.Values)
          {
            //Check if applies to the terminal
            if (!TerminalInPattern(Identifier, _model.terminal_list, _model.terminal_list_type))
            {
              continue;
            }

            if (!ScheduleDay.IsTimeInRange(DetectionTime.TimeOfDay, _model.time_from, _model.time_to))
            {
              continue;
            }

            switch (_model.pattern_type)
            {
              #region Initial Pattern
              case Patterns.PATTERN_TYPE.CONSECUTIVE:
              case Patterns.PATTERN_TYPE.NO_CONSECUTIVE_WITH_ORDER:

                //Ignore if does not belong to the first pattern
                if (_model.pattern_elements[0] != Code)
                {
                  continue;
                }
                // Ordered kinds always start at slot 0.
                _key_value = 0;
                break;
              //break only for consecutive and no consecutive with order

              #endregion

              #region Any Order, One element per pattern
              case Patterns.PATTERN_TYPE.NO_ORDER:
              case Patterns.PATTERN_TYPE.NO_ORDER_WITH_REPETITION:

                //Ignore if does not belong to current pattern
                _key_value = System.Array.IndexOf(_model.pattern_elements, (Int64)Code);
                // IndexOf finds the first slot holding this code; e.g. elements [A,B,A] and code A
                // give slot 0.
                if (_key_value == -1)
                {
                  continue;
                }

                break;
              #endregion

              #region Default (bad configuration)
              // UNKNOWN or any other stored type never starts an instance.
              default:
                continue;
                #endregion
            }

            //Valid elements return the alarm file for it
            _new_pending = new PendingPattern();

            //Set static values
            _new_pending.pattern_id = _model.pattern_id;
            _new_pending.alarm_code = _model.alarm_code;
            _new_pending.alarm_name = _model.alarm_name;
            _new_pending.alarm_description = _model.alarm_description;
            _new_pending.alarm_severity = (Int32)_model.alarm_severity;
            _new_pending.pattern_elements = _model.pattern_elements;
            _new_pending.State = (Int32)Patterns.PATTERN_STATE.CREATED;

            //Set initial state and element
            _new_pending.element_identifier = Identifier;
            _new_pending.element_identifier_name = IdentifierName;
            // Slots hold alarm ids and 0 marks an empty slot, so completion is detected by looking
            // for a 0.
            _new_pending.element_values = new Int64[_model.pattern_elements.Length];
            _new_pending.element_values.SetValue((Int64)CodeValue, _key_value);

            _new_pending.pattern_type = (Int32)_model.pattern_type;
            // creation_time comes from WGDB.Now, while the first and last element times come from
            // the alarm's detection time, which is what the lifetime check compares against.
            _new_pending.creation_time = WGDB.Now;
            _new_pending.first_element_time = DetectionTime;
            _new_pending.last_element_time = DetectionTime;

            //Set mailing
            _new_pending.alarm_mailing_enabled = _model.mailing_enabled;
            _new_pending.alarm_mailing_address = _model.mailing_address;
            _new_pending.alarm_mailing_subject = _model.mailing_subject;

            // Key is built from the pattern id, the identifier and this alarm's value; both
            // NewPatterns and PatternList are keyed by it.
            _new_pending.CreateKey(_model.pattern_id, Identifier, CodeValue);

            // Only one open NO_ORDER instance per pattern and identifier is allowed; this template
            // is skipped and the later ones are still checked for this alarm.
            if(_model.pattern_type == Patterns.PATTERN_TYPE.NO_ORDER){
              // Only entries already in PatternList are checked here; instances started earlier in
              // the same row sit in NewPatterns.
              Boolean _already_open = false;
              foreach(PendingPattern _active in PatternList.Values){
                if(_active.State == (Int32)Patterns.PATTERN_STATE.CREATED || _active.State == (Int32)Patterns.PATTERN_STATE.PENDING){
                  if(_active.pattern_id == _new_pending.pattern_id && _active.element_identifier == _new_pending.element_identifier){
                    _already_open = true; //Already identify one element
                  }
                }
              }
              if (_already_open)
              {
                continue;
              }
            }
            // If the same key was already made in this row, the earlier instance is kept.
            if (!NewPatterns.ContainsKey(_new_pending.Key))
            {
              NewPatterns.Add(_new_pending.Key, _new_pending);
            }

            //Check if is first pattern
            _key_value = System.Array.IndexOf(_new_pending.element_values, (Int64)0);

            // No empty slot right after starting means a one-element pattern, which completes at
            // once; e.g. elements [A] with alarm id 900 give values [900].
            if (_key_value == -1)
            {
              if (_model.pattern_type == Patterns.PATTERN_TYPE.NO_ORDER)
              {
                _new_pending.State = (Int32)Patterns.PATTERN_STATE.PENDING;
              }
              else
              {
                _new_pending.State = (Int32)Patterns.PATTERN_STATE.CLOSED;
              }

              // The completed instance takes the next temporary id (counter 0 becomes -1) and is
              // fed back as an alarm with its own alarm code, so patterns that use that code as an
              // element can advance or start.
              TempAlarmId -= 1;
              _new_pending.temp_alarm_id = TempAlarmId;
              ProcessOpenPatterns(_new_pending.alarm_code, _new_pending.temp_alarm_id, Identifier, DetectionTime, PatternTemplate, ref PatternList, ref TempAlarmId, ref DeletePendings, ref NewPatterns);
              ProcessNewPatterns(_new_pending.alarm_code, _new_pending.temp_alarm_id, Identifier, IdentifierName, DetectionTime, PatternTemplate, ref PatternList, ref TempAlarmId, ref DeletePendings, ref NewPatterns);
            }
          }
        }
        catch (Exception _ex)
        {
            Log.Exception(_ex);
        }
      }

    /// <summary>
    /// Type 0 accepts every terminal. Any other type accepts only the terminals listed in the
    /// template's table, and an empty table accepts none.
    /// </summary>
    private static Boolean TerminalInPattern(Int64 TerminalID, DataTable TerminalTable, Int32 TerminalType)
    {
      Boolean _found;

      _found = false;

      if (TerminalType == 0)
      {
        return true;
      }

      if (TerminalTable.Rows.Count == 0)
      {
        return false;
      }

      DataRow[] _rows = TerminalTable.Select(TERMINAL_COLUMN_TERMINAL_ID + " = " + TerminalID);
      if (_rows != null && _rows.Length > 0)
      {
        _found = true;
      }

      return _found;
    }

    /// <summary>
    /// Offers one alarm to every CREATED instance. Each instance is first expired if the detection
    /// time is outside its schedule or past its lifetime, whatever the identifier. Then only
    /// instances of the same identifier take the alarm into a slot, and one with no empty slot left
    /// completes and is fed back recursively as a synthetic alarm.
    /// </summary>
    private static void ProcessOpenPatterns(Int32 Code, Int64 CodeValue, Int64 Identifier, DateTime DetectionTime, Dictionary<Int64, PatternTemplate> PatternTemplate, ref Dictionary<String, PendingPattern> PatternList, ref Int64 TempAlarmId, ref List<String> DeletePendings, ref Dictionary<String, PendingPattern> NewPatterns)
    {
      Int32 _value_position = -1;

      try
      {
        foreach (PendingPattern _pending in PatternList.Values)
        {
          if (_pending.State == (Int32)Patterns.PATTERN_STATE.CREATED)
          {
            #region Schedule from and to
            // When both bounds are 0 there is no schedule and the check is skipped.
            if (PatternTemplate[_pending.pattern_id].time_from != 0 || PatternTemplate[_pending.pattern_id].time_to != 0)
            {
              if (!ScheduleDay.IsTimeInRange(DetectionTime.TimeOfDay, PatternTemplate[_pending.pattern_id].time_from, PatternTemplate[_pending.pattern_id].time_to))
              {
                _pending.State = (Int32)Patterns.PATTERN_STATE.DELETE;
                DeletePendings.Add(_pending.Key);
                continue;
              }
            }
            #endregion

            #region Life Time
            // Lifetime counts from the first element: e.g. with lifetime 5 and the first element
            // at 10:00:00, an alarm at 10:05:01 expires the instance and one at 10:05:00 does not.
            // Any alarm of the block can trigger this, whatever its identifier.
            if (DetectionTime > _pending.first_element_time.AddMinutes(PatternTemplate[_pending.pattern_id].life_time))
            {
              _pending.State = (Int32)Patterns.PATTERN_STATE.DELETE;
              DeletePendings.Add(_pending.Key);
              continue;
            }
            #endregion

            // Alarms of other identifiers never fill this instance.
            if (_pending.element_identifier != Identifier)
            {
              continue;
            }

            switch (_pending.pattern_type)
            {
              case (Int32)Patterns.PATTERN_TYPE.CONSECUTIVE:
              case (Int32)Patterns.PATTERN_TYPE.NO_CONSECUTIVE_WITH_ORDER:

                //If the element is not matching with pending, abort consecutive.
                for (Int32 _value_position_aux = 0; _value_position_aux <= _pending.element_values.GetUpperBound(0); _value_position_aux++)
                {
                  // Walks the empty slots and stops at the first one whose expected code matches.
                  // For CONSECUTIVE, each empty slot passed before that marks the instance DELETE;
                  // e.g. elements [A,B,C], values [x,0,0] and code C mark it at slot 1, then stop
                  // at slot 2.
                  if (_pending.element_values[_value_position_aux] == 0)
                  {
                    if (Code == _pending.pattern_elements[_value_position_aux])
                    {
                      break;
                    }

                    if (_pending.pattern_type == (Int32)Patterns.PATTERN_TYPE.CONSECUTIVE)
                    {
                      _pending.State = (Int32)Patterns.PATTERN_STATE.DELETE;
                      DeletePendings.Add(_pending.Key);
                    }
                  }
                }

                // Only the first empty slot may be filled, so elements must arrive in pattern order.
                _value_position = System.Array.IndexOf(_pending.element_values, (Int64)0);
                // E.g. with values [x,0,0] and code C, the first empty slot expects B, so C is
                // ignored here, and a CONSECUTIVE instance was already marked in the loop.
                if (_value_position == -1 || _pending.pattern_elements[_value_position] != Code)
                {
                  continue;
                }

                Int64[] _values;
                _values = new Int64[0];

                // Among the slots holding this code, the first still empty one is filled, which
                // here is the slot found just before.
                _values = FindAllInArray(_pending.pattern_elements, Code);

                if (_values.Length == 0)
                {
                  continue;
                }
                foreach (Int64 _position in _values)
                {
                  if (_pending.element_values[_position] == 0)
                  {
                    _value_position = (Int32)_position;
                    _pending.element_values[_value_position] = CodeValue;
                    break;
                  }
                }
                break;

              case (Int32)Patterns.PATTERN_TYPE.NO_ORDER:
              case (Int32)Patterns.PATTERN_TYPE.NO_ORDER_WITH_REPETITION:

                _values = new Int64[0];

                // Unordered kinds fill the first empty slot holding this code; e.g. elements
                // [A,B,A], values [5,0,0] and code A with id 7 give [5,0,7]. If every slot for the
                // code is filled, the alarm is ignored.
                _values = FindAllInArray(_pending.pattern_elements, Code);
                if (_values.Length == 0)
                {
                  continue;
                }

                foreach (Int64 _position in _values)
                {
                  if (_pending.element_values[_position] == 0)
                  {
                    _value_position = (Int32)_position;
                    _pending.element_values[_value_position] = CodeValue;
                    break;
                  }
                }
                break;

              default:
                break;
            }

            // The completion check runs for every type once the slot step is done.
            _value_position = System.Array.IndexOf(_pending.element_values, (Int64)0);
            if (_value_position == -1)
            {
              if (_pending.pattern_type == (Int32)Patterns.PATTERN_TYPE.NO_ORDER) 
              {
                // NO_ORDER completes as PENDING so the current row does not restart it;
                // PatternLookUp turns it CLOSED after the row.
                _pending.State = (Int32)Patterns.PATTERN_STATE.PENDING;
              }
              else
              {
                _pending.State = (Int32)Patterns.PATTERN_STATE.CLOSED;
              }

              // last_element_time becomes the time of the generated alarm and of its mail.
              _pending.last_element_time = DetectionTime;

              // Same temporary id step as in ProcessNewPatterns: the counter is shared through
              // ref, so ids stay unique across the block.
              TempAlarmId -= 1;
              _pending.temp_alarm_id = TempAlarmId;

              //If closed, the alarm could be element of another pattern, in consecutive is impossible, but with no consecutive is possible

              ProcessOpenPatterns(_pending.alarm_code, _pending.temp_alarm_id, Identifier, DetectionTime, PatternTemplate, ref PatternList, ref TempAlarmId, ref DeletePendings, ref NewPatterns);
              // This recursion runs while PatternList is being enumerated. It only changes states
              // and fills NewPatterns and DeletePendings, so the enumeration stays valid.
              ProcessNewPatterns(_pending.alarm_code, _pending.temp_alarm_id, Identifier, _pending.element_identifier_name, DetectionTime, PatternTemplate, ref PatternList, ref TempAlarmId, ref DeletePendings, ref NewPatterns);
            }
          }
        }
      }
      catch (Exception _ex)
      {
          Log.Exception(_ex);
      }
    }
    #endregion

    #region SaveData Pattern
    /// <summary>
    /// Returns the indexes of every element equal to SearchValue, e.g. [A,B,A] with A gives [0,2],
    /// and an empty array when there is none. The loop unboxes each element as Int64, so the array
    /// has to hold Int64 values.
    /// </summary>
    private static Int64[] FindAllInArray(Array MyArray, Int64 SearchValue)
    {
      Int64[] _return_value;
      Int64 _position = 0;

      _return_value = new Int64[0];

      foreach (Int64 _value in MyArray)
      {
        if (_value == SearchValue)
        {
          // The array grows by one per match; the arrays passed here are as long as a pattern.
          Array.Resize(ref _return_value, _return_value.Length + 1);
          _return_value.SetValue(_position, _return_value.GetUpperBound(0));
        }
        _position += 1;
      }

      return _return_value;
    }

    // Save the Closed/Discarded patterns , Save the detections, Save alarms, Save the initial point of the Sequence
    private static Boolean SavePatterns(Int64 FinalSequence, ref Dictionary<String, PendingPattern> PatternList, Stack<String> OrderedList, SqlTransaction SqlTrx, ref DataTable MailingAlarms)
    {
      PendingPattern _pending;
      List<PendingPattern> _remaining_Patterns;
      Dictionary<Int64, Int64> _detections; //PatternId, Times
      List<String> _remove_patterns;

      _detections = new Dictionary<Int64, Int64>();
      _remaining_Patterns = new List<PendingPattern>();
      _remove_patterns = new List<String>();

      #region Locate DELETED and CREATED patterns
      // DELETE instances are dropped and CREATED ones are kept, to be saved as still open.
      // Completed instances are neither and are handled through OrderedList.
      foreach (KeyValuePair<String, PendingPattern> _closed_pattern in PatternList)
      {
        _pending = _closed_pattern.Value;
        if (_pending.State == (Int32)Patterns.PATTERN_STATE.DELETE)
        {
          _remove_patterns.Add(_pending.Key);

          continue;
        }
        if (_pending.State == (Int32)Patterns.PATTERN_STATE.CREATED)
        {
          // The list keeps references, so slot updates made later by UpdateChildPatterns are part
          // of what gets serialized.
          _remaining_Patterns.Add(_pending);
        }
      }

      foreach (String _key in _remove_patterns)
      {
        if (PatternList.ContainsKey(_key))
        {
          PatternList.Remove(_key);
        }
      }

      #endregion

      #region Save Pending Patterns, Save Alarms and Last Alarm
      // OrderedList yields completion order, so a sub-pattern is registered and gets its real
      // alarm id before any pattern whose slots hold its temporary id.
      foreach (String _key in OrderedList)
      {
        _pending = PatternList[_key];

        // Counts completions per pattern for PT_DETECTIONS; e.g. pattern 7 completing three times
        // adds 3.
        if (_detections.ContainsKey(_pending.pattern_id))
        {
          _detections[_pending.pattern_id] += 1;
        }
        else
        {
          _detections.Add(_pending.pattern_id, 1);
        }

        // Registers the generated alarm at the time of the last element and writes the new alarm
        // id into the instance.
        Alarm.Register(AlarmSourceCode.Pattern,
                       _pending.element_identifier, //Terminal
                       _pending.element_identifier_name, //Terminal
                       (UInt32)_pending.alarm_code,
                       _pending.alarm_description,
                       (AlarmSeverity)_pending.alarm_severity,
                       _pending.last_element_time,
                       false, // _AlarmOnLegacy,
                       _pending.last_element_time,
                       out _pending.alarm_id,
                       SqlTrx);

        if (_pending.alarm_mailing_enabled)
        {
          _pending.alarm_mailing_body = String.Empty;
          // The body is built after the sub-patterns were registered, so the slots hold real alarm
          // ids that GetAlarmInformation can find.
          _pending.alarm_mailing_body = CreateMailingBody(_pending, SqlTrx);

          DataRow _dr_alarm;

          _dr_alarm = MailingAlarms.NewRow();
          _dr_alarm[MAILING_COLUMN_PROG_NAME] = MAILING_NAME;
          _dr_alarm[MAILING_COLUMN_ADDRESS_LIST] = _pending.alarm_mailing_address;
          _dr_alarm[MAILING_COLUMN_SUBJECT] = _pending.alarm_mailing_subject;
          _dr_alarm[MAILING_COLUMN_BODY] = _pending.alarm_mailing_body;
          _dr_alarm[MAILING_COLUMN_SCHEDULED] = _pending.last_element_time;
          _dr_alarm[MAILING_COLUMN_ALARM_ID] = _pending.alarm_id;
          MailingAlarms.Rows.Add(_dr_alarm);
        }

        // UpdateChildPatterns has to follow Register, because it copies the alarm id just set.
        // Removing the key afterwards keeps the instance out of the saved state.
        SavePatternHistory(_pending, SqlTrx);
        UpdateChildPatterns(_pending, ref PatternList);
        PatternList.Remove(_pending.Key);
      }
      #endregion

      #region Save detections and the Initial point of Sequence (With list of remaining list to be saved)
      // FinalSequence is the highest alarm id of the block, so the next pass reads only newer
      // alarms.
      SavePatternTimes(_detections, SqlTrx);
      SavePatternInformation(FinalSequence, _remaining_Patterns, SqlTrx);
      #endregion

      _remaining_Patterns.Clear();
      _detections.Clear();
      _remove_patterns.Clear();

      return true;
    }
    /// <summary>
    /// Replaces the closed instance's temporary id with its registered alarm id in every instance
    /// of the same identifier; e.g. values [-1, 4711] with -1 registered as 9000 become [9000,
    /// 4711]. Only the same identifier is checked, since the recursion feeds synthetic alarms only
    /// to that identifier.
    /// </summary>
    private static Boolean UpdateChildPatterns(PendingPattern ClosedPattern, ref Dictionary<String, PendingPattern> PatternList)
    {
      Int64[] _child_args;

      foreach (PendingPattern _pending in PatternList.Values)
      {
        if (ClosedPattern.element_identifier == _pending.element_identifier)
        {
          _child_args = new Int64[0];
          _child_args = FindAllInArray(_pending.element_values, ClosedPattern.temp_alarm_id);
          if (_child_args.Length == 0)
          {
            continue;
          }
          foreach (Int64 _position in _child_args)
          {
            _pending.element_values[_position] = ClosedPattern.alarm_id;
          }
        }
      }
      return true;
    }
    /// <summary>
    /// Save One entry of HISTORICAL_GENERATED_PATTERNS
    /// </summary>
    private static Boolean SavePatternHistory(PendingPattern Pattern, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_txt;

        // INSERT INTO
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" INSERT INTO   HISTORICAL_GENERATED_PATTERNS");
        _sql_txt.AppendLine("              ( hgp_al_id");
        _sql_txt.AppendLine("              , hgp_pattern_id");
        _sql_txt.AppendLine("              , hgp_pattern_values");
        _sql_txt.AppendLine("              , hgp_date");
        _sql_txt.AppendLine("              , hgp_element_id");
        _sql_txt.AppendLine("              , hgp_alarm_code");
        _sql_txt.AppendLine("              , hgp_alarm_name");
        _sql_txt.AppendLine("              , hgp_alarm_description");
        _sql_txt.AppendLine("              )");
        _sql_txt.AppendLine("      VALUES (");
        _sql_txt.AppendLine("                @pAlarmID");
        _sql_txt.AppendLine("              , @pPatternID");
        _sql_txt.AppendLine("              , @pPatternValues");
        _sql_txt.AppendLine("              , @pCreationDate");
        _sql_txt.AppendLine("              , @pElementID");
        _sql_txt.AppendLine("              , @pAlarmCode");
        _sql_txt.AppendLine("              , @pAlarmName");
        _sql_txt.AppendLine("              , @pAlarmDescription");
        _sql_txt.AppendLine("             )");

        // ***** SQL INSERT FROM HISTORICAL_GENERATED_PATTERNS *****
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAlarmID", SqlDbType.BigInt).Value = Pattern.alarm_id;
          _sql_cmd.Parameters.Add("@pPatternID", SqlDbType.BigInt).Value = Pattern.pattern_id;
          // The slots, by now holding real alarm ids, are stored as XML.
          _sql_cmd.Parameters.Add("@pPatternValues", SqlDbType.Xml).Value = Pattern.ElementValuesToXML();
          _sql_cmd.Parameters.Add("@pCreationDate", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pElementID", SqlDbType.BigInt).Value = Pattern.element_identifier;
          _sql_cmd.Parameters.Add("@pAlarmCode", SqlDbType.NVarChar).Value = Pattern.alarm_code;
          _sql_cmd.Parameters.Add("@pAlarmName", SqlDbType.NVarChar).Value = Pattern.alarm_name;
          _sql_cmd.Parameters.Add("@pAlarmDescription", SqlDbType.NVarChar).Value = Pattern.alarm_description;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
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
    /// Save the Openned Pattern List and the initial value to process, in one register 
    /// </summary>
    private static Boolean SavePatternInformation(Int64 FinalSequence, List<PendingPattern> PendingPatterns, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_txt;

        // INSERT INTO
        _sql_txt = new StringBuilder();

        // Deletes every row but the newest, then inserts the new one, which leaves the previous
        // newest row plus this one; GetPendingPatterns reads the row with the highest PTI_ID.
        _sql_txt.AppendLine("  DELETE      PATTERNS_INFORMATION");
        _sql_txt.AppendLine("   WHERE      PTI_ID NOT IN");
        _sql_txt.AppendLine("              (");
        _sql_txt.AppendLine("                 SELECT TOP 1 PTI_ID");
        _sql_txt.AppendLine("                   FROM PATTERNS_INFORMATION ");
        _sql_txt.AppendLine("                   ORDER BY PTI_ID DESC");
        _sql_txt.AppendLine("              )");
        _sql_txt.AppendLine();
        _sql_txt.AppendLine(" INSERT INTO  PATTERNS_INFORMATION");
        _sql_txt.AppendLine("              ( PTI_STATE");
        _sql_txt.AppendLine("              , PTI_OPEN_PATTERNS");
        _sql_txt.AppendLine("              , PTI_SEQUENCE");
        _sql_txt.AppendLine("              , PTI_CREATION");
        _sql_txt.AppendLine("              )");
        _sql_txt.AppendLine("      VALUES (");
        _sql_txt.AppendLine("                @pState");
        _sql_txt.AppendLine("              , @pOpenPatterns");
        _sql_txt.AppendLine("              , @pSequence");
        _sql_txt.AppendLine("              , @pCreationtionDate");
        _sql_txt.AppendLine("             )");

        // ***** SQL INSERT FROM PATTERNS_INFORMATION *****
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pState", SqlDbType.Int).Value = 1;
          // With no open instance the column is stored as NULL, which GetPendingPatterns reads as
          // an empty dictionary.
          if (PendingPatterns.Count >= 1)
          {
            _sql_cmd.Parameters.Add("@pOpenPatterns", SqlDbType.Xml).Value = PatternsListToXML(PendingPatterns);
          }
          else
          {
            _sql_cmd.Parameters.Add("@pOpenPatterns", SqlDbType.Xml).Value = DBNull.Value;
          }
          _sql_cmd.Parameters.Add("@pSequence", SqlDbType.BigInt).Value = FinalSequence;
          _sql_cmd.Parameters.Add("@pCreationtionDate", SqlDbType.DateTime).Value = WGDB.Now;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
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
    /// Runs one UPDATE per pattern that completed in the block, adding its count to PT_DETECTIONS
    /// and setting PT_LAST_FIND to WGDB.Now.
    /// </summary>
    private static Boolean SavePatternTimes(Dictionary<Int64, Int64> PatternDetecctions, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder();

        foreach (KeyValuePair<Int64, Int64> _item in PatternDetecctions)
        {
          // Setting Length to 0 empties the builder for the next pattern.
          _sql_txt.Length = 0;
          _sql_txt.AppendLine(" UPDATE Patterns SET PT_DETECTIONS = PT_DETECTIONS + @pDetections,");
          _sql_txt.AppendLine("                     PT_LAST_FIND  = @pLastFind");
          _sql_txt.AppendLine("  WHERE PT_ID = @pPatternId");


          // TIMES UPDATE 
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pPatternId", SqlDbType.BigInt).Value = _item.Key;
            _sql_cmd.Parameters.Add("@pDetections", SqlDbType.Int).Value = _item.Value;
            _sql_cmd.Parameters.Add("@pLastFind", SqlDbType.DateTime).Value = WGDB.Now;

            _sql_cmd.ExecuteNonQuery();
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
    #endregion

    #region Convert

    /// <summary>
    /// Serializes the open instances with XmlSerializer, so the XML element names come from the
    /// PendingPattern members.
    /// </summary>
    private static String PatternsListToXML(List<PendingPattern> Patterns)
    {
      String _xml = "";

      XmlSerializer _serializer = new XmlSerializer(Patterns.GetType());
      using (StringWriter _writer = new StringWriter())
      {
        _serializer.Serialize(_writer, Patterns);
        _xml = _writer.ToString();
      }

      return _xml.ToString();
    }
    /// <summary>
    /// Any parse error is logged and an empty list is returned, so the stored instances are dropped
    /// and the pass still goes on.
    /// </summary>
    private static List<PendingPattern> PatternsListFromXML(String Xml)
    {
      List<PendingPattern> _Patterns = new List<PendingPattern>();
      try
      {
        XmlSerializer _serializer = new XmlSerializer(_Patterns.GetType());

        using (StringReader _reader = new StringReader(Xml))
        {
          _Patterns = (List<PendingPattern>)_serializer.Deserialize(_reader);
        }
      }
      catch (Exception _ex)
      {
          Log.Exception(_ex);
      }
      return _Patterns;
    }

    /// <summary>
    /// A duplicate key makes Add throw; GetPendingPatterns catches that and returns false.
    /// </summary>
    private static Dictionary<String, PendingPattern> PatternsListToDictionary(List<PendingPattern> PendingPatterns)
    {
      Dictionary<String, PendingPattern> _to_return;
      _to_return = new Dictionary<String, PendingPattern>();

      foreach (PendingPattern pandle in PendingPatterns)
      {
        _to_return.Add(pandle.Key, pandle);
      }
      return _to_return;
    }
    #endregion

    #region Mailing
    /// <summary>
    /// In-memory table of mails to queue, one row per completed pattern with mailing enabled. The
    /// unique id counts down from -1 (-1, -2, and so on).
    /// </summary>
    private static DataTable GetMailDataTable()
    {
      DataTable _dt_mail;
      DataColumn _dc;

      _dt_mail = new DataTable();
      _dc = _dt_mail.Columns.Add(MAILING_COLUMN_UNIQUE, Type.GetType("System.Int64"));

      _dc.AutoIncrement = true;
      _dc.AutoIncrementSeed = -1;
      _dc.AutoIncrementStep = -1;
      _dt_mail.Columns.Add(MAILING_COLUMN_PROG_NAME, Type.GetType("System.String"));
      _dt_mail.Columns.Add(MAILING_COLUMN_ADDRESS_LIST, Type.GetType("System.String"));
      _dt_mail.Columns.Add(MAILING_COLUMN_SUBJECT, Type.GetType("System.String"));
      _dt_mail.Columns.Add(MAILING_COLUMN_BODY, Type.GetType("System.String"));
      _dt_mail.Columns.Add(MAILING_COLUMN_SCHEDULED, Type.GetType("System.DateTime"));
      _dt_mail.Columns.Add(MAILING_COLUMN_ALARM_ID, Type.GetType("System.Int64"));
      _dt_mail.PrimaryKey = new DataColumn[] { _dt_mail.Columns["AF_UNIQUE_ID"] };

      return _dt_mail;
    }

    /// <summary>
    /// Queues one PENDING alarm mailing per row, scheduled at WGDB.Now and linked to the generated
    /// alarm id. It runs on the caller's transaction, so the mails commit together with the alarms.
    /// </summary>
    private static void AlarmsToMail(DataTable dtMailingAlarms, SqlTransaction Trx)
    {
      String _prog_name;
      String _email_list;
      String _subject;
      String _body;
      Int64 _al_id;

      foreach (DataRow _dr in dtMailingAlarms.Rows)
      {
        _prog_name = (String)_dr[MAILING_COLUMN_PROG_NAME];
        _email_list = (String)_dr[MAILING_COLUMN_ADDRESS_LIST];
        _subject = (String)_dr[MAILING_COLUMN_SUBJECT];
        _body = (String)_dr[MAILING_COLUMN_BODY];
        _al_id = (Int64)_dr[MAILING_COLUMN_ALARM_ID];

        Mailing.DB_InsertInstance(WGDB.Now,                             // Scheduled
                                    _prog_name,                         // Name
                                    MAILING_PROGRAMMING_TYPE.ALARMS,    // Type
                                    _email_list,                        // AddressList
                                    _subject,                           // Subject
                                    _body,                              // Body
                                    MAILING_INSTANCES_STATUS.PENDING,   // Status
                                    _al_id,                             // Alarm Id(only when it comes from Alarms)
                                    Trx);                               // Transaction
      }
    }
    /// <summary>
    /// The body starts with a line naming the generated alarm and the date and time of its last
    /// element. If the pattern has a cash desk open or open error element, the alarm stored in that
    /// slot adds a line with its source id, name and description. Otherwise the alarm in slot 0
    /// decides by its source code: terminal-type sources add terminal details, user sources add
    /// holder and user names, and other sources add nothing.
    /// </summary>
    private static String CreateMailingBody(PendingPattern Pattern, SqlTransaction Trx)
    {
      Int32 _position = -1;
      Int64 _bank_id = -1;
      Int64 _account_id = -1;
      AlarmInformation _alarm_information;
      StringBuilder _body;
      _body = new StringBuilder();

      _body.AppendLine(String.Format(Resource.String("STR_PATTERN_ALARM_CREATION"),
                                            Pattern.alarm_name,
                                            Format.CustomFormatDateTime(Pattern.last_element_time,false),
                                            Pattern.last_element_time.ToString(Format.TimeCustomFormatString(false))));
      
      _position = System.Array.IndexOf(Pattern.pattern_elements, (Int64)AlarmCode.TerminalCashier_CashDeskOpen);
      if (_position != -1)
      {
        _bank_id = Pattern.element_values[_position];
      }
      // Checked second, so when both elements exist the error slot wins.
      _position = System.Array.IndexOf(Pattern.pattern_elements, (Int64)AlarmCode.TerminalCashier_CashDeskOpenError);
      if (_position != -1)
      {
        _bank_id = Pattern.element_values[_position];
      }
      _position = System.Array.IndexOf(Pattern.pattern_elements, (Int64)AlarmCode.User_UnknownElement);
      if (_position != -1)
      {
        _alarm_information.al_source_code = (Int32)AlarmSourceCode.User;
      }

      if (_bank_id != -1)
      {
        if (GetAlarmInformation(_bank_id, Trx, out _alarm_information))
        {
          _body.AppendLine(String.Format(Resource.String("STR_PATTERN_ALARM_CREATION_ACCOUNT"),
                                          _alarm_information.al_source_id,
                                          _alarm_information.al_source_name,
                                          _alarm_information.al_alarm_description));
        }
      }
      else
      {
        // Slot 0 holds the first element's alarm id, or the registered alarm id of a sub-pattern.
        _account_id = Pattern.element_values[0];
        if (GetAlarmInformation(_account_id, Trx, out _alarm_information))
        {
          switch ((AlarmSourceCode)_alarm_information.al_source_code)
          {
            case AlarmSourceCode.Terminal:
            case AlarmSourceCode.Lkt:
            case AlarmSourceCode.Tito:
            case AlarmSourceCode.SellevanMessages:
            case AlarmSourceCode.EGM:
            case AlarmSourceCode.WinLossStatus:
              {
                Terminal.TerminalInfo _terminalInfo;

                // Terminal details come from the instance's identifier, not from the alarm read
                // just before.
                Terminal.Trx_GetTerminalInfo((int)Pattern.element_identifier, out _terminalInfo, Trx);
                _body.AppendLine(String.Format(Resource.String("STR_PATTERN_ALARM_CREATION_TERMINAL"),
                                                _terminalInfo.TerminalId,
                                                _terminalInfo.Name,
                                                _terminalInfo.FloorId,
                                                _terminalInfo.BankName,
                                                _terminalInfo.ProviderName,
                                                _terminalInfo.ExternalId,
                                                TerminalReport.GetReportColumnName(ReportColumn.Provider)));
                break;
              }

            case AlarmSourceCode.User:
              {
                CardData _cardData;
                String _user;

                _cardData = new CardData();
                // For user sources the identifier is used as the account id.
                _cardData.AccountId = Pattern.element_identifier;

                CardData.DB_CardGetPersonalData(_cardData.AccountId, _cardData);

                _user = String.Empty;
                // The user lookup runs on a DB_TRX of its own, apart from the caller's
                // transaction.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    IUserLoginController _user_login_controller = new UserLoginController(Log.GetLogger());
                    // The user name is the part of the identifier name before '@'. Names
                    // without '@' are not looked up.
                    Int32 _at_index = Pattern.element_identifier_name.IndexOf('@');
                    if (_at_index >= 0)
                    {
                        ResponseDto<UserInfoDto> _user_data = _user_login_controller.UserLoginBusinessLogic.GetUserInfoInDb(Pattern.element_identifier_name.Substring(0, _at_index), _db_trx.SqlTransaction);

                        // _user stays empty when the lookup fails, and the body line is written
                        // anyway.
                        if (_user_data.Success)
                            _user = _user_data.DataOut.FullName;
                    }
                }

                _body.AppendLine(String.Format(Resource.String("ALARM_BLACK_LIST_BODY"), _cardData.PlayerTracking.HolderName, _user));
                break;
              }
          }
        }
      }

      return _body.ToString();
    }
    /// <summary>
    /// Reads the source id, name, description and source code of one alarm on the caller's
    /// transaction. It returns false with a warning when the id is not found and false on an error;
    /// a NULL description leaves that field unset.
    /// </summary>
    private static Boolean GetAlarmInformation(Int64 AlarmId, SqlTransaction Trx, out AlarmInformation AlarmInformationRow)
    {
      AlarmInformationRow = new AlarmInformation();
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT     AL_SOURCE_ID ");
        _sb.AppendLine("          , AL_SOURCE_NAME ");
        _sb.AppendLine("          , AL_ALARM_DESCRIPTION ");
        _sb.AppendLine("          , AL_SOURCE_CODE ");
        _sb.AppendLine("   FROM   ALARMS");
        _sb.AppendLine("  WHERE   AL_ALARM_ID = @pAlarmId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAlarmId", SqlDbType.BigInt).Value = AlarmId;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              Log.Warning("GetAlarmInformation: Alarm not found.  AlarmId: " + AlarmId);
              return false;
            }

            AlarmInformationRow.al_source_id = _reader.GetInt64(0);
            AlarmInformationRow.al_source_name = _reader.GetString(1);
            if (!_reader.IsDBNull(2))
            {
              AlarmInformationRow.al_alarm_description = _reader.GetString(2);
            }
            AlarmInformationRow.al_source_code = _reader.GetInt32(3);
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
          Log.Exception(_ex);
      }
      return false;
    }
    #endregion

  }
}
