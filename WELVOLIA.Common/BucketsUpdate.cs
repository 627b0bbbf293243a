/*
 * Runs a worker thread that claims small batches of pending play sessions, turns each one into
 * per-bucket point amounts, adds those amounts to the customers' bucket balances and records
 * matching account and cashier movements, all inside one transaction per batch. Amounts come
 * either from bucket factors applied to the session's exchanged coin-in or, for negative session
 * ids, from the negated sums of the session's existing account movements. The static m_Buckets
 * table carries rows from ProcessPlaySession into BatchUpdateBuckets, which writes each customer
 * bucket's prior value back into INITIAL_BALANCE, and CreateMovements then reads that column, so
 * the update must run before the movements. Public helpers expose the same bucket computation and
 * a parameterised T-SQL builder for single-bucket updates with per-gaming-day tracking.
 * SetDataAvailable signals a ManualResetEvent that wakes the worker before its one-second wait
 * ends.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using WELVOLIA.Common.Junkets;
using WELVOLIA.CommonA;

using WELVOLIA.Common;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// All state is static: the worker thread started by Init, the m_Buckets table and the
  /// m_ev_data_available event are shared by every caller of the public helpers, including
  /// FromBucketDictToTable, which uses m_Buckets as its schema template.
  /// </summary>
  public static class BucketsUpdate
  {
    #region Constants

    /// <summary>
    /// Scratch table owned by the worker thread: it is rebuilt once when the thread starts, cleared
    /// before each batch, filled by ProcessPlaySession, and then read by BatchUpdateBuckets and
    /// CreateMovements in that order within the same transaction.
    /// </summary>
    private static DataTable m_Buckets;
    private const string EXCEPTION_WCP_BUCKETS_UPDATE_TASK = "Exception into class WCP_BucketsUpdate.";
    private const string EXCEPTION_MESSAGE = ". Message: ";
    /// <summary>
    /// Sets both the TOP size of the claim query and the point where the claim loop stops: a batch
    /// with fewer rows than this is taken to mean the queue is drained.
    /// </summary>
    private const int MAX_PENDING_SESSIONS = 10;
    /// <summary>
    /// Used both as the timeout for waiting on the data-available event and as the sleep between
    /// checks while the service is not principal.
    /// </summary>
    private const int WAIT_MANUAL_RESET_EVENT_MS = 1000;

    #endregion //Constants

    #region Public Methods

    /// <summary>
    /// Starts the thread that calculates (and updates customer buckets) the movements for pending play sessions
    /// </summary>
    public static void Init()
    {
      // Each call starts a new thread running the same endless loop against the shared static
      // m_Buckets table and event.
      Thread BucketsUpdateThreadInstance;

      try
      {
        BucketsUpdateThreadInstance = new Thread(BucketsUpdateThread);
        BucketsUpdateThreadInstance.Name = "BucketsUpdateThread";
        // IsBackground is not set, so the thread is a foreground thread and its endless loop keeps
        // the process alive until it is stopped some other way.
        BucketsUpdateThreadInstance.Start();
      }
      catch (Exception _ex)
      {
        // A failure to create or start the thread is only logged; no exception reaches the caller
        // and no worker runs.
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.Init. Message: {0} - {1} .", _ex.Message, WGDB.Now));
      }
    }

    /// <summary>
    /// Thread Task
    /// 1: Update Customer Buckets
    /// 2: Create Movements
    /// 3: Delete DataRow processed
    /// </summary>
    private static void BucketsUpdateThread()
    {
      // Each pass of the outer loop first sleeps _interval, then checks the principal and
      // external-loyalty conditions, then waits for a signal or the one-second timeout, and
      // finally claims batches until one comes back short or empty. A batch commits only after all
      // three write steps succeed.
      DataTable _pending_sessions;
      Int32 _interval;
      Boolean _claim;
      Int32 _num_sessions;

      // Starting at zero means the first pass does not sleep before its checks.
      _interval = 0;
      _claim = true;

      // Create Buckets table structure.
      m_Buckets = CreateTableStructure();

      // Endles Loop
      while (true)
      {
        // Any exception ends only the current pass; the outer loop carries on with whatever value
        // _interval held when the exception was thrown.
        try
        {
          // Wait for available slot
          Thread.Sleep(_interval);

          // A service that is not principal does no work and sleeps one second on the next pass
          // before checking again.
          if (!Services.IsPrincipal("WCP"))
          {
            _interval = WAIT_MANUAL_RESET_EVENT_MS;

            continue;
          }

          // If external loyalty program enabled points are processed in an external service
          if (GeneralParam.GetBoolean("PlayerTracking.ExternalLoyaltyProgram", "Mode", false))
          {
            // While the external loyalty mode is on, the worker polls the flag every five minutes
            // and never claims sessions.
            _interval = 5 * 60 * 1000; // 5 Minutes

            continue;
          }

          // Sleep used once after the first committed batch of a burst; it is reset to 0
          // afterwards, so later batches in the same burst run back to back.
          _interval = 200;

          // Returns either when SetDataAvailable signals or after the one-second timeout, so
          // pending sessions are still picked up when no signal arrives.
          m_ev_data_available.WaitOne(WAIT_MANUAL_RESET_EVENT_MS);
          // Resetting right after the wait, before any processing, means a signal raised while
          // batches are being processed stays set, and the next wait returns immediately.
          m_ev_data_available.Reset();

          _claim = true;

          // Claims and processes batches of up to MAX_PENDING_SESSIONS until one is short or
          // empty, each batch in its own DB_TRX.
          while (_claim)
          {
            // Claim, bucket computation, bucket update, movement creation and deletion of the
            // claimed rows all share this transaction, so Commit applies them together.
            using (DB_TRX _db_trx = new DB_TRX())
            {

              // 1 Get a set of Pending Play Sessions
              if (!GetPendingSessions(_db_trx.SqlTransaction, out _pending_sessions))
              {
                // On failure _claim stays true and the continue skips both Commit and the throttle
                // sleep below, so the claim is retried straight away with a fresh DB_TRX.
                Log.Error(String.Format("Exception into class WCP_BucketsUpdate.GetPendingSessions. Message: {0} .", WGDB.Now));

                continue;
              }

              // Kept because the batch size decides, after processing, whether another claim is
              // attempted.
              _num_sessions = _pending_sessions.Rows.Count;

              if (_num_sessions == 0)
              {
                // An empty queue ends the claim loop; the continue skips the throttle sleep, and
                // the outer loop sleeps its current _interval at the top of the next pass.
                _claim = false;

                continue;
              }

              // Clear table
              m_Buckets.Clear();

              // 2 Process play session
              foreach (DataRow _row in _pending_sessions.Rows)
              {
                // The boolean result is not checked, so a session that fails here adds no rows to
                // m_Buckets but still reaches the delete step with the rest of the batch.
                ProcessPlaySession(_row, _db_trx.SqlTransaction);

                // Called for each row immediately after ProcessPlaySession, with the same
                // m_Buckets table and transaction, before any bucket balances are written.
                Junkets.JunketsBusinessLogic.ProcessSessionCommissions(_row, m_Buckets, _db_trx.SqlTransaction);
              }

              // 3 Save customer buckets
              if (!BatchUpdateBuckets(m_Buckets, _db_trx.SqlTransaction, BucketCalculationType.ByTransaction))
              {
                // A failed bucket update skips movement creation, deletion and Commit for this
                // batch; _claim stays true, so the next claim starts at once.
                Log.Error(String.Format("Exception into class WCP_BucketsUpdate.BucketsUpdateThread. Message: {0} .", WGDB.Now));

                // Ignore batch request
                continue;
              }

              // 4 Create movements
              if (!CreateMovements(OperationCode.BUCKETS_GAIN
                                , MovementType.Bucket
                                , CASHIER_MOVEMENT.BUCKETS_GAIN
                                , m_Buckets
                                , _db_trx.SqlTransaction))
              {
                // Movements read INITIAL_BALANCE that BatchUpdateBuckets wrote back; a failure
                // here also leaves the batch uncommitted and retries the claim.
                Log.Error(String.Format("Exception into class WCP_BucketsUpdate.CreateAccountMovements. Message: {0} .", WGDB.Now));

                // Ignore batch request
                continue;
              }

              // 5 Update pending play sessions
              if (!DeletePendingSessionProcessed(_pending_sessions, _db_trx.SqlTransaction))
              {
                // Reached only after buckets and movements succeeded; a delete failure still skips
                // Commit.
                Log.Error(String.Format("Exception into class WCP_BucketsUpdate.DeletePendingSessionProcessed. Message: {0} .", WGDB.Now));

                // Ignore batch request
                continue;
              }

              // Example: a claim of 10 rows keeps _claim true and another batch is fetched; a
              // claim of 7 ends the loop after this Commit.
              if (_num_sessions < MAX_PENDING_SESSIONS)
              {
                _claim = false;
              }

              // The only Commit in the loop; every failure path above continues past it.
              _db_trx.Commit();

            } // using (DB_TRX _db_trx...

            // Throttle processing
            Thread.Sleep(_interval);
            // After the first throttled sleep of 200 ms, later batches in the same burst do not
            // sleep, and the next outer pass starts with no delay before its event wait.
            _interval = 0;

          } // while (claim ...

        } // try
        catch (Exception _ex)
        {
          // Exceptions from DB_TRX, the claim or the junket call land here, outside the claim
          // loop, so the current burst stops and the outer loop resumes.
          Log.Exception(_ex);
          Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.BucketsUpdateThread. Message: {0} - {1} .", _ex.Message, WGDB.Now));
        } // catch

      } // while (TRUE ...
    }

    /// <summary>
    /// Default structure for m_Buckets DataTable
    ///   ACCOUNT_ID      - System.Int64
    ///   BUCKET_ID       - System.Int64
    ///   WONVALUE        - System.Decimal
    ///   PPS_SESSION_ID  - System.Int64
    ///   PPS_TERMINAL_ID - System.Int64
    ///   INITIAL_BALANCE - System.Decimal
    ///   TERMINAL_NAME   - System.String
    /// </summary>
    /// <returns></returns>
    internal static DataTable CreateTableStructure()
    {
      // The first five columns are filled by ProcessPlaySession or FromBucketDictToTable; the two
      // with defaults are not set by those callers.
      DataTable _buckets;

      _buckets = new DataTable
      {
        Columns = { { "ACCOUNT_ID", Type.GetType("System.Int64") }
                  , { "BUCKET_ID", Type.GetType("System.Int64") }
                  , { "WONVALUE", Type.GetType("System.Decimal") }
                  , { "PPS_SESSION_ID", Type.GetType("System.Int64") }
                  , { "PPS_TERMINAL_ID", Type.GetType("System.Int64") } }
      };

      // INITIAL_BALANCE starts at 0 and is overwritten by BatchUpdateBuckets through an output
      // parameter; a table that never passes through that update keeps 0 here when CreateMovements
      // reads it.
      _buckets.Columns.Add("INITIAL_BALANCE", Type.GetType("System.Decimal")).DefaultValue = 0;
      _buckets.Columns.Add("TERMINAL_NAME", Type.GetType("System.String")).DefaultValue = "";

      return _buckets;
    }

    /// <summary>
    /// Read sessions from PENDING_PLAY_SESSIONS_TO_PLAYER_TRACKING
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <param name="Dt"></param>
    /// <returns></returns>
    private static Boolean GetPendingSessions(SqlTransaction SqlTrx, out DataTable Dt)
    {
      StringBuilder _sb;

      // Dt is always assigned, even on failure, so the out parameter is never null for the caller.
      Dt = new DataTable();

      _sb = new StringBuilder();
      // The update sets a column to itself: it changes no data but lets the OUTPUT clause return
      // the claimed rows while the update holds them inside the caller's transaction until Commit.
      _sb.AppendLine("  UPDATE PENDING_PLAY_SESSIONS_TO_PLAYER_TRACKING            ");
      _sb.AppendLine("         SET PPS_COIN_IN = PPS_COIN_IN                       ");
      _sb.AppendLine("  OUTPUT INSERTED.PPS_ACCOUNT_ID ACCOUNT_ID                  ");
      _sb.AppendLine("  \t   , INSERTED.PPS_COIN_IN                                ");
      _sb.AppendLine("  \t   , INSERTED.PPS_SESSION_ID                             ");
      _sb.AppendLine("  \t   , INSERTED.PPS_TERMINAL_ID                            ");
      _sb.AppendLine("  \t   , INSERTED.PPS_DURATION_TOTAL_MINUTES                 ");
      _sb.AppendLine("  \t   , INSERTED.PPS_PARAMS_NUMPLAYED                       ");
      _sb.AppendLine("  \t   , INSERTED.PPS_PARAMS_BALANCE_MISMATCH                ");
      _sb.AppendLine("  \t   , INSERTED.PPS_TERMINAL_TYPE                          ");
      _sb.AppendLine("   WHERE PPS_SESSION_ID IN                                   ");
      // TOP has no ORDER BY, so which rows form a batch of up to MAX_PENDING_SESSIONS is not fixed
      // by this query.
      _sb.AppendLine("  \t\t\t (\tSELECT  TOP (" + MAX_PENDING_SESSIONS + ")       ");
      _sb.AppendLine("  \t\t\t\t\t\t      PPS_SESSION_ID                           ");
      _sb.AppendLine("  \t\t\t\t    FROM  PENDING_PLAY_SESSIONS_TO_PLAYER_TRACKING ");
      _sb.AppendLine("  \t\t\t )                                                   ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            // The filled columns are ACCOUNT_ID (aliased) and the PPS_ columns named in the OUTPUT
            // list; ProcessPlaySession and SessionIsOk read them by those names.
            _sql_da.Fill(Dt);

            return true;
          }
        } // using (SqlCommand _sql_cmd ...
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.GetPendingSessions. Message: {0} - {1} .", _ex.Message, WGDB.Now));
      }

      // Reached only when the query throws; the worker treats false as a retry.
      return false;
    }

    // Get base type from type
    private static Int32 GetTypeBase(Int32 type)
    {
      // Strips the hundreds block from types 1100 to 1599 and returns other values unchanged.
      // Example: 1234 becomes 34, 1500 becomes 0, and 1600 or 999 come back as they are.
      Int32 _return;

      _return = type;

      if (type >= 1100 && type <= 1199)
      {
        _return = type - 1100;
      }
      else if (type >= 1200 && type <= 1299)
      {
        _return = type - 1200;
      }
      else if (type >= 1300 && type <= 1399)
      {
        _return = type - 1300;
      }
      else if (type >= 1400 && type <= 1499)
      {
        _return = type - 1400;
      }
      else if (type >= 1500 && type <= 1599)
      {
        _return = type - 1500;
      }

      return _return;
    }

    /// <summary>
    /// Get the InitBucket if if exists, if not return 0
    /// </summary>
    /// <param name="idAccount"></param>
    /// <param name="type"></param>
    /// <param name="initValue"></param>
    /// <param name="sqlTrx"></param>
    /// <returns></returns>
    private static Boolean GetInitBucket(Int64 idAccount, Int32 type, ref Decimal initValue, SqlTransaction sqlTrx)
    {
      // Bucket lookup uses the base type, so account-movement types from different hundreds blocks
      // map onto the same customer bucket row.
      Boolean _success = false;

      // Get base type from type
      Int32 _type_base = GetTypeBase(type);

      StringBuilder _sql_str = new StringBuilder();
      // Reset before the query, so initValue is 0 whenever no row or a NULL value is found.
      initValue = 0;

      _sql_str.AppendLine(" SELECT CBU_VALUE FROM CUSTOMER_BUCKET ");
      _sql_str.AppendLine(" WHERE CBU_CUSTOMER_ID = @pAccountId AND ");
      _sql_str.AppendLine("       CBU_BUCKET_ID = @pBucketId ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), sqlTrx.Connection, sqlTrx))
      {
        _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = idAccount;
        _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = _type_base;

        Object _obj = _sql_cmd.ExecuteScalar();
        // Success means the customer already has a non-null value for that base bucket; no row or
        // a NULL value gives false.
        if (_obj != null && _obj != System.DBNull.Value)
        {
          initValue = Convert.ToDecimal(_obj);
          _success = true;
        }
        else
        {
          _success = false;
        }
      }

      return _success;
    }

    /// <summary>
    /// Calculate customer movements for buckets
    /// </summary>
    /// <param name="SessionId"></param>
    /// <param name="AccountId"></param>
    /// <param name="WonBuckets"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Boolean GetAccountMovements(Int64 SessionId, Int64 AccountId, ref WonBucketDict  WonBuckets, SqlTransaction SqlTrx)
    {
      // Returns true only if at least one non-zero movement was found and the customer already has
      // the matching bucket row; a session with no qualifying movements returns false.
      Boolean _success = false;
      DataTable Dt;
      StringBuilder _sql_str = new StringBuilder();
      Decimal _movement = 0;
      Decimal _init_bucket;
      _init_bucket = 0;

      try
      {
        // If the sub amount is zero, the add amount is used instead
        _sql_str.AppendLine("  SELECT AM_PLAY_SESSION_ID, AM_ACCOUNT_ID, AM_TERMINAL_ID, AM_TYPE,           ");
        // Movements are summed per session, account, terminal and type, so several movements of
        // one type give one row. Example: sub amounts 30 and 20 give a single row with
        // AM_SUB_AMOUNT 50.
        _sql_str.AppendLine("    SUM(AM_SUB_AMOUNT) AS AM_SUB_AMOUNT, SUM(AM_ADD_AMOUNT) AS AM_ADD_AMOUNT   ");
        _sql_str.AppendLine("  FROM ACCOUNT_MOVEMENTS                                                       ");
        _sql_str.AppendLine("  WHERE AM_ACCOUNT_ID = @pAccountId AND                                        ");
        _sql_str.AppendLine("        AM_PLAY_SESSION_ID = @pSessionId AND                                   ");
        // It will get movements that contain sub or add amounts
        _sql_str.AppendLine("       (AM_SUB_AMOUNT <> 0 OR AM_ADD_AMOUNT <> 0)                              ");
        _sql_str.AppendLine("  GROUP BY AM_PLAY_SESSION_ID, AM_ACCOUNT_ID,AM_TERMINAL_ID, AM_TYPE           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (Dt = new DataTable("Temporal"))
          {
            // The reader is loaded fully into the temporary table before the loop, because the
            // loop runs more commands on the same connection and transaction.
            Dt.Load(_sql_cmd.ExecuteReader());

            foreach (DataRow _dr in Dt.Rows)
            {
              // If the sub amount is zero, the add amount is used instead
              _movement = (Decimal)_dr["am_sub_amount"] != 0 ? (Decimal)_dr["am_sub_amount"] : (Decimal)_dr["am_add_amount"];

              // The value chosen above is the summed sub amount when it is non-zero, otherwise the
              // summed add amount; a group whose two sums are both zero is skipped.
              if (_movement != 0)
              {
                // Get initial bucket value depending on type
                _success = GetInitBucket(AccountId, (Int32)_dr["am_type"], ref _init_bucket, SqlTrx);
                // WonBuckets is keyed by base bucket, so types that share a base, such as 1207 and
                // 1307, both target bucket 7.
                if (_success)
                {
                  // Get base type from type
                  Int32 _type_base = GetTypeBase((Int32)_dr["am_type"]);

                  // Fill structures
                  WonBuckets.Add((BucketId)_type_base
                                 , _movement
                                 , SessionId
                                 , AccountId
                                 , Convert.ToInt64(_dr["am_terminal_id"])
                                 , true);
                }

                if (!_success)
                {
                  // The first type whose bucket row is missing stops the loop and makes the whole
                  // method return false, dropping the session's movements.
                  break;
                }
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Any exception from the query or the casts also returns false.
        Log.Exception(_ex);
        _success = false;
      }

      return _success;
    }

    /// <summary>
    /// Builds the session's won-bucket dictionary, checks it with SessionIsOk and, when accepted,
    /// adds one m_Buckets row per bucket; a rejected session is written to the invalid-sessions
    /// table instead. Returns true only when rows were added.
    /// </summary>
    private static Boolean ProcessPlaySession(DataRow DrSession, SqlTransaction SqlTrx)
    {
      DataRow _dr_buckets;
      DataRow _dr_buckets_generated;
      WonBucketDict _wonbuckets;
      Terminal.TerminalInfo _term_info;

      _wonbuckets = new WonBucketDict();

      // Without terminal info the session adds nothing; the terminal name is copied onto every
      // bucket row.
      if (!Terminal.Trx_GetTerminalInfo((int)DrSession["PPS_TERMINAL_ID"], out _term_info, SqlTrx))
      {
        return false;
      }

      try
      {
        // If it's terminating a capture (cash refund, cash deposit, promotions...)
        if ((Int64)DrSession["PPS_SESSION_ID"] < 0)
        {
          // The row is updated in place, so the m_Buckets rows, SessionIsOk and
          // InsertInvalidPlaySession all see the positive id. Example: -123 becomes 123.
          DrSession["PPS_SESSION_ID"] = Math.Abs((Int64)DrSession["PPS_SESSION_ID"]);

          // Get Buckets from movements
          if (!GetAccountMovements((Int64)DrSession["PPS_SESSION_ID"], (Int64)DrSession["ACCOUNT_ID"], ref _wonbuckets, SqlTrx))
          {
            return false;
          }

          foreach (KeyValuePair<BucketId, WonBucket> _bucket in _wonbuckets.Dict)
          {
            // Negating reverses the movements found for the session. Example: a summed sub amount
            // of 50 becomes a won value of -50, which BatchUpdateBuckets then adds to the balance.
            _bucket.Value.WonValue = _bucket.Value.WonValue * -1;
          }
        }
        else
        {
          // This overload looks up the terminal's theoretical payout and then applies the
          // configured bucket factors to the session's coin-in.
          if (!ComputeWonBuckets((Int64)DrSession["ACCOUNT_ID"], _term_info, (Decimal)DrSession["PPS_COIN_IN"], (Int64)DrSession["PPS_SESSION_ID"], ref _wonbuckets, SqlTrx))
          {
            return false;
          }
        }

        // Be sure that session has everything OK
        if (SessionIsOk(DrSession, _wonbuckets, SqlTrx))
        {
          // Rows are added to m_Buckets in the Added state, which is what lets BatchUpdateBuckets
          // send them through its InsertCommand.
          foreach (KeyValuePair<BucketId, WonBucket> _bucket in _wonbuckets.Dict)
          {
            _dr_buckets = m_Buckets.NewRow();
            _dr_buckets_generated = m_Buckets.NewRow();

            // BUCKET_ID is Int64 in the table, so the enum value is widened before storing.
            _dr_buckets["BUCKET_ID"] = (Int64)_bucket.Key;
            _dr_buckets["WONVALUE"] = _bucket.Value.WonValue;
            _dr_buckets["ACCOUNT_ID"] = DrSession["ACCOUNT_ID"];
            _dr_buckets["PPS_SESSION_ID"] = DrSession["PPS_SESSION_ID"];
            _dr_buckets["PPS_TERMINAL_ID"] = DrSession["PPS_TERMINAL_ID"];
            _dr_buckets["TERMINAL_NAME"] = _term_info.Name;

            m_Buckets.Rows.Add(_dr_buckets);

            // Level points are also accumulated as generated level points
            if (_bucket.Key == BucketId.ProgressiveLevelPoints)
            {
              _dr_buckets_generated["BUCKET_ID"] = (Int64)BucketId.ProgressiveLevelPoints_Generated;
              _dr_buckets_generated["WONVALUE"] = _bucket.Value.WonValue;
              _dr_buckets_generated["ACCOUNT_ID"] = DrSession["ACCOUNT_ID"];
              _dr_buckets_generated["PPS_SESSION_ID"] = DrSession["PPS_SESSION_ID"];
              _dr_buckets_generated["PPS_TERMINAL_ID"] = DrSession["PPS_TERMINAL_ID"];
              _dr_buckets_generated["TERMINAL_NAME"] = _term_info.Name;

              m_Buckets.Rows.Add(_dr_buckets_generated);
            }
          }

          // Success only once every bucket row, plus any extra level-points row, has been added.
          return true;
        }

        // Reached when SessionIsOk rejects the session, including when no RedemptionAvailable
        // bucket was computed; its buckets are not added.
        if (!InsertInvalidPlaySession((Int64)DrSession["PPS_SESSION_ID"],
                                      (Int64)DrSession["ACCOUNT_ID"],
                                      (Decimal)DrSession["PPS_COIN_IN"],
                                      SqlTrx))
        {
          return false;
        }
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and the method falls through to return false.
        Log.Message("Error: WCP_BucketsUpdate.BucketsUpdate");
        Log.Exception(_ex);
      }

      // Also the result for a rejected session that was recorded as invalid, so false does not
      // mean the session was skipped without a trace.
      return false;
    }

    /// <summary>
    /// Insert into InvalidSessionPoints table
    /// </summary>
    /// <returns></returns>
    private static Boolean InsertInvalidPlaySession(Int64 PlaySession, Int64 AccountId,
                                                    Decimal CoinIn,
                                                    SqlTransaction SqlTrx)
    {
      StringBuilder _sql_str;
      Int32 _rc;

      _sql_str = new StringBuilder();

      // Records one row per rejected session with its coin-in, inside the batch transaction.
      _sql_str.AppendLine(" INSERT INTO   INVALID_PLAY_SESSIONS_TO_PLAYER_TRACKING ");
      _sql_str.AppendLine("             ( IPS_PLAY_SESSION_ID                      ");
      _sql_str.AppendLine("             , IPS_ACCOUNT_ID                           ");
      _sql_str.AppendLine("             , IPS_COIN_IN )                            ");
      _sql_str.AppendLine("      VALUES ( @pPlaySessionId ,                        ");
      _sql_str.AppendLine("               @pAccountId ,                            ");
      _sql_str.AppendLine("               @pCoinIn )                               ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySession;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pCoinIn", SqlDbType.Decimal).Value = CoinIn;

          _rc = _sql_cmd.ExecuteNonQuery();

          // Success requires exactly one inserted row.
          if (_rc == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("Error: BucketsUpdate.InsertInvalidPlaySession");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns a WonBucket
    /// </summary>
    /// <returns></returns>
    public static Boolean ComputeWonBuckets(Int64 AccountId
                                          , Terminal.TerminalInfo TerminalInfo
                                          , Decimal CoinIn
                                          , Bralavia.Constants.Legacy.Buckets.BucketId BucketId
                                          , Int64 PlaySessionId
                                          , out Decimal WonBucket
                                          , out Boolean BucketHaveToBeAwarded
                                          , SqlTransaction SqlTrx)
    {
      // Computes every bucket for the session and returns only the requested one. If that bucket
      // is not among them, the outputs stay 0 and false and the method still returns true.
      Decimal _theoretical_payout;
      WonBucketDict _won_bucket_dict;

      _won_bucket_dict = new WonBucketDict();
      WonBucket = 0;
      BucketHaveToBeAwarded = false;

      // The result of the payout lookup is not checked; on failure the payout stays 0 and the
      // calculation goes ahead with it.
      GetTheoreticalPayout(TerminalInfo, SqlTrx, out _theoretical_payout);

      if (!ComputeWonBuckets(AccountId, TerminalInfo, CoinIn, _theoretical_payout, PlaySessionId, ref _won_bucket_dict, SqlTrx))
      {
        Log.Error(String.Format("Exception into class WCP_BucketsUpdate.ComputeWonBuckets. {0}.", WGDB.Now));

        return false;
      }

      // BucketHaveToBeAwarded comes from the WonBucket entry itself; CalculateAccountBuckets
      // creates each entry with true.
      if (_won_bucket_dict.Dict.ContainsKey(BucketId))
      {
        WonBucket = _won_bucket_dict.Dict[BucketId].WonValue;
        BucketHaveToBeAwarded = _won_bucket_dict.Dict[BucketId].ValueHaveToBeAwarded;
      }

      return true;
    }

    /// <summary>
    /// Returns a WonBucketList
    /// </summary>
    /// <returns></returns>
    public static Boolean ComputeWonBuckets(Int64 AccountId
              , Terminal.TerminalInfo TerminalInfo
              , Decimal CoinIn
              , Int64 PlaySessionId
              , ref WonBucketDict WonBucketDict
              , SqlTransaction SqlTrx)
    {
      // Convenience overload that looks up the terminal's payout; as above, a failed lookup leaves
      // the payout at 0.
      Decimal _theoretical_payout;

      GetTheoreticalPayout(TerminalInfo, SqlTrx, out _theoretical_payout);

      return ComputeWonBuckets(AccountId, TerminalInfo, CoinIn, _theoretical_payout, PlaySessionId, ref WonBucketDict, SqlTrx);
    }

    /// <summary>
    /// Returns a WonBucketList
    /// </summary>
    /// <returns></returns>
    public static Boolean ComputeWonBuckets(Int64 AccountId
              , Terminal.TerminalInfo TerminalInfo
              , Decimal CoinIn
              , Decimal TheoreticalPayout
              , Int64 PlaySessionId
              , ref WonBucketDict WonBucketDict
              , SqlTransaction SqlTrx)
    {
      DataTable _dt_session_buckets;

      // When the external loyalty mode is non-zero, the caller's dictionary is replaced with an
      // empty one and the method still reports success, so no buckets are produced.
      if (GeneralParam.GetInt32("PlayerTracking.ExternalLoyaltyProgram", "Mode", 0) != 0)
      {
        WonBucketDict = new WonBucketDict();

        return true;
      }

      // 1 - Get the Account Buckets
      if (!GetBucketsDataTableByAccount(AccountId, out _dt_session_buckets, SqlTrx))
      {
        // A failed factor query fails the whole computation and leaves the caller's dictionary
        // unchanged.
        return false;
      }

      // 2 - Update Customer Buckets
      WonBucketDict = CalculateAccountBuckets(AccountId
                                            , PlaySessionId
                                            , CoinIn
                                            , TheoreticalPayout
                                            , _dt_session_buckets
                                            , TerminalInfo.PvPointsMultiplier
                                            , TerminalInfo.CurrencyCode
                                            , TerminalInfo.TerminalId);

      // CalculateAccountBuckets does not report failure; on error it returns whatever entries it
      // built before the exception.
      return true;
    }

    /// <summary>
    /// Returns the theoretical payout set for the PLayerTraking or the terminal according the terminal status
    /// </summary>
    /// <param name="TerminalInfo"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="TheoreticalPayout"></param>
    /// <returns></returns>
    public static Boolean GetTheoreticalPayout(Terminal.TerminalInfo TerminalInfo
                                             , SqlTransaction SqlTrx
                                             , out Decimal TheoreticalPayout)
    {
      Object _db_obj;
      StringBuilder _sql_str;

      TheoreticalPayout = 0;

      _sql_str = new StringBuilder();

      // The general-param fallback is a money value divided by 100, while the terminal's own
      // TE_THEORETICAL_PAYOUT is returned as stored. Example: a param value of 95 with a null
      // terminal payout gives 0.95.
      _sql_str.AppendLine(" DECLARE @_theoretical_payout  MONEY                                                                    ");
      _sql_str.AppendLine(" SET @_theoretical_payout = ISNULL ( ( SELECT  CAST (GP_KEY_VALUE AS MONEY)                             ");
      _sql_str.AppendLine("                                         FROM  GENERAL_PARAMS                                           ");
      _sql_str.AppendLine("                                        WHERE  GP_GROUP_KEY   = 'PlayerTracking'                        ");
      _sql_str.AppendLine("                                          AND  GP_SUBJECT_KEY = 'TerminalDefaultPayout' ), 0) / 100     ");
      _sql_str.AppendLine(" SELECT                                                                                                 ");
      _sql_str.AppendLine(" \t\tISNULL(TE_THEORETICAL_PAYOUT, @_theoretical_payout)                                                ");
      _sql_str.AppendLine(" FROM                                                                                                   ");
      _sql_str.AppendLine(" \t  TERMINALS                                                                                          ");
      _sql_str.AppendLine(" WHERE TE_TERMINAL_ID = @terminalID                                                                     ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@terminalID", SqlDbType.BigInt).Value = TerminalInfo.TerminalId;

          _db_obj = _sql_cmd.ExecuteScalar();

          // If the terminal row is missing, ExecuteScalar returns null, the payout stays 0 and the
          // method still returns true.
          if (_db_obj != null && _db_obj != System.DBNull.Value)
          {
            TheoreticalPayout = (Decimal)_db_obj;
          }

          // True means the query ran, not that a payout was found.
          return true;
        } // using (SqlCommand _sql_cmd ...
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.GetTheoreticalPayout. Message: {0} - {1} .", _ex.Message, WGDB.Now));
      }

      return false;
    }

    /// <summary>
    /// Get DataTable with AccountId buckets
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="DtBuckets"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean GetBucketsDataTableByAccount(Int64 AccountId
                                        , out DataTable DtBuckets
                                        , SqlTransaction SqlTrx)
    {
      // The returned rows hold the A and B factors and the K flag per bucket.
      // CalculateAccountBuckets iterates them, so an empty table produces an empty dictionary.
      DtBuckets = new DataTable();
      StringBuilder _sb;

      _sb = new StringBuilder();

      #region SQL
      // Query by the Account's Customer's Level
      _sb.AppendLine("    SELECT   BU_BUCKET_ID                                                                          ");
      _sb.AppendLine("  \t       , BUL_A_FACTOR                                                                          ");
      _sb.AppendLine("  \t       , BUL_B_FACTOR                                                                          ");
      _sb.AppendLine("  \t       , BU_K_FACTOR                                                                           ");
      _sb.AppendLine("  \t       , VALUE = 0                                                                             ");
      _sb.AppendLine("      FROM  BUCKETS                                                                                ");
      _sb.AppendLine("INNER JOIN  BUCKET_LEVELS BYLEVEL ON [BUCKETS].[BU_BUCKET_ID] = BYLEVEL.[BUL_BUCKET_ID]            ");
      _sb.AppendLine("   \t\t AND  BUCKETS.[BU_LEVEL_FLAGS] = 1 /* VA POR NIVELES*/                                       ");
      // Level-based buckets use only the BUCKET_LEVELS rows for the account's holder level, with a
      // null level treated as 0; a missing account matches no level rows.
      _sb.AppendLine("  \t WHERE  BUL_LEVEL_ID IN ( SELECT   ISNULL(AC_HOLDER_LEVEL,0)                                   ");
      _sb.AppendLine("  \t                            FROM   ACCOUNTS                                                    ");
      _sb.AppendLine("  \t                           WHERE  AC_ACCOUNT_ID = @AccountId)                                  ");
      _sb.AppendLine("  \t   AND  BU_ENABLED = 1                                                                         ");
      // A null calculation type counts as 1, and only buckets matching ByTransaction are returned.
      _sb.AppendLine("  \t   AND  ISNULL(BU_CALCULATION_TYPE, 1) = @pCalculationType                                     ");
      // The generated and discretional level-points buckets are never calculated from factors;
      // ProcessPlaySession derives the generated one from ProgressiveLevelPoints.
      _sb.AppendLine("       AND  NOT ( BU_BUCKET_ID = " + (Int32)BucketId.ProgressiveLevelPoints_Generated);
      _sb.AppendLine("               OR BU_BUCKET_ID = " + (Int32)BucketId.ProgressiveLevelPoints_Discretional);
      _sb.AppendLine("                ) ");

      // The second branch takes buckets not tied to levels with all their BUCKET_LEVELS rows.
      // UNION drops identical rows, but a bucket can still appear more than once if its rows carry
      // different factors.
      _sb.AppendLine("  UNION                                                                                            ");

      _sb.AppendLine("    SELECT   BU_BUCKET_ID                                                                          ");
      _sb.AppendLine("  \t       , BUL_A_FACTOR                                                                          ");
      _sb.AppendLine("  \t       , BUL_B_FACTOR                                                                          ");
      _sb.AppendLine("  \t       , BU_K_FACTOR                                                                           ");
      _sb.AppendLine("  \t       , VALUE = 0                                                                             ");
      _sb.AppendLine("      FROM  BUCKETS                                                                                ");
      _sb.AppendLine("INNER JOIN  BUCKET_LEVELS NOTBYLEVEL ON [BUCKETS].[BU_BUCKET_ID] = NOTBYLEVEL.[BUL_BUCKET_ID]      ");
      _sb.AppendLine("  \t \t AND  BUCKETS.[BU_LEVEL_FLAGS] = 0 /* NO VA POR NIVELES*/                                    ");
      _sb.AppendLine("     WHERE  BU_ENABLED = 1                                                                         ");
      _sb.AppendLine("  \t   AND  ISNULL(BU_CALCULATION_TYPE, 1) = @pCalculationType                                     ");
      _sb.AppendLine("       AND  NOT ( BU_BUCKET_ID = " + (Int32)BucketId.ProgressiveLevelPoints_Generated);
      _sb.AppendLine("               OR BU_BUCKET_ID = " + (Int32)BucketId.ProgressiveLevelPoints_Discretional);
      _sb.AppendLine("                )");
      #endregion
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountId;
          // The enum is passed as an Int parameter and compared with the ISNULL-adjusted column in
          // both branches.
          _sql_cmd.Parameters.Add("@pCalculationType", SqlDbType.Int).Value = BucketCalculationType.ByTransaction;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(DtBuckets);

            return true;
          }
        } // using (SqlCommand _sql_cmd ...
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.GetBucketsDataTableByAccount. Message: {0} - {1} .", _ex.Message, WGDB.Now));
      }

      return false;
    }

    /// <summary>
    /// Calculate the account buckets from currency exchange, plays amount, Theoretical Payout and Player Tracking Configuration
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="PlaySessionId"></param>
    /// <param name="CoinIn"></param>
    /// <param name="TheoricPayout"></param>
    /// <param name="DtSessionBuckets"></param>
    /// <param name="Terminal_PvPointsMultiplier"></param>
    /// <param name="Terminal_CurrencyCode"></param>
    /// <param name="TerminalId"></param>
    /// <returns></returns>
    private static WonBucketDict CalculateAccountBuckets(Int64 AccountId
                                       , Int64 PlaySessionId
                                       , Decimal CoinIn
                                       , Decimal TheoricPayout
                                       , DataTable DtSessionBuckets
                                       , Decimal Terminal_PvPointsMultiplier
                                       , String Terminal_CurrencyCode
                                       , Int32 TerminalId)
    {
      // Converts coin-in from the terminal currency to the national currency once, reads the
      // account level once, then computes one amount per factor row. Exceptions are logged and the
      // partial dictionary is returned.
      Decimal _won_bucket_amount;
      Decimal _param_A;
      Decimal _param_B;
      Decimal _exchange_result;
      Int32 _param_K;
      WonBucketDict _won_bucket_dict;

      _won_bucket_amount = 0;
      _param_A = 0;
      _param_B = 0;
      _param_K = 0;
      _won_bucket_dict = new WonBucketDict();

      try
      {
        int _account_levelId;

        // The exchange and the level lookup run in their own DB_TRX, separate from the caller's
        // transaction.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          //We get exchange
          _exchange_result = (Decimal)WELVOLIA.CommonA.CurrencyExchange.GetExchange((Currency)CoinIn, Terminal_CurrencyCode, CurrencyExchange.GetNationalCurrency(), _db_trx.SqlTransaction);

          //Get Account level
          _account_levelId = GetAccountLevel(AccountId, _db_trx.SqlTransaction);
        }

        if (DtSessionBuckets != null && DtSessionBuckets.Rows.Count > 0)
        {
          foreach (DataRow _dr in DtSessionBuckets.Rows)
          {
            _param_A = (Decimal)_dr["BUL_A_FACTOR"];
            _param_B = (Decimal)_dr["BUL_B_FACTOR"];
            // The bit column becomes 0 or 1, which switches the payout term of CalculateAmount off
            // or on.
            _param_K = 0;

            if ((Boolean)_dr["BU_K_FACTOR"])
            {
              _param_K = 1;
            }

            // The id comes back as Int64 and is narrowed to Int32 before the enum cast.
            BucketId _bucket_id = (BucketId)(Int32)(Int64)_dr["BU_BUCKET_ID"];

            _won_bucket_amount = CalculateAmount(_exchange_result
                                                 , _param_A
                                                 , _param_B
                                                 , _param_K
                                                 , TheoricPayout
                                                 , Terminal_PvPointsMultiplier
                                                 , PlaySessionId
                                                 , _bucket_id
                                                 , _account_levelId
                                                 , TerminalId);

            // When a bucket appears in more than one row, the later row's amount replaces the
            // earlier one, so only the last row counts.
            if (_won_bucket_dict.Dict.ContainsKey(_bucket_id))
            {
              _won_bucket_dict.Dict.Remove(_bucket_id);
            }

            // Terminal id 0 is stored here; ProcessPlaySession takes the terminal from the session
            // row instead.
            _won_bucket_dict.Add(_bucket_id, _won_bucket_amount, PlaySessionId, AccountId, 0, true);

          }
        }
      }
      catch (Exception _ex)
      {
        // Exceptions during the exchange or the loop end the loop and return the entries built so
        // far.
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.CalculateAccountBuckets. Message: {0} - {1} .", _ex.Message, WGDB.Now));
      }

      return _won_bucket_dict;
    }

    /// <summary>
    /// Calculate amount bucket tanking to play amount and params(A, B, K ,...)
    /// </summary>
    /// <returns></returns>
    private static Decimal CalculateAmount(Decimal CoinIn
                                         , Decimal Param_A
                                         , Decimal Param_B
                                         , Int32 Param_K
                                         , Decimal TheoreticalPayout
                                         , Decimal Terminal_PvPointsMultiplier
                                         , Int64 PlaysessionId
                                         , BucketId BucketId
                                         , Int32 AccountLevel
                                         , Int32 TerminalId)
    {
      Decimal _amount;

      _amount = 0;

      try
      {
        // B = 0 gives 0 instead of a division by zero.
        if (Param_B != 0)
        {
          // Example: exchanged coin-in 1000, A 1, B 10, terminal multiplier 1, K 1, payout 0.95
          // and bucket multiplier 2 give 1000 × 1 / 10 × 1 × 0.05 × 2 = 10. With K 0 the same
          // inputs give 200.
          _amount = CoinIn
                  * Param_A / Param_B
                  * Terminal_PvPointsMultiplier
                  * (1 - Param_K * TheoreticalPayout)
                  * GetBucketMultiplier(TerminalId, BucketId, AccountLevel);

          // Math.Round on a decimal rounds half to even by default, so 2.345 becomes 2.34.
          _amount = Math.Round(_amount, 2);

          // Negative amounts are only allowed when CoinIn is 0
          if (_amount < 0 && CoinIn > 0)
          {
            // Example: with K 1 and a payout of 1.05 the factor is -0.05, so any positive coin-in
            // yields 0 instead of a negative amount.
            _amount = 0;
          }
        }
      }
      catch (Exception _ex)
      {
        // An exception, including one from the multiplier lookup, yields 0 for this bucket only.
        _amount = 0;
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.CalculateAmount. Message: "
                                  , _ex.Message, WGDB.Now));
      }

      return _amount;
    }

    /// <summary>
    /// Gets a special bucket multiplier if it exists for that terminal with the specific level.
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="BucketId"></param>
    /// <param name="LevelId"></param>
    /// <returns></returns>
    public static Decimal GetBucketMultiplier(Int32 TerminalId, BucketId BucketId, Int32 LevelId)
    {
      // Returns the stored multiplier only when the first matching row names this exact bucket;
      // every other case, including errors, returns 1.
      DataTable _bucket_multiplier_list;
      BucketId? _bucket_affected_id;
      _bucket_affected_id = null;

      try
      {
        // Opens its own DB_TRX, so the lookup runs outside the caller's transaction, once per
        // bucket per session.
        using (DB_TRX _trx = new DB_TRX())
        {
          StringBuilder _sb = new StringBuilder();
          _bucket_multiplier_list = new DataTable();

          _sb.AppendLine("   SELECT  BMA_MULTIPLIER                   ");
          _sb.AppendLine("         , BM_BUCKET_AFECTED_ID             ");
          _sb.AppendLine("     FROM  BUCKETS_MULTIPLIER_TO_APPLY      ");
          _sb.AppendLine("LEFT JOIN  BUCKETS_MULTIPLIER_SCHEDULE      ");
          _sb.AppendLine("       ON  BMA_BUCKET_ID    = BM_BUCKET_ID  ");
          _sb.AppendLine("    WHERE  BMA_TERMINAL_ID  = @terminal     ");
          _sb.AppendLine("    AND    BMA_LEVEL        = @pLevel       ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
          {
            _cmd.Parameters.Add("@terminal", SqlDbType.BigInt).Value = TerminalId;
            _cmd.Parameters.Add("@pLevel", SqlDbType.Int).Value = LevelId;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              _trx.Fill(_sql_da, _bucket_multiplier_list);

              // No multiplier configured for this terminal and level.
              if (_bucket_multiplier_list.Rows.Count == 0)
              {
                return 1;
              }
              else if (_bucket_multiplier_list.Rows[0].IsNull(1))
              {
                // With the LEFT JOIN, a multiplier without a schedule row has a null
                // affected-bucket column and is treated as no multiplier.
                return 1;
              }
              else
              {
                try
                {
                  // Only the first row is examined; an affected-bucket value that does not parse
                  // as an integer is logged and yields 1.
                  _bucket_affected_id = (BucketId)int.Parse(_bucket_multiplier_list.Rows[0][1].ToString());
                }
                catch
                {
                  Log.Error(String.Format("GetBucketMultiplier. BucketId not exists. Bucket = {0}", _bucket_multiplier_list.Rows[0][1]));

                  return 1;
                }

                // A multiplier targeting a different bucket leaves this one at 1.
                if (_bucket_affected_id == BucketId)
                {
                  return decimal.Parse(_bucket_multiplier_list.Rows[0][0].ToString());
                }
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Also reached when the first row targets another bucket.
      return 1;
    }

    /// <summary>
    /// Returns TerminalId by PlaySessioId
    /// </summary>
    /// <param name="PlaySessionId"></param>
    /// <returns></returns>
    private static Int32 GetterminalIdByPlaySessionId(Int64 PlaySessionId)
    {
      // Reads the terminal in its own DB_TRX and returns 0 when the session is not found or the
      // lookup throws.
      Int32 _db_value;

      _db_value = 0;
      try
      {
        Object _db_obj;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sb = new StringBuilder();

          _sb.AppendLine("SELECT TOP(1) PS_TERMINAL_ID FROM PLAY_SESSIONS ");
          _sb.AppendLine("WHERE PS_PLAY_SESSION_ID = @playsession");

          using (SqlCommand _db_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _db_cmd.Parameters.Add("@playsession", SqlDbType.BigInt).Value = PlaySessionId;

            _db_obj = _db_cmd.ExecuteScalar();

            // Only a missing row is checked here; a NULL terminal column makes Convert.ToInt32
            // throw, and the catch returns 0.
            if (_db_obj != null)
            {
              _db_value = Convert.ToInt32(_db_obj);
            }
          } // SqlCommand
        } // DbTrx
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _db_value;
    }

    /// <summary>
    /// Checks whether the points of the session can be awarded
    /// </summary>
    /// <param name="DrSession"></param>
    /// <param name="WonBucketList"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Boolean SessionIsOk(DataRow DrSession, WonBucketDict WonBucketList, SqlTransaction SqlTrx)
    {
      // Accepts a session only when a RedemptionAvailable bucket exists and passes the revise
      // checks, which may also clear that bucket's ValueHaveToBeAwarded flag in place.
      TerminalTypes _term_type;
      Int32 _duration_total_minutes;
      Int64 _numplayed;
      Int64 _account_id;
      Int32 _term_id;
      Boolean _balance_mismatch;
      Int64 _ps_id;
      MultiPromos.EndSessionOutput _output;

      // DataTable column lookup ignores case by default, so these lower-case names match the
      // columns filled by GetPendingSessions.
      _term_type = (TerminalTypes)DrSession["pps_terminal_type"];
      _duration_total_minutes = (Int32)DrSession["pps_duration_total_minutes"];
      _numplayed = (Int64)DrSession["pps_params_numplayed"];
      _account_id = (Int64)DrSession["account_id"];
      _term_id = (Int32)DrSession["pps_terminal_id"];
      _balance_mismatch = (Boolean)DrSession["pps_params_balance_mismatch"];
      _ps_id = (Int64)DrSession["pps_session_id"];

      _output = new MultiPromos.EndSessionOutput();
      // The output object starts with no error; Trx_PlaySessionToRevise may add a warning to it.
      _output.SetError(EndSessionStatus.NO_ERROR, String.Empty);

      // && short-circuits, so without a RedemptionAvailable entry the revise checks and the
      // PLAY_SESSIONS update are skipped and the session is rejected.
      return WonBucketList.Dict.ContainsKey(BucketId.RedemptionAvailable)
           && Trx_PlaySessionToRevise(_term_type
                                    , WonBucketList.Dict[BucketId.RedemptionAvailable].WonValue
                                    , _duration_total_minutes
                                    , _numplayed
                                    , _balance_mismatch
                                    , _account_id
                                    , _term_id
                                    , _ps_id
                                    , _output
                                    , ref WonBucketList.Dict[BucketId.RedemptionAvailable].ValueHaveToBeAwarded
                                    , SqlTrx);
    }

    /// <summary>
    /// Checks the play session against the "do not award points" criteria and updates its computed and awarded points
    /// </summary>
    /// <returns></returns>
    private static Boolean Trx_PlaySessionToRevise(TerminalTypes TerminalType
                                                 , Decimal ComputedPoints
                                                 , Int32 DurationTotalMinutes
                                                 , Int64 NumPlayed
                                                 , Boolean BalanceMismatch
                                                 , Int64 AccountId
                                                 , Int64 TerminalId
                                                 , Int64 PlaySessionId
                                                 , MultiPromos.EndSessionOutput Output
                                                 , ref Boolean ValueAwarded
                                                 , SqlTransaction SqlTrx)
    {
      // Applies up to four configured "do not award" checks to the computed points, then records
      // computed and awarded points on the play session. Returns false when any check fires or the
      // update does not touch exactly one row.
      Int32 _points_are_greater_than;
      Int32 _points_per_min_are_greater_than;
      Int16 _no_play;
      Int16 _balance_missmatch;
      Decimal _awarded_points;
      AwardPointsStatus _awarded_points_status;
      StringBuilder _sb;
      StringBuilder _str_to_revise;
      StringBuilder _str_header;

      // Starts as awarded; each check below runs only while the value is still true, so the first
      // check that fires is the only one reported.
      ValueAwarded = true;
      _awarded_points = ComputedPoints;

      _str_to_revise = new StringBuilder();
      _str_header = new StringBuilder();

      _points_are_greater_than = 0;
      _points_per_min_are_greater_than = 0;
      _no_play = 0;
      _balance_missmatch = 0;

      _sb = new StringBuilder();

      _sb.Length = 0;

      // UNION ALL keeps the four branches as separate rows; the reads below take them in branch
      // order.
      _sb.AppendLine(" SELECT   GP_KEY_VALUE ");
      _sb.AppendLine("   FROM   GENERAL_PARAMS ");
      _sb.AppendLine("  WHERE   GP_GROUP_KEY   = 'PlayerTracking.DoNotAwardPoints' ");
      _sb.AppendLine("    AND   GP_SUBJECT_KEY = 'PlaySession.PointsAreGreaterThan'");
      _sb.AppendLine("  UNION ALL ");
      _sb.AppendLine(" SELECT   GP_KEY_VALUE ");
      _sb.AppendLine("   FROM   GENERAL_PARAMS ");
      _sb.AppendLine("  WHERE   GP_GROUP_KEY   = 'PlayerTracking.DoNotAwardPoints' ");
      _sb.AppendLine("    AND   GP_SUBJECT_KEY = 'PlaySession.PointsPerMinuteAreGreaterThan'");
      _sb.AppendLine("  UNION ALL ");
      _sb.AppendLine(" SELECT   GP_KEY_VALUE ");
      _sb.AppendLine("   FROM   GENERAL_PARAMS ");
      _sb.AppendLine("  WHERE   GP_GROUP_KEY   = 'PlayerTracking.DoNotAwardPoints' ");
      _sb.AppendLine("    AND   GP_SUBJECT_KEY = 'PlaySession.HasNoPlays' ");
      _sb.AppendLine("  UNION ALL ");
      _sb.AppendLine(" SELECT   GP_KEY_VALUE ");
      _sb.AppendLine("   FROM   GENERAL_PARAMS ");
      _sb.AppendLine("  WHERE   GP_GROUP_KEY   = 'PlayerTracking.DoNotAwardPoints' ");
      _sb.AppendLine("    AND   GP_SUBJECT_KEY = 'PlaySession.HasBalanceMismatch' ");
      _sb.AppendLine(" ;");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          // A value that does not parse leaves its threshold at 0, which disables that check.
          if (_reader.Read() && !Int32.TryParse(_reader.GetString(0), out _points_are_greater_than))
          {
            _points_are_greater_than = 0;
          }
          if (_reader.Read() && !Int32.TryParse(_reader.GetString(0), out _points_per_min_are_greater_than))
          {
            _points_per_min_are_greater_than = 0;
          }
          if (_reader.Read() && !Int16.TryParse(_reader.GetString(0), out _no_play))
          {
            _no_play = 0;
          }
          if (_reader.Read() && !Int16.TryParse(_reader.GetString(0), out _balance_missmatch))
          {
            _balance_missmatch = 0;
          }
        }
        // Computed points lower than X
        if (ValueAwarded && _points_are_greater_than > 0 && _points_are_greater_than < ComputedPoints)
        {
          // The threshold is exceeded strictly. Example: threshold 500 with 650 computed points
          // flags the session, while exactly 500 does not.
          ValueAwarded = false;
          _str_to_revise.AppendFormat("Computed Points: {0}", ComputedPoints.ToString());
          _str_to_revise.AppendFormat(", Points Are Greater Than: {0}", _points_are_greater_than.ToString());
        }

        // Minutes played and Points per minute
        if (ValueAwarded && DurationTotalMinutes > 0 && _points_per_min_are_greater_than > 0 && _points_per_min_are_greater_than < ComputedPoints / DurationTotalMinutes)
        {
          // Example: 600 points over 20 minutes is 30 per minute; a threshold of 25 flags the
          // session. Sessions with zero minutes skip this check.
          ValueAwarded = false;
          _str_to_revise.AppendFormat("Computed Points: {0}", ComputedPoints.ToString());
          _str_to_revise.AppendFormat(", Minutes Played: {0}", DurationTotalMinutes.ToString("0.##"));
          _str_to_revise.AppendFormat(", Points Per Minute: {0}", (ComputedPoints / DurationTotalMinutes).ToString("0.##"));
          _str_to_revise.AppendFormat(", Points Per Minute Are Greater Than: {0}", _points_per_min_are_greater_than.ToString());
        }

        // No play (only if player tracking terminal type is slots)
        if (ValueAwarded && _no_play == 1 && NumPlayed == 0 && TerminalType != TerminalTypes.WIN)
        {
          // Needs the param to equal 1 and zero plays, and never applies to WIN terminals.
          ValueAwarded = false;
          _str_to_revise.AppendFormat("Num. Played: {0}", NumPlayed.ToString());
          _str_to_revise.AppendFormat(", Has No Plays: True");
        }

        // Balance Mismatch
        if (ValueAwarded && _balance_missmatch == 1 && BalanceMismatch)
        {
          // Needs both the param set to 1 and the session's own mismatch flag.
          ValueAwarded = false;
          _str_to_revise.AppendFormat("Balance Mismatch: {0}", BalanceMismatch.ToString());
          _str_to_revise.AppendFormat(", Has Balance Mismatch: True");
        }

        // Used for the PLAY_SESSIONS update below; a flagged session gets Pending instead.
        _awarded_points_status = AwardPointsStatus.CalculatedAndReward;

        if (!ValueAwarded)
        {
          // A flagged session is recorded with 0 awarded points and Pending status, and a warning
          // listing the account, terminal and criteria goes to the output object.
          _awarded_points = 0;
          _awarded_points_status = AwardPointsStatus.Pending;

          _str_header.Append("Play to revise -> ");
          _str_header.AppendFormat("AccountId: {0}", AccountId);
          _str_header.AppendFormat(", TerminalId: {0}", TerminalId);
          _str_header.Append(" Criteria -> ");
          _str_to_revise.Insert(0, _str_header.ToString());
          Output.Warning(_str_to_revise.ToString());
        }

        // Negative computed points, as from a reversed session, return without touching
        // PLAY_SESSIONS.
        if (ComputedPoints < 0)
        {
          return ValueAwarded;
        }

        _sb = new StringBuilder();
        _sb.AppendLine("   UPDATE   PLAY_SESSIONS ");
        // Sessions still in the Opened state keep their status and get NULL computed and awarded
        // points; only other states receive the new values.
        _sb.AppendLine("      SET   PS_AWARDED_POINTS_STATUS = CASE WHEN PS_STATUS <> @pStateOpened THEN @pPointsStatus   ELSE PS_AWARDED_POINTS_STATUS END ");
        _sb.AppendLine("          , PS_COMPUTED_POINTS       = CASE WHEN PS_STATUS <> @pStateOpened THEN @pComputedPoints ELSE NULL END ");
        _sb.AppendLine("          , PS_AWARDED_POINTS        = CASE WHEN PS_STATUS <> @pStateOpened THEN @pAwardedPoints  ELSE NULL END ");
        _sb.AppendLine("    WHERE   PS_PLAY_SESSION_ID       = @pPlaySessionId ");
        _sb.AppendLine("            AND PS_ACCOUNT_ID        = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pStateOpened", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Opened;
          _sql_cmd.Parameters.Add("@pPointsStatus", SqlDbType.Int).Value = (Int32)_awarded_points_status;
          _sql_cmd.Parameters.Add("@pComputedPoints", SqlDbType.Money).Value = ComputedPoints;
          _sql_cmd.Parameters.Add("@pAwardedPoints", SqlDbType.Money).Value = _awarded_points;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // Success requires exactly one updated row for this session and account.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return ValueAwarded;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("Error: BucketsUpdate.Trx_PlaySessionToRevise");
        Log.Exception(_ex);
      }
      // Also reached when the update matches no row or more than one row.
      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Convert a Points Dictionary to a DataTable
    //
    //    PARAMS:
    //      - INPUT:
    //            - WonBucketList
    //
    //      - OUTPUT:
    //            - None
    //
    // RETURNS:
    //        - DataTable
    //
    public static DataTable FromBucketDictToTable(WonBucketDict WonBucketList)
    {
      // Creates the shared structure on demand, so this works even when the worker thread has
      // never run.
      if (m_Buckets == null)
      {
        m_Buckets = CreateTableStructure();
      }
      DataRow _dr;

      DataTable _dt_bucket;

      // Clone copies the columns and their defaults but no rows, so the result does not share data
      // with the worker's table.
      _dt_bucket = m_Buckets.Clone();

      foreach (KeyValuePair<BucketId, WonBucket> _bucket in WonBucketList.Dict)
      {
        _dr = _dt_bucket.NewRow();

        _dr["BUCKET_ID"] = (Int64)_bucket.Key;
        _dr["WONVALUE"] = _bucket.Value.WonValue;
        _dr["ACCOUNT_ID"] = _bucket.Value.AccountId;
        _dr["PPS_SESSION_ID"] = _bucket.Value.PlaySessionId;
        _dr["PPS_TERMINAL_ID"] = _bucket.Value.TerminalId;
        // INITIAL_BALANCE is left at its default of 0, so movements built directly from this table
        // use 0 as the starting balance.
        _dr["TERMINAL_NAME"] = _bucket.Value.TerminalName;
        _dt_bucket.Rows.Add(_dr);
      }

      return _dt_bucket;
    }

    /// <summary>
    /// Batch update buckets to end tasks.
    /// </summary>
    /// <param name="Dt"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="calculationType"></param>
    public static Boolean BatchUpdateBuckets(DataTable Dt, SqlTransaction SqlTrx, BucketCalculationType calculationType = BucketCalculationType.ByTransaction)
    {
      DateTime _gaming_day;

      // A null or empty table counts as success, with nothing to write.
      if (Dt == null || Dt.Rows.Count <= 0)
      {
        return true;
      }

      try
      {
        // The script adds the amount, tracks the gaming day and skips the level-points parts, so
        // generated level points are added like any other bucket.
        using (SqlCommand _sql_cmd = new SqlCommand(GetUpdateCustomerBucketSQL(BucketOperation.InsertOrAdd, true, true, true, false).ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Per-row values are bound through SourceColumn, so each Added row in the table feeds
          // one run of the script.
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).SourceColumn = "ACCOUNT_ID";
          _sql_cmd.Parameters.Add("@pBucketID", SqlDbType.BigInt).SourceColumn = "BUCKET_ID";
          _sql_cmd.Parameters.Add("@pOperationAmount", SqlDbType.Money).SourceColumn = "WONVALUE";

          // The gaming day is the current opening day formatted as yyyyMMdd and parsed into an
          // eight-digit integer.
          _gaming_day = WELVOLIA.CommonA.Misc.TodayOpening();

          if (calculationType == BucketCalculationType.Daily)
          {
            // Daily calculations attribute the change to the previous gaming day.
            _gaming_day = _gaming_day.AddDays(-1);
          }

          _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = Int32.Parse(_gaming_day.ToString("yyyyMMdd"));
          _sql_cmd.Parameters.Add("@pRowsAffected", SqlDbType.BigInt).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@pCustomerBucketNewValue", SqlDbType.Money).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@pCustomerBucketOldValue", SqlDbType.Money).Direction = ParameterDirection.Output;
          // With UpdatedRowSource set to OutputParameters, the bucket's value before the update is
          // copied into each row's INITIAL_BALANCE, which CreateMovements uses as the movement's
          // initial balance.
          _sql_cmd.Parameters["@pCustomerBucketOldValue"].SourceColumn = "INITIAL_BALANCE";

          using (SqlDataAdapter _sql_da = new SqlDataAdapter())
          {
            // Assign Insert command
            _sql_da.InsertCommand = _sql_cmd;
            _sql_da.InsertCommand.Connection = SqlTrx.Connection;
            _sql_da.InsertCommand.Transaction = SqlTrx;
            _sql_da.ContinueUpdateOnError = false;
            // Rows are sent in groups of up to 500; ContinueUpdateOnError false makes the first
            // failing row throw, so the method returns false.
            _sql_da.UpdateBatchSize = 500;

            // Fill the DataTable again with the output parameters
            _sql_da.InsertCommand.UpdatedRowSource = UpdateRowSource.OutputParameters;

            // Only rows in the Added state run the InsertCommand.
            _sql_da.Update(Dt);
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.BatchUpdateBucket. Message: {0} - {1} .", _ex.Message, WGDB.Now));

        // The worker then skips its Commit for the whole batch.
        return false;
      }
    }

    /// <summary>
    /// Returns the T-SQL Bucket Update Command.
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="UpdateCustomerBucket_Amount"></param>
    /// <param name="UpdateCustomerBucketByGamingDay"></param>
    /// <param name="UpdateCustomerBucket_Date"></param>
    /// <param name="UpdateLevelPoints"></param>
    /// <returns></returns>
    private static StringBuilder GetUpdateCustomerBucketSQL(Bralavia.Constants.Legacy.Buckets.BucketOperation Operation
                                                           , Boolean UpdateCustomerBucket_Amount
                                                           , Boolean UpdateCustomerBucketByGamingDay
                                                           , Boolean UpdateCustomerBucket_Date
                                                           , Boolean UpdateLevelPoints = false)
    {
      // Concatenates one T-SQL batch: reset the outputs, read the old value, optionally apply the
      // amount, read the new value, and optionally record the gaming-day change. The level-points
      // parts always follow their normal parts, whose variables they reuse.
      StringBuilder _sb;
      _sb = new StringBuilder();

      try
      {
        //
        // Build the SQL sentence:
        //     Get OldValue for customer bucket
        //     Insert or Update Amount (If UpdateCustomerBucket_Amount)
        //     Get NewValue for customer bucket
        //     Update buckets by day (If UpdateCustomerBucketByGamingDay)
        //

        _sb.AppendLine(" SET @pCustomerBucketOldValue = 0;                                      ");
        _sb.AppendLine(" SET @pCustomerBucketNewValue = 0;                                      ");
        _sb.AppendLine(" SET @pRowsAffected = 0;                                                ");
        _sb.AppendLine("                                                                        ");
        // The old value is rounded to two decimals, while the new value below is read unrounded.
        _sb.AppendLine(" SELECT   @pCustomerBucketOldValue = ROUND(ISNULL(CBU_VALUE, 0), 2)     ");
        _sb.AppendLine("   FROM   CUSTOMER_BUCKET                                               ");
        _sb.AppendLine("  WHERE   CBU_CUSTOMER_ID = @pAccountId                                 ");
        _sb.AppendLine("    AND   CBU_BUCKET_ID = @pBucketId;                                   ");
        _sb.AppendLine("                                                                        ");

        if (UpdateCustomerBucket_Amount)
        {
          _sb.Append(GetUpdateCustomerBucketAmountSQL(Operation
                          , UpdateCustomerBucket_Date
                          , false));
          _sb.AppendLine("                                                            ");

          // For the level-points buckets, the ProgressiveLevelPoints row is recomputed after the
          // main update, so it reflects the new generated or discretional value.
          if (UpdateLevelPoints)
          {
            _sb.Append(GetUpdateCustomerBucketAmountSQL(Operation
                            , UpdateCustomerBucket_Date
                            , true));

            _sb.AppendLine("                                                          ");
          }
        }

        // Read after the amount update, so the gaming-day part can work out the delta between old
        // and new.
        _sb.AppendLine(" SELECT   @pCustomerBucketNewValue = ISNULL(CBU_VALUE, 0)     ");
        _sb.AppendLine("   FROM   CUSTOMER_BUCKET                                     ");
        _sb.AppendLine("  WHERE   CBU_CUSTOMER_ID = @pAccountId                       ");
        _sb.AppendLine("    AND   CBU_BUCKET_ID = @pBucketId                          ");
        _sb.AppendLine("                                                              ");

        // The gaming-day part depends on @pCustomerBucketOldValue and @pCustomerBucketNewValue set
        // above, so it must come after both reads.
        if (UpdateCustomerBucketByGamingDay)
        {
          _sb.Append(GetUpdateCustomerBucketByGamingDaySQL(Operation
            , UpdateCustomerBucket_Amount
            , false));
          _sb.AppendLine("                                                            ");

          if (UpdateLevelPoints)
          {
            _sb.Append(GetUpdateCustomerBucketByGamingDaySQL(Operation
              , UpdateCustomerBucket_Amount
              , true));
            _sb.AppendLine("                                                            ");
          }
        }
      }
      catch (Exception _ex)
      {
        // An invalid Operation thrown by the amount builder lands here; the builder is returned
        // holding only the text appended so far.
        Log.Exception(_ex);
      }

      return _sb;
    }

    /// <summary>
    /// Returns the T-SQL Update Amount Command.
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="UpdateCustomerBucket_Date"></param>
    /// <param name="UpdateLevelPoints"></param>
    /// <returns></returns>
    private static StringBuilder GetUpdateCustomerBucketAmountSQL(Bralavia.Constants.Legacy.Buckets.BucketOperation Operation
                                  , Boolean UpdateCustomerBucket_Date
                                , Boolean UpdateLevelPoints)
    {
      // Builds an upsert for one bucket row: IF EXISTS updates it, otherwise a row is inserted.
      // With UpdateLevelPoints, the target is the ProgressiveLevelPoints row set to the sum of the
      // generated and discretional buckets.
      StringBuilder _sb;

      _sb = new StringBuilder();

      // The existence test and the update use the same customer and bucket keys, so only the
      // matching row is changed.
      _sb.AppendLine(" IF (EXISTS (SELECT CBU_VALUE                                         ");
      _sb.AppendLine("               FROM CUSTOMER_BUCKET                                   ");
      _sb.AppendLine("              WHERE CBU_CUSTOMER_ID = @pAccountId                     ");

      if (UpdateLevelPoints)
      {
        _sb.AppendLine("                AND CBU_BUCKET_ID   = @pLevelPoints))                ");
      }
      else
      {
        _sb.AppendLine("                AND CBU_BUCKET_ID   = @pBucketId))                  ");
      }

      _sb.AppendLine(" BEGIN                                                                ");
      _sb.AppendLine("      UPDATE CUSTOMER_BUCKET                                          ");

      if (UpdateLevelPoints)
      {
        // Example: generated 120 and discretional 30 set the level-points row to 150, whatever the
        // operation amount.
        _sb.AppendLine("      SET   CBU_VALUE = ( SELECT   SUM(CBU_VALUE)         ");
        _sb.AppendLine("                          FROM   CUSTOMER_BUCKET          ");
        _sb.AppendLine("                          WHERE CBU_CUSTOMER_ID = @pAccountId                                              ");
        _sb.AppendLine("                           AND   CBU_BUCKET_ID IN (@pLevelPoints_Generated, @pLevelPoints_Discretional))   ");
      }
      else
      {
        // Example: with an existing value of 100 and an amount of 25, the add operations give 125,
        // the subtract operations 75, and the replace operations 25.
        switch (Operation)
        {
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.BlockedToAvailable:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrAdd:
            _sb.AppendLine("      SET CBU_VALUE = (ISNULL(CBU_VALUE, 0) + @pOperationAmount)  ");
            break;
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.AvailableToBlocked:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrSubtractIfIsLevelPoints:
            _sb.AppendLine("      SET CBU_VALUE = (ISNULL(CBU_VALUE, 0) - @pOperationAmount)  ");
            break;
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrReplace:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrReplaceIfIsLevelPoints:
            _sb.AppendLine("      SET CBU_VALUE = @pOperationAmount                           ");
            break;
          // Level points can't be negative
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrSubtractIfIsLevelPointsWithoutNegatives:
            // Example: 100 minus 120 is not above 0, so the value becomes 0; 100 minus 40 gives
            // 60.
            _sb.AppendLine("      SET CBU_VALUE = CASE WHEN (ISNULL(CBU_VALUE, 0) - @pOperationAmount > 0) THEN ");
            _sb.AppendLine("                                (ISNULL(CBU_VALUE, 0) - @pOperationAmount)          ");
            _sb.AppendLine("                           ELSE                                                     ");
            _sb.AppendLine("                               0                                                    ");
            _sb.AppendLine("                      END                                                           ");
            break;

          default:
            // Any other operation throws before SQL is produced; GetUpdateCustomerBucketSQL
            // catches and logs it.
            throw new Exception(" UpdateBucketAmount. Invalid Operation value ");
        }
      }

      _sb.AppendLine("           , CBU_UPDATED = GetDate()                    ");
      _sb.AppendLine("      WHERE CBU_CUSTOMER_ID = @pAccountId                 ");

      if (UpdateLevelPoints)
      {
        _sb.AppendLine("        AND CBU_BUCKET_ID = @pLevelPoints;              ");
      }
      else
      {
        _sb.AppendLine("        AND CBU_BUCKET_ID = @pBucketId;                 ");
      }

      _sb.AppendLine(" END                                                      ");
      _sb.AppendLine(" ELSE                                                     ");
      _sb.AppendLine(" BEGIN                                                    ");
      _sb.AppendLine("      INSERT INTO CUSTOMER_BUCKET                         ");
      _sb.AppendLine("      (                                                   ");
      _sb.AppendLine("            CBU_CUSTOMER_ID                               ");
      _sb.AppendLine("          , CBU_BUCKET_ID                                 ");
      _sb.AppendLine("          , CBU_VALUE                                     ");
      _sb.AppendLine("          , CBU_UPDATED                                   ");
      _sb.AppendLine("      )                                                   ");
      _sb.AppendLine("      VALUES                                              ");
      _sb.AppendLine("      (                                                   ");
      _sb.AppendLine("            @pAccountId                                   ");
      if (UpdateLevelPoints)
      {
        _sb.AppendLine("          , @pLevelPoints                                 ");

        _sb.AppendLine("          , ( SELECT   SUM(CBU_VALUE)                     ");
        _sb.AppendLine("                          FROM   CUSTOMER_BUCKET          ");
        _sb.AppendLine("                          WHERE CBU_CUSTOMER_ID = @pAccountId                                              ");
        _sb.AppendLine("                           AND   CBU_BUCKET_ID IN (@pLevelPoints_Generated, @pLevelPoints_Discretional))   ");

      }
      else
      {
        _sb.AppendLine("          , @pBucketId                                    ");

        // When no row exists, subtract operations insert the negated amount (25 becomes -25), and
        // the no-negatives operation inserts 0.
        switch (Operation)
        {
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.BlockedToAvailable:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrReplace:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrAdd:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrReplaceIfIsLevelPoints:
            _sb.AppendLine("       , @pOperationAmount                            ");
            break;
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.AvailableToBlocked:
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrSubtractIfIsLevelPoints:
            _sb.AppendLine("       , @pOperationAmount * (-1)                     ");
            break;
          case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrSubtractIfIsLevelPointsWithoutNegatives:
            _sb.AppendLine("       ,0                                             ");
            break;
          default:
            throw new Exception(" InsertBucketAmount. Invalid Operation value     ");
        }
      }
      _sb.AppendLine("          , GetDate()                                     ");
      _sb.AppendLine("      );                                                  ");
      _sb.AppendLine(" END                                                      ");
      _sb.AppendLine("                                                          ");

      if (!UpdateLevelPoints)
      {
        // @@ROWCOUNT here reflects the UPDATE or INSERT just run, so a successful upsert adds 1;
        // level-points parts are not counted.
        _sb.AppendLine(" SET @pRowsAffected = @pRowsAffected + @@ROWCOUNT;        ");
      }

      return _sb;
    }

    /// <summary>
    /// Returns the T-SQL Update Buckets by Day Command.
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="UpdateCustomerBucket_Amount"></param>
    /// <param name="UpdateLevelPoints"></param>
    /// <returns></returns>
    private static StringBuilder GetUpdateCustomerBucketByGamingDaySQL(Bralavia.Constants.Legacy.Buckets.BucketOperation Operation
                                 , Boolean UpdateCustomerBucket_Amount
                                 , Boolean UpdateLevelPoints = false)
    {
      // Keeps one row per customer, bucket and gaming day holding the latest value plus the
      // running totals added and subtracted that day, derived from the old and new values set
      // earlier in the batch.
      StringBuilder _sb;
      _sb = new StringBuilder();

      if (!UpdateLevelPoints)
      {
        // Declared only in the normal part; the level-points part runs after it in the same batch
        // and reuses these variables.
        _sb.AppendLine(" DECLARE @AddValue money;                                            ");
        _sb.AppendLine(" DECLARE @SubValue money;                                            ");
        _sb.AppendLine(" SET @AddValue = 0;                                                  ");
        _sb.AppendLine(" SET @SubValue = 0;                                                  ");
        _sb.AppendLine("                                                                     ");
      }

      // When the amount is not updated, the old value is read from the last gaming day
      if (!UpdateCustomerBucket_Amount)
      {
        // Without an amount update, the old value is the most recent gaming-day value, so the
        // delta is measured from there.
        _sb.AppendLine(" SELECT TOP 1 @pCustomerBucketOldValue = ISNULL(CBUD_VALUE, 0)       ");
        _sb.AppendLine("   FROM CUSTOMER_BUCKET_BY_GAMING_DAY                                ");
        _sb.AppendLine("  WHERE CBUD_CUSTOMER_ID = @pAccountId                               ");
        if (UpdateLevelPoints)
        {
          _sb.AppendLine("    AND CBUD_BUCKET_ID = @pLevelPoints                              ");
        }
        else
        {
          _sb.AppendLine("    AND CBUD_BUCKET_ID = @pBucketId                                ");
        }
        _sb.AppendLine("  ORDER BY CBUD_GAMING_DAY DESC;                                     ");
      }
      _sb.AppendLine("                                                                       ");
      // Example: old 100 and new 125 give an added value of 25 and a subtracted value of 0; old
      // 100 and new 60 give 0 and 40.
      _sb.AppendLine(" IF (@pCustomerBucketNewValue >= @pCustomerBucketOldValue)             ");
      _sb.AppendLine(" BEGIN                                                                 ");
      _sb.AppendLine("     SET @AddValue = (@pCustomerBucketNewValue - @pCustomerBucketOldValue); ");
      _sb.AppendLine("     SET @SubValue = 0;                                                ");
      _sb.AppendLine(" END                                                                   ");
      _sb.AppendLine(" ELSE                                                                  ");
      _sb.AppendLine(" BEGIN                                                                 ");
      _sb.AppendLine("     SET @AddValue = 0;                                                ");
      _sb.AppendLine("     SET @SubValue = (@pCustomerBucketOldValue - @pCustomerBucketNewValue); ");
      _sb.AppendLine(" END                                                                   ");

      // An existing row for the day gets the new value and accumulates the deltas. Example: 25
      // added earlier plus 10 now stores 35.
      _sb.AppendLine(" IF ( EXISTS(SELECT 1                                                  ");
      _sb.AppendLine("              FROM CUSTOMER_BUCKET_BY_GAMING_DAY                       ");

      _sb.AppendLine("              WHERE CBUD_CUSTOMER_ID = @pAccountId                     ");
      if (UpdateLevelPoints)
      {
        _sb.AppendLine("                AND CBUD_BUCKET_ID = @pLevelPoints                   ");
      }
      else
      {
        _sb.AppendLine("                AND CBUD_BUCKET_ID = @pBucketId                      ");
      }


      _sb.AppendLine("                AND CBUD_GAMING_DAY = @pGamingDay))                    ");
      _sb.AppendLine(" BEGIN                                                                 ");
      _sb.AppendLine("     UPDATE CUSTOMER_BUCKET_BY_GAMING_DAY                              ");
      _sb.AppendLine("     SET CBUD_VALUE = @pCustomerBucketNewValue                         ");
      _sb.AppendLine("       , CBUD_VALUE_ADDED = ISNULL(CBUD_VALUE_ADDED, 0) + @AddValue    ");
      _sb.AppendLine("       , CBUD_VALUE_SUBSTRACTED = ISNULL(CBUD_VALUE_SUBSTRACTED, 0) + @SubValue ");
      _sb.AppendLine("      WHERE CBUD_CUSTOMER_ID = @pAccountId                             ");

      if (UpdateLevelPoints)
      {
        _sb.AppendLine("        AND CBUD_BUCKET_ID = @pLevelPoints                           ");
      }
      else
      {
        _sb.AppendLine("        AND CBUD_BUCKET_ID = @pBucketId                              ");
      }

      _sb.AppendLine("        AND CBUD_GAMING_DAY = @pGamingDay;                             ");
      _sb.AppendLine(" END                                                                   ");
      _sb.AppendLine(" ELSE                                                                  ");
      _sb.AppendLine(" BEGIN                                                                 ");

      // For a first row of the day, the add or subtract operations overwrite the matching variable
      // with the raw operation amount; the no-negatives operation keeps the computed deltas.
      switch (Operation)
      {
        case Bralavia.Constants.Legacy.Buckets.BucketOperation.BlockedToAvailable:
        case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrReplace:
        case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrAdd:
        case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrReplaceIfIsLevelPoints:
          _sb.AppendLine("SET @AddValue = @pOperationAmount;                                 ");
          break;
        case Bralavia.Constants.Legacy.Buckets.BucketOperation.AvailableToBlocked:
        case Bralavia.Constants.Legacy.Buckets.BucketOperation.InsertOrSubtractIfIsLevelPoints:
          _sb.AppendLine("SET @SubValue = @pOperationAmount;                                 ");
          break;
      }

      _sb.AppendLine("     INSERT INTO CUSTOMER_BUCKET_BY_GAMING_DAY (                       ");
      _sb.AppendLine("         CBUD_GAMING_DAY                                               ");
      _sb.AppendLine("       , CBUD_CUSTOMER_ID                                              ");
      _sb.AppendLine("       , CBUD_BUCKET_ID                                                ");
      _sb.AppendLine("       , CBUD_VALUE                                                    ");
      _sb.AppendLine("       , CBUD_VALUE_ADDED                                              ");
      _sb.AppendLine("       , CBUD_VALUE_SUBSTRACTED                                        ");
      _sb.AppendLine("       )                                                               ");
      _sb.AppendLine("     VALUES                                                            ");
      _sb.AppendLine("     (                                                                 ");
      _sb.AppendLine("           @pGamingDay                                                 ");
      _sb.AppendLine("         , @pAccountId                                                 ");
      if (UpdateLevelPoints)
      {
        _sb.AppendLine("         , @pLevelPoints                                             ");
      }
      else
      {
        _sb.AppendLine("         , @pBucketID                                                ");
      }

      _sb.AppendLine("         , @pCustomerBucketNewValue                                    ");
      _sb.AppendLine("         , @AddValue                                                   ");
      _sb.AppendLine("         , @SubValue                                                   ");

      _sb.AppendLine("     );                                                                ");
      _sb.AppendLine(" END                                                                   ");

      if (!UpdateLevelPoints)
      {
        // Counts the day row's UPDATE or INSERT, so a call with both flags expects a total of 2.
        _sb.AppendLine(" SET @pRowsAffected = @pRowsAffected + @@ROWCOUNT;                   ");
      }

      // A day row whose value, added and subtracted are all zero or null is removed, so
      // zero-amount operations leave no row behind.
      _sb.AppendLine("DELETE FROM  CUSTOMER_BUCKET_BY_GAMING_DAY                             ");
      _sb.AppendLine("      WHERE  CBUD_GAMING_DAY                  = @pGamingDay            ");
      _sb.AppendLine("        AND  CBUD_CUSTOMER_ID                 = @pAccountId            ");

      if (UpdateLevelPoints)
      {
        _sb.AppendLine("        AND  CBUD_BUCKET_ID                   = @pLevelPoints        ");
      }
      else
      {
        _sb.AppendLine("        AND  CBUD_BUCKET_ID                   = @pBucketID           ");
      }

      _sb.AppendLine("        AND  ISNULL(CBUD_VALUE,0)             = 0                      ");
      _sb.AppendLine("        AND  ISNULL(CBUD_VALUE_ADDED,0)       = 0                      ");
      _sb.AppendLine("        AND  ISNULL(CBUD_VALUE_SUBSTRACTED,0) = 0                      ");
      _sb.AppendLine("                                                                       ");

      return _sb;
    }

    /// <summary>
    /// Updates a customer bucket :
    ///   - Amount (depends on Operation and flags)
    ///   - BucketByGamingDay (flag)
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="BucketId"></param>
    /// <param name="InitialValue"></param>
    /// <param name="Value"></param>
    /// <param name="Operation"></param>
    /// <param name="UpdateCustomerBucket_Amount"></param>
    /// <param name="UpdateCustomerBucketByGamingDay"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean UpdateCustomerBucket(Int64 AccountId, BucketId BucketId, Decimal? InitialValue, Decimal Value, Bralavia.Constants.Legacy.Buckets.BucketOperation Operation, Boolean UpdateCustomerBucket_Amount, Boolean UpdateCustomerBucketByGamingDay, SqlTransaction SqlTrx)
    {
      // Discards the log message and forwards to the overload that handles level points.
      String _log_message;
      _log_message = "";

      return UpdateCustomerBucket(AccountId, BucketId, InitialValue, Value, Operation, UpdateCustomerBucket_Amount, UpdateCustomerBucketByGamingDay, out _log_message, SqlTrx);
    }

    /// <summary>
    /// Updates a customer bucket :
    ///   - Amount (depends on Operation and flags)
    ///   - BucketByGamingDay (flag)
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="BucketId"></param>
    /// <param name="InitialValue"></param>
    /// <param name="Value"></param>
    /// <param name="Operation"></param>
    /// <param name="UpdateCustomerBucket_Amount"></param>
    /// <param name="UpdateCustomerBucketByGamingDay"></param>
    /// <param name="_log_message"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean UpdateCustomerBucket(Int64 AccountId, Bralavia.Constants.Legacy.Buckets.BucketId BucketId, Decimal? InitialValue, Decimal Value, Bralavia.Constants.Legacy.Buckets.BucketOperation Operation, Boolean UpdateCustomerBucket_Amount, Boolean UpdateCustomerBucketByGamingDay, out String _log_message, SqlTransaction SqlTrx)
    {
      Decimal _old_value;
      Decimal _new_value;

      WELVOLIA.CommonA.Misc.WriteLog(String.Format("[LoyaltyPeriod] PeriodicJobThread > Buckets.UpdateCustomerBucket (AccountId = {0}, BucketId={1}, InitialValue={2}, Value={3}, Operation={4}, UpdateCustomerBucket_Amount={5}, UpdateCustomerBucketByGamingDay={6}"
                                              , AccountId
                                              , BucketId
                                              , InitialValue.HasValue ? InitialValue.ToString() : "null"
                                              , Value
                                              , Operation
                                              , UpdateCustomerBucket_Amount ? "True" : "False"
                                              , UpdateCustomerBucketByGamingDay ? "True" : "False")
                               , Log.Type.Message);

      _log_message = "";

      // Level points added are also added to the discretional level points
      if (BucketId == BucketId.ProgressiveLevelPoints && Operation == BucketOperation.BlockedToAvailable)
      {
        // The discretional bucket is updated first with the same amount and flags; its result does
        // not affect the return value, and its old and new values are overwritten by the call
        // below.
        UpdateCustomerBucket(AccountId, BucketId.ProgressiveLevelPoints_Discretional, InitialValue, Value, Operation, UpdateCustomerBucket_Amount, UpdateCustomerBucketByGamingDay, out _old_value, out _new_value, out _log_message, SqlTrx);
      }

      // The requested bucket's result decides the return value.
      return UpdateCustomerBucket(AccountId, BucketId, InitialValue, Value, Operation, UpdateCustomerBucket_Amount, UpdateCustomerBucketByGamingDay, out _old_value, out _new_value, out _log_message, SqlTrx);
    }

    /// <summary>
    /// Updates a customer bucket and returns its old and new values
    /// </summary>
    /// <returns></returns>
    public static Boolean UpdateCustomerBucket(Int64 AccountId, Bralavia.Constants.Legacy.Buckets.BucketId BucketId, Decimal? InitialValue, Decimal Value, Bralavia.Constants.Legacy.Buckets.BucketOperation Operation, Boolean UpdateCustomerBucket_Amount, Boolean UpdateCustomerBucketByGamingDay, out Decimal OldValue, out Decimal NewValue, SqlTransaction SqlTrx)
    {
      // Forwards with a discarded log message and skips the discretional step of the overload
      // above.
      String _log_message;
      _log_message = "";

      return UpdateCustomerBucket(AccountId, BucketId, InitialValue, Value, Operation, UpdateCustomerBucket_Amount, UpdateCustomerBucketByGamingDay, out OldValue, out NewValue, out _log_message, SqlTrx);
    }

    /// <summary>
    /// Updates a customer bucket and returns its old and new values
    /// </summary>
    /// <returns></returns>
    public static Boolean UpdateCustomerBucket(Int64 AccountId, Bralavia.Constants.Legacy.Buckets.BucketId BucketId, Decimal? InitialValue, Decimal Value, Bralavia.Constants.Legacy.Buckets.BucketOperation Operation, Boolean UpdateCustomerBucket_Amount, Boolean UpdateCustomerBucketByGamingDay, out Decimal OldValue, out Decimal NewValue, out String LogMessage, SqlTransaction SqlTrx)
    {
      // Runs the built script on the caller's transaction and checks the affected-row count
      // against the flags. When InitialValue is given, the old value must also match it, unless
      // the Buckets general param is enabled.
      Int32 _gaming_day;
      Int64 _rows_affected;
      Int64 _num_rows_to_control;
      Boolean _update_level_points;
      Boolean _result;
      StringBuilder _sb;

      // Always today's opening day; unlike BatchUpdateBuckets there is no previous-day option.
      _gaming_day = Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd"));
      _rows_affected = 0;
      _num_rows_to_control = 0;

      OldValue = 0;
      NewValue = 0;
      LogMessage = "";

      try
      {
        // Updating the generated or discretional bucket also recomputes the ProgressiveLevelPoints
        // total in the same script.
        _update_level_points = BucketId == BucketId.ProgressiveLevelPoints_Discretional || BucketId == BucketId.ProgressiveLevelPoints_Generated;

        WELVOLIA.CommonA.Misc.WriteLog(String.Format("[LoyaltyPeriod] PeriodicJobThread > Buckets.UpdateCustomerBucket > updateLevelPoints={0}", _update_level_points ? "True" : "False"), Log.Type.Message);

        // 1. Update Customer Buckets
        _sb = GetUpdateCustomerBucketSQL(Operation
                        , UpdateCustomerBucket_Amount
                        , UpdateCustomerBucketByGamingDay
                        , false
                        , _update_level_points);

        // Example: with both flags the script must report 2 affected rows; with only the amount
        // flag, 1.
        if (UpdateCustomerBucket_Amount)
        {
          _num_rows_to_control++;
        }

        if (UpdateCustomerBucketByGamingDay)
        {
          _num_rows_to_control++;
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // @pGamingDay is referenced only by the gaming-day part, so it is added only when that
          // part is built.
          if (UpdateCustomerBucketByGamingDay)
          {
            _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = _gaming_day;
          }

          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // All level-points ids are always supplied, even when the level-points parts are not
          // included in the script.
          _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.Int).Value = BucketId;
          _sql_cmd.Parameters.Add("@pOperationAmount", SqlDbType.Money).Value = Value;
          _sql_cmd.Parameters.Add("@pLevelPoints", SqlDbType.Int).Value = BucketId.ProgressiveLevelPoints;
          _sql_cmd.Parameters.Add("@pLevelPoints_Generated", SqlDbType.Int).Value = BucketId.ProgressiveLevelPoints_Generated;
          _sql_cmd.Parameters.Add("@pLevelPoints_Discretional", SqlDbType.Int).Value = BucketId.ProgressiveLevelPoints_Discretional;
          SqlParameter _outRows = _sql_cmd.Parameters.Add("@pRowsAffected", SqlDbType.BigInt);
          _outRows.Direction = ParameterDirection.Output;
          SqlParameter _OldValue = _sql_cmd.Parameters.Add("@pCustomerBucketOldValue", SqlDbType.Money);
          _OldValue.Direction = ParameterDirection.Output;
          SqlParameter _newValue = _sql_cmd.Parameters.Add("@pCustomerBucketNewValue", SqlDbType.Money);
          _newValue.Direction = ParameterDirection.Output;
          // The outputs start as DBNull and are read only when the script set them, otherwise they
          // stay 0.
          _sql_cmd.ExecuteNonQuery();
          if (_outRows.Value != DBNull.Value)
          {
            _rows_affected = (Int64)_outRows.Value;
          }
          if (_OldValue.Value != DBNull.Value)
          {
            OldValue = (Decimal)_OldValue.Value;
          }
          if (_newValue.Value != DBNull.Value)
          {
            NewValue = (Decimal)_newValue.Value;
          }

          WELVOLIA.CommonA.Misc.WriteLog(String.Format("[LoyaltyPeriod] PeriodicJobThread > Buckets.UpdateCustomerBucket > Bucket({0})     OldValue={1} -- NewValue={2}", BucketId, OldValue, NewValue), Log.Type.Message);

          // Example: InitialValue 100 with an old value of 100 passes; an old value of 90 logs a
          // warning and returns false while the param is off.
          if (InitialValue.HasValue)
          {
            _result = (OldValue == InitialValue.GetValueOrDefault());

            if (!_result)
            {
              LogMessage = String.Format("Trx_UpdateAccountBalance.UpdateCustomerBucket: AccountId={0}, OldValue={1}, InitialValue={2}", AccountId, OldValue, InitialValue);

              Log.Warning(LogMessage);
            }

            // "BRALAVIA-50229" general param allows to go on closing periods
            if (!GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false))
            {
              // With the param on, the initial-value result is discarded and the row-count check
              // below decides instead.
              return _result;
            }
          }

          // The row count reported by the script must equal the number of enabled parts.
          _result = (_rows_affected == _num_rows_to_control);

          if (!_result)
          {
            LogMessage = String.Format("Trx_UpdateAccountBalance.UpdateCustomerBucket: AccountId={0}, _rows_affected={1}, _num_rows_to_control={2}", AccountId, _rows_affected, _num_rows_to_control);

            Log.Warning(LogMessage);

            // "BRALAVIA-50229" general param allows to go on closing periods
            if (!GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false))
            {
              return _result;
            }

            // Only reached with the param on, so a row-count mismatch is logged but still reported
            // as success.
            _result = GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false);
          }

          return _result;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Exceptions, including SQL errors in the built script, return false and leave OldValue and
      // NewValue at 0.
      return false;
    }

    #region
    /// <summary>
    /// Create Bucket movements to final customer buckets
    /// </summary>
    /// <param name="OperationCode"></param>
    /// <param name="AccountMovementType"></param>
    /// <param name="CashierMovementType"></param>
    /// <param name="WonBucketList"></param>
    /// <returns></returns>
    public static Boolean CreateMovements(OperationCode OperationCode, MovementType AccountMovementType, Bralavia.Enums.CASHIER_MOVEMENT CashierMovementType, WonBucketDict WonBucketList, CashierSessionInfo CashierSession, SqlTransaction SqlTrx)
    {
      // Converts the dictionary with FromBucketDictToTable, so the rows carry INITIAL_BALANCE 0.
      return CreateMovements(OperationCode, AccountMovementType, CashierMovementType, FromBucketDictToTable(WonBucketList), CashierSession, SqlTrx);
    }
    /// <summary>
    /// Uses the system cashier session and the dictionary's own account, terminal and session
    /// values.
    /// </summary>
    public static Boolean CreateMovements(OperationCode OperationCode, MovementType AccountMovementType, Bralavia.Enums.CASHIER_MOVEMENT CashierMovementType, WonBucketDict WonBucketList, SqlTransaction SqlTrx)
    {
      CashierSessionInfo _cashier_session;
      _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
      return CreateMovements(OperationCode, AccountMovementType, CashierMovementType, FromBucketDictToTable(WonBucketList), _cashier_session, SqlTrx);
    }

    /// <summary>
    /// Used by the worker with m_Buckets, whose INITIAL_BALANCE values were filled in by
    /// BatchUpdateBuckets.
    /// </summary>
    public static Boolean CreateMovements(OperationCode OperationCode, MovementType AccountMovementType, Bralavia.Enums.CASHIER_MOVEMENT CashierMovementType, DataTable Dt, SqlTransaction SqlTrx)
    {
      CashierSessionInfo _cashier_session;
      _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

      return CreateMovements(OperationCode, AccountMovementType, CashierMovementType, Dt, _cashier_session, SqlTrx);
    }
    /// <summary>
    /// Create Bucket movements to final customer buckets
    /// </summary>
    /// <param name="OperationCode"></param>
    /// <param name="AccountMovementType"></param>
    /// <param name="CashierMovementType"></param>
    /// <param name="Dt"></param>
    /// <param name="CashierSession"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean CreateMovements(OperationCode OperationCode, MovementType AccountMovementType, Bralavia.Enums.CASHIER_MOVEMENT CashierMovementType, DataTable Dt, CashierSessionInfo CashierSession, SqlTransaction SqlTrx)
    {
      // Queues one operation, one account movement and one cashier movement per row, except for
      // the generated and discretional level-points rows, then saves the account movements and
      // then the cashier movements in the caller's transaction.
      Int32 _bucket_id;
      Int64 _operation_id;
      CashierSessionInfo _cashier_session_info;
      AccountMovementsTable _account_movements_table;
      CashierMovementsTable _cashier_movements_table;

      _bucket_id = 0;

      try
      {
        // An empty or null table is a success with nothing written.
        if (Dt == null || Dt.Rows.Count == 0)
        {
          return true;
        }

        // A cashier session id of zero or below falls back to the system cashier session.
        if (CashierSession.CashierSessionId > 0)
        {
          _cashier_session_info = CashierSession;
        }
        else
        {
          _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        }

        _account_movements_table = new AccountMovementsTable(_cashier_session_info);
        _cashier_movements_table = new CashierMovementsTable(_cashier_session_info);

        foreach (DataRow _dr in Dt.Rows)
        {
          // BUCKET_ID is stored as Int64 and narrowed before comparing with the enum values.
          _bucket_id = (Int32)((Int64)_dr["BUCKET_ID"]);

          // Rows for these two buckets still change balances in BatchUpdateBuckets but get no
          // operation or movements.
          if (_bucket_id != (Int32)BucketId.ProgressiveLevelPoints_Discretional && _bucket_id != (Int32)BucketId.ProgressiveLevelPoints_Generated)
          {
            // Each row gets its own operation with the won value as its amount, and the new id
            // links both movements.
            if (!Operations.DB_InsertOperation(OperationCode, 0, _cashier_session_info.CashierSessionId, 0, 0,
                                              (Currency)(Decimal)_dr["WONVALUE"], (Currency)Decimal.Zero, 0, 0, String.Empty, out _operation_id, SqlTrx))
            {
              return false;
            }

            // The movement type is the base type offset by the bucket id, and the final balance is
            // INITIAL_BALANCE plus WONVALUE. Example: 200 plus 15 gives 215.
            if (!_account_movements_table.Add(_operation_id, (Int64)_dr["ACCOUNT_ID"], AccountMovementType + (Int32)((Int64)_dr["BUCKET_ID"])
                , (Decimal)_dr["INITIAL_BALANCE"], 0, (Decimal)_dr["WONVALUE"], (Decimal)_dr["INITIAL_BALANCE"] + (Decimal)_dr["WONVALUE"], ""
                , (Int32)(Int64)_dr["PPS_TERMINAL_ID"], _dr.IsNull("TERMINAL_NAME") ? "" : (String)_dr["TERMINAL_NAME"], ""
                , _dr.IsNull("PPS_SESSION_ID") ? 0 : (Int64)_dr["PPS_SESSION_ID"], (BucketsUpdateReason?)null))
            {
              return false;
            }

            // The cashier movement type is offset by the bucket id the same way.
            if (!_cashier_movements_table.Add(_operation_id
                    , CashierMovementType + (Int32)((Int64)_dr["BUCKET_ID"])
                    , (Decimal)_dr["WONVALUE"]
                    , (Int64)_dr["ACCOUNT_ID"]
                    , String.Empty))
            {
              return false;
            }
          }
        }

        // Movements are only queued in the tables until these saves; any earlier false return
        // saves nothing.
        if (!_account_movements_table.Save(SqlTrx))
        {
          return false;
        }

        if (!_cashier_movements_table.Save(SqlTrx))
        {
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
    #endregion

    /// <summary>
    /// Delete processed pending play sessions
    /// </summary>
    /// <param name="Dt"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Boolean DeletePendingSessionProcessed(DataTable Dt, SqlTransaction SqlTrx)
    {
      // Deletes the claimed rows from the pending queue using the data adapter's delete path, so
      // it must run after buckets and movements in the same transaction.
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" DELETE FROM PENDING_PLAY_SESSIONS_TO_PLAYER_TRACKING ");
      _sb.AppendLine(" WHERE PPS_SESSION_ID = @pPpsSessionID                ");

      try
      {
        if (Dt != null && Dt.Rows.Count > 0)
        {
          foreach (DataRow _dr in Dt.Rows)
          {
            // Rows filled by the adapter arrive unchanged; marking them deleted is what makes
            // Update send the DELETE command for each one.
            _dr.Delete();
          }

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            // The session id is bound from each deleted row through SourceColumn.
            _sql_cmd.Parameters.Add("@pPpsSessionID", SqlDbType.BigInt).SourceColumn = "PPS_SESSION_ID";

            using (SqlDataAdapter _sql_da = new SqlDataAdapter())
            {
              // Assign Delete command
              _sql_da.DeleteCommand = _sql_cmd;
              _sql_da.DeleteCommand.UpdatedRowSource = UpdateRowSource.None;
              _sql_da.DeleteCommand.Connection = SqlTrx.Connection;
              _sql_da.DeleteCommand.Transaction = SqlTrx;
              _sql_da.UpdateBatchSize = 500;

              _sql_da.Update(Dt);
            }
          }
        }

        // Also returned for a null or empty table.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("Exception into class WCP_BucketsUpdate.DeleteRow. Message: ", _ex.Message, WGDB.Now));

        return false;
      }
    }

    /// <summary>
    /// Returns 0 when the account does not exist or has a null holder level; the ISNULL in the
    /// query covers the null case.
    /// </summary>
    public static Int32 GetAccountLevel(Int64 AccountId, SqlTransaction SqlTrx)
    {
      Int32 _levelId;
      _levelId = 0;
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.Append("SELECT ISNULL(AC_HOLDER_LEVEL,0)");
      _sb.Append("FROM ACCOUNTS                   ");
      _sb.Append("WHERE AC_ACCOUNT_ID = @pAccount ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pAccount", SqlDbType.BigInt).Value = AccountId;
        Object _obj = _sql_cmd.ExecuteScalar();

        // A missing account returns no row, so ExecuteScalar gives null and the level stays 0.
        if (_obj != null && _obj != DBNull.Value)
        {
          _levelId = (Int32)_obj;
        }
      }

      return _levelId;
    }

    /// <summary>
    /// Wakes the worker's one-second wait early; the event stays set until the worker resets it
    /// after its next wait.
    /// </summary>
    public static void SetDataAvailable()
    {
      m_ev_data_available.Set();
    }
    #endregion

    #region Private Attributes

    /// <summary>
    /// Manual reset: it stays signalled until the worker calls Reset, so signals raised while a
    /// batch is running are not lost.
    /// </summary>
    static ManualResetEvent m_ev_data_available = new ManualResetEvent(false);

    #endregion
  }
}
