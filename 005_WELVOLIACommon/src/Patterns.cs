/*
 * Runs a background matcher that reads newly stored alarms in blocks and looks for configured
 * sequences of alarm codes (patterns) raised by the same source, registering a new alarm for each
 * completed pattern. Each pass loads the active pattern templates and the open matches saved by
 * the previous pass, then reads the alarms after the saved start id. It advances existing matches
 * or starts new ones for each alarm. In one transaction it then registers alarms for completed
 * matches, writes history, counters and optional mail instances, and saves the remaining open
 * matches with the new start id. A completed pattern's own alarm code is fed back into the matcher
 * under a negative temporary id, so patterns can be built from other patterns; these temporary ids
 * are swapped for real alarm ids while saving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;
using System.Threading;
using System.Data.SqlClient;
using System.Xml.Serialization;
using WELVOLIA.Common.PromoBOX;

namespace WELVOLIA.Common
{
  /// <summary>
  /// All members are static. Within this class the matching path is driven by PatternSearchThread,
  /// which rebuilds the template and open-match dictionaries on every pass instead of keeping them
  /// between passes.
  /// </summary>
  public class Patterns
  {
    #region Constant

    /// <summary>
    /// Block size passed as default and bounds to GeneralParam.GetInt32 for
    /// Pattern/Thread.NumberAlarmsToProcess when GetAlarmBlock reads alarms.
    /// </summary>
    private const int NUMBER_OF_ALARMS_TO_PROCESS = 500;
    private const int NUMBER_OF_ALARMS_TO_PROCESS_MIN = 1;
    private const int NUMBER_OF_ALARMS_TO_PROCESS_MAX = 10000;

    /// <summary>
    /// Default life time in minutes for an open match. The configured value is also a ceiling:
    /// GetPatterns lowers any per-pattern life time that is above it.
    /// </summary>
    public const int PATTERN_LIFE_TIME = 5;
    public const int PATTERN_LIFE_TIME_MIN = 1;
    public const int PATTERN_LIFE_TIME_MAX = 60;

    /// <summary>
    /// Seconds slept between passes, passed as default and bounds for Pattern/Thread.WaitSeconds
    /// and multiplied by 1000 for Thread.Sleep.
    /// </summary>
    private const int PATTERN_WAIT_SECONDS = 20;
    private const int PATTERN_WAIT_SECONDS_MIN = 10;
    private const int PATTERN_WAIT_SECONDS_MAX = 30;

    /// <summary>
    /// Aliases given in the GetAlarmBlock query. PatternLookUp reads rows by these names, so the
    /// constants and the SQL aliases have to stay in step.
    /// </summary>
    private const string ALARM_COLUMN_ID = "ALARM_ID";
    private const string ALARM_COLUMN_IDENTIFIER = "ELEMENT_IDENTIFIER";
    private const string ALARM_COLUMN_IDENTIFIER_NAME = "ELEMENT_IDENTIFIER_NAME";
    private const string ALARM_COLUMN_ALARM_CODE = "ALARM_CODE";
    private const string ALARM_COLUMN_ALARM_NAME = "ALARM_NAME";
    private const string ALARM_COLUMN_ALARM_CREATION_TIME = "ALARM_REPORTED";
    private const string ALARM_COLUMN_ALARM_DETECTION_TIME = "ALARM_DATETIME";

    /// <summary>
    /// Aliases for the GetPatterns query. That method reads its columns by ordinal, so it depends
    /// on the SELECT column order, not on these names.
    /// </summary>
    private const string PATTERN_COLUMN_ID = "PATTERN_ID";
    private const string PATTERN_COLUMN_NAME = "PATTERN_NAME";
    private const string PATTERN_COLUMN_ELEMENTS = "PATTERN_ELEMENTS";
    private const string PATTERN_COLUMN_ALARM_CODE = "ALARM_CODE";
    private const string PATTERN_COLUMN_ALARM_NAME = "ALARM_NAME";
    private const string PATTERN_COLUMN_ALARM_DESCRIPTION = "ALARM_DESCRIPTION";
    private const string PATTERN_COLUMN_ALARM_SEVERITY = "ALARM_SEVERITY";
    private const string PATTERN_COLUMN_ALARM_TYPE = "ALARM_TYPE";
    private const string PATTERN_COLUMN_LIFE_TIME = "PATTERN_LIFE_TIME";
    private const string PATTERN_COLUMN_TIME_FROM = "PATTERN_COLUMN_TIME_FROM";
    private const string PATTERN_COLUMN_TIME_TO = "PATTERN_COLUMN_TIME_TO";
    private const string PATTERN_COLUMN_TERMINALS = "PATTERN_COLUMN_TERMINALS";
    private const string PATTERN_COLUMN_MAILING_ACTIVE = "PATTERN_COLUMN_MAILING_ACTIVE";
    private const string PATTERN_COLUMN_MAILING_ADDRESS = "PATTERN_COLUMN_MAILING_ADDRESS";
    private const string PATTERN_COLUMN_MAILING_SUBJECT = "PATTERN_COLUMN_MAILING_SUBJECT";

    /// <summary>
    /// Column names of the table built by GetPatternTerminals. Each template's terminal_list is
    /// filtered on PATTERN_ID, and TerminalInPattern looks up TERMINAL_ID in it.
    /// </summary>
    public const string TERMINAL_COLUMN_PATTERN_ID = "PATTERN_ID";
    public const string TERMINAL_COLUMN_TERMINAL_ID = "TERMINAL_ID";

    /// <summary>
    /// Inclusive range of game alarm codes that PatternLookUp collapses onto
    /// START_RANGE_GAME_ALARMS. A pattern element equal to that start code therefore matches any
    /// code in the range; for example, 135200 is treated as 135169.
    /// </summary>
    private const int START_RANGE_GAME_ALARMS = 135169;
    private const int END_RANGE_GAME_ALARMS = 139263;

    /// <summary>
    /// Program name and columns of the in-memory mail table. GetMailDataTable builds it,
    /// SavePatterns fills it and AlarmsToMail reads it.
    /// </summary>
    private const string MAILING_NAME = "Alarm mailing pattern";
    private const string MAILING_COLUMN_UNIQUE = "AM_UNIQUE_ID";
    private const string MAILING_COLUMN_PROG_NAME = "AM_PROG_NAME";
    private const string MAILING_COLUMN_ADDRESS_LIST = "AM_ADDRESS_LIST";
    private const string MAILING_COLUMN_SUBJECT = "AM_SUBJECT";
    private const string MAILING_COLUMN_BODY = "AM_BODY";
    private const string MAILING_COLUMN_SCHEDULED = "AM_SCHEDULED";
    private const string MAILING_COLUMN_ALARM_ID = "AM_ALARM_ID";

    #endregion

    #region Enums

    /// <summary>
    /// Lifecycle of a PendingPattern. CREATED is an open match that ProcessOpenPatterns can still
    /// advance. PENDING is a completed NO_ORDER match that stays visible until the current alarm is
    /// finished. CLOSED means completed and waiting for SavePatterns. DELETE means discarded; the
    /// match is removed before saving.
    /// </summary>
    public enum PATTERN_STATE
    {
      CREATED = 0,
      CLOSED = 1,
      DELETE = 2,
      PENDING = 3
    }

    /// <summary>
    /// How elements are matched, as coded in ProcessNewPatterns and ProcessOpenPatterns.
    /// CONSECUTIVE and NO_CONSECUTIVE_WITH_ORDER start only on the first element, and CONSECUTIVE
    /// is marked DELETE when its source raises a code other than the one expected at its first
    /// empty slot. The NO_ORDER types can start on any element; NO_ORDER allows one open match per
    /// pattern and source, while NO_ORDER_WITH_REPETITION has no such limit. UNKNOWN never starts a
    /// match.
    /// </summary>
    public enum PATTERN_TYPE
    {
      UNKNOWN = 0,
      CONSECUTIVE = 1,
      NO_CONSECUTIVE_WITH_ORDER = 2,
      NO_ORDER = 3,
      NO_ORDER_WITH_REPETITION = 4

    }

    #endregion

    #region Threads

    #region Variables
    
    /// <summary>
    /// Handle of the worker thread. Each Init call starts another thread and overwrites this field.
    /// </summary>
    private static System.Threading.Thread m_thread;

    #endregion

    #region Public Methods

    /// <summary>
    /// Starts PatternSearchThread on a new named thread. The loop in that thread never ends, so
    /// every call adds another running matcher.
    /// </summary>
    public static void Init ()
    {
      m_thread = new System.Threading.Thread (PatternSearchThread);
      m_thread.Name = "PatternSearchThread";
      m_thread.Start ();
    }

    #endregion

    #region Private Methods

    private static void PatternSearchThread ()
    {
      DataTable Alarms;
      long InitialAlarm;
      int _wait_hint;

      _wait_hint = 20 * 1000;              // Initialize so it waits at start

      while (true)
      {
        // After a pass that read a block, _wait_hint is 0, so the next block is read at once and a
        // backlog is drained back to back. Otherwise this sleeps the configured wait.
        System.Threading.Thread.Sleep (_wait_hint);

        // Re-read on every pass, so a changed parameter takes effect without a restart. The
        // default of 20 seconds becomes 20000 ms.
        _wait_hint = 1000 * GeneralParam.GetInt32 ("Pattern", "Thread.WaitSeconds",
                                    PATTERN_WAIT_SECONDS,
                                    PATTERN_WAIT_SECONDS_MIN,
                                    PATTERN_WAIT_SECONDS_MAX);

        // Only the instance that Services reports as principal for WCP runs the matcher; every
        // other instance just keeps sleeping.
        if (Services.IsPrincipal ("WCP"))
        {
          // Common enable
          if (!GeneralParam.GetBoolean ("Pattern", "Enabled", true))
          {
            continue;
          }

          // Service enable
          if (!GeneralParam.GetBoolean ("Pattern", "Thread.Enabled", true))
          {
            continue;
          }
          try
          {
            Dictionary<String, PendingPattern> PatternList;
            Dictionary<long, PatternTemplate> PatternTemplate;
            Stack<String> ClosedPatterns;
            DataTable dtMailingAlarms;

            InitialAlarm = 0;

            PatternList = new Dictionary<string, PendingPattern>();
            PatternTemplate = new Dictionary<long, PatternTemplate>();

            // This first transaction only reads state and, on a first run, seeds
            // PATTERNS_INFORMATION. Any continue inside it leaves the using block without calling
            // Commit.
            using (DB_TRX _db_trx = new DB_TRX())
            {
              // Get Active Patterns 
              if (!GetPatterns (_db_trx.SqlTransaction, ref PatternTemplate))
              {
                // Either no active template row exists or the read failed. Nothing can be matched,
                // so the pass is skipped and the wait hint keeps its configured value.
                continue;
              }

              // Get Pending Patterns in open state to assemble the complete trees
              if (!GetPendingPatterns (_db_trx.SqlTransaction, out InitialAlarm, ref PatternList))
              {
                // A failed read of the saved state skips the pass instead of starting again from
                // zero.
                continue;
              }

              // First time execution if don't exist any saved patterns
              if (InitialAlarm == 0)
              {
                // Starts from the newest alarm id. GetAlarmBlock reads only ids strictly greater
                // than the start point, so alarms stored before the first run are never scanned.
                if (!GetLastAlarmID (_db_trx.SqlTransaction, out InitialAlarm))
                {
                  continue;
                }
                var _dummy_list = new List<PendingPattern> ();
                // Stores the start point with no open matches and commits it at once, so it is
                // kept even when the rest of this pass finds no alarms.
                SavePatternInformation (InitialAlarm, _dummy_list, _db_trx.SqlTransaction);
                _db_trx.Commit ();
              }

              // False both on error and when no alarm is newer than InitialAlarm. In either case
              // the pass ends here with the normal wait.
              if (!GetAlarmBlock (InitialAlarm, _db_trx.SqlTransaction, out Alarms))
              {
                continue;
              }
            }

            // A block was read, so the next iteration sleeps 0 ms. This repeats until a read
            // returns no rows.
            _wait_hint = 0;

            // Find patterns that alarms has not reached in Patten life Time
            LifeTimePendingPatterns (PatternTemplate, ref PatternList);

            // Placeholder only; PatternLookUp replaces it through ref with the stack of
            // completed-match keys.
            ClosedPatterns = new Stack<String>();

            // Look for patterns in each Alarm in source
            PatternLookUp (Alarms, PatternTemplate, ref PatternList, ref ClosedPatterns);

            // The highest id in the block becomes the next start point. The block is read with TOP
            // ordered by alarm id, so the rows returned are the lowest ids.
            InitialAlarm = (Int64)Alarms.Compute ("MAX(ALARM_ID)", string.Empty);

            // Save pending list and agenerated patterns
            using (DB_TRX _db_trx = new DB_TRX ())
            {
              // Mail rows are gathered in memory during SavePatterns and inserted only when
              // MailingAlarm.Enabled is true; otherwise they are discarded with the table.
              dtMailingAlarms = GetMailDataTable ();

              // Registered alarms, history rows, detection counters, the saved open matches and
              // the new start id all go through this one transaction and are committed together.
              SavePatterns (InitialAlarm, ref PatternList, ClosedPatterns, _db_trx.SqlTransaction, ref dtMailingAlarms);

              if (GeneralParam.GetBoolean ("Pattern", "MailingAlarm.Enabled", true))
              {
                AlarmsToMail (dtMailingAlarms, _db_trx.SqlTransaction);
              }
              _db_trx.Commit ();
            }

            // Liberación Memoria
            PatternList.Clear ();
            PatternList = null;

            PatternTemplate.Clear ();
            PatternTemplate = null;

            ClosedPatterns.Clear ();
            ClosedPatterns = null;

          }
          catch (Exception _ex)
          {
            // Any exception in the pass is logged and the loop goes on. If it came before the
            // second Commit, that Commit is skipped, so the next pass starts again from the start
            // id saved earlier and re-reads the same alarms.
            Log.Exception (_ex);
          }
        }
      }
    }

    /// <summary>
    /// Prunes the open matches loaded from the previous pass. It drops those already marked DELETE
    /// and those whose pattern id is no longer a key of PatternTemplate, whether the pattern is
    /// inactive, removed, or was skipped for having no elements. ProcessOpenPatterns indexes
    /// PatternTemplate by pattern_id without checking, so this must run before PatternLookUp.
    /// </summary>
    private static void LifeTimePendingPatterns (Dictionary<long, PatternTemplate> PatternTemplate, ref Dictionary<string, PendingPattern> PatternList)
    {
      List<String> DeleteKeys;

      // Keys are collected first and removed afterwards, because a Dictionary cannot be changed
      // while its Values are being enumerated.
      DeleteKeys = new List<string>();

      try
      {
        foreach (PendingPattern _pending in PatternList.Values)
        {
          if (_pending.State == (Int32) PATTERN_STATE.DELETE)
          {
            DeleteKeys.Add (_pending.Key);
            continue;
          }

          if (!PatternTemplate.ContainsKey (_pending.pattern_id))
          {
            DeleteKeys.Add (_pending.Key);
          }
        }

        foreach (String _del_key in DeleteKeys)
        {
          PatternList.Remove (_del_key);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }
    }

    /// <summary>
    /// Fills PatternTemplate with one entry per active pattern that has at least one element, keyed
    /// by pattern id. It returns false when the query gives no rows at all or throws, which makes
    /// the thread skip the pass. It returns true with an empty dictionary when every row was
    /// skipped for having no elements.
    /// </summary>
    private static Boolean GetPatterns (SqlTransaction SqlTrx, ref Dictionary<long, PatternTemplate> PatternTemplate)
    {
      StringBuilder _sql_str;
      SqlCommand _sql_command;
      SqlDataReader _sql_DataReader;

      PatternTemplate _single_pattern;
      DataTable _terminal_pattern;

      String _terminals_filter;
      int _pattern_life_time;

      TerminalList _ter_cfg;

      try
      {
        _sql_str = new StringBuilder ();

        _terminal_pattern = new DataTable ();
        // All pattern-terminal pairs are loaded once here and later split per pattern with a
        // DataView filter.
        GetPatternTerminals (SqlTrx, out _terminal_pattern);

        //in minutes
        _pattern_life_time = GeneralParam.GetInt32("Pattern", "Pattern.LifeTime", PATTERN_LIFE_TIME, PATTERN_LIFE_TIME_MIN, PATTERN_LIFE_TIME_MAX);

        _sql_str.AppendLine (" SELECT    PT_ID AS PATTERN_ID");
        _sql_str.AppendLine ("         , PT_NAME AS PATTERN_NAME");
        _sql_str.AppendLine ("         , PT_PATTERN AS PATTERN_ELEMENTS");
        _sql_str.AppendLine ("         , PT_AL_CODE AS ALARM_CODE");
        _sql_str.AppendLine ("         , PT_AL_NAME AS ALARM_NAME");
        _sql_str.AppendLine ("         , PT_AL_DESCRIPTION AS ALARM_DESCRIPTION");
        _sql_str.AppendLine ("         , PT_AL_SEVERITY AS ALARM_SEVERITY");
        _sql_str.AppendLine ("         , PT_TYPE AS ALARM_TYPE");
        _sql_str.AppendLine ("         , PT_LIFE_TIME AS PATTERN_LIFE_TIME");
        _sql_str.AppendLine ("         , PT_SCHEDULE_TIME_FROM AS PATTERN_COLUMN_TIME_FROM");
        _sql_str.AppendLine ("         , PT_SCHEDULE_TIME_TO AS PATTERN_COLUMN_TIME_TO");
        _sql_str.AppendLine ("         , PT_RESTRICTED_TO_TERMINAL_LIST AS PATTERN_COLUMN_TERMINALS");
        _sql_str.AppendLine ("         , PT_ACTIVE_MAILING AS PATTERN_COLUMN_MAILING_ACTIVE");
        _sql_str.AppendLine ("         , PT_ADDRESS_LIST AS PATTERN_COLUMN_MAILING_ADDRESS");
        _sql_str.AppendLine ("         , PT_SUBJECT AS PATTERN_COLUMN_MAILING_SUBJECT");
        _sql_str.AppendLine ("   FROM  PATTERNS");
        _sql_str.AppendLine ("  WHERE  PT_ACTIVE = 1");

        using (_sql_command = new SqlCommand (_sql_str.ToString (), SqlTrx.Connection, SqlTrx))
        {
          using (_sql_DataReader = _sql_command.ExecuteReader ())
          {
            // No active pattern rows: returning false makes the caller skip the whole pass.
            if (!_sql_DataReader.HasRows)
            {
              return false;
            }

            while (_sql_DataReader.Read ())
            {
              // Get Pattern

              _single_pattern = new PatternTemplate ();

              // Pattern id
              _single_pattern.pattern_id = _sql_DataReader.GetInt64 (0);

              // Pattern name
              _single_pattern.pattern_name = _sql_DataReader.GetString (1);

              // Sequence of elements
              if (!_sql_DataReader.IsDBNull (2))
              {
                // The template's own toArray converts the stored element text into the array that
                // the matcher compares against alarm codes as Int64 values.
                _single_pattern.pattern_elements = _single_pattern.toArray(_sql_DataReader.GetString (2));
              }

              // Only add patterns without Pattern elements empty
              if (_single_pattern.pattern_elements == null || _single_pattern.pattern_elements.Length == 0)
              {
                continue;
              }
              
              // Alarm Code that come out
              _single_pattern.alarm_code = _sql_DataReader.GetInt32 (3);

              // Alarm Name
              _single_pattern.alarm_name = _sql_DataReader.GetString (4);

              // Alarm Description
              _single_pattern.alarm_description = _sql_DataReader.GetString (5);

              // Alarm Severity
              _single_pattern.alarm_severity = (AlarmSeverity) _sql_DataReader.GetInt32 (6);

              // Pattern type to identify the validation type
              _single_pattern.pattern_type = (PATTERN_TYPE) _sql_DataReader.GetInt32 (7);

              // Pattern life Time
              if (!_sql_DataReader.IsDBNull (8))
              {
                _single_pattern.life_time = _sql_DataReader.GetInt32 (8);
              }
              else
              {
                _single_pattern.life_time = _pattern_life_time;
              }

              // The global value is both the default for a NULL column and an upper limit. With
              // Pattern.LifeTime set to 5, a pattern stored with 30 minutes is cut to 5, while one
              // stored with 3 keeps 3.
              if (_single_pattern.life_time > _pattern_life_time)
              {
                _single_pattern.life_time = _pattern_life_time;
              }

              // Schedule from
              _single_pattern.time_from = 0;
              // NULL schedule bounds are stored as 0. ProcessOpenPatterns re-checks the schedule
              // only when at least one bound is non-zero.
              if (!_sql_DataReader.IsDBNull (9))
              {
                _single_pattern.time_from = _sql_DataReader.GetInt32 (9);
              }
              // Schedule to
              _single_pattern.time_to = 0;
              if (!_sql_DataReader.IsDBNull (10))
              {
                _single_pattern.time_to = _sql_DataReader.GetInt32 (10);
              }

              // Without terminal XML the pattern applies to every terminal. Otherwise only the
              // list type is taken from the XML; the member terminals come from TERMINAL_GROUPS
              // through terminal_list.
              _single_pattern.terminal_list_type = (Int32) TerminalListType.All;
              if (!_sql_DataReader.IsDBNull (11))
              {
                _ter_cfg = new TerminalList ();
                _ter_cfg.FromXml (_sql_DataReader.GetString (11));
                _single_pattern.terminal_list_type = (Int32) _ter_cfg.ListType;
              }

              // Mail fields start empty, so NULL address or subject columns end up as empty
              // strings.
              _single_pattern.mailing_enabled = false;
              _single_pattern.mailing_address = String.Empty;
              _single_pattern.mailing_subject = String.Empty;

              _single_pattern.mailing_enabled = _sql_DataReader.GetBoolean (12);
              if (!_sql_DataReader.IsDBNull (13))
              {
                _single_pattern.mailing_address =  _sql_DataReader.GetString (13);
              }
              if (!_sql_DataReader.IsDBNull (14))
              {
                _single_pattern.mailing_subject = _sql_DataReader.GetString (14);
              }

              // Gives a filter such as PATTERN_ID = 42. ToTable copies the matching rows, sorted
              // by TERMINAL_ID, into a separate table held by this template.
              _terminals_filter = TERMINAL_COLUMN_PATTERN_ID + " = " + _single_pattern.pattern_id.ToString ();
              _single_pattern.terminal_list = new DataView (_terminal_pattern, 
                                                            _terminals_filter,
                                                            TERMINAL_COLUMN_TERMINAL_ID + " ASC",
                                                            DataViewRowState.CurrentRows).ToTable();

              // Add Pattern
              PatternTemplate.Add (_single_pattern.pattern_id, _single_pattern);
            }
            return true;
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
    /// Reads the newest PATTERNS_INFORMATION row. PTI_SEQUENCE becomes InitialAlarm, the id after
    /// which alarms are still to be read. When PTI_OPEN_PATTERNS is not NULL, its matches replace
    /// PendingPatterns. An empty table returns true with InitialAlarm 0, which the thread treats as
    /// a first run.
    /// </summary>
    private static Boolean GetPendingPatterns (SqlTransaction SqlTrx, out long InitialAlarm, ref Dictionary<string, PendingPattern> PendingPatterns)
    {
      StringBuilder _sql_str;
      SqlCommand _sql_command;
      SqlDataReader _sql_DataReader;
      List<PendingPattern> _xml_array;

      InitialAlarm = 0;

      try
      {
        _sql_str = new StringBuilder ();
        _sql_str.AppendLine ("   SELECT   TOP  1");
        _sql_str.AppendLine ("            PTI_SEQUENCE, PTI_OPEN_PATTERNS");
        _sql_str.AppendLine ("     FROM   PATTERNS_INFORMATION");
        _sql_str.AppendLine (" ORDER BY   PTI_ID DESC");

        using (_sql_command = new SqlCommand (_sql_str.ToString (), SqlTrx.Connection, SqlTrx))
        {
          using (_sql_DataReader = _sql_command.ExecuteReader ())
          {
            if (!_sql_DataReader.Read ())
            {
              return true;
            }

            InitialAlarm = _sql_DataReader.GetInt64 (0);

            if (!_sql_DataReader.IsDBNull (1))
            {
              // Malformed XML gives an empty list, because PatternsListFromXML logs and absorbs
              // the error; open matches are then dropped but the pass continues. A duplicate key
              // throws from PatternsListToDictionary and makes this method return false.
              _xml_array = PatternsListFromXML (_sql_DataReader.GetString (1));
              PendingPatterns = PatternsListToDictionary (_xml_array);
            }
            return true;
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
    /// Supplies the highest AL_ALARM_ID as the start point of a first run. An empty ALARMS table
    /// gives 0 and still returns true.
    /// </summary>
    private static Boolean GetLastAlarmID (SqlTransaction SqlTrx, out long InitialAlarm)
    {
      StringBuilder _sql_str;
      SqlCommand _sql_command;
      SqlDataReader _sql_DataReader;

      InitialAlarm = 0;

      try
      {
        _sql_str = new StringBuilder ();
        _sql_str.AppendLine ("   SELECT   TOP  1");
        _sql_str.AppendLine ("            AL_ALARM_ID");
        _sql_str.AppendLine ("     FROM   ALARMS");
        _sql_str.AppendLine (" ORDER BY   AL_ALARM_ID DESC");

        using (_sql_command = new SqlCommand (_sql_str.ToString (), SqlTrx.Connection, SqlTrx))
        {
          using (_sql_DataReader = _sql_command.ExecuteReader ())
          {
            if (!_sql_DataReader.Read ())
            {
              return true;
            }

            InitialAlarm = _sql_DataReader.GetInt64 (0);

            return true;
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
    /// Loads up to N alarms with ids above InitialAlarm, in ascending id order, where N comes from
    /// Pattern/Thread.NumberAlarmsToProcess with default 500. For example, with InitialAlarm 1000,
    /// N 500 and ids 1001 to 1800 stored, it reads 1001 to 1500, and the next pass starts after
    /// 1500.
    /// </summary>
    private static Boolean GetAlarmBlock (long InitialAlarm, SqlTransaction SqlTrx, out DataTable dtAlarms)
    {
      StringBuilder _sql_str;
      SqlCommand _sql_command;
      int _num_alarms_to_process;
      SqlDataAdapter _da;

      dtAlarms = new DataTable ();

      try
      {
        _num_alarms_to_process = GeneralParam.GetInt32 ("Pattern", "Thread.NumberAlarmsToProcess", 
                                                        NUMBER_OF_ALARMS_TO_PROCESS,
                                                        NUMBER_OF_ALARMS_TO_PROCESS_MIN,
                                                        NUMBER_OF_ALARMS_TO_PROCESS_MAX);

        _sql_str = new StringBuilder ();
        _sql_str.AppendLine (" SELECT   TOP  " + _num_alarms_to_process);
        _sql_str.AppendLine ("            AL_ALARM_ID AS ALARM_ID");
        _sql_str.AppendLine ("          , AL_SOURCE_ID AS ELEMENT_IDENTIFIER");
        _sql_str.AppendLine ("          , AL_SOURCE_NAME AS ELEMENT_IDENTIFIER_NAME");
        _sql_str.AppendLine ("          , AL_ALARM_CODE AS ALARM_CODE");
        _sql_str.AppendLine ("          , AL_ALARM_NAME AS ALARM_NAME");
        _sql_str.AppendLine ("          , AL_REPORTED AS ALARM_REPORTED");
        _sql_str.AppendLine ("          , AL_DATETIME AS ALARM_DATETIME");
        _sql_str.AppendLine ("   FROM   ALARMS");
        _sql_str.AppendLine ("  WHERE   AL_ALARM_ID > @pInitialAlarm");
        _sql_str.AppendLine (" ORDER BY   AL_ALARM_ID ASC");

        using (_sql_command = new SqlCommand (_sql_str.ToString (), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add ("@pInitialAlarm", SqlDbType.BigInt).Value = InitialAlarm;

          using (_da = new SqlDataAdapter (_sql_command))
          {
            _da.Fill (dtAlarms);

            // An empty block returns false, which the thread reads as nothing to do, so it keeps
            // its normal wait.
            if (dtAlarms.Rows.Count == 0)
            {
              return false;
            }
            return true;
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
    /// Lists the terminals attached to each active pattern through TERMINAL_GROUPS rows of element
    /// type PATTERNS, one row per terminal and pattern. A pattern without such rows has no entries,
    /// so TerminalInPattern rejects every terminal for it unless its list type is All.
    /// </summary>
    public static Boolean GetPatternTerminals(SqlTransaction Trx, out DataTable PatternTerminals)
    {
      StringBuilder _sql_str;

      _sql_str = new StringBuilder();
      PatternTerminals = new DataTable();

      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine(" SELECT   TG.TG_TERMINAL_ID AS TERMINAL_ID");
        _sql_str.AppendLine("        , PT.PT_ID AS PATTERN_ID");
        _sql_str.AppendLine("   FROM   TERMINAL_GROUPS AS TG INNER JOIN PATTERNS AS PT");
        _sql_str.AppendLine("          ON TG.TG_ELEMENT_ID = PT.PT_ID");
        _sql_str.AppendLine("  WHERE   TG.TG_ELEMENT_TYPE = @pElementType");
        _sql_str.AppendLine("    AND   PT.PT_ACTIVE = 1");

        using (SqlCommand _sql_command = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pElementType", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PATTERNS;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_command))
          {
            _da.Fill(PatternTerminals);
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
    /// Feeds every alarm of the block, in row order, through ProcessOpenPatterns and then
    /// ProcessNewPatterns, merging their results into PatternList after each alarm. On return
    /// OrderedList holds the key of every completed match still in PatternList. Enumerating the
    /// stack yields them in the order they completed.
    /// </summary>
    public static Boolean PatternLookUp (DataTable dtAlarms, Dictionary<long, PatternTemplate> PatternTemplate, ref Dictionary<string, PendingPattern> PatternList, ref Stack<String> OrderedList)
    {
      Int32 _code;
      Int64 _code_value;
      Int64 _identifier;
      String _identifier_name;
      DateTime _detection_time;
      // Counts down from 0 across the whole block, so each completion in this call gets a distinct
      // negative id: -1, -2, -3 and so on. The SortedList below relies on these ids being
      // distinct.
      Int64 _temp_alarm = 0;
      List<String> DeletePendings;
      Dictionary<String, PendingPattern> NewPatterns;
      SortedList<Int64, String> _sorted_open_pendings;

      _sorted_open_pendings = new SortedList<Int64, String>();

      // Replaces the caller's stack through ref.
      OrderedList = new Stack<String>();

      try
      {
        foreach (DataRow _alarm in dtAlarms.Rows)
        {
          _code = (Int32)_alarm[ALARM_COLUMN_ALARM_CODE];

          // Game alarm breach, change to alarm Game controller event
          if (_code >= START_RANGE_GAME_ALARMS && _code <= END_RANGE_GAME_ALARMS)
          {
            // Collapsed before matching, so open and new matches both see the range start code
            // instead of the raw game code.
            _code = START_RANGE_GAME_ALARMS;
          }

          _code_value = (long)_alarm[ALARM_COLUMN_ID];
          _identifier = (long)_alarm[ALARM_COLUMN_IDENTIFIER];
          _identifier_name = (string)_alarm[ALARM_COLUMN_IDENTIFIER_NAME];
          _detection_time = (DateTime)_alarm[ALARM_COLUMN_ALARM_DETECTION_TIME];

          // Fresh for each alarm. ProcessOpenPatterns and ProcessNewPatterns only record deletions
          // and new matches here and change PatternList after both return, because both enumerate
          // PatternList, including in their recursive calls.
          DeletePendings = new List<string> ();
          NewPatterns = new Dictionary<string, PendingPattern> ();

          ProcessOpenPatterns (_code, _code_value, _identifier, _detection_time, PatternTemplate, ref PatternList, ref _temp_alarm, ref DeletePendings, ref NewPatterns);
          // Matches started by this alarm join PatternList only after both calls, so
          // ProcessOpenPatterns cannot also take this same alarm as their next element.
          ProcessNewPatterns (_code, _code_value, _identifier, _identifier_name, _detection_time,  PatternTemplate, ref PatternList, ref _temp_alarm, ref DeletePendings, ref NewPatterns);

          // Add new patterns descendants de lo closed patterns
          foreach (PendingPattern _new_pattern in NewPatterns.Values)
          {
            // If the key is already in PatternList, the existing match is kept and the newer
            // object is dropped.
            if (!PatternList.ContainsKey (_new_pattern.Key))
            {
              PatternList.Add(_new_pattern.Key, _new_pattern);
            }
          }

          // Delete no longer needed open patterns
          foreach (String dkey in DeletePendings)
          {
            if (PatternList.ContainsKey (dkey))
            {
              PatternList.Remove (dkey);
            }
          }


          // Waiting pattern to update tempalarmId 
          foreach (PendingPattern _pending in PatternList.Values)
          {
            // PENDING lasts only until the end of the alarm that completed the match. During that
            // alarm it stops ProcessNewPatterns from opening another NO_ORDER match for the same
            // pattern and source; afterwards the match becomes CLOSED like the other types.
            if (_pending.State == (Int32) PATTERN_STATE.PENDING)
            {
              _pending.State = (Int32)PATTERN_STATE.CLOSED;
            }
          }
        }

        // Sort patterns by temp_alarm_id
        foreach (PendingPattern _deeper_pending_pattern in PatternList.Values)
        {
          // Only completed matches carry a non-zero temp_alarm_id. SortedList keeps them in
          // ascending order, for example -3, -2, -1.
          if (_deeper_pending_pattern.temp_alarm_id != 0)
          {
            _sorted_open_pendings.Add(_deeper_pending_pattern.temp_alarm_id, _deeper_pending_pattern.Key);
          }
        }

        foreach (KeyValuePair<Int64, String> _pair in _sorted_open_pendings)
        {
          // Pushing -3, -2, -1 leaves -1 on top, and a Stack enumerates from the top, so
          // SavePatterns sees -1, -2, -3: the order of completion. A match built from another
          // match's temp id completes after it, so the inner match is always registered first.
          OrderedList.Push(_pair.Value);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    }


    /// <summary>
    /// Runs Trx_GetPatternList in its own DB_TRX. Nothing is written, so the transaction is never
    /// committed.
    /// </summary>
    public static Boolean GetPatternsList(out DataTable DtPatterns)
    {
      DtPatterns = new DataTable();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!Trx_GetPatternList(_db_trx.SqlTransaction, out DtPatterns))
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
    /// Returns one row per distinct pair of a pattern's output code (PT_AL_CODE) and one of its
    /// element codes (ChildAlarmCodes, as text), for patterns whose first element Id is an
    /// ALCG_TYPE 1 catalog code in the current language. Errors are logged and the method still
    /// returns true with whatever dtPatterns holds.
    /// </summary>
    private static Boolean Trx_GetPatternList(SqlTransaction Trx, out DataTable dtPatterns)
    {
      StringBuilder _sql_str;

      dtPatterns = new DataTable();
      _sql_str = new StringBuilder();

      try
      {
        // Get Patterns containing PatternID as single element

        _sql_str.AppendLine("  WITH ALARM_CATALOG_VALUES AS                                              ");
        _sql_str.AppendLine("        (                                                                   ");
        _sql_str.AppendLine("      SELECT\tALCG_ALARM_CODE                                               ");
        _sql_str.AppendLine("        FROM\tALARM_CATALOG                                                 ");
        _sql_str.AppendLine("        WHERE\tALCG_TYPE = 1                                                 "); // Only for patterns
        _sql_str.AppendLine("          AND ALCG_LANGUAGE_ID  = @pLanguageID                              ");
        _sql_str.AppendLine("  )                                                                         ");
        _sql_str.AppendLine("      SELECT  DISTINCT PT_AL_CODE,                                          ");
        // CROSS APPLY over /Pattern/Element yields one row per element, so a pattern with elements
        // 10, 20 and 30 gives three rows with the same PT_AL_CODE.
        _sql_str.AppendLine("              p.value('(./Id)[1]', 'VARCHAR(80)') AS ChildAlarmCodes        ");
        _sql_str.AppendLine("        FROM                                                                ");
        _sql_str.AppendLine("      (                                                                     ");
        _sql_str.AppendLine("        SELECT\tPT_AL_CODE,PT_PATTERN                                       ");
        _sql_str.AppendLine("    FROM   PATTERNS                                                         ");
        // Only the first Element is tested against the catalog; the later elements of a qualifying
        // pattern are listed regardless.
        _sql_str.AppendLine("         WHERE\tPT_PATTERN.value('(Pattern/Element/Id)[1]', 'VARCHAR(80)')  ");
        _sql_str.AppendLine("            IN\t(SELECT * FROM ALARM_CATALOG_VALUES)                        ");
        _sql_str.AppendLine("      )     AS  t                                                           ");
        _sql_str.AppendLine("   CROSS APPLY  PT_PATTERN.nodes('/Pattern/Element') pt (p)                 ");


        using (SqlCommand _sql_command = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pLanguageID", SqlDbType.Int).Value = Resource.LanguageId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_command))
          {
            _da.Fill(dtPatterns);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return true;
    }

    /// <summary>
    /// Walks upward from Id. It takes Id itself, then the output code of every listed pattern that
    /// has Id as an element, then the patterns that use those codes, and so on. Example: if the
    /// pattern with output 1002 contains 1001 and the one with output 1003 contains 1002, Id 1001
    /// yields {1001, 1002, 1003}.
    /// </summary>
    public static Boolean GetForbiddenPatterns(Int64 Id, out DataTable dtForbidden)
    {
      Stack<Int64> _open_patterns;
      Int64 _pattern_id;
      Int64 _alarm_code;
      DataTable _dt_patterns;

      dtForbidden = new DataTable();

      try
      {
        _open_patterns = new Stack<Int64>();

        dtForbidden.Columns.Add("Id", Type.GetType("System.Int64"));
        // The primary key lets Rows.Find act as a set lookup. That visited check also ends the
        // walk when patterns refer to each other in a cycle.
        dtForbidden.PrimaryKey = new DataColumn[] { dtForbidden.Columns[0] };

        // The return value is not checked. An empty list just yields a result holding only Id.
        GetPatternsList(out _dt_patterns);

        _open_patterns.Push(Id);

        while (_open_patterns.Count > 0)
        {
          _pattern_id = _open_patterns.Pop();

          if (dtForbidden.Rows.Find(_pattern_id) == null)
          {
            dtForbidden.Rows.Add(_pattern_id);

            foreach (DataRow _dr in _dt_patterns.Select("ChildAlarmCodes" + " = " + _pattern_id))
            {
              // PT_AL_CODE is unboxed as Int32 and widened to Int64 to match the key column.
              _alarm_code = (Int32)_dr["PT_AL_CODE"];
              if (dtForbidden.Rows.Find(_alarm_code) == null)
              {
                _open_patterns.Push(_alarm_code);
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

    /// <summary>
    /// Starts a new open match for every active template that this alarm can begin. A NO_ORDER
    /// template is skipped when it already has an open match for the same source.
    /// </summary>
    private static void ProcessNewPatterns (Int32 Code,
                                            Int64 CodeValue,
                                            Int64 Identifier,
                                            String IdentifierName,
                                            DateTime DetectionTime,
                                            Dictionary<long, PatternTemplate> PatternTemplate,
                                            ref Dictionary<String, PendingPattern> PatternList,
                                            ref Int64 TempAlarmId,
                                            ref List<String> DeletePendings,
                                            ref Dictionary<String, PendingPattern> NewPatterns)
    {
      PendingPattern _new_pending;
      Int32 _element_position;

      try
      {
        // Every template is tried against every alarm, including, during recursion, a completed
        // match's own output code carrying its negative temp id.
        foreach (PatternTemplate _p in PatternTemplate.Values)
        {
          // The alarm's source id is used as the terminal id for the terminal filter.
          if (!TerminalInPattern (Identifier, _p.terminal_list, _p.terminal_list_type))
          {
            continue;
          }

          // Chech if alarm belong to the scheduled range
          if (!ScheduleDay.IsTimeInRange(DetectionTime.TimeOfDay, _p.time_from, _p.time_to))
          {
            continue;
          }

          // Pattern types
          switch (_p.pattern_type)
          {
            case PATTERN_TYPE.UNKNOWN:
              continue;

            case PATTERN_TYPE.CONSECUTIVE:
            case PATTERN_TYPE.NO_CONSECUTIVE_WITH_ORDER:
              // If it is valid as First element
              if (_p.pattern_elements[0]  != Code)
              {
                continue;
              }
              _element_position = 0;
              break;

            case PATTERN_TYPE.NO_ORDER:
            case PATTERN_TYPE.NO_ORDER_WITH_REPETITION:          
              // If it's valid as a secundary element
              _element_position = Array.IndexOf (_p.pattern_elements, (Int64) Code);
              if (_element_position == -1) 
              {
                continue;
              }
              break;

            default:
              continue;
          }

          _new_pending = new PendingPattern ();
          _new_pending.pattern_id = _p.pattern_id;
          _new_pending.alarm_code = _p.alarm_code;
          _new_pending.alarm_name = _p.alarm_name;
          _new_pending.alarm_description = _p.alarm_description;
          _new_pending.alarm_severity = (Int32) _p.alarm_severity;
          _new_pending.pattern_elements = _p.pattern_elements;

          _new_pending.State = (Int32) PATTERN_STATE.CREATED;
          _new_pending.element_identifier = Identifier;
          _new_pending.element_identifier_name = IdentifierName;
          // element_values starts as all zeros, so 0 marks an element not yet seen. With [10, 20,
          // 30] and code 10 from alarm 5001, it becomes [5001, 0, 0].
          _new_pending.element_values = new Int64[_p.pattern_elements.Length];
          _new_pending.element_values.SetValue (CodeValue, _element_position);
          _new_pending.pattern_type = (Int32) _p.pattern_type;
          // creation_time comes from WGDB.Now, while the first and last element times come from
          // the alarm's detection time. The life-time check in ProcessOpenPatterns measures from
          // first_element_time.
          _new_pending.creation_time = WGDB.Now;
          _new_pending.first_element_time = DetectionTime;
          _new_pending.last_element_time = DetectionTime;

          _new_pending.alarm_mailing_enabled = _p.mailing_enabled; 
          _new_pending.alarm_mailing_address = _p.mailing_address;
          _new_pending.alarm_mailing_subject = _p.mailing_subject;

          _new_pending.CreateKey (_p.pattern_id, Identifier, CodeValue);
          
          // Check Patterns no order and no order with repetition validations
          if (_p.pattern_type == PATTERN_TYPE.NO_ORDER)
          {
            // Only PatternList is checked, which holds matches from earlier alarms plus completed
            // ones still marked PENDING. NO_ORDER_WITH_REPETITION has no such check and opens a
            // match on every matching alarm.
            Boolean _already_open = false;
            foreach (PendingPattern _check_pending in PatternList.Values)
            {
              if (_check_pending.State == (Int32)PATTERN_STATE.CREATED ||
                  _check_pending.State == (Int32)PATTERN_STATE.PENDING)
              {
                if (_check_pending.pattern_id == _new_pending.pattern_id &&
                    _check_pending.element_identifier == _new_pending.element_identifier)
                {
                  _already_open = true;
                }
              }
            }
            if (_already_open)
            {
              continue;
            }
          }

          // An entry with the same key already gathered for this alarm is kept, and this one is
          // not added.
          if (!NewPatterns.ContainsKey (_new_pending.Key))
          {
            NewPatterns.Add (_new_pending.Key, _new_pending);
          }

          // If complete pattern
          _element_position = Array.IndexOf (_new_pending.element_values, 0L);
          // No zero left means every slot is filled. A one-element pattern is therefore complete
          // as soon as it starts.
          if (_element_position == -1)
          {
            if (_p.pattern_type == PATTERN_TYPE.NO_ORDER)
            {
              _new_pending.State = (Int32)PATTERN_STATE.PENDING;
            }
            else
            {
              _new_pending.State = (Int32)PATTERN_STATE.CLOSED;
            }
           
            // On completion the match's output code is fed back as a new alarm from the same
            // source and at the same time, using a negative id from TempAlarmId. This lets it
            // advance or start patterns that list that code as an element. The first completion in
            // a block gets -1.
            TempAlarmId--;

            _new_pending.temp_alarm_id = TempAlarmId;
            ProcessOpenPatterns (_new_pending.alarm_code,
                                 _new_pending.temp_alarm_id,
                                 Identifier,
                                 DetectionTime,
                                 PatternTemplate,
                                 ref PatternList,
                                 ref TempAlarmId, 
                                 ref DeletePendings, 
                                 ref NewPatterns);

            ProcessNewPatterns (_new_pending.alarm_code, 
                                _new_pending.temp_alarm_id,
                                Identifier,
                                IdentifierName,
                                DetectionTime,
                                PatternTemplate,
                                ref PatternList,
                                ref TempAlarmId, 
                                ref DeletePendings, 
                                ref NewPatterns);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }
    }

    /// <summary>
    /// Returns true for list type All. For any other list type it returns true only when TerminalID
    /// is in the pattern's terminal table, so an empty table excludes every terminal; every non-All
    /// type is handled as an inclusion list.
    /// </summary>
    private static bool TerminalInPattern (Int64 TerminalID, DataTable TerminalTable, Int32 TerminalType)
    {
      Boolean _return_value = false;

      if (TerminalType == (Int32) TerminalListType.All)
      {
        return true;
      }

      if (TerminalTable.Rows.Count == 0)
      {
        return false;
      }

      DataRow[] _rows = TerminalTable.Select (TERMINAL_COLUMN_TERMINAL_ID + " = " + TerminalID);

      if (_rows != null && _rows.Length > 0)
      {
        _return_value = true;
      }

      return _return_value;
    }

    /// <summary>
    /// Advances every CREATED match with one alarm, given as Code and its id CodeValue. The
    /// schedule and life-time checks run for every open match, whatever its source, so an alarm
    /// from any source can expire a match. Only matches whose element_identifier equals Identifier
    /// then try to take the code. A match that becomes complete is fed back recursively, as in
    /// ProcessNewPatterns.
    /// </summary>
    private static void ProcessOpenPatterns (Int32 Code, 
                                             Int64 CodeValue, 
                                             Int64 Identifier,
                                             DateTime DetectionTime,
                                             Dictionary<long, PatternTemplate> PatternTemplate,
                                             ref Dictionary<String, PendingPattern> PatternList,
                                             ref Int64 TempAlarmId, 
                                             ref List<String> DeletePendings, 
                                             ref Dictionary<String, PendingPattern> NewPatterns)
    {
      PATTERN_TYPE _pattern_type;
      Int32 _element_position;
      Int64[] _element_array;

      _element_position = -1;

      try
      {
        foreach (PendingPattern _pending in PatternList.Values)
        {
          if (_pending.State != (int)PATTERN_STATE.CREATED)
          {
            continue;
          }

          // PatternTemplate is indexed without a check; LifeTimePendingPatterns has already
          // removed matches whose template is gone. When both bounds are 0, the schedule is not
          // re-checked here.
          if (PatternTemplate[_pending.pattern_id].time_from != 0 ||
             PatternTemplate[_pending.pattern_id].time_to != 0)
          {
            // Check out the elapsed time have to be within the specific hour range
            if (!ScheduleDay.IsTimeInRange(DetectionTime.TimeOfDay,
                                            PatternTemplate[_pending.pattern_id].time_from,
                                            PatternTemplate[_pending.pattern_id].time_to))
            {
              _pending.State = (Int32) PATTERN_STATE.DELETE;
              DeletePendings.Add(_pending.Key);
              continue;
            }
          }

          
          // Check if alarm timestamp exceeds patterns life time
          if (DetectionTime > _pending.first_element_time.AddMinutes (PatternTemplate[_pending.pattern_id].life_time))
          {
            // Example: a match whose first element came at 10:00, with life time 5, survives an
            // alarm at 10:05:00 but is marked DELETE by one at 10:05:01.
            _pending.State = (Int32) PATTERN_STATE.DELETE;
            DeletePendings.Add (_pending.Key);
            continue;
          }
                      
          if (_pending.element_identifier != Identifier)
          {
            continue;
          }

          _pattern_type = (PATTERN_TYPE) _pending.pattern_type;

          switch (_pattern_type)
          {
            case PATTERN_TYPE.CONSECUTIVE:
            case PATTERN_TYPE.NO_CONSECUTIVE_WITH_ORDER:
              // For CONSECUTIVE, the match survives only if Code equals the element expected at
              // its first empty slot. With elements [10, 20, 30] and values [5001, 0, 0], code 20
              // breaks the loop at i = 1 and keeps the match, while code 30 marks it DELETE at i =
              // 1. For NO_CONSECUTIVE_WITH_ORDER the loop changes nothing.
              for (int i = 0; i <= _pending.element_values.GetUpperBound (0); i++)
              {
                if (_pending.element_values[i] == 0)
                {
                  if (Code == _pending.pattern_elements[i])
                  {
                    break;
                  }
                  if (_pattern_type == PATTERN_TYPE.CONSECUTIVE)
                  {
                    _pending.State = (int) PATTERN_STATE.DELETE;
                    DeletePendings.Add (_pending.Key);
                  }
                }
              }

              _element_array = new long[0];
              // Finds the positions where the template expects Code; the lowest one still empty
              // receives CodeValue. If every such position is already filled, the alarm is ignored
              // for this match.
              _element_array = FindAllInArray (_pending.pattern_elements, Code);

              if (_element_array.Length == 0)
              {
                continue;
              }
         
              foreach (long _temp_Element in _element_array)
              { 
                if (_pending.element_values[_temp_Element] == 0)
                {
                  _element_position = (Int32)_temp_Element;
                  _pending.element_values[_element_position] = CodeValue;
                  break;
                }
              }

              break;

            case PATTERN_TYPE.NO_ORDER:
            case PATTERN_TYPE.NO_ORDER_WITH_REPETITION:
              _element_array = new long[0];
              // Example: [10, 20, 10] with values [5001, 0, 0] and code 10 from alarm 5003 gives
              // [5001, 0, 5003]. A third 10 finds no empty slot and changes nothing.
              _element_array = FindAllInArray (_pending.pattern_elements, Code);

              if (_element_array.Length == 0)
              {
                continue;
              }

              foreach (long _temp_Element in _element_array)
              {
                if (_pending.element_values[_temp_Element] == 0)
                {
                  _element_position = (Int32)_temp_Element;
                  _pending.element_values[_element_position] = CodeValue;
                  break;
                }
              }

              break;

            case PATTERN_TYPE.UNKNOWN:
            default:
              break;
          }
          
          // No zero left means every element holds either a real alarm id or the temp id of a
          // completed inner match.
          _element_position = Array.IndexOf (_pending.element_values, 0L);

          // If complete pattern
          if (_element_position == -1)
          {         
            if (_pending.pattern_type == (Int32)PATTERN_TYPE.NO_ORDER)
            {
              _pending.State = (Int32) PATTERN_STATE.PENDING;
            }
            else
            {
              _pending.State = (Int32) PATTERN_STATE.CLOSED;
            }

            // last_element_time is the time used when registering the alarm and in the mail body.
            _pending.last_element_time = DetectionTime;
            TempAlarmId--;
            _pending.temp_alarm_id = TempAlarmId;

            // Recursing while the outer foreach still enumerates PatternList works because neither
            // call adds to or removes from the dictionary. They only change states and collect
            // keys in DeletePendings and NewPatterns.
            ProcessOpenPatterns (_pending.alarm_code, 
                                 _pending.temp_alarm_id,
                                 Identifier,
                                 DetectionTime,
                                 PatternTemplate,
                                 ref PatternList,
                                 ref TempAlarmId,
                                 ref DeletePendings, 
                                 ref NewPatterns);
           
            ProcessNewPatterns (_pending.alarm_code,
                                _pending.temp_alarm_id,
                                Identifier,
                                _pending.element_identifier_name,
                                DetectionTime,
                                PatternTemplate,
                                ref PatternList,
                                ref TempAlarmId,
                                ref DeletePendings,
                                ref NewPatterns);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }
    }

    /// <summary>
    /// Returns the indexes where MyArray equals SearchValue, in ascending order. For example, [10,
    /// 20, 10] with 10 gives [0, 2], and no match gives an empty array. Each element is unboxed as
    /// long, so MyArray has to be an Int64 array.
    /// </summary>
    private static long[] FindAllInArray (Array MyArray, long SearchValue)
    { 
      Int32 _i = 0;
      long[] _ret_elements;

      _ret_elements = new long[0];
      
      foreach (long _element in MyArray)
      {
        if (_element == SearchValue)
        {
          Array.Resize (ref _ret_elements, _ret_elements.Length+ 1);
          _ret_elements.SetValue (_i, _ret_elements.GetUpperBound (0));
        }
        _i++;
      }
      return _ret_elements;
    }

    /// <summary>
    /// Persists the result of one block. Open CREATED matches are gathered for saving and DELETE
    /// ones are dropped. Then each completed key in OrderedList, in completion order, is registered
    /// as an alarm, counted, optionally queued for mail, written to history and removed from
    /// PatternList. Finally the detection counters and the new PATTERNS_INFORMATION row are
    /// written. It always returns true; failures inside the save helpers are only logged by them.
    /// </summary>
    private static Boolean SavePatterns (Int64 FinalSequence, ref Dictionary<String, PendingPattern> PatternList, Stack<String> OrderedList, SqlTransaction SqlTrx, ref DataTable MailingAlarms)
    {
      PendingPattern _pending;
      List<PendingPattern> _patternList;
      Dictionary<Int64, Int64> _detectionCount;
      List<String> _deletes;

      _detectionCount = new Dictionary<long,long>();
      _patternList = new List<PendingPattern>();
      _deletes = new List<String> ();

      // Look for open patterns to be saved in pattern list pendings and remove all pending deleted
      foreach (KeyValuePair<String, PendingPattern> _pair in PatternList)
      {
        _pending = _pair.Value;
        if (_pending.State == (Int32) PATTERN_STATE.DELETE)
        {
          _deletes.Add (_pending.Key);
        }
        if (_pending.State == (Int32) PATTERN_STATE.CREATED)
        {
          // _patternList holds the same objects as PatternList, so temp ids that
          // UpdateChildPatterns replaces later in this method are already real ids when the list
          // is serialized.
          _patternList.Add (_pending);
        }
      }

      foreach (String _key in _deletes)
      {
        if (PatternList.ContainsKey (_key))
        {
          PatternList.Remove (_key);
        }
      }

      // Iterate over list of pending patterns completed, updated each alarm with alarm_id and identify no incomplete patterns
      // Saving pattern, count update, history save
      foreach (String _pending_key in OrderedList)
      {
        // Completed matches are still in PatternList at this point, so every key in OrderedList is
        // found.
        _pending = PatternList[_pending_key];

        if (_detectionCount.ContainsKey (_pending.pattern_id))
        {
          _detectionCount[_pending.pattern_id] ++;
        }
        else
        {
          _detectionCount.Add (_pending.pattern_id, 1);
        }

        // alarm_id receives the id of the newly registered alarm, which UpdateChildPatterns then
        // writes into dependent matches.
        Alarm.Register (AlarmSourceCode.Pattern,
                        _pending.element_identifier,
                        _pending.element_identifier_name,
                        (UInt32)_pending.alarm_code,
                        _pending.alarm_description,
                        (AlarmSeverity)_pending.alarm_severity,
                        _pending.last_element_time,
                        false,
                        _pending.last_element_time,
                        out _pending.alarm_id,
                        SqlTrx);

        // Mailing
        if (_pending.alarm_mailing_enabled)
        {
          _pending.alarm_mailing_body = String.Empty;
          // Built after Alarm.Register and after earlier iterations have replaced inner temp ids,
          // because CreateMailingBody looks element values up as ids in ALARMS.
          _pending.alarm_mailing_body = CreateMailingBody (_pending, SqlTrx);
          
          DataRow _new_row = MailingAlarms.NewRow();
          _new_row[MAILING_COLUMN_PROG_NAME] = MAILING_NAME;
          _new_row[MAILING_COLUMN_ADDRESS_LIST] = _pending.alarm_mailing_address;
          _new_row[MAILING_COLUMN_SUBJECT] = _pending.alarm_mailing_subject;
          _new_row[MAILING_COLUMN_BODY] = _pending.alarm_mailing_body;
          _new_row[MAILING_COLUMN_SCHEDULED] = _pending.last_element_time;
          _new_row[MAILING_COLUMN_ALARM_ID] = _pending.alarm_id;

          MailingAlarms.Rows.Add (_new_row);
        }

        SavePatternHistory (_pending, SqlTrx);

        // Example: an inner match completes as -1, and an outer match uses -1 and completes as -2.
        // The inner match comes first and registers as alarm 9001, and this call rewrites the
        // outer match's -1 to 9001 before the outer match is saved.
        UpdateChildPatterns (_pending, ref PatternList);

        PatternList.Remove (_pending.Key);       
      }

      // One UPDATE per pattern with its count for this block; three completions of pattern 7 add 3
      // to PT_DETECTIONS.
      SavePatternTimes (_detectionCount, SqlTrx);

      //  Open pendings are saved into patterns information
      SavePatternInformation (FinalSequence, _patternList, SqlTrx);

      _patternList.Clear ();
      _detectionCount.Clear ();
      _deletes.Clear ();

      return true;
    }

    /// <summary>
    /// Replaces every element value equal to the closed match's temp id with its real alarm id, in
    /// all matches from the same source. Skipping other sources is enough, because a temp id is
    /// only fed to matches of the source that completed it.
    /// </summary>
    private static Boolean UpdateChildPatterns (PendingPattern ClosedPattern, ref Dictionary<string, PendingPattern> PatternList)
    {
      long[] _element_array;
      foreach (PendingPattern _pend in PatternList.Values)
      {
        if (ClosedPattern.element_identifier == _pend.element_identifier)
        {
          _element_array = new long[0];
          _element_array = FindAllInArray(_pend.element_values, ClosedPattern.temp_alarm_id);

          if (_element_array.Length != 0)
          {
            foreach (long _temp_Element in _element_array)
            {
              _pend.element_values[_temp_Element] = ClosedPattern.alarm_id;
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Inserts one HISTORICAL_GENERATED_PATTERNS row for a completed match, with its registered
    /// alarm id, the element values as XML and WGDB.Now as the date. Returns true only when exactly
    /// one row was inserted.
    /// </summary>
    private static Boolean SavePatternHistory (PendingPattern Pattern, SqlTransaction Trx)
    {
      StringBuilder _sql_str;

      try
      {
        _sql_str = new StringBuilder ();
        _sql_str.AppendLine (" INSERT INTO   HISTORICAL_GENERATED_PATTERNS");
        _sql_str.AppendLine ("              ( hgp_al_id");
        _sql_str.AppendLine ("              , hgp_pattern_id");
        _sql_str.AppendLine ("              , hgp_pattern_values");
        _sql_str.AppendLine ("              , hgp_date");
        _sql_str.AppendLine ("              , hgp_element_id");
        _sql_str.AppendLine ("              , hgp_alarm_code");
        _sql_str.AppendLine ("              , hgp_alarm_name");
        _sql_str.AppendLine ("              , hgp_alarm_description");
        _sql_str.AppendLine ("              )");
        _sql_str.AppendLine ("      VALUES (");
        _sql_str.AppendLine ("                @pAlarmID");
        _sql_str.AppendLine ("              , @pPatternID");
        _sql_str.AppendLine ("              , @pPatternValues");
        _sql_str.AppendLine ("              , @pCreationDate");
        _sql_str.AppendLine ("              , @pElementID");
        _sql_str.AppendLine ("              , @pAlarmCode");
        _sql_str.AppendLine ("              , @pAlarmName");
        _sql_str.AppendLine ("              , @pAlarmDescription");
        _sql_str.AppendLine ("             )");

        using (SqlCommand _cmd = new SqlCommand (_sql_str.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@pAlarmID", SqlDbType.BigInt).Value = Pattern.alarm_id;
          _cmd.Parameters.Add ("@pPatternID", SqlDbType.BigInt).Value = Pattern.pattern_id;
          _cmd.Parameters.Add ("@pPatternValues", SqlDbType.Xml).Value = Pattern.ElementValuesToXML ();
          _cmd.Parameters.Add ("@pCreationDate", SqlDbType.DateTime).Value = WGDB.Now;
          _cmd.Parameters.Add ("@pElementID", SqlDbType.BigInt).Value = Pattern.element_identifier;
          _cmd.Parameters.Add ("@pAlarmCode", SqlDbType.NVarChar).Value = Pattern.alarm_code;
          _cmd.Parameters.Add ("@pAlarmName", SqlDbType.NVarChar).Value = Pattern.alarm_name;
          _cmd.Parameters.Add ("@pAlarmDescription", SqlDbType.NVarChar).Value = Pattern.alarm_description;

          if (_cmd.ExecuteNonQuery () == 1)
          {
            return true;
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
    /// Deletes every PATTERNS_INFORMATION row except the newest and inserts a new one. The new row
    /// holds FinalSequence, the id after which the next pass starts, and the still-open matches as
    /// XML, or NULL when there are none. GetPendingPatterns reads back the row with the highest
    /// PTI_ID.
    /// </summary>
    private static Boolean SavePatternInformation (Int64 FinalSequence, List<PendingPattern> PendingPatterns, SqlTransaction Trx)
    {
      StringBuilder _sql_str;

      try
      {
        _sql_str = new StringBuilder ();
        _sql_str.AppendLine ("  DELETE      PATTERNS_INFORMATION");
        _sql_str.AppendLine ("   WHERE      PTI_ID NOT IN");
        _sql_str.AppendLine ("              (");
        _sql_str.AppendLine ("                 SELECT TOP 1 PTI_ID");
        _sql_str.AppendLine ("                   FROM PATTERNS_INFORMATION ");
        _sql_str.AppendLine ("                   ORDER BY PTI_ID DESC");
        _sql_str.AppendLine ("              )");
        _sql_str.AppendLine ();
        _sql_str.AppendLine (" INSERT INTO  PATTERNS_INFORMATION");
        _sql_str.AppendLine ("              ( PTI_STATE");
        _sql_str.AppendLine ("              , PTI_OPEN_PATTERNS");
        _sql_str.AppendLine ("              , PTI_SEQUENCE");
        _sql_str.AppendLine ("              , PTI_CREATION");
        _sql_str.AppendLine ("              )");
        _sql_str.AppendLine ("      VALUES (");
        _sql_str.AppendLine ("                @pState");
        _sql_str.AppendLine ("              , @pOpenPatterns");
        _sql_str.AppendLine ("              , @pSequence");
        _sql_str.AppendLine ("              , @pCreationtionDate");
        _sql_str.AppendLine ("             )");

        using (SqlCommand _cmd = new SqlCommand (_sql_str.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@pState", SqlDbType.Int).Value = 1; //CLOSED
          if (PendingPatterns.Count >= 1)
          {
            _cmd.Parameters.Add("@pOpenPatterns", SqlDbType.Xml).Value = PatternsListToXML(PendingPatterns);
          }
          else
          {
            // Only if no pending patterns
            _cmd.Parameters.Add("@pOpenPatterns", SqlDbType.Xml).Value = DBNull.Value;
          }
          _cmd.Parameters.Add ("@pSequence", SqlDbType.Int).Value = FinalSequence;
          _cmd.Parameters.Add ("@pCreationtionDate", SqlDbType.DateTime).Value = WGDB.Now;

          if (_cmd.ExecuteNonQuery () == 1)
          {
            return true;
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
    /// Adds each pattern's count to PT_DETECTIONS and stamps PT_LAST_FIND with WGDB.Now, using one
    /// command per dictionary entry. An empty dictionary writes nothing and returns true.
    /// </summary>
    private static Boolean SavePatternTimes (Dictionary<Int64, Int64> PatternDetecctions, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder ();

        foreach (KeyValuePair<Int64, Int64> _pd in PatternDetecctions)
        {
          // Resetting Length reuses the builder; the SQL text is the same for each entry and only
          // the parameters differ.
          _sb.Length = 0;
          _sb.AppendLine (" UPDATE Patterns SET PT_DETECTIONS = PT_DETECTIONS + @pDetections,");
          _sb.AppendLine ("                     PT_LAST_FIND  = @pLastFind");
          _sb.AppendLine ("  WHERE PT_ID = @pPatternId");

          using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add ("@pPatternId", SqlDbType.BigInt).Value = _pd.Key;
            _cmd.Parameters.Add ("@pDetections", SqlDbType.Int).Value = _pd.Value;
            _cmd.Parameters.Add ("@pLastFind", SqlDbType.DateTime).Value = WGDB.Now;
            _cmd.ExecuteNonQuery ();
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
    /// Serializes the open matches with XmlSerializer for the List&lt;PendingPattern&gt; type.
    /// PatternsListFromXML reads the same form back, so only the members XmlSerializer handles
    /// survive between passes.
    /// </summary>
    private static String PatternsListToXML (List<PendingPattern> Patterns)
    {
      string _value = "";
      XmlSerializer _serializer;

      _serializer = new XmlSerializer (Patterns.GetType ());
      using (StringWriter _sw = new StringWriter ())
      {
        _serializer.Serialize (_sw, Patterns);
        _value = _sw.ToString ();
      }

      return _value.ToString ();
    }

    /// <summary>
    /// Inverse of PatternsListToXML. On a parse error it logs and returns an empty list, so the
    /// saved open matches are lost but the pass continues.
    /// </summary>
    private static List<PendingPattern> PatternsListFromXML (string Xml)
    {
      List<PendingPattern> _list;

      _list = new List<PendingPattern> ();
      XmlSerializer _serializer;

      try
      {
        _serializer = new XmlSerializer (_list.GetType ());
        using (StringReader _sw = new StringReader (Xml))
        {
          _list = (List<PendingPattern>)_serializer.Deserialize (_sw);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }
      return _list;
    }

    /// <summary>
    /// Keys each match by its Key. Dictionary.Add throws on a duplicate key, and the calling
    /// GetPendingPatterns catches that and returns false.
    /// </summary>
    private static Dictionary<String, PendingPattern> PatternsListToDictionary (List<PendingPattern> PendingPatterns)
    {
      Dictionary<String, PendingPattern> _patterns;

      _patterns = new Dictionary<string, PendingPattern> ();

      foreach (PendingPattern _p in PendingPatterns)
      {
        _patterns.Add (_p.Key, _p);
      }

      return _patterns;
    }

    #region Alarm Mailing Methods

    /// <summary>
    /// Builds the empty mail table that SavePatterns fills. AM_UNIQUE_ID auto-increments from -1 in
    /// steps of -1, so rows get -1, -2, -3 as they are added.
    /// </summary>
    private static DataTable GetMailDataTable ()
    {
      DataTable _table;
      
      _table = new DataTable ();
      DataColumn column; 
      
      column = _table.Columns.Add(MAILING_COLUMN_UNIQUE,typeof(System.Int64));
      column.AutoIncrement = true;
      column.AutoIncrementSeed = -1;
      column.AutoIncrementStep = -1;

      _table.Columns.Add(MAILING_COLUMN_PROG_NAME, Type.GetType ("System.String"));
      _table.Columns.Add(MAILING_COLUMN_ADDRESS_LIST, Type.GetType ("System.String"));
      _table.Columns.Add(MAILING_COLUMN_SUBJECT, Type.GetType ("System.String"));
      _table.Columns.Add(MAILING_COLUMN_BODY, Type.GetType ("System.String"));
      _table.Columns.Add(MAILING_COLUMN_SCHEDULED, Type.GetType ("System.DateTime"));
      _table.Columns.Add(MAILING_COLUMN_ALARM_ID, Type.GetType ("System.Int64"));

      _table.PrimaryKey = new DataColumn[] { _table.Columns["AF_UNIQUE_ID"] };

      return _table;
    }

    /// <summary>
    /// Inserts one PENDING mailing instance per row in the caller's transaction, linked to the
    /// registered pattern alarm id and stamped with WGDB.Now.
    /// </summary>
    private static void AlarmsToMail (DataTable dtMailingAlarms, SqlTransaction Trx)
    {
      String _addresses;
      String _subject;
      String _body;
      String _alarm_name;
      Int64 _alarm_id;
      
      foreach (DataRow _row in dtMailingAlarms.Rows)
      {
        _alarm_name = (String) _row[MAILING_COLUMN_PROG_NAME];
        _addresses = (String) _row[MAILING_COLUMN_ADDRESS_LIST];
        _subject = (String) _row[MAILING_COLUMN_SUBJECT];
        _body = (String) _row[MAILING_COLUMN_BODY];
        _alarm_id = (long) _row[MAILING_COLUMN_ALARM_ID];

        Mailing.DB_InsertInstance(WGDB.Now,
                                  _alarm_name,
                                  MAILING_PROGRAMMING_TYPE.PATTERNS,
                                  _addresses,
                                  _subject,
                                  _body,
                                  MAILING_INSTANCES_STATUS.PENDING,
                                  _alarm_id,
                                  Trx
                                  );
      }
    }


    /// <summary>
    /// Builds the mail text: a first line with the alarm name and the date and time of the last
    /// element, then one detail line chosen from the element values. If the template has a
    /// UserLogin or UserLogout element, the alarm stored in that slot supplies source id, name and
    /// description. Otherwise the alarm in the first slot selects, by its source code, either a
    /// terminal description or a blacklist holder and login line. Element values are treated as
    /// alarm ids here.
    /// </summary>
    private static String CreateMailingBody (PendingPattern Pattern, SqlTransaction Trx)
    {
      AlarmInformation _alarm_information;
      StringBuilder _body;
      Int32 _element_position;
      Int64 _account_id;

      _alarm_information = new AlarmInformation ();
      _element_position = -1;
      _account_id = -1;

      _body = new StringBuilder ();
      _body.AppendLine (String.Format (Resource.String ("STR_PATTERN_ALARM_CREATION"),
                                  Pattern.alarm_name,
                                  Format.CustomFormatDateTime(Pattern.last_element_time, false),
                                  Pattern.last_element_time.ToString(Format.TimeCustomFormatString(false))));

      _element_position = Array.IndexOf(Pattern.pattern_elements, (Int64)AlarmCode.UserLogin);
      if (_element_position != -1)
      {
        _account_id = Pattern.element_values[_element_position];
      }

      // Checked after UserLogin, so when both codes are elements, the logout slot's value is used.
      _element_position = Array.IndexOf(Pattern.pattern_elements, (Int64)AlarmCode.UserLogout);
      if (_element_position != -1)
      {
        _account_id = Pattern.element_values[_element_position];
      }

      _element_position = Array.IndexOf(Pattern.pattern_elements, (Int64)AlarmCode.User_BlackList_Login);
      if (_element_position != -1)
      {
        _alarm_information.al_source_code = (Int32)AlarmSourceCode.AlarmBlacklist;
      }

      if (_account_id != -1)
      {
        if (GetAlarmInformation(_account_id, Trx, out _alarm_information))
        {
          _body.AppendLine(String.Format(Resource.String("STR_PATTERN_ALARM_CREATION_ACCOUNT"),
                                    _alarm_information.al_source_id,
                                    _alarm_information.al_source_name,
                                    _alarm_information.al_alarm_description));
        }
      }
      else
      {
        // Here _account_id holds the first element's value, an alarm id, used to learn the source
        // type of that alarm.
        _account_id = Pattern.element_values[0];
        if (GetAlarmInformation(_account_id, Trx, out _alarm_information))
        {
          switch (_alarm_information.al_source_code)
          {
            case (Int32) AlarmSourceCode.GameTerminal:
            case (Int32) AlarmSourceCode.Cashier:
            case (Int32) AlarmSourceCode.SystemUser:
            case (Int32) AlarmSourceCode.Canceled:
            case (Int32) AlarmSourceCode.AlarmService:

              Terminal.TerminalInfo _term_info;
              // Terminal details are fetched for the match's source id, not for the source of the
              // looked-up alarm.
              Terminal.Trx_GetTerminalInfo ((int) Pattern.element_identifier, out _term_info, Trx);

              _body.AppendLine(String.Format(Resource.String("STR_PATTERN_ALARM_CREATION_TERMINAL"),
                                        _term_info.TerminalId,
                                        _term_info.Name,
                                        _term_info.FloorId,
                                        _term_info.BankName,
                                        _term_info.ProviderName,
                                        _term_info.ExternalId,
                                        TerminalReport.GetReportColumnName(ReportColumn.Provider)));
              break;

            case (Int32)AlarmSourceCode.AlarmBlacklist :

              CardData _card;
              String _user_login;

              _card = new CardData ();
              _card.AccountId = Pattern.element_identifier;

              CardData.DB_CardGetPersonalData (_card.AccountId, _card);

              _user_login = String.Empty;

              // User info is read in a separate DB_TRX rather than in Trx. The login name is the
              // part of the match's source name before its first '@'.
              using (DB_TRX _db_trx = new DB_TRX ())
              {
                UserLogin.UserInfo _login_user_info = new UserLogin.UserInfo ();

                // If no login mail is saved, do nothing
                if (UserLogin.GetUserInfoInDb (Pattern.element_identifier_name.Substring (0, Pattern.element_identifier_name.IndexOf ('@')), _login_user_info, _db_trx.SqlTransaction))
                {
                  _user_login = _login_user_info.full_name;
                }
              }

              _body.AppendLine (String.Format (Resource.String ("ALARM_BLACK_LIST_BODY"),
                                  _card.PlayerTracking.HolderName,
                                  _user_login));

              break;

            default:
              break;
          }
        }
      }

      return _body.ToString ();
    }

    /// <summary>
    /// Reads the source id, source name, description and source code of one ALARMS row. A missing
    /// row logs a warning and returns false. A NULL description leaves that field at
    /// AlarmInformation's default.
    /// </summary>
    private static Boolean GetAlarmInformation (Int64 AlarmId, SqlTransaction Trx, out AlarmInformation AlarmInformationRow)
    {
      StringBuilder _sql_str;

      AlarmInformationRow = new AlarmInformation ();

      try
      {
        _sql_str = new StringBuilder ();
        _sql_str.AppendLine (" SELECT     AL_SOURCE_ID ");
        _sql_str.AppendLine ("          , AL_SOURCE_NAME ");
        _sql_str.AppendLine ("          , AL_ALARM_DESCRIPTION ");
        _sql_str.AppendLine ("          , AL_SOURCE_CODE ");
        _sql_str.AppendLine ("   FROM   ALARMS");
        _sql_str.AppendLine ("  WHERE   AL_ALARM_ID = @pAlarmId");

        using (SqlCommand _sql_cmd = new SqlCommand (_sql_str.ToString (), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add ("@pAlarmId", SqlDbType.BigInt).Value = AlarmId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader ())
          {
            if (!_sql_reader.Read ())
            {
              Log.Warning("GetAlarmInformation: Alarm not found.  AlarmId: " + AlarmId);
              return false;
            }

            AlarmInformationRow.al_source_id = _sql_reader.GetInt64 (0);
            AlarmInformationRow.al_source_name = _sql_reader.GetString (1);
            if (!_sql_reader.IsDBNull (2))
            {
              AlarmInformationRow.al_alarm_description = _sql_reader.GetString(2);
            }
            AlarmInformationRow.al_source_code = _sql_reader.GetInt32 (3);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    }
    
        
    #endregion
    #endregion
    #endregion

  }
}
