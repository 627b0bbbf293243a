//------------------------------------------------------------------------------
// 
//   MODULE NAME:   Messages.cs
// 
//------------------------------------------------------------------------------
using System;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Utilities;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.Common.BatchUpdate
{
  /// <summary>
  /// Queues messages in memory while a background thread writes them every second to WC2_MESSAGES
  /// or WCP_MESSAGES, in batched inserts inside one transaction per pass. Init must run once before
  /// anything else; until then AddMessage and Update log an error and return false.
  /// </summary>
  public static class Messages
  {
    /// <summary>
    /// Ordinal positions of the columns, in the order Init adds them. The unique constraint uses
    /// these, and AddMessage and the error log in Update index rows by the same numbers, so the
    /// order must stay aligned.
    /// </summary>
    private const Int16 COLUMN_MESSAGE_ID = 0;
    private const Int16 COLUMN_TERMINAL_ID = 1;
    private const Int16 COLUMN_SESSION_ID = 2;
    private const Int16 COLUMN_SEQUENCE_ID = 3;
    private const Int16 COLUMN_TOWARDS_TO_TERMINAL = 4;
    private const Int16 COLUMN_MESSAGE = 5;

    static Thread m_thread = null;
    /// <summary>
    /// Set by Init to "WC2" or "WCP"; Update uses it only in the log banners around rejected rows.
    /// </summary>
    static String m_protocol;

    /// <summary>
    /// Every method here takes the writer lock, with -1 meaning wait without a timeout, so access
    /// to the queue is fully serialized.
    /// </summary>
    private static ReaderWriterLock m_rw_lock = new ReaderWriterLock();

    /// <summary>
    /// Null until Init succeeds; the other methods treat null as not initialized.
    /// </summary>
    private static DataTable m_dt_messages = null;
    private static SqlDataAdapter m_sql_adap = null;
    /// <summary>
    /// Has the same schema and constraint as the queue. Update fills it while holding the lock and
    /// sends it to the database after releasing the lock, so AddMessage can keep queuing during the
    /// insert.
    /// </summary>
    private static DataTable m_dt_messages_copy = null;

    //------------------------------------------------------------------------------
    // PURPOSE: Initialize this object.
    //
    //  PARAMS:
    //      - INPUT: None
    //
    // RETURNS: None
    //

    public static void Init(String Protocol)
    {
      m_rw_lock.AcquireWriterLock(-1);

      try
      {
        // A second call only logs a warning. The protocol and insert command stay as first set,
        // and no second thread is started.
        if (m_dt_messages != null)
        {
          Log.Warning("Init: BU_Messages already initialized.");

          return;
        }

        String _sql_text;
        SqlCommand _sql_command_insert;

        if (Protocol == "WC2")
        {
          _sql_text = "INSERT INTO WC2_MESSAGES ( W2M_TERMINAL_ID " +
                                                " , W2M_SESSION_ID " +
                                                " , W2M_SEQUENCE_ID " +
                                                " , W2M_TOWARDS_TO_TERMINAL " +
                                                " , W2M_MESSAGE ) " +
                                        " VALUES ( @pTerminalId " +
                                                " , @pSessionId " +
                                                " , @pSequenceId " +
                                                " , @pTowardsToTerminal " +
                                                " , @pMessage ) ";
        }
        else if (Protocol == "WCP")
        {
          _sql_text = "INSERT INTO WCP_MESSAGES ( WM_TERMINAL_ID " +
                                               " , WM_SESSION_ID " +
                                               " , WM_SEQUENCE_ID " +
                                               " , WM_TOWARDS_TO_TERMINAL " +
                                               " , WM_MESSAGE ) " +
                                       " VALUES ( @pTerminalId " +
                                               " , @pSessionId " +
                                               " , @pSequenceId " +
                                               " , @pTowardsToTerminal " +
                                               " , @pMessage ) ";
        }
        else 
        {
          // Thrown before m_dt_messages is set, so the class stays uninitialized and Init can be
          // called again; the finally block still releases the lock.
          throw new Exception("BU_Messages.Init: Protocol " + Protocol + " not supported.");
        }

        // Appended to the same command text so the identity created by the insert comes back in
        // the @pMessageId output parameter.
        _sql_text += " SET   @pMessageId = SCOPE_IDENTITY() ";

        m_dt_messages = new DataTable("MESSAGES");
        m_dt_messages.Columns.Add("MESSAGE_ID", Type.GetType("System.Int64"));
        m_dt_messages.Columns.Add("TERMINAL_ID", Type.GetType("System.Int32"));
        m_dt_messages.Columns.Add("SESSION_ID", Type.GetType("System.Int64"));
        m_dt_messages.Columns.Add("SEQUENCE_ID", Type.GetType("System.Int64"));
        m_dt_messages.Columns.Add("TOWARDS_TO_TERMINAL", Type.GetType("System.Boolean"));
        m_dt_messages.Columns.Add("MESSAGE", Type.GetType("System.String"));
        // A message is unique by session, sequence and direction, so the same message added again
        // while it is queued makes AddMessage return false.
        m_dt_messages.Constraints.Add(new UniqueConstraint(new DataColumn[] { m_dt_messages.Columns[COLUMN_SESSION_ID], m_dt_messages.Columns[COLUMN_SEQUENCE_ID], m_dt_messages.Columns[COLUMN_TOWARDS_TO_TERMINAL] }));

        // Local ids run -1, -2, -3 and so on, so they cannot be confused with the positive
        // identities the database returns through @pMessageId.
        m_dt_messages.Columns[0].AutoIncrement = true;
        m_dt_messages.Columns[0].AutoIncrementSeed = -1;
        m_dt_messages.Columns[0].AutoIncrementStep = -1;

        // Clone copies the columns and the unique constraint but no rows.
        m_dt_messages_copy = m_dt_messages.Clone();

        _sql_command_insert = new SqlCommand(_sql_text);
        // Each parameter is bound by SourceColumn, so the adapter fills it from the matching
        // column of each row it inserts.
        _sql_command_insert.Parameters.Add("@pTerminalId", SqlDbType.Int).SourceColumn = "TERMINAL_ID";
        _sql_command_insert.Parameters.Add("@pSessionId", SqlDbType.BigInt).SourceColumn = "SESSION_ID";
        _sql_command_insert.Parameters.Add("@pSequenceId", SqlDbType.BigInt).SourceColumn = "SEQUENCE_ID";
        _sql_command_insert.Parameters.Add("@pTowardsToTerminal", SqlDbType.Bit).SourceColumn = "TOWARDS_TO_TERMINAL";
        _sql_command_insert.Parameters.Add("@pMessage", SqlDbType.NVarChar).SourceColumn = "MESSAGE";
        SqlParameter _out_param = _sql_command_insert.Parameters.Add("@pMessageId", SqlDbType.BigInt);
        _out_param.SourceColumn = "MESSAGE_ID";
        _out_param.Direction = ParameterDirection.Output;

        m_sql_adap = new SqlDataAdapter();
        m_sql_adap.SelectCommand = null;
        m_sql_adap.InsertCommand = _sql_command_insert;
        m_sql_adap.UpdateCommand = null;
        m_sql_adap.DeleteCommand = null;
        // With this set, a row that fails to insert gets its RowError set and the remaining rows
        // are still sent, instead of an exception ending the call. Update relies on this when it
        // compares counts.
        m_sql_adap.ContinueUpdateOnError = true;
        // Up to 500 rows go per round trip. Batching only works when UpdatedRowSource is None or
        // OutputParameters, which the next line sets.
        m_sql_adap.UpdateBatchSize = 500;
        // Copies each row's generated @pMessageId back into its MESSAGE_ID.
        m_sql_adap.InsertCommand.UpdatedRowSource = UpdateRowSource.OutputParameters;

        m_protocol = Protocol;

        // A background thread, so it does not keep the process alive. It starts while the lock is
        // still held, and its first pass waits a second anyway.
        m_thread = new Thread(Thread);
        m_thread.Name = "Messages.Thread";
        m_thread.IsBackground = true;
        m_thread.Start();
      }
      finally
      {
        m_rw_lock.ReleaseWriterLock();
      }
    } // Init

    //------------------------------------------------------------------------------
    // PURPOSE: Add message to insert in the database.
    //
    //  PARAMS:
    //      - INPUT:
    //          - TerminalId
    //          - SessionId
    //          - SequenceId
    //          - TowardsToTerminal
    //          - Message
    //
    //      - OUTPUT: None
    //
    // RETURNS:
    //      - Boolean: False if it already exists.
    //

    public static Boolean AddMessage(Int32 TerminalId, Int64 SessionId, Int64 SequenceId, Boolean TowardsToTerminal, String Message)
    {
      m_rw_lock.AcquireWriterLock(-1);
      try
      {
        if (m_dt_messages == null)
        {
          Log.Error("Not initialized. BU_Messages.AddMessage Terminal: " + TerminalId + ", Session: " + SessionId + ".");

          return false;
        }

        // MESSAGE_ID is left unset here and is filled by the negative auto-increment.
        DataRow _dr = m_dt_messages.NewRow();
        _dr[1] = TerminalId;
        _dr[2] = SessionId;
        _dr[3] = SequenceId;
        _dr[4] = TowardsToTerminal;
        _dr[5] = Message;

        // The row stays in the Added state until Update takes its snapshot and removes it.
        m_dt_messages.Rows.Add(_dr);
      }
      catch (Exception _ex)
      {
        // Adding a (session, sequence, direction) triple that is already queued ends here as a
        // constraint exception, as do other failures; the row is not queued.
        Log.Warning("Exception: BU_Messages.AddMessage Terminal: " + TerminalId + ", Session: " + SessionId + ".");
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        m_rw_lock.ReleaseWriterLock();
      }

      return true;

    } // AddMessage

    //------------------------------------------------------------------------------
    // PURPOSE: Copy and swap the table, then try to update SQL.
    //
    //  PARAMS:
    //      - INPUT:
    //          - TransactionForSql
    //
    //      - OUTPUT: None
    //
    // RETURNS: 
    //      - TRUE: if update process has been successful.
    //      - FALSE: if an error occur during the update process.
    //
    public static Boolean Update(SqlTransaction Trx)
    {
      DataRow[] _drs;
      bool _error_rows_found;

      m_rw_lock.AcquireWriterLock(-1);

      try
      {
        if (m_dt_messages == null)
        {
          Log.Error("Update: BU_Messages not initialized. Call Init first!");

          return false;
        }

        // No data to write
        if (m_dt_messages.Rows.Count == 0)
        {
          return true;
        }

        // Select only the inserted rows
        _drs = m_dt_messages.Select("", "", DataViewRowState.Added);

        // No data to write
        if (_drs.Length == 0)
        {
          return true;
        }

        // Copy the data from the original table
        m_dt_messages_copy.Clear();

        // ImportRow keeps each row's Added state, so the adapter treats every copied row as an
        // insert.
        foreach (DataRow _dr in _drs)
        {
          m_dt_messages_copy.ImportRow(_dr);
        }

        // The rows taken are removed, so the queue holds only the messages not yet taken.
        m_dt_messages.Clear();
      }
      finally
      {
        // Released before any database work, so the lock is never held across a round trip.
        m_rw_lock.ReleaseWriterLock();
      }

      // Treated as failed until the adapter's count matches; an exception leaves it true, and
      // Update returns false.
      _error_rows_found = true;

      try
      {
        // Update
        m_sql_adap.InsertCommand.Connection = Trx.Connection;
        // The caller owns Trx and decides whether to commit or roll back; Update does neither.
        m_sql_adap.InsertCommand.Transaction = Trx;

        // Just to avoid exceptions, the method adapter return an error.
        if (m_sql_adap.Update(m_dt_messages_copy) == m_dt_messages_copy.Rows.Count)
        {
          // Results OK without errors.
          _error_rows_found = false;
        }
        else
        {
          DataRow[] _drs_1;

          // Example: with 500 rows copied and 498 inserted, the adapter returns 498, and GetErrors
          // yields the two rows whose RowError it set.
          _drs_1 = m_dt_messages_copy.GetErrors();

          Log.Warning("------------- BEGIN " + m_protocol + " MESSAGE NOT INSERTED -------------");
          foreach (DataRow _dr in _drs_1)
          {
            // Columns 1 to 5 hold terminal, session, sequence, direction and text, matching
            // COLUMN_TERMINAL_ID through COLUMN_MESSAGE.
            Log.Warning("Terminal: " + _dr[1].ToString() + ", Session: " + _dr[2].ToString() + ", Sequence: " + _dr[3].ToString() + ", TowardToTerminal: " + _dr[4].ToString() + ", Message: " + _dr[5].ToString()
                          + ". Details: " + _dr.RowError);
          }
          Log.Warning("------------- END   " + m_protocol + " MESSAGE NOT INSERTED -------------");
        }

      }
      catch (Exception _ex)
      {
        // Rows taken in this pass are already out of the queue and are not put back; the next
        // Update clears the copy before refilling it.
        Log.Warning("Exception: BU_Messages.Update.");
        Log.Exception(_ex);
      }

      return !_error_rows_found;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Thread for inserting messages to the SQL                                   
    //
    //  PARAMS:
    //      - INPUT: None
    //
    //      - OUTPUT: None
    //
    // RETURNS: None
    //

    private static void Thread()
    {
      // The connection is kept between passes and replaced only after a failure.
      SqlConnection _sql_conn = null;
      SqlTransaction _sql_trx = null;

      while (true)
      {
        try
        {
          try
          {
            // Sleeping first allows at most about one pass per second, and nothing is written in
            // the first second after Init.
            System.Threading.Thread.Sleep(1000);

            if (_sql_conn == null)
            {
              // Opened on the first pass and again after the catch below has cleared it.
              _sql_conn = WGDB.Connection();
            }

            _sql_trx = _sql_conn.BeginTransaction();

            // The result of Update is not checked, so the pass commits even when some rows were
            // rejected; Update has logged those rows, and they are not retried.
            Update(_sql_trx);

            _sql_trx.Commit();
          }
          catch
          {
            // Any exception raised in the pass lands here.
            if (_sql_trx != null)
            {
              // A transaction that has already been committed or rolled back has a null
              // Connection, so Rollback is tried only on one that is still open.
              if (_sql_trx.Connection != null)
              {
                // SQL Transaction has not been closed
                _sql_trx.Rollback();
              }
              _sql_trx.Dispose();
              _sql_trx = null;
            }

            // The connection is closed and dropped so that the next pass opens a fresh one.
            if (_sql_conn != null)
            {
              _sql_conn.Close();
              _sql_conn.Dispose();
              _sql_conn = null;
            }
          }
        }
        catch
        {
          // If the cleanup itself throws, both references are dropped anyway, so the loop, which
          // never exits, starts clean on its next pass.
          _sql_trx = null;
          _sql_conn = null;
        }
      }
    }
  } // Messages
}
