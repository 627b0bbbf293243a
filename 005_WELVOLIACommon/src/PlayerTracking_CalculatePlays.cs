//------------------------------------------------------------------------------
// 
// MODULE NAME:   PlayerTracking_CalculatePlays.cs
// 
// DESCRIPTION:   Thread to update gambling tables stats (plays count and 
//                plays) according to the speed selected.
//                
// -----------------------------------------------------------------------

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Every couple of seconds, while tracking is enabled and this host is principal, loads all
  /// unfinished open or away play sessions at enabled tables and processes them one table at a
  /// time. A table is skipped until one hand, whose length comes from its selected speed, has
  /// elapsed since its stored tick. If no cashier session is open for the table, every one of its
  /// sessions is ended. Otherwise the table's plays count and tick advance, and the loaded session
  /// rows drive three steps: plays and amount updates, bet-counter increments, and auto-pause or
  /// auto-exclude. Commit is reached only when every step succeeds. On the first pass after startup
  /// or after regaining principal, the number of hands missed since the stored tick date is counted
  /// in one go.
  /// </summary>
  public static class PlayerTracking_CalculatePlays
  {
    /// <summary>
    /// Initialize resources for the class
    /// </summary>
    public static void Init()
    {
      //
      // Create Player Tracking Calculate Plays Thread
      //
      Thread _thread_player_tracking_calculate_plays;
      // Starts the worker thread; Init holds no state of its own.
      _thread_player_tracking_calculate_plays = new Thread(
                                    new ThreadStart(PlayerTracking_CalculatePlaysThread));
      _thread_player_tracking_calculate_plays.Name = "PlayerTracking_CalculatePlaysThread";
      _thread_player_tracking_calculate_plays.Start();
    } // Init

    #region PRIVATE

    /// <summary>
    /// Thread method to calculate players time
    /// </summary>
    private static void PlayerTracking_CalculatePlaysThread()
    {
      DataTable _play_sessions;
      StringBuilder _sb;
      long _last_tick_time_ms;
      int _pause_time;
      Int64 _play_time;
      int _number_of_players = 0;
      Int32 _gambling_table_id;
      Boolean _session_is_open;
      // Stays false until a pass completes the whole table loop while principal. Losing principal
      // resets it, so the next run skips the interval wait and recomputes missed hands from the
      // stored date.
      Boolean _first_execution;
      CashierSessionInfo _cashier_session;
      Seat _seat_item;
      long _account_id;

      _first_execution = false;
      _sb = new StringBuilder();
      // Zero so the first pass runs immediately.
      _pause_time = 0;

      while (true)
      {
        try
        {
          //
          // Frecuency of processing
          //
          Thread.Sleep(_pause_time);

          //
          // Check if the GamingTable module is enabled.
          //
          if (!GamingTableBusinessLogic.IsEnabledGTPlayerTracking())
          {
            _pause_time = 60000;

            continue;
          }

          //
          // Check only principal
          //
          if (!Services.IsPrincipal("WCP"))
          {
            _pause_time = 15000;
            _first_execution = false;
            continue;
          }

          // Calculate the next calculation time
          _pause_time = 2000;

          //
          // Get all active gaming tables Play Sessions
          //
          _play_sessions = new DataTable();

          // The builder is shared across passes and reused later for the per-table UPDATE, so it
          // is cleared before each query.
          _sb.Length = 0;

          _sb.AppendLine("SELECT   GTPS_PLAY_SESSION_ID");
          _sb.AppendLine("       , GT_GAMING_TABLE_ID");
          _sb.AppendLine("       , GT_LAST_TICK_PLAYS_COUNT");
          _sb.AppendLine("       , GT_PLAYS_COUNT");
          _sb.AppendLine("       , GT_TABLE_SPEED_SLOW ");
          _sb.AppendLine("       , GT_TABLE_SPEED_NORMAL");
          _sb.AppendLine("       , GT_TABLE_SPEED_FAST ");
          _sb.AppendLine("       , GT_TABLE_SPEED_SELECTED");
          _sb.AppendLine("       , GTB_MIN_BET AS GT_BET_MIN");
          _sb.AppendLine("       , GTB_MAX_BET AS GT_BET_MAX");
          _sb.AppendLine("       , GT_PLAYER_TRACKING_PAUSE");
          _sb.AppendLine("       , GTPS_CURRENT_BET");
          _sb.AppendLine("       , GTPS_IN_SESSION_PLAYS_TABLE");
          _sb.AppendLine("       , GTPS_IN_SESSION_LAST_PLAYED_AMOUNT");
          _sb.AppendLine("       , GTPS_IN_SESSION_LAST_PLAY");
          _sb.AppendLine("       , GTPS_GAMING_TABLE_SESSION_ID");
          _sb.AppendLine("       , GTPS_SEAT_ID");
          _sb.AppendLine("       , GTPS_STATUS");
          _sb.AppendLine("       , GTPS_BET_MIN");
          _sb.AppendLine("       , GTPS_BET_MAX");
          _sb.AppendLine("       , GT_LAST_TICK_DATE");

          _sb.AppendLine("       , GTPS_ISO_CODE");
          _sb.AppendLine("       , GT_TABLE_IDLE_PLAYS");
          _sb.AppendLine("       , GT_PLAYSTOAUTOPAUSE");
          _sb.AppendLine("       , GT_PLAYSTOAUTOEXCLUDED");
          _sb.AppendLine("       , GTPS_PLAYS");
          _sb.AppendLine("       , GTPS_AUTO_ACTION");
          _sb.AppendLine("       , GTPS_COUNTER_UPDATE_BET");
          
          _sb.AppendLine("  FROM   GT_PLAY_SESSIONS");
          _sb.AppendLine(" INNER   JOIN GAMING_TABLES     ON GTPS_GAMING_TABLE_ID = GT_GAMING_TABLE_ID");
          // A session whose currency has no bet row for its table is dropped by this join and is
          // not processed.
          _sb.AppendLine(" INNER   JOIN GAMING_TABLE_BET  ON GTB_GAMING_TABLE_ID  = GTPS_GAMING_TABLE_ID AND GTB_ISO_CODE = GTPS_ISO_CODE");
          _sb.AppendLine(" WHERE   GTPS_STATUS        IN (@pStatusOpened, @pStatusAway)");
          _sb.AppendLine("   AND   GT_ENABLED         = @pTableEnable");
          // Finished sessions are excluded, so only live sessions are counted or ended.
          _sb.AppendLine("   AND   GTPS_FINISHED IS NULL");

          // As PlaySessions can be INSERTED on ASC Order, it cant be used to WALK
          _sb.AppendLine(" ORDER   BY GT_GAMING_TABLE_ID, GTPS_PLAY_SESSION_ID");

          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = GTPlaySessionStatus.Opened;
              _cmd.Parameters.Add("@pStatusAway", SqlDbType.Int).Value = GTPlaySessionStatus.Away;
              _cmd.Parameters.Add("@pTableEnable", SqlDbType.Bit).Value = 1;
              using (SqlDataAdapter _data_adapter = new SqlDataAdapter(_cmd))
              {
                _data_adapter.Fill(_play_sessions);
              }
            }
          }

          // Extract needed information from Play_Sessions for every time cluster
          foreach (DataRow Table in _play_sessions
            .DefaultView
            .ToTable(true, new String[] {"GT_GAMING_TABLE_ID"
                                          , "GT_PLAYS_COUNT"
                                          , "GT_LAST_TICK_PLAYS_COUNT"
                                          , "GT_TABLE_SPEED_SLOW"
                                          , "GT_TABLE_SPEED_NORMAL"
                                          , "GT_TABLE_SPEED_FAST"
                                          , "GT_TABLE_SPEED_SELECTED"
                                          , "GT_LAST_TICK_DATE"}).Rows)
          {
            // The rows come from a distinct projection over table-level columns only, so each
            // table appears once per pass even when it has several sessions.
            _gambling_table_id = (int)Table["GT_GAMING_TABLE_ID"];

            // Default values
            _last_tick_time_ms = 0;
            _number_of_players = 0;
            // Gives the hand length in seconds for this table; the player count passed is always
            // 0.
            CalculatePlayTime(Table, _number_of_players, out _play_time);

            // If it's not the first execution and last tick isn't initialized
            // wait Cluster time to complete
            if (_first_execution
                && !Table.IsNull("GT_LAST_TICK_PLAYS_COUNT"))
            {
              // The stored tick is turned into elapsed time and compared with the hand length in
              // milliseconds. Example: a 30 s hand with 29500 ms elapsed sets the pause to
              // min(2000, 500) = 500 ms, so the next pass lands on the hand boundary, and the
              // table is skipped for now.
              _last_tick_time_ms = Misc.GetElapsedTicks((int)Table["GT_LAST_TICK_PLAYS_COUNT"]);

              if (_last_tick_time_ms < _play_time * 1000)
              {
                _pause_time = Math.Min(_pause_time, (int)(_play_time * 1000 - _last_tick_time_ms));
                continue;
              }
            }

            // Initialize DB_TRX
            using (DB_TRX _db_trx = new DB_TRX())
            {
              // Determine if session is open
              if (!IsGTSessionOpen(_gambling_table_id, _db_trx.SqlTransaction, out _session_is_open))
              {
                // A failed query leaves the table untouched for this pass.
                continue;
              }
              if (!_session_is_open)
              {
                // With no open cashier session, all of this table's sessions are ended under the
                // system cashier session.
                _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

                foreach (DataRow Row in _play_sessions.Rows)
                {
                  if ((int)Row["GT_GAMING_TABLE_ID"] != _gambling_table_id)
                  {
                    continue;
                  }

                  // The seat id, held in _account_id, identifies the seat to read; a null table
                  // session id is passed as 0.
                  _account_id = (long)Row["GTPS_SEAT_ID"];

                  if (!GamingTableBusinessLogic.ReadSeat(_gambling_table_id, _account_id, Row.IsNull("GTPS_GAMING_TABLE_SESSION_ID") ? 0 : (long)Row["GTPS_GAMING_TABLE_SESSION_ID"], _db_trx.SqlTransaction, out _seat_item))
                  {
                    Log.Error("PlayerTracking_CalculatePlaysThread. ReadSeat");
                  }

                  if (GamingTableBusinessLogic.EndGTPlaySession(_seat_item, _cashier_session.UserId, (long)_cashier_session.TerminalId, _cashier_session.TerminalName, _db_trx.SqlTransaction) == GamingTableBusinessLogic.GT_RESPONSE_CODE.ERROR_GENERIC)
                  {
                    Log.Error("PlayerTracking_CalculatePlaysThread. EndGTPlaySession");
                  }
                }

                // Read or end failures are only logged, so the commit still happens for the
                // sessions that did end.
                _db_trx.Commit();

                continue;
              }

              _sb.Length = 0;
              _sb.AppendLine("UPDATE   GAMING_TABLES");
              _sb.AppendLine("   SET   GT_LAST_TICK_PLAYS_COUNT  = @pTick");
              // A table with no tick yet keeps its plays count and only gets its first tick
              // stored; afterwards @pPlays is added. Paused or disabled tables match no row.
              _sb.AppendLine("       , GT_PLAYS_COUNT            = CASE WHEN GT_LAST_TICK_PLAYS_COUNT  IS NULL THEN GT_PLAYS_COUNT else ISNULL(GT_PLAYS_COUNT,0) + @pPlays END ");
              _sb.AppendLine("       , GT_LAST_TICK_DATE         = @pLastTickDate ");
              _sb.AppendLine(" WHERE   GT_GAMING_TABLE_ID        = @pGamingTableId");
              _sb.AppendLine("   AND   GT_ENABLED                = @pTableEnable");
              _sb.AppendLine("   AND   GT_PLAYER_TRACKING_PAUSE  = @pTableIsNotPause");

              // Normal passes count exactly one hand and stamp the tick and date with now.
              Int64 _plays_diff = 1;
              DateTime _last_tick_date = WGDB.Now;
              _last_tick_time_ms = Misc.GetTickCount();

              // Get the last tick value
              if (!_first_execution)
              {
                if (!Table.IsNull("GT_LAST_TICK_DATE"))
                {
                  _last_tick_date = (DateTime)Table["GT_LAST_TICK_DATE"];
                }

                TimeSpan _time_diff = WGDB.Now - _last_tick_date;

                // On a first pass, the missed hands are counted from the stored date. Example: a
                // 30 s hand and 95 s since the last date give 3 hands with a 5000 ms remainder.
                // The tick is set 5000 ms back, so the next hand is due in 25 s. A null date gives
                // 0 hands.
                if (!Table.IsNull("GT_LAST_TICK_PLAYS_COUNT"))
                {
                  _plays_diff = (int)Math.Truncate(_time_diff.TotalMilliseconds / (_play_time * 1000));
                  _time_diff = new TimeSpan(0, 0, 0, 0, (int)(_time_diff.TotalMilliseconds - (_plays_diff * (_play_time * 1000))));

                  _last_tick_time_ms -= (int)_time_diff.TotalMilliseconds;
                }
              }

              using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
              {
                _cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = _gambling_table_id;
                _cmd.Parameters.Add("@pTick", SqlDbType.Int).Value = _last_tick_time_ms;
                _cmd.Parameters.Add("@pLastTickDate", SqlDbType.DateTime).Value = _last_tick_date;
                _cmd.Parameters.Add("@pTableIsNotPause", SqlDbType.Bit).Value = 0;
                _cmd.Parameters.Add("@pTableEnable", SqlDbType.Bit).Value = 1;
                _cmd.Parameters.Add("@pPlays", SqlDbType.Int).Value = _plays_diff;

                // No row updated (paused, disabled or removed table) means the statistics are
                // skipped and nothing is committed.
                if (_cmd.ExecuteNonQuery() == 0)
                {
                  // Nothing to update
                  continue;
                }
              }

              //
              // UPDATE STATISTICS
              //
              // UPDATE Play Sessions
              if (!GTPlaySession_UpdatePlaysCount(_play_sessions.Select("GT_GAMING_TABLE_ID = " + _gambling_table_id.ToString()
                                                                        + " AND GTPS_STATUS = " + ((Int32)GTPlaySessionStatus.Opened).ToString()
                                                                        + " AND GT_PLAYER_TRACKING_PAUSE = 0 AND GT_LAST_TICK_PLAYS_COUNT IS NOT NULL")
                                                                        , _db_trx.SqlTransaction))
              {
                //  Error on Update Play Session
                continue;
              }

              // UPDATE Counters
              if (!GTManageCounters(_play_sessions.Select("GT_GAMING_TABLE_ID = " + _gambling_table_id.ToString() 
                                                          + " AND GTPS_STATUS IN (" + ((Int32)GTPlaySessionStatus.Opened).ToString() + "," + ((Int32)GTPlaySessionStatus.Away).ToString() + ")"
                                                          + " AND GT_PLAYER_TRACKING_PAUSE = 0 AND GTPS_AUTO_ACTION = 1 AND GT_LAST_TICK_PLAYS_COUNT IS NOT NULL")
                                                          , _db_trx.SqlTransaction))
              {
                // Only open or away rows flagged for auto action have their bet counter bumped. A
                // false return from this or the other steps skips Commit for the table.
                continue;
              }

              // Auto-Pause And Auto-Exclude
              if (!GTManageAutoPauseAndAutoExclude(_play_sessions.Select("GT_GAMING_TABLE_ID = " + _gambling_table_id.ToString()
                                                                        + " AND GTPS_STATUS IN (" + ((Int32)GTPlaySessionStatus.Opened).ToString() + "," + ((Int32)GTPlaySessionStatus.Away).ToString() + ")"
                                                                        + " AND GT_PLAYER_TRACKING_PAUSE = 0 AND GT_LAST_TICK_PLAYS_COUNT IS NOT NULL")
                                                                        , _gambling_table_id
                                                                        , _db_trx.SqlTransaction))
              {
                // All three steps filter the rows loaded at the start of the pass, so values such
                // as GT_PLAYS_COUNT are from before this pass's table update. A table on its first
                // tick (null tick) is excluded from all three.
                continue;
              }

              // The table update and all session changes are committed together, and only after
              // every step has succeeded.
              _db_trx.Commit();
            } //Using _db_trx

          }// Each table

          // Not reached when an exception ends the pass, so catch-up is retried on the next pass.
          _first_execution = true;
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          // Replaces the 2000 ms or shorter pause that was set for this pass.
          _pause_time = 10000;
        }
      } // while
    } // PlayerTracking_CalculatePlaysThread

    #region Private Methods

    /// <summary>
    /// Retrieve time of play
    /// </summary>
    /// <param name="Table"></param>
    /// <param name="NumberOfPlayers"></param>
    /// <param name="PlayTime"></param>
    private static void CalculatePlayTime(DataRow Table, Int32 NumberOfPlayers, out Int64 PlayTime)
    {
      // A null selection is treated as Unknown, which uses the default hand time.
      switch ((GTPlayerTrackingSpeed)(Table.IsNull("GT_TABLE_SPEED_SELECTED") ? GTPlayerTrackingSpeed.Unknown : Table["GT_TABLE_SPEED_SELECTED"]))
      {
        case GTPlayerTrackingSpeed.Slow:
          PlayTime = Table.IsNull("GT_TABLE_SPEED_SLOW") ? 0 : (int)Table["GT_TABLE_SPEED_SLOW"];
          break;
        case GTPlayerTrackingSpeed.Medium:
          PlayTime = Table.IsNull("GT_TABLE_SPEED_NORMAL") ? 0 : (int)Table["GT_TABLE_SPEED_NORMAL"];
          break;
        case GTPlayerTrackingSpeed.Fast:
          PlayTime = Table.IsNull("GT_TABLE_SPEED_FAST") ? 0 : (int)Table["GT_TABLE_SPEED_FAST"];
          break;
        case GTPlayerTrackingSpeed.Unknown:
        default:
          PlayTime = GamingTableBusinessLogic.GetDefaultTimeOfAHand();
          break;
      }

      // A null or zero duration for the chosen speed also falls back to the default. Example: Fast
      // is selected but GT_TABLE_SPEED_FAST is null, so the default is used.
      PlayTime = PlayTime == 0 ? GamingTableBusinessLogic.GetDefaultTimeOfAHand() : PlayTime;
    } // CalculatePlayTime

    /// <summary>
    /// Update the Plays count of a session
    /// </summary>
    /// <param name="PlaySessions">Play Sessions</param>
    /// <param name="Trx"></param>
    private static Boolean GTPlaySession_UpdatePlaysCount(DataRow[] PlaySessions, SqlTransaction Trx)
    {
      // Each row becomes one UPDATE on its session. An exception logs and returns false; rows
      // already updated stay in the caller's transaction, which the caller then does not commit.
      try
      {
        StringBuilder _sb = new StringBuilder();
        Int64 _values_last_tick;
        Int64 _values_diff;
        Int64 _values_last_play;
        Int64 _element;
        Decimal _values_played_amount;
        Decimal _values_played_min;
        Decimal _values_played_max;
        String _values_iso_code;
        String _national_currency;
        Int32 _counter_update_bet;
        
        
        _national_currency = CurrencyExchange.GetNationalCurrency();
        
       

        // Update every Play Session
        foreach (DataRow Row in PlaySessions)
        {
          _values_played_amount = 0;
          _element = (long)Row["GTPS_PLAY_SESSION_ID"];
          // This is the table count before this pass's increment.
          _values_last_tick = Row.IsNull("GT_PLAYS_COUNT") ? 0 : (long)Row["GT_PLAYS_COUNT"];
          // Plays in the session are the table count minus the count when the session joined, plus
          // one. Example: table 120, joined at 115, gives 6. A null join count gives 1, and the
          // UPDATE stores the current table count as the join point.
          _values_diff = Row.IsNull("GTPS_IN_SESSION_PLAYS_TABLE") ? 1 : _values_last_tick - (long)Row["GTPS_IN_SESSION_PLAYS_TABLE"] + 1;
          _values_last_play = Row.IsNull("GTPS_IN_SESSION_LAST_PLAY") ? 0 : (long)Row["GTPS_IN_SESSION_LAST_PLAY"];
          // Same value GTManageCounters writes, so an open session handled by both is bumped only
          // once per pass.
          _counter_update_bet = Row.IsNull("GTPS_COUNTER_UPDATE_BET") ? 1 : (int)Row["GTPS_COUNTER_UPDATE_BET"]+1;
          
          if (!Row.IsNull("GTPS_IN_SESSION_LAST_PLAYED_AMOUNT"))
          {
            _values_played_amount = (decimal)Row["GTPS_IN_SESSION_LAST_PLAYED_AMOUNT"];
          }
          // Only hands since the last recorded play add to the amount. Example: previous 50, bet
          // 10, 6 plays, last play 4 gives 50 + 10 × 2 = 70. GTPS_CURRENT_BET must be non-null; a
          // null value throws, and the method returns false.
          _values_played_amount = _values_played_amount + ((decimal)Row["GTPS_CURRENT_BET"] * (decimal)(_values_diff - _values_last_play));

          _values_played_min = Row.IsNull("GTPS_BET_MIN") ? Decimal.Zero : (decimal)Row["GTPS_BET_MIN"];
          _values_played_max = Row.IsNull("GTPS_BET_MAX") ? Decimal.Zero : (decimal)Row["GTPS_BET_MAX"];
          // A session without a currency is stored in the national currency.
          _values_iso_code = Row.IsNull("GTPS_ISO_CODE") ? _national_currency : (String)Row["GTPS_ISO_CODE"];
          Decimal _tableMin =  Row.IsNull("GT_BET_MIN") ? (decimal)Row["GTPS_CURRENT_BET"] : (decimal)Row["GT_BET_MIN"];
          // Missing table limits fall back to the current bet, so the clamp below has a bound to
          // use.
          Decimal _tableMax =  Row.IsNull("GT_BET_MAX") ? (decimal)Row["GTPS_CURRENT_BET"] : (decimal)Row["GT_BET_MAX"];
          ValidateGTPlaySessionMinMaxBet(_tableMin,_tableMax, (decimal)Row["GTPS_CURRENT_BET"], ref _values_played_min, ref _values_played_max);

          _sb.Length = 0;

          _sb.AppendLine(" UPDATE   GT_PLAY_SESSIONS ");
          _sb.AppendLine("    set   GTPS_PLAYS           = @pPlaySessionPlaysCount"); 
          _sb.AppendLine("        , GTPS_IN_SESSION_PLAYS_TABLE = CASE WHEN  (GTPS_IN_SESSION_PLAYS_TABLE  IS NULL ) ");
          _sb.AppendLine("                                            THEN  @pTablePlaysCount ELSE  GTPS_IN_SESSION_PLAYS_TABLE END"); 
          _sb.AppendLine("        , GTPS_PLAYED_AMOUNT  =  @pPlayedAmount");
          // Zero plays store an average of 0 instead of dividing.
          _sb.AppendLine("        , GTPS_PLAYED_AVERAGE =  CASE WHEN @pPlaySessionPlaysCount = 0 THEN   0 else ISNULL(@pPlayedAmount / @pPlaySessionPlaysCount,0) END "); 
          _sb.AppendLine("        , GTPS_BET_MAX     = @pPlayedMax");
          _sb.AppendLine("        , GTPS_BET_MIN     = @pPlayedMin");
          _sb.AppendLine("        , GTPS_ISO_CODE    = @pIsoCode");
          _sb.AppendLine("        , GTPS_COUNTER_UPDATE_BET    = @pCounterUpdateBet");
          _sb.AppendLine("  WHERE   GTPS_PLAY_SESSION_ID = @pPlaySessionId"); 
          // A session whose status left Opened since the rows were loaded is not touched.
          _sb.AppendLine("    AND   GTPS_STATUS          = @pStatusOpened");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _element;
            _cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = GTPlaySessionStatus.Opened;
            _cmd.Parameters.Add("@pTablePlaysCount", SqlDbType.BigInt).Value = _values_last_tick;
            _cmd.Parameters.Add("@pPlaySessionPlaysCount", SqlDbType.BigInt).Value = _values_diff;
            _cmd.Parameters.Add("@pPlayedAmount", SqlDbType.Decimal).Value = _values_played_amount;
            _cmd.Parameters.Add("@pPlayedMax", SqlDbType.Decimal).Value = _values_played_max;
            _cmd.Parameters.Add("@pPlayedMin", SqlDbType.Decimal).Value = _values_played_min;
            _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = _values_iso_code;
            _cmd.Parameters.Add("@pCounterUpdateBet", SqlDbType.Int).Value = _counter_update_bet;

            _cmd.ExecuteNonQuery();
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } //GTPlaySession_UpdatePlaysCount

    /// <summary>
    /// Manage the Gaming Tables Counter 
    /// </summary>
    /// <param name="PlaySessions"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private static Boolean GTManageCounters(DataRow[] PlaySessions, SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();

      try
      {
        Int32 _update_bet_counter;
        Int64 _play_session_id;

        // Update every Play Session
        foreach (DataRow Row in PlaySessions)
        {
          _play_session_id = (long)Row["GTPS_PLAY_SESSION_ID"];
          // The counter is the loaded value plus one; a null counter starts at 1.
          _update_bet_counter = Row.IsNull("GTPS_COUNTER_UPDATE_BET") ? 1 : (int)Row["GTPS_COUNTER_UPDATE_BET"] + 1;

          _sb.AppendLine(" UPDATE   GT_PLAY_SESSIONS ");
          _sb.AppendLine("    set   GTPS_COUNTER_UPDATE_BET    = @pCounterUpdateBet");
          _sb.AppendLine("  WHERE   GTPS_PLAY_SESSION_ID = @pPlaySessionId"); 

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pCounterUpdateBet", SqlDbType.Int).Value = _update_bet_counter;
            _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _play_session_id;

            _cmd.ExecuteNonQuery();
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GTManageCounters

    /// <summary>
    /// Manage Auto-Pause and Auto-Exclude
    /// </summary>
    /// <param name="PlaySessions"></param>
    /// <param name="_gaming_table_id"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private static Boolean GTManageAutoPauseAndAutoExclude(DataRow[] PlaySessions, int _gaming_table_id, SqlTransaction Trx)
    {
      try
      {
        Seat _seat_item;
        long _seat_id;
        bool _auto_action;
        Int32 _playsToAutoPause;
        Int32 _playsIdle;
        Int32 _playsToAutoExclude;
        Int32 _counter_update_bet;
        CashierSessionInfo _cashier_session;
       

        foreach (DataRow Row in PlaySessions)
        {
          // Rows with neither threshold configured are skipped.
          if (Row.IsNull("GT_PLAYSTOAUTOPAUSE") && Row.IsNull("GT_PLAYSTOAUTOEXCLUDED"))
          {
            continue;
          }

          _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
          _seat_id = (long)Row["GTPS_SEAT_ID"];
          // An exclusion that follows auto-pause applies only to away sessions flagged for auto
          // action.
          _auto_action = (((GTPlaySessionStatus)(Row["GTPS_STATUS"])) == GTPlaySessionStatus.Away && (Boolean)Row["GTPS_AUTO_ACTION"]);

          _playsIdle = (Int32)Row["GT_TABLE_IDLE_PLAYS"];
          _playsToAutoPause = 0;
          _playsToAutoExclude = 0;
          // The counter is the loaded value, before this pass's increment.
          _counter_update_bet = Row.IsNull("GTPS_COUNTER_UPDATE_BET") ? 0 : (Int32)Row["GTPS_COUNTER_UPDATE_BET"];

          if (!Row.IsNull("GT_PLAYSTOAUTOPAUSE"))
          {
            _playsToAutoPause = (Int32)Row["GT_PLAYSTOAUTOPAUSE"];
          }

          if (!Row.IsNull("GT_PLAYSTOAUTOEXCLUDED"))
          {
            _playsToAutoExclude = (Int32)Row["GT_PLAYSTOAUTOEXCLUDED"];
          }
          
          if (!GamingTableBusinessLogic.ReadSeat(_gaming_table_id, _seat_id, Row.IsNull("GTPS_GAMING_TABLE_SESSION_ID") ? 0 : (long)Row["GTPS_GAMING_TABLE_SESSION_ID"], Trx, out _seat_item))
          {
            // A failed read is only logged; processing continues with whatever seat data came
            // back.
            Log.Error("PlayerTracking_CalculatePlaysThread. ReadSeat");
          }
          if (_seat_item.PlaySession.PlaySessionId == 0)
          {
            // A seat read without a play session id takes the id from the row, so the actions
            // below target this session.
            _seat_item.PlaySession.PlaySessionId = (long)Row["GTPS_PLAY_SESSION_ID"];
          }
          
          // AUTO-PAUSE
          if ((((Int32)Row["GTPS_STATUS"]) ==  (int) GTPlaySessionStatus.Opened
               && _playsToAutoPause > 0
               && (_counter_update_bet >= (_playsIdle + _playsToAutoPause)))
               && (GamingTableBusinessLogic.UpdateSeatWalk(_seat_item, _cashier_session.UserId, _cashier_session.TerminalId, true, Trx) != GamingTableBusinessLogic.GT_RESPONSE_CODE.OK))
          {
            // Auto-pause: with 3 idle plays and a pause threshold of 5, an open session whose
            // counter reaches 8 is put on walk. The status and threshold tests of the three
            // branches exclude each other, so at most one action runs per row even though a
            // successful call falls through to the else.
            Log.Error("PlayerTracking_CalculatePlaysThread.UpdateSeatWalk");
          }
          else
          // AUTO-EXCLUDE
          if (((((Int32)Row["GTPS_STATUS"]) == (int) GTPlaySessionStatus.Away)
               && (_playsToAutoExclude > 0)
               && (_playsToAutoPause > 0)
               && _auto_action
               && (_counter_update_bet >= (_playsIdle + _playsToAutoPause + _playsToAutoExclude)))
               && (GamingTableBusinessLogic.EndGTPlaySession(_seat_item, _cashier_session.UserId, _cashier_session.TerminalId, _cashier_session.TerminalName, true, Trx) ==  GamingTableBusinessLogic.GT_RESPONSE_CODE.ERROR_GENERIC))
          {
            // Auto-exclude after a pause: with idle 3, pause 5 and exclude 10, an away auto-action
            // session is ended once its counter reaches 18.
            Log.Error("PlayerTracking_CalculatePlaysThread.GTManageAutoPauseAndAutoExclude - auto pause set");
          }
          else
          // Exclude without auto-pause
          if ((((Int32)Row["GTPS_STATUS"]) == (int)GTPlaySessionStatus.Opened)
               && (_playsToAutoExclude > 0)
               && (_playsToAutoPause == 0)
               && (_counter_update_bet >= (_playsIdle + _playsToAutoExclude))
               && (GamingTableBusinessLogic.EndGTPlaySession(_seat_item, _cashier_session.UserId, _cashier_session.TerminalId, _cashier_session.TerminalName, true, Trx) == GamingTableBusinessLogic.GT_RESPONSE_CODE.ERROR_GENERIC))
          {
            // Exclude with no pause threshold: with idle 3 and exclude 10, an open session is
            // ended once its counter reaches 13.
            Log.Error("PlayerTracking_CalculatePlaysThread.GTManageAutoPauseAndAutoExclude - no auto pause set");
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GTManageAutoPauseAndAutoExclude

    /// <summary>
    /// Indicate if any of the table sessions is opened
    /// </summary>
    /// <param name="GamingTableId"></param>
    /// <param name="IsOpened"></param>
    /// <returns></returns>
    private static Boolean IsGTSessionOpen(Int64 GamingTableId, SqlTransaction Trx, out Boolean IsOpened)
    {
      // The return value says only whether the query ran; IsOpened stays false on failure or when
      // the count is zero.
      IsOpened = false;
      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("SELECT   COUNT(1)");
        _sql_txt.AppendLine("  FROM   GAMING_TABLES_SESSIONS ");
        _sql_txt.AppendLine(" INNER   JOIN CASHIER_SESSIONS ON CS_SESSION_ID = GTS_CASHIER_SESSION_ID");
        _sql_txt.AppendLine(" WHERE   GTS_GAMING_TABLE_ID = @pGamingTableID");
        _sql_txt.AppendLine("   AND   CS_STATUS = @pStatusOpened ");
        Object _result;

        using (SqlCommand _sql_command = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pGamingTableID", SqlDbType.BigInt).Value = GamingTableId;
          _sql_command.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
          _result = _sql_command.ExecuteScalar();

          if (_result != null
              && _result != DBNull.Value)
          {
            // COUNT(1) comes back as an Int32, so the cast matches the scalar type.
            Int32 _result_number = (Int32)_result;
            if (_result_number >= 1)
            {
              IsOpened = true;
            }

            if (_result_number > 1)
            {
              // More than one open session still counts as open; it is only logged.
              Log.Warning("IsGTSessionOpen: More that one open cashier session found.");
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
    } // IsGTSessionOpen

    private static void ValidateGTPlaySessionMinMaxBet(Decimal TableMin, Decimal TableMax, Decimal CurrentBet, ref Decimal PlaySessionPlayedMin, ref Decimal PlaySessionPlayedMax)
    {
      // A zero or negative current bet leaves both min and max unchanged.
      if (CurrentBet > Decimal.Zero)
      {
        //Update Min value
        if (CurrentBet <= TableMin)
        {
          // Bets at or below the table minimum set the session minimum to the table minimum.
          // Example: table min 5 and bet 3 give 5.
          PlaySessionPlayedMin = TableMin;
        }
        else
        {
          PlaySessionPlayedMin = Math.Min(PlaySessionPlayedMin, CurrentBet);
          if (PlaySessionPlayedMin == Decimal.Zero)
          {
            // A session minimum of zero counts as unset, so it takes the current bet instead of
            // staying at zero.
            PlaySessionPlayedMin = CurrentBet;
          }
        }

        //Update Max value
        if (CurrentBet > TableMax)
        {
          if (TableMax == Decimal.Zero)
          {
            // A table maximum of zero means no cap, so the bet itself becomes the maximum.
            PlaySessionPlayedMax = CurrentBet;
          }
          else
          {
            // Otherwise the maximum is capped. Example: table max 100 and bet 150 give 100.
            PlaySessionPlayedMax = TableMax;
          }
        }
        else
        {
          // Within the cap, the maximum only grows.
          PlaySessionPlayedMax = Math.Max(PlaySessionPlayedMax, CurrentBet);
        }
      }

    } // ValidateGTPlaySessionMinMaxBet
    #endregion Private Methods

    #endregion PRIVATE
  } // PlayerTracking_CalculatePlays
} // WELVOLIA.Common
