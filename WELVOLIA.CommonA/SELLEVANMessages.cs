//------------------------------------------------------------------------------
// 
//   MODULE NAME: SELLEVANMessages.cs
// 
//   DESCRIPTION: Class to manage Terminal SELLEVAN Messages
// 
//------------------------------------------------------------------------------

using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Text;
using System.Xml;
using System.IO;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.CommonA
{
  /// <summary>
  /// Keeps an in-memory table of the SELLEVAN messages now due on each terminal, refreshed by a
  /// background thread, and converts messages between two 20-character lines and their XML form.
  /// </summary>
  public static class SELLEVANMessages
  {
    /// <summary>
    /// Message kinds a terminal can show. The value is cast from the query's MSG_TYPE column and
    /// forms the second half of the in-memory key, so each terminal holds at most one message per
    /// kind.
    /// </summary>
    public enum ENUM_TYPE_MESSAGE
    {
      WITHOUT_CARD = 0,
      ANONYMOUS_ACCOUNT = 1,
      CANCELED_ACCOUNT = 2
    }

    /// <summary>
    /// Marks each in-memory row during a refresh pass. Every row starts the pass as Deleted, and
    /// becomes Changed or Added when the query still returns it. Rows that are still Deleted at the
    /// end of the pass are dropped.
    /// </summary>
    private enum ELEMENT_STATUS
    {
      Changed = 0,
      Added = 1,
      Deleted = 2
    }

    /// <summary>
    /// Null until the background thread creates it. A refresh never edits the published table: it
    /// builds a copy and swaps the reference, so readers see either the old table or the new one.
    /// </summary>
    private static DataTable m_terminals_sellevan_messages = null;
    /// <summary>
    /// Guards the swap and read of the table reference, and the row lookups in GetSellevanMessage.
    /// </summary>
    private static ReaderWriterLock m_data_lock = new ReaderWriterLock();

    /// <summary>
    /// Column indices; they must match the order in which CreateMemoryTable adds the columns.
    /// </summary>
    public const Int32 COLUMN_TERMINAL_ID = 0;
    public const Int32 COLUMN_MESSAGE_TYPE = 1;
    public const Int32 COLUMN_MESSAGE = 2;
    public const Int32 COLUMN_STATUS = 3;                   
    /// <summary>
    /// Maximum characters kept per display line; SplitSellevanMessage and JoinSellevanMessage both
    /// cut longer lines to this length.
    /// </summary>
    public const Int32 MSG_LONG_LINE_SELLEVAN = 20;
    private const Int32 WAIT_FOR_NEXT_TRY = 5;

    static Thread m_thread;

    /// <summary>
    /// Hands out the table reference itself. Callers that change rows must work on a Copy, as
    /// ProcessSELLEVANMessages does.
    /// </summary>
    public static DataTable TerminalsSELLEVANMessages
    {
      get
      {
        try
        {
          // Even the getter takes the exclusive writer lock, so fetching the reference also waits
          // for any reader inside GetSellevanMessage.
          m_data_lock.AcquireWriterLock(Timeout.Infinite);

          return m_terminals_sellevan_messages;
        }
        finally
        {
          m_data_lock.ReleaseWriterLock();
        }
      }
      set
      {
        try
        {
          m_data_lock.AcquireWriterLock(Timeout.Infinite);
          m_terminals_sellevan_messages = value;
        }
        finally
        {
          m_data_lock.ReleaseWriterLock();
        }
      }
    }

    /// <summary>
    /// Each call starts a new refresh thread. Until that thread has built the table,
    /// GetSellevanMessage finds no table: the exception is logged and the method returns false.
    /// </summary>
    public static void Init()
    {
      // The thread is marked as background, so it does not keep the process alive.
      m_thread = new Thread(ExploitTerminalSELLEVANMessagesThread);
      m_thread.Name = "ExploitTerminalSELLEVANMessagesThread";
      m_thread.IsBackground = true;
      m_thread.Start();
    }

    /// <summary>
    /// Looks up the row keyed by (TerminalID, MessageType) under the reader lock and splits its XML
    /// into two lines. For example, terminal 12 with ANONYMOUS_ACCOUNT uses the key {12, 1}. A
    /// missing row returns false with both lines empty.
    /// </summary>
    public static Boolean GetSellevanMessage(Int32 TerminalID, ENUM_TYPE_MESSAGE MessageType, out String MessageLine1, out String MessageLine2)
    {
      DataRow _row;

      MessageLine1 = String.Empty;
      MessageLine2 = String.Empty;

      try
      {
        Object[] _pk = new object[] { TerminalID, MessageType };

        m_data_lock.AcquireReaderLock(Timeout.Infinite);

        _row = m_terminals_sellevan_messages.Rows.Find(_pk);

        if (_row == null)
        {
          return false;
        }

        return SELLEVANMessages.SplitSellevanMessage((String)_row[COLUMN_MESSAGE], out MessageLine1, out MessageLine2);
      }
      catch (Exception _ex)
      {
        Log.Error("SELLEVANMessages. Exception in function: GetSellevanMessage");
        Log.Exception(_ex);
        return false;
      }
      finally
      {
        // Runs on every exit, including the early return for a missing row and the catch path.
        m_data_lock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Reads the Line1 and Line2 tags and cuts each to MSG_LONG_LINE_SELLEVAN characters; for example, a
    /// 25-character line keeps its first 20.
    /// </summary>
    public static Boolean SplitSellevanMessage(String MessageXml, out String MessageLine1, out String MessageLine2)
    {
      XmlReader _message;

      MessageLine1 = String.Empty;
      MessageLine2 = String.Empty;

      try
      {
        // Malformed XML returns false and leaves both out lines empty.
        if (!WELVOLIA.Common.XML.TryParse(MessageXml))
        {
          return false;
        }

        _message = XmlReader.Create(new StringReader(MessageXml));

        // Both tags are read through the same reader, Line1 first and then Line2.
        MessageLine1 = WELVOLIA.Common.XML.ReadTagValue(_message, "Line1");
        MessageLine2 = WELVOLIA.Common.XML.ReadTagValue(_message, "Line2");

        if (MessageLine1.Length > MSG_LONG_LINE_SELLEVAN)
        {
          MessageLine1 = MessageLine1.Remove(MSG_LONG_LINE_SELLEVAN);
        }

        if (MessageLine2.Length > MSG_LONG_LINE_SELLEVAN)
        {
          MessageLine2 = MessageLine2.Remove(MSG_LONG_LINE_SELLEVAN);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("SELLEVANMessages. Exception in function: SplitSellevanMessage");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Builds a Message element holding Line1 and Line2, the inverse of SplitSellevanMessage. If
    /// both lines are null or empty it returns false at once. If only one of them is null, the
    /// Length check throws, and the catch logs a warning and returns false.
    /// </summary>
    public static Boolean JoinSellevanMessage(String MessageLine1, String MessageLine2, out String MessageXml)
    {
      MessageXml = String.Empty;

      XmlDocument _xml_document = new XmlDocument();

      if (String.IsNullOrEmpty(MessageLine1) && String.IsNullOrEmpty(MessageLine2))
      {
        return false;
      }

      try
      {
        // Truncation happens before the XML is built. A 30-character line is therefore stored with
        // only its first 20 characters.
        if (MessageLine1.Length > MSG_LONG_LINE_SELLEVAN)
        {
          MessageLine1 = MessageLine1.Remove(MSG_LONG_LINE_SELLEVAN);
        }

        if (MessageLine2.Length > MSG_LONG_LINE_SELLEVAN)
        {
          MessageLine2 = MessageLine2.Remove(MSG_LONG_LINE_SELLEVAN);
        }

        XmlElement _message;

        _message = _xml_document.CreateElement("Message");
        _xml_document.AppendChild(_message);

        WELVOLIA.Common.XML.AppendChild(_message, "Line1", MessageLine1);
        WELVOLIA.Common.XML.AppendChild(_message, "Line2", MessageLine2);

        // No XML declaration is ever created, so the result is only the Message element markup.
        MessageXml = _xml_document.InnerXml;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Warning("SELLEVANMessages. Exception in function: JoinSellevanMessage");
        Log.Exception(_ex);

        return false;
      }
    }
    /// <summary>
    /// Runs forever. The first wait uses Groups.CheckChangesAfterMinutes, and each later wait uses
    /// SELLEVANMessages.MaintenanceChangesAfterMinutes, limited to 1 to 60 minutes.
    /// </summary>
    private static void ExploitTerminalSELLEVANMessagesThread()
    {
      Int32 _num_steps;
      Int32 _sleep_time;
      DataTable _msg_data_all;
      Int32 _time_start;
      // One slot for each of the two steps, indexed by _num_steps.
      Int64[] _time_arr = new Int64[2];

      _num_steps = 0;
      // The first wait is read once, is limited to 1 to 1440 minutes and defaults to 5; 5 minutes
      // gives 300000 ms.
      TimeSpan _wait_hint = new TimeSpan(0, GeneralParam.GetInt32("WCP", "Groups.CheckChangesAfterMinutes", 5, 1, 1440), 0);
      _sleep_time = (int)_wait_hint.TotalMilliseconds;

      // Create table.
      TerminalsSELLEVANMessages = CreateMemoryTable();

      // Do forever
      while (true)
      {
        // Wait
        Thread.Sleep(_sleep_time);
        // Re-read on every pass, so a changed setting applies from the next wait. For example, a
        // setting of 2 gives 120000 ms.
        _wait_hint = new TimeSpan(0, GeneralParam.GetInt32("WCP", "SELLEVANMessages.MaintenanceChangesAfterMinutes", 5, 1, 60), 0);
        _sleep_time = (int)_wait_hint.TotalMilliseconds;

        try
        {
          // Is database connected?
          if (!WGDB.IsMainDatabaseConnected)
          {
            // Is still not connected.
            _sleep_time = Math.Max(1000 * 60, _sleep_time);

            continue;
          }

          // Reset each pass so the step index stays within the two slots of _time_arr.
          _num_steps = 0;

          // Steps:
          //        1. Read SELLEVAN Messages
          _time_start = Environment.TickCount;
          // On a read failure the current table is kept until the next pass.
          if (!ReadSELLEVANMessages(out _msg_data_all))
          {
            Log.Warning("Thread SELLEVANMessages. Exception in function: ReadSELLEVANMessages");

            continue;
          }
          _time_arr[_num_steps] = Tools.GetElapsedTicks(_time_start);
          _num_steps++;

          //        2. Process SELLEVAN Messages
          _time_start = Environment.TickCount;
          // A failed processing step is only logged. Because ProcessSELLEVANMessages publishes
          // only at its end, the previous table stays in use.
          if (!ProcessSELLEVANMessages(_msg_data_all))
          {
            Log.Warning("Thread SELLEVANMessages. Exception in function: ProcessSELLEVANMessages");
          }
          _time_arr[_num_steps] = Tools.GetElapsedTicks(_time_start);
        }
        catch (Exception _ex)
        {
          // Any exception in a pass is logged and the loop goes on to its next wait, so the thread
          // never exits.
          Log.Error("SELLEVANMessages.ExploitTerminalSELLEVANMessagesThread");
          Log.Exception(_ex);
        }
      } // end loop  
    } // ExploitTerminalSELLEVANMessagesThread

    /// <summary>
    /// The composite primary key on (TERMINAL_ID, MESSAGE_TYPE) lets Rows.Find work in
    /// GetSellevanMessage and AddMessageToTable. It also guarantees at most one row per terminal
    /// and message kind.
    /// </summary>
    private static DataTable CreateMemoryTable()
    {
      DataTable _table;
      _table = new DataTable();

      // Create Columns
      _table.Columns.Add("TERMINAL_ID", Type.GetType("System.Int32"));
      _table.Columns.Add("MESSAGE_TYPE", Type.GetType("System.Int32"));
      _table.Columns.Add("MESSAGE", Type.GetType("System.String"));
      _table.Columns.Add("STATUS", Type.GetType("System.Int32"));

      _table.PrimaryKey = new DataColumn[] { _table.Columns[COLUMN_TERMINAL_ID], _table.Columns[COLUMN_MESSAGE_TYPE] };

      return _table;
    } // CreateMemoryTable

    #region MESSAGES

    /// <summary>
    /// Returns one row per enabled message, per terminal in that message's terminal group, whose
    /// start and end window contains now, and only for active, unblocked terminals. Time-of-day and
    /// weekday checks are left to ProcessSELLEVANMessages. On any exception it logs it and returns
    /// false, and the out table may be empty or partly filled.
    /// </summary>
    private static Boolean ReadSELLEVANMessages(out DataTable AllSELLEVANMessages)
    {
      int _site_id;
      DateTime _now;
      StringBuilder _sb;

      _site_id = GeneralParam.GetInt32("Site", "Identifier");
      _now = WGDB.Now;

      AllSELLEVANMessages = new DataTable();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Build query to find messages.
          _sb = new StringBuilder();
          
          _sb.AppendLine(" SELECT   MSG_ORDER ");
          _sb.AppendLine("        , MSG_COMPUTED_ORDER ");
          _sb.AppendLine("        , MSG_SITE_LIST ");
          _sb.AppendLine("        , MSG_TYPE ");
          _sb.AppendLine("        , MSG_MESSAGE ");
          _sb.AppendLine("        , TG_TERMINAL_ID  AS TERMINAL_ID ");
          _sb.AppendLine("        , MSG_ACCOUNT_LIST ");
          _sb.AppendLine("        , MSG_MASTER_SEQUENCE_ID ");
          _sb.AppendLine("        , MSG_SCHEDULE_WEEKDAY ");
          _sb.AppendLine("        , MSG_SCHEDULE1_TIME_FROM ");
          _sb.AppendLine("        , MSG_SCHEDULE1_TIME_TO ");
          _sb.AppendLine("        , MSG_SCHEDULE2_ENABLED ");
          _sb.AppendLine("        , MSG_SCHEDULE2_TIME_FROM ");
          _sb.AppendLine("        , MSG_SCHEDULE2_TIME_TO ");
          _sb.AppendLine("   FROM   SELLEVAN_MESSAGES WITH(INDEX (IX_MSG_ENABLED_START)) ");
          // A message with no site list yields one row with p null. A message with a site list
          // yields one row per Site node, and only nodes whose Id equals this site pass the
          // filter.
          _sb.AppendLine("  OUTER   APPLY MSG_SITE_LIST.nodes('/Sites/Site') AS X(p) ");
          _sb.AppendLine("  INNER   JOIN TERMINAL_GROUPS ON MSG_UNIQUE_ID = TG_ELEMENT_ID AND TG_ELEMENT_TYPE = @pElementType ");
          _sb.AppendLine("  INNER   JOIN TERMINALS ON TG_TERMINAL_ID = TE_TERMINAL_ID ");
          _sb.AppendLine("  WHERE   MSG_ENABLED = 1 ");
          _sb.AppendLine("    AND   MSG_SCHEDULE_START <= @pNow  ");
          _sb.AppendLine("    AND   (MSG_SCHEDULE_END IS NULL OR MSG_SCHEDULE_END > @pNow) ");
          // Messages with a master sequence id show only on sites in their list. Messages with id
          // 0 show only when they carry no site list.
          _sb.AppendLine("    AND   ((MSG_MASTER_SEQUENCE_ID > 0 AND p.value('./@Id', 'NVARCHAR(4)') =  @pSiteId )");
          _sb.AppendLine("          OR   ");
          _sb.AppendLine("          (MSG_MASTER_SEQUENCE_ID = 0 AND MSG_SITE_LIST IS NULL))   ");
          _sb.AppendLine("    AND   TE_STATUS = @pStatus ");
          _sb.AppendLine("    AND   TE_BLOCKED = @pBlocked ");
          // The order decides which message wins. AddMessageToTable keeps the first in-schedule
          // row for each terminal and kind, so id 0 messages beat listed ones, and a higher
          // MSG_COMPUTED_ORDER wins within each group.
          _sb.AppendLine("  ORDER   BY CASE WHEN MSG_MASTER_SEQUENCE_ID = 0 THEN 0 ELSE 1 END ");
          _sb.AppendLine("        , MSG_COMPUTED_ORDER DESC ");
          

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString()))
          {
            _sql_cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = _now;
            _sql_cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.SELLEVAN_MESSAGE;
            _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value = _site_id;
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = WELVOLIA.Common.TerminalStatus.ACTIVE;
            _sql_cmd.Parameters.Add("@pBlocked", SqlDbType.Bit).Value = false;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _db_trx.Fill(_sql_da, AllSELLEVANMessages);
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
    } // ReadSELLEVANMessages

    /// <summary>
    /// Works on a copy: every row is marked Deleted, each row from the query that is in schedule
    /// now is re-added, and the leftovers are removed before the swap. Example: the table holds
    /// {12, 0}, and this pass only {12, 1} is due. {12, 0} is dropped and {12, 1} is added.
    /// </summary>
    private static Boolean ProcessSELLEVANMessages(DataTable AllSELLEVANMessages)
    {
      int _site_id;
      DateTime _now;
      Int32 _closing_time;

      _site_id = GeneralParam.GetInt32("Site", "Identifier");
      _now = WGDB.Now;

      try
      {
        DataTable _terminals_sellevan_messages;
        _terminals_sellevan_messages = TerminalsSELLEVANMessages.Copy();

        // Set all status deleted
        foreach (DataRow _table_message in _terminals_sellevan_messages.Rows)
        {
          _table_message[COLUMN_STATUS] = ELEMENT_STATUS.Deleted;
        }

        // No due messages at all: every copied row stays Deleted, so the published table becomes
        // empty.
        if (AllSELLEVANMessages.Rows.Count == 0)
        {
          if (DeleteOldMessages(_terminals_sellevan_messages))
          {
            TerminalsSELLEVANMessages = _terminals_sellevan_messages;
          }

          return true;
        }

        _closing_time = GeneralParam.GetInt32("BralaviaGUI", "ClosingTime");

        // Check if messages are in scheduled date/time
        foreach (DataRow _row in AllSELLEVANMessages.Rows)
        {
          // Refreshed for each row, so a long loop checks each message against the current time.
          _now = WGDB.Now;

          // The weekday comes from Promotion.GetWeekDay, using now and the ClosingTime setting. It
          // is tested against the message's weekday mask before either time range is checked.
          if (!ScheduleDay.WeekDayIsInSchedule(Promotion.GetWeekDay(_now, _closing_time), (Int32)_row["MSG_SCHEDULE_WEEKDAY"]))
          {
            continue;
          }

          // Check schedule 1.
          if (ScheduleDay.IsTimeInRange(_now.TimeOfDay, (Int32)_row["MSG_SCHEDULE1_TIME_FROM"], (Int32)_row["MSG_SCHEDULE1_TIME_TO"]))
          {
            // A match on schedule 1 adds the message and skips schedule 2.
            AddMessageToTable(_terminals_sellevan_messages, (Int32)_row["TERMINAL_ID"], (ENUM_TYPE_MESSAGE)_row["MSG_TYPE"], _row["MSG_MESSAGE"]);

            continue;
          }

          // Check schedule 2.
          if ((Boolean)_row["MSG_SCHEDULE2_ENABLED"])
          {
            // Schedule 2 is consulted only when it is enabled and schedule 1 did not match.
            if (ScheduleDay.IsTimeInRange(_now.TimeOfDay, (Int32)_row["MSG_SCHEDULE2_TIME_FROM"], (Int32)_row["MSG_SCHEDULE2_TIME_TO"]))
            {
              AddMessageToTable(_terminals_sellevan_messages, (Int32)_row["TERMINAL_ID"], (ENUM_TYPE_MESSAGE)_row["MSG_TYPE"], _row["MSG_MESSAGE"]);
              continue;
            }
          }
        } // foreach row

        // If deletion fails, the copy is discarded and readers keep the previous table.
        if (DeleteOldMessages(_terminals_sellevan_messages))
        {
          TerminalsSELLEVANMessages = _terminals_sellevan_messages;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ProcessSELLEVANMessages

    /// <summary>
    /// Adds a new row with status Added, or revives a row carried over from the last pass whose
    /// status is still Deleted. A key already set to Added or Changed in this pass is ignored,
    /// which is what makes the first row in query order win.
    /// </summary>
    private static Boolean AddMessageToTable(DataTable TerminalsSELLEVANMsg, Int32 TerminaId, ENUM_TYPE_MESSAGE MessageType, Object Message)
    {
      try
      {
        DataRow _message;

        Object[] _pk = new object[] { TerminaId, MessageType };

        _message = TerminalsSELLEVANMsg.Rows.Find(_pk);

        if (_message == null)
        {
          // The literal 1 is the value of ELEMENT_STATUS.Added.
          Object[] _item = new object[] { TerminaId, MessageType, Message, 1};
          TerminalsSELLEVANMsg.Rows.Add(_item);
        }
        else 
        {
          if ((ELEMENT_STATUS)_message[COLUMN_STATUS] == ELEMENT_STATUS.Deleted)
          {
            _message[COLUMN_MESSAGE] = Message;
            _message[COLUMN_STATUS] = ELEMENT_STATUS.Changed;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Exception: SELLEVANMessages.AddMessageToTable");
        Log.Exception(_ex);
      }

      return false;
    } // AddMessageToTable
   

    /// <summary>
    /// Rows marked Deleted all come from the copied table and are never in the Added row state.
    /// Delete therefore only flags them and does not disturb the foreach. AcceptChanges then
    /// removes them and commits the added and changed rows.
    /// </summary>
    private static Boolean DeleteOldMessages(DataTable TerminalsSELLEVANMsg)
    {
      try
      {
        foreach (DataRow _row in TerminalsSELLEVANMsg.Rows)
        {
          // STATUS is an Int32 column, so the stored enum is compared as an integer.
          if ((Int32)_row[SELLEVANMessages.COLUMN_STATUS] == (Int32)ELEMENT_STATUS.Deleted)
          {
            _row.Delete();
          }
        }

        TerminalsSELLEVANMsg.AcceptChanges();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Exception: SELLEVANMessages.DeleteOldMessages");
        Log.Exception(_ex);
      }

      return false;
    } // DeleteOldMessages
    #endregion
  } // WELVOLIA.CommonA.SELLEVANMessages
}
