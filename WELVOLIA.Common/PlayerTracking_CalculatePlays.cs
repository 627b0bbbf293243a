/*
 * Runs an endless background loop that advances the play count of each enabled gaming table once
 * its play interval has passed, then updates the open player sessions seated at it. Each pass
 * reads one snapshot of open and away play sessions, joined with their table, the table's bet
 * limits for the session currency and its cashier terminal, and reduces it to one row per table.
 * For each table, one transaction checks for an open cashier session, ending every session at the
 * table if there is none. Otherwise it bumps the table's play count, then in order recomputes
 * session plays and amounts, bumps the per-session counters and applies auto-pause or
 * auto-exclusion. A failing step skips that table's commit, and the helpers filter the same
 * snapshot, so they see values read before this pass's table update.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.Domain.Dtos;
using Bralavia.Utilities;
using Bralavia.Logger;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds no instance state; every value the loop needs is local to the thread method or read
  /// fresh from the database on each pass.
  /// </summary>
  public static class PlayerTracking_CalculatePlays
  {
    /// <summary>
    /// Starts the loop on a new foreground thread and returns at once; calling it twice would start
    /// two loops over the same tables.
    /// </summary>
    public static void Init()
    {
      Thread _thread;

      // The thread method never returns, so this thread lives for the whole process.
      _thread = new Thread(PlayerTracking_CalculatePlaysThread);
      _thread.Name = "PlayerTracking_CalculatePlaysThread";
      _thread.Start();
    }

    /// <summary>
    /// Gaming tables player tracking calculate plays thread. 
    /// </summary>
    private static void PlayerTracking_CalculatePlaysThread()
    {
      StringBuilder _sql_txt;
      DataTable _session_ids;
      Int64 _current_table_time;
      Int32 _next_run_sec;
      Int32 _number_of_players;
      Int64 _ticks_elapsed;
      Boolean _is_running_time;

      CashierSessionInfo _cashier_info;
      Int64 _seat_id;
      
      // False until one full pass over the tables has finished. While false, the elapsed-time
      // check is skipped and missed plays are rebuilt from the stored tick date.
      _is_running_time = false;
      _sql_txt = new StringBuilder();
      // Despite its name this holds milliseconds for Thread.Sleep; zero makes the first pass run
      // with no delay.
      _next_run_sec = 0;

      // Main loop
      while (true)
      {
        try
        {
          // Each pass sleeps for whatever the previous pass or the exception handler left here.
          Thread.Sleep(_next_run_sec);

          // When gaming-table player tracking is turned off, the loop idles and rechecks the
          // setting every minute.
          if(!GamingTableBusinessLogic.IsEnabledGTPlayerTracking())
          {
            _next_run_sec = 1 * 60 * 1000; // 1 min
            continue;
          }

          if (!Bralavia.CommonExtended.Services.IsPrincipal("WCP"))
          {
            // Not principal site, wait longer...
            _next_run_sec = 15000; // 15  seconds
            // Resetting the flag makes the first pass after becoming principal again count the
            // plays missed while this site was standby.
            _is_running_time = false;
            continue;
          }

          // Default pause before the next pass; tables whose next play is due sooner lower it
          // further below.
          _next_run_sec = 2000; // 2 seconds

          _session_ids = new DataTable();
          
          _sql_txt.Length = 0;
          // Only Opened or Away sessions with no finish time on enabled tables are read. The
          // session rows and the table columns come back together, so every later step works from
          // this one snapshot.
          _sql_txt.AppendLine("SELECT   GTPS_PLAY_SESSION_ID");
          _sql_txt.AppendLine("       , GT_GAMING_TABLE_ID");
          _sql_txt.AppendLine("       , GT_LAST_TICK_PLAYS_COUNT");
          _sql_txt.AppendLine("       , GT_PLAYS_COUNT");
          _sql_txt.AppendLine("       , GT_TABLE_SPEED_SLOW ");
          _sql_txt.AppendLine("       , GT_TABLE_SPEED_NORMAL");
          _sql_txt.AppendLine("       , GT_TABLE_SPEED_FAST ");
          _sql_txt.AppendLine("       , GT_TABLE_SPEED_SELECTED");
          _sql_txt.AppendLine("       , GTB_MIN_BET AS GT_BET_MIN");
          _sql_txt.AppendLine("       , GTB_MAX_BET AS GT_BET_MAX");
          _sql_txt.AppendLine("       , GT_PLAYER_TRACKING_PAUSE");
          _sql_txt.AppendLine("       , GTPS_CURRENT_BET");
          _sql_txt.AppendLine("       , GTPS_IN_SESSION_PLAYS_TABLE");
          _sql_txt.AppendLine("       , GTPS_IN_SESSION_LAST_PLAYED_AMOUNT");
          _sql_txt.AppendLine("       , GTPS_IN_SESSION_LAST_PLAY");
          _sql_txt.AppendLine("       , GTPS_GAMING_TABLE_SESSION_ID");
          _sql_txt.AppendLine("       , GTPS_SEAT_ID");
          _sql_txt.AppendLine("       , GTPS_STATUS");
          _sql_txt.AppendLine("       , GTPS_BET_MIN");
          _sql_txt.AppendLine("       , GTPS_BET_MAX");
          _sql_txt.AppendLine("       , GT_LAST_TICK_DATE");
          _sql_txt.AppendLine("       , GTPS_ISO_CODE");
          _sql_txt.AppendLine("       , GT_TABLE_IDLE_PLAYS");
          _sql_txt.AppendLine("       , GT_PLAYSTOAUTOPAUSE");
          _sql_txt.AppendLine("       , GT_PLAYSTOAUTOEXCLUDED");
          _sql_txt.AppendLine("       , GTPS_PLAYS");
          _sql_txt.AppendLine("       , GTPS_AUTO_ACTION");
          _sql_txt.AppendLine("       , GTPS_COUNTER_UPDATE_BET");
          _sql_txt.AppendLine("       , CT_NAME");
          _sql_txt.AppendLine("       , GT_HAS_INTEGRATED_CASHIER");
          _sql_txt.AppendLine("  FROM   GT_PLAY_SESSIONS");
          _sql_txt.AppendLine(" INNER   JOIN GAMING_TABLES     ON GTPS_GAMING_TABLE_ID = GT_GAMING_TABLE_ID");
          // Matching on GTB_ISO_CODE gives each session the min and max bets the table allows in
          // that session's own currency.
          _sql_txt.AppendLine(" INNER   JOIN GAMING_TABLE_BET  ON GTB_GAMING_TABLE_ID  = GTPS_GAMING_TABLE_ID AND GTB_ISO_CODE = GTPS_ISO_CODE");
          _sql_txt.AppendLine(" INNER   JOIN CASHIER_TERMINALS ON GT_CASHIER_ID  = CT_CASHIER_ID");
          _sql_txt.AppendLine(" WHERE   GTPS_STATUS        IN (@pStatusOpened, @pStatusAway)");
          _sql_txt.AppendLine("   AND   GT_ENABLED         = @pTableEnable");
          _sql_txt.AppendLine("   AND   GTPS_FINISHED IS NULL");
          _sql_txt.AppendLine(" ORDER   BY GT_GAMING_TABLE_ID, GTPS_PLAY_SESSION_ID");

          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = GTPlaySessionStatus.Opened;
              _cmd.Parameters.Add("@pStatusAway", SqlDbType.Int).Value = GTPlaySessionStatus.Away;
              _cmd.Parameters.Add("@pTableEnable", SqlDbType.Bit).Value = true;

              using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_cmd))
              {
                _sql_adap.Fill(_session_ids);
              }
            }
          }

          // The distinct projection over table columns only yields one row per table, because
          // those columns repeat unchanged on every session row of the same table. Index 0 is the
          // table id because it is listed first.
          foreach (DataRow _row in _session_ids.DefaultView.ToTable(true, new String[] { "GT_GAMING_TABLE_ID", "GT_PLAYS_COUNT", "GT_LAST_TICK_PLAYS_COUNT", "GT_TABLE_SPEED_SLOW", "GT_TABLE_SPEED_NORMAL", "GT_TABLE_SPEED_FAST", "GT_TABLE_SPEED_SELECTED", "GT_LAST_TICK_DATE" }).Rows)
          {
            const Int32 COL_GT_GAMING_TABLE_ID = 0;
            Int32 _gaming_table_id;
            _gaming_table_id       = (Int32)_row[COL_GT_GAMING_TABLE_ID];
            _ticks_elapsed = 0;
            _number_of_players = 0;

            // The play time is in seconds; it is multiplied by 1000 wherever it is compared with
            // ticks or durations.
            CalculatePlayTime(_row, _number_of_players, out _current_table_time);

            // Only after the first full pass, and only for tables already ticked once, is the
            // interval enforced from the stored tick.
            if (_is_running_time && !_row.IsNull("GT_LAST_TICK_PLAYS_COUNT"))
            {
              _ticks_elapsed = Tools.GetElapsedTicks((Int32)_row["GT_LAST_TICK_PLAYS_COUNT"]);

              // The table's next play is not yet due. The remaining milliseconds shorten the next
              // sleep so the loop wakes in time. Example: a 30 s play with 29 500 ms elapsed sets
              // the sleep to 500 ms if that is below the current value.
              if (_ticks_elapsed < _current_table_time * 1000)
              {
                _next_run_sec = Math.Min(_next_run_sec, (Int32)(_current_table_time * 1000 - _ticks_elapsed));

                continue;
              }
            }

            // Everything done for one table shares this transaction and is committed only at the
            // end of a successful path.
            using (DB_TRX _db_trx = new DB_TRX())
            {
              Boolean _is_session_open;
              // A false result means the count query threw; the table is skipped this pass and
              // retried on the next one.
              if (!IsGTSessionOpen(_gaming_table_id, _db_trx.SqlTransaction, out _is_session_open))
              {
                continue;
              }

              // With no open cashier session for the table, every snapshot session at that table
              // is ended under the gaming-hall system cashier, and no plays are counted.
              if (!_is_session_open)
              {
                _cashier_info = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_GAMING_HALL, false);

                foreach (DataRow _row1 in _session_ids.Rows)
                {
                  if ((Int32)_row1["GT_GAMING_TABLE_ID"] == _gaming_table_id)
                  {
                    Seat _seat;
                    _seat_id = (Int64)_row1["GTPS_SEAT_ID"];
                    // A null gaming-table session id is passed as 0. A failed read is only logged
                    // and the loop carries on with whatever seat came back.
                    if (!GamingTableBusinessLogic.ReadSeat(_gaming_table_id, _seat_id, _row1.IsNull("GTPS_GAMING_TABLE_SESSION_ID") ? 0 : (long)_row1["GTPS_GAMING_TABLE_SESSION_ID"],_db_trx.SqlTransaction, out _seat))
                    {
                      Log.Error("PlayerTracking_CalculatePlaysThread. ReadSeat");
                    }

                    // Only seats that still carry a play session are ended, and only the generic
                    // error code is logged.
                    if (_seat.PlaySession != null
                      && GamingTableBusinessLogic.EndGTPlaySession(_seat, _cashier_info.UserId, _cashier_info.TerminalId, _cashier_info.TerminalName, _db_trx.SqlTransaction, null) == GamingTableBusinessLogic.GT_RESPONSE_CODE.ERROR_GENERIC)
                    {
                      Log.Error("PlayerTracking_CalculatePlaysThread. EndGTPlaySession");
                    }
                  }
                }

                // The endings are committed even when some of them logged errors.
                _db_trx.Commit();
                continue;
              }

              _sql_txt.Length = 0;
              _sql_txt.AppendLine("UPDATE   GAMING_TABLES");
              _sql_txt.AppendLine("   SET   GT_LAST_TICK_PLAYS_COUNT  = @pTick");
              // A null last tick marks a table that was never ticked. The first update only stores
              // the tick and date and leaves the play count unchanged; later updates add @pPlays.
              _sql_txt.AppendLine("       , GT_PLAYS_COUNT            = CASE WHEN GT_LAST_TICK_PLAYS_COUNT  IS NULL THEN GT_PLAYS_COUNT else ISNULL(GT_PLAYS_COUNT,0) + @pPlays END ");
              _sql_txt.AppendLine("       , GT_LAST_TICK_DATE         = @pLastTickDate ");
              _sql_txt.AppendLine(" WHERE   GT_GAMING_TABLE_ID        = @pGamingTableId");
              _sql_txt.AppendLine("   AND   GT_ENABLED                = @pTableEnable");
              _sql_txt.AppendLine("   AND   GT_PLAYER_TRACKING_PAUSE  = @pTableIsNotPause");

              // One play per tick in steady running; only the first pass may change this to catch
              // up.
              Int64 _plays = 1;

              DateTime _last_tick_date = WGDB.Now;
              Int32 _tick_count;

              _tick_count = Tools.GetTickCount();

              // On the first pass the stored tick date is the starting point. When there is none,
              // the duration is close to zero and nothing is rebuilt.
              if (!_is_running_time)
              {
                if (!_row.IsNull("GT_LAST_TICK_DATE"))
                {
                  _last_tick_date = (DateTime)_row["GT_LAST_TICK_DATE"];
                }
                TimeSpan _duration = WGDB.Now - _last_tick_date;
                // Check if elapsed time is greater than the play duaration, to add all the lost plays.

                if (!_row.IsNull("GT_LAST_TICK_PLAYS_COUNT"))
                {
                  // Whole plays that fit in the time since the last tick. Example: 75 s elapsed at
                  // 30 s per play gives 2 plays. Less than one full play gives 0, so the count is
                  // unchanged but the tick is still stored.
                  _plays = (Int32)Math.Truncate((_duration.TotalMilliseconds) / (_current_table_time * 1000));
                  // Keeps the leftover part of an unfinished play: 75 000 − 2 × 30 000 = 15 000 ms
                  // in the example.
                  _duration = new TimeSpan(0, 0, 0, 0, (Int32)(_duration.TotalMilliseconds - _plays * (_current_table_time * 1000)));
                  // Backdating the stored tick by the leftover keeps the unfinished play running,
                  // so the next play is due after 15 000 more ms instead of a full 30 s.
                  _tick_count -= (Int32)_duration.TotalMilliseconds;
                }

              }

              using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
              {
                _cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = _gaming_table_id;
                // The tick goes into the table so the elapsed check above can measure from it on
                // later passes.
                _cmd.Parameters.Add("@pTick", SqlDbType.Int).Value = _tick_count;
                _cmd.Parameters.Add("@pLastTickDate", SqlDbType.DateTime).Value = _last_tick_date;
                _cmd.Parameters.Add("@pTableIsNotPause", SqlDbType.Bit).Value = false;
                _cmd.Parameters.Add("@pTableEnable", SqlDbType.Bit).Value = true;
                _cmd.Parameters.Add("@pPlays", SqlDbType.Int).Value = _plays;

                // No row is updated when the table was disabled or paused after the snapshot was
                // read. The session steps are then skipped and the transaction is left
                // uncommitted.
                if (_cmd.ExecuteNonQuery() == 0)
                {
                  continue;
                }
              }

              // Only Opened sessions on a table that is not paused and was already ticked before
              // this pass get plays recomputed; Away sessions keep their counts.
              if (!GTPlaySession_UpdatePlaysCount(_session_ids.Select("GT_GAMING_TABLE_ID = " + _gaming_table_id.ToString()
                                                                  + " AND GTPS_STATUS = "     + ((Int32)GTPlaySessionStatus.Opened).ToString()
                                                                  + " AND GT_PLAYER_TRACKING_PAUSE = 0"
                                                                  + " AND GT_LAST_TICK_PLAYS_COUNT IS NOT NULL")
                                                                  , _db_trx.SqlTransaction))
              {
                continue;
              }

              // Refreshes the idle counter of Opened and Away sessions whose auto-action flag is
              // set, from the same snapshot values.
              if (!GTManageCounters(_session_ids.Select("GT_GAMING_TABLE_ID = " + _gaming_table_id.ToString()
                                                                + " AND GTPS_STATUS IN (" + ((Int32)GTPlaySessionStatus.Opened).ToString()
                                                                + "," + ((Int32)GTPlaySessionStatus.Away).ToString() + ")"
                                                                + " AND GT_PLAYER_TRACKING_PAUSE = 0"
                                                                + " AND GTPS_AUTO_ACTION = 1"
                                                                + " AND GT_LAST_TICK_PLAYS_COUNT IS NOT NULL")
                                                                , _db_trx.SqlTransaction))
              {
                continue;
              }

              // Auto-pause and auto-exclusion look at both Opened and Away sessions; the per-row
              // rules are inside the method.
              if (!GTManageAutoPauseAndAutoExclude(_session_ids.Select("GT_GAMING_TABLE_ID = " + _gaming_table_id.ToString()
                                                                + " AND GTPS_STATUS IN (" + ((Int32)GTPlaySessionStatus.Opened).ToString()
                                                                + "," + ((Int32)GTPlaySessionStatus.Away).ToString() + ")"
                                                                + " AND GT_PLAYER_TRACKING_PAUSE = 0"
                                                                + " AND GT_LAST_TICK_PLAYS_COUNT IS NOT NULL")
                                                                , _gaming_table_id,_db_trx.SqlTransaction))
              {
                continue;
              }

              // Reached only when every step for this table succeeded.
              _db_trx.Commit();
            }
          } // Tables.

          // Set only after a pass with no exception, so catch-up runs again after a failed first
          // pass.
          _is_running_time = true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          // After an exception anywhere in the pass, the loop waits ten seconds; the running flag
          // keeps its previous value.
          _next_run_sec = 10 * 1000;  // 10 seconds;
        }
      }
    } // PlayerTracking_CalculatePlaysThread

    /// <summary>
    /// Picks the seconds per play for the selected table speed. NumberOfPlayers does not affect the
    /// result.
    /// </summary>
    private static void CalculatePlayTime(DataRow Table, Int32 NumberOfPlayers, out Int64 PlayTime)
    {
      PlayTime = 0;

      // A null selection is read as Disabled, which uses the system default time per hand.
      GTPlayerTrackingSpeed _trackingSpeed = (GTPlayerTrackingSpeed)(Table.IsNull("GT_TABLE_SPEED_SELECTED") ? GTPlayerTrackingSpeed.Disabled : Table["GT_TABLE_SPEED_SELECTED"]);

      switch (_trackingSpeed)
      {
        case GTPlayerTrackingSpeed.Slow:
          PlayTime = Table.IsNull("GT_TABLE_SPEED_SLOW") ? 0 : (Int32)Table["GT_TABLE_SPEED_SLOW"];
          break;
        case GTPlayerTrackingSpeed.Normal:
          PlayTime = Table.IsNull("GT_TABLE_SPEED_NORMAL") ? 0 : (Int32)Table["GT_TABLE_SPEED_NORMAL"];
          break;
        case GTPlayerTrackingSpeed.Fast:
          PlayTime = Table.IsNull("GT_TABLE_SPEED_FAST") ? 0 : (Int32)Table["GT_TABLE_SPEED_FAST"];
          break;
        // Disabled and any unknown speed value both fall back to the default time per hand.
        case GTPlayerTrackingSpeed.Disabled:
        default: 
          PlayTime = GamingTableBusinessLogic.GetDefaultTimeOfAHand();
          break;
      } // switch 

      // A null or zero speed column also falls back to the default, so the caller never divides by
      // a zero play time.
      PlayTime = PlayTime == 0 ? GamingTableBusinessLogic.GetDefaultTimeOfAHand() : PlayTime;
    } // CalculatePlayTime

    /// <summary>
    /// Recomputes plays, played amount, average and bet range for each given session, and credits
    /// the new plays to the dealer on duty. Returns false only when an exception is thrown, and the
    /// caller then skips the commit.
    /// </summary>
    private static Boolean GTPlaySession_UpdatePlaysCount(DataRow[] PlaySessions, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;
      Int64 _table_plays_count;           // Play Session - Plays end counts
      Int64 _play_session_plays_count;    // Play Session - Current play counts
      Int64 _play_session_id;          // Play Session - Play Session  Id
      Int64 _start_plays_count;        // Play Session - Start counts
      Int64 _last_play;// Play Session - Last find plays count
      decimal _played_amount;             // Play Session - Played amount
      decimal _table_played_min;          // Table - Play session min played
      decimal _table_played_max;          // Table - Play session max played
      String _iso_code;                // Play Session - Currency
      String _national_currency;       // Play Session - National currency
      Int32 _counter_update_bet;       // Play Session - Counter for update now 
      Boolean _dealerInfoEnabled;      // Dealer Info Section is Enabled or not

      // Read once per call; when true, dealer play totals are kept in GT_PLAY_SESSIONS_BY_DEALER.
      _dealerInfoEnabled = GeneralParam.GetBoolean("DealerInfo", "Enabled", true);

      try
      {
        _sql_txt = new StringBuilder();
        _national_currency = CurrencyExchange.GetNationalCurrency();

        foreach (DataRow _row in PlaySessions)
        {
          // Get values
          _play_session_id = (Int64)_row["GTPS_PLAY_SESSION_ID"];
          // A null table session id becomes 0; it is used only to find the dealer's active
          // session.
          Int64 _gamingtablessession_id = _row.IsNull("GTPS_GAMING_TABLE_SESSION_ID") ? 0 : (Int64)_row["GTPS_GAMING_TABLE_SESSION_ID"];
          Int64 _old_plays_played = 0;
          Int64 _new_plays_played = 0;

          // Get old play count by Play Session
          if (_dealerInfoEnabled)
          {
            // The play count stored before this update is read so that only the difference is
            // added to the dealer's total.
            _sql_txt.Length = 0;
            _sql_txt.AppendLine(" SELECT   GTPS_PLAYS                        ");
            _sql_txt.AppendLine("   FROM   GT_PLAY_SESSIONS                ");
            _sql_txt.AppendLine("  WHERE   GTPS_PLAY_SESSION_ID = @pPlaySessionId");
            _sql_txt.AppendLine("    AND   GTPS_STATUS          = @pStatusOpened");

            Object _old_plays;
            using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _play_session_id;
              _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = GTPlaySessionStatus.Opened;
              _old_plays = _sql_cmd.ExecuteScalar();
            }
            // A session no longer Opened, or with null plays, counts as 0 old plays.
            if (_old_plays != null && _old_plays != DBNull.Value)
            {
              _old_plays_played = (Int64)_old_plays;
            }
          }

          _played_amount = 0;
          // GT_PLAYS_COUNT comes from the snapshot, so it is the table count before this pass's
          // increment.
          _table_plays_count = _row.IsNull("GT_PLAYS_COUNT") ? 0 : (Int64)_row["GT_PLAYS_COUNT"];
          // Session plays are the table plays since the session's anchor, counting the anchor
          // play. Example: table count 120 and anchor 100 gives 21. With no anchor yet the session
          // has 1 play.
          _start_plays_count = _row.IsNull("GTPS_IN_SESSION_PLAYS_TABLE") ? 1 : _table_plays_count - (Int64)_row["GTPS_IN_SESSION_PLAYS_TABLE"] + 1;
          _play_session_plays_count = _start_plays_count;
          // Only the plays added since the last stored value go to the dealer. Example: 21 now and
          // 19 stored credits 2.
          _new_plays_played = _play_session_plays_count - _old_plays_played;
          _last_play = _row.IsNull("GTPS_IN_SESSION_LAST_PLAY") ? 0 : (Int64)_row["GTPS_IN_SESSION_LAST_PLAY"];
          // The idle counter goes up by one each tick; a null counter starts at 1.
          _counter_update_bet = _row.IsNull("GTPS_COUNTER_UPDATE_BET") ? 1 : (Int32)_row["GTPS_COUNTER_UPDATE_BET"] + 1;

          if (!_row.IsNull("GTPS_IN_SESSION_LAST_PLAYED_AMOUNT"))
          {
            _played_amount = (decimal)_row["GTPS_IN_SESSION_LAST_PLAYED_AMOUNT"];
          }

          // Adds the current bet once for each play since the last recorded play. Example: 50
          // already played, bet 10, plays 21, last play 18 gives 50 + 10 × 3 = 80.
          _played_amount += (decimal)_row["GTPS_CURRENT_BET"] * ((decimal)(_play_session_plays_count - _last_play));

          _table_played_min = _row.IsNull("GTPS_BET_MIN") ? 0 : (decimal)_row["GTPS_BET_MIN"];
          _table_played_max = _row.IsNull("GTPS_BET_MAX") ? 0 : (decimal)_row["GTPS_BET_MAX"];

          _iso_code = _row.IsNull("GTPS_ISO_CODE") ? _national_currency : (String)_row["GTPS_ISO_CODE"];

          //Safety check. Safe-Min Bet should never be higher than Safe-Max Bet. Common for Mesa & Caja.
          Decimal _current_bet, _max_bet, _min_bet;
          _current_bet = (decimal)_row["GTPS_CURRENT_BET"];
          // A table with no limit for this currency uses the current bet as its limit.
          _max_bet = _row.IsNull("GT_BET_MAX") ? _current_bet : (decimal)_row["GT_BET_MAX"];
          _min_bet = _row.IsNull("GT_BET_MIN") ? _current_bet : (decimal)_row["GT_BET_MIN"];

          // Adjusts the session's recorded minimum and maximum in place before they are written
          // below.
          ValidateGTPlaySessionMinMaxBet(_min_bet, _max_bet, _current_bet, ref _table_played_min, ref _table_played_max);

          //
          // Update Play Session Plays
          //

          _sql_txt.Length = 0;
          _sql_txt.AppendLine(" UPDATE   GT_PLAY_SESSIONS ");
          _sql_txt.AppendLine("    set   GTPS_PLAYS           = @pPlaySessionPlaysCount");
          // The anchor is written only once, on a session's first update, and every later count is
          // measured from it.
          _sql_txt.AppendLine("        , GTPS_IN_SESSION_PLAYS_TABLE = CASE WHEN  (GTPS_IN_SESSION_PLAYS_TABLE  IS NULL ) ");
          _sql_txt.AppendLine("                                            THEN  @pTablePlaysCount ELSE  GTPS_IN_SESSION_PLAYS_TABLE END");
          _sql_txt.AppendLine("        , GTPS_PLAYED_AMOUNT  =  @pPlayedAmount");
          // The average is computed in SQL from the same two values, with a zero-plays guard
          // against division by zero.
          _sql_txt.AppendLine("        , GTPS_PLAYED_AVERAGE =  CASE WHEN @pPlaySessionPlaysCount = 0 THEN   0 else ISNULL(@pPlayedAmount / @pPlaySessionPlaysCount,0) END ");
          _sql_txt.AppendLine("        , GTPS_BET_MAX     = @pPlayedMax");
          _sql_txt.AppendLine("        , GTPS_BET_MIN     = @pPlayedMin");
          _sql_txt.AppendLine("        , GTPS_ISO_CODE    = @pIsoCode");
          _sql_txt.AppendLine("        , GTPS_COUNTER_UPDATE_BET    = @pCounterUpdateBet");
          _sql_txt.AppendLine("  WHERE   GTPS_PLAY_SESSION_ID = @pPlaySessionId");
          // The status check skips sessions closed since the snapshot; their row count is then 0.
          _sql_txt.AppendLine("    AND   GTPS_STATUS          = @pStatusOpened");

          using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _play_session_id;
            _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = GTPlaySessionStatus.Opened;
            _sql_cmd.Parameters.Add("@pTablePlaysCount", SqlDbType.BigInt).Value = _table_plays_count;
            _sql_cmd.Parameters.Add("@pPlaySessionPlaysCount", SqlDbType.BigInt).Value = _play_session_plays_count;
            _sql_cmd.Parameters.Add("@pPlayedAmount", SqlDbType.Decimal).Value = _played_amount;
            _sql_cmd.Parameters.Add("@pPlayedMax", SqlDbType.Decimal).Value = _table_played_max;
            _sql_cmd.Parameters.Add("@pPlayedMin", SqlDbType.Decimal).Value = _table_played_min;
            _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = _iso_code;
            _sql_cmd.Parameters.Add("@pCounterUpdateBet", SqlDbType.Int).Value = _counter_update_bet;

            // A session no longer Opened gets no dealer update, but the method still goes on to
            // the next row.
            if (_sql_cmd.ExecuteNonQuery() == 0)
            {
              continue;
            }
          }

          if (_dealerInfoEnabled)
          {
            // Search current ID in GamingTablesDealerSessions, if is not present then create it
            Int32 _dealer_id;
            GamingTablesDealerSessions _dealer_session;
            // Looks up a dealer already linked to this play session; 0 means none.
            GamingTablesDealerSessions.GetActivePlayerSession(out _dealer_id, _play_session_id, Trx);

            if (_dealer_id == 0)
            {
              // With no link yet, the dealer of the table session's active dealer session is
              // linked now, starting from zero totals.
              if (GamingTablesDealerSessions.GetActiveSession(out _dealer_session, _gamingtablessession_id, Trx))
              {
                _dealer_id = _dealer_session.UserId;
                _sql_txt.Length = 0;
                // The log text of a failed insert below names another operation; only the play
                // session id identifies the row.
                _sql_txt.AppendLine("INSERT INTO   GT_PLAY_SESSIONS_BY_DEALER ");
                _sql_txt.AppendLine("            ( GPSD_PLAY_SESSION_ID ");
                _sql_txt.AppendLine("            , GPSD_USER_ID ");
                _sql_txt.AppendLine("            , GPSD_START ");
                _sql_txt.AppendLine("            , GPSD_BUY_IN ");
                _sql_txt.AppendLine("            , GPSD_CHIPS_IN ");
                _sql_txt.AppendLine("            , GPSD_NETWIN ");
                _sql_txt.AppendLine("            , GPSD_PLAYS ) ");
                _sql_txt.AppendLine("     VALUES ( @pPlaySessionId ");
                _sql_txt.AppendLine("            , @pUserId ");
                _sql_txt.AppendLine("            , @pStarted ");
                _sql_txt.AppendLine("            , @pBuyIn ");
                _sql_txt.AppendLine("            , @pChipsIn ");
                _sql_txt.AppendLine("            , @pNetWin ");
                _sql_txt.AppendLine("            , @pPlays )");
                using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
                {
                  _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _play_session_id;
                  _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _dealer_id;
                  _sql_cmd.Parameters.Add("@pStarted", SqlDbType.DateTime).Value = WGDB.Now;
                  _sql_cmd.Parameters.Add("@pBuyIn", SqlDbType.Money).Value = 0;
                  _sql_cmd.Parameters.Add("@pChipsIn", SqlDbType.Money).Value = 0;
                  _sql_cmd.Parameters.Add("@pNetWin", SqlDbType.Money).Value = 0;
                  _sql_cmd.Parameters.Add("@pPlays", SqlDbType.BigInt).Value = 0;
                  if (_sql_cmd.ExecuteNonQuery() != 1)
                  {
                    Log.Error("PlayerTrackingRegister_Sell. Update Plays. PlaySessionId: " + _play_session_id.ToString());
                  }
                }
              }
            }

            // Without any dealer, found or linked, the plays go uncredited.
            if (_dealer_id != 0)
            {
              _sql_txt.Length = 0;
              _sql_txt.AppendLine("UPDATE   GT_PLAY_SESSIONS_BY_DEALER ");
              // Adds the delta, not the total, and only to the dealer row that is still open.
              _sql_txt.AppendLine("   SET   GPSD_PLAYS = GPSD_PLAYS  + @pPlaySessionPlaysCount ");
              _sql_txt.AppendLine(" WHERE   GPSD_PLAY_SESSION_ID = @pPlaySessionId ");
              _sql_txt.AppendLine("   AND   GPSD_USER_ID = @pUserId ");
              _sql_txt.AppendLine("   AND   GPSD_FINISH IS NULL ");

              using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
              {
                _sql_cmd.Parameters.Add("@pPlaySessionPlaysCount", SqlDbType.BigInt).Value = _new_plays_played;
                _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _play_session_id;
                _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _dealer_id;
                _sql_cmd.ExecuteNonQuery();
              }
            }
          } // _dealerInfoEnable

        }
        // True even if some rows were skipped because their update touched no row.
        return true;
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // An exception abandons the remaining rows, and the caller leaves the transaction
      // uncommitted.
      return false;
    } // GTPlaySession_UpdatePlaysCount


    /// <summary>
    /// Sets each given session's idle counter to its snapshot value plus one. Returns false only on
    /// an exception.
    /// </summary>
    private static Boolean GTManageCounters(DataRow[] PlaySessions, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_txt;
        Int32 _counter_update_bet;       // Play Session - Counter for update now 
        Int64 _play_session_id;          // Play Session - Play Session  Id

        _sql_txt = new StringBuilder();

        foreach (DataRow _row in PlaySessions)
        {
          // Get values
          _play_session_id = (Int64)_row["GTPS_PLAY_SESSION_ID"];
          // Same rule as in the plays update: null becomes 1, anything else goes up by one from
          // the snapshot.
          _counter_update_bet = _row.IsNull("GTPS_COUNTER_UPDATE_BET") ? 1 : (Int32)_row["GTPS_COUNTER_UPDATE_BET"] + 1;

          _sql_txt.AppendLine(" UPDATE   GT_PLAY_SESSIONS ");
          _sql_txt.AppendLine("    set   GTPS_COUNTER_UPDATE_BET    = @pCounterUpdateBet");
          _sql_txt.AppendLine("  WHERE   GTPS_PLAY_SESSION_ID = @pPlaySessionId");
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pCounterUpdateBet", SqlDbType.Int).Value = _counter_update_bet;
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = _play_session_id;
            // The row count is not checked, so a session that no longer exists is passed over
            // silently.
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
    } // GTManageCounters


    /// <summary>
    /// Pauses or ends sessions whose idle counter has passed the table's thresholds. Rows with
    /// neither threshold set are skipped.
    /// </summary>
    private static Boolean GTManageAutoPauseAndAutoExclude(DataRow[] PlaySessions, Int32 _gaming_table_id, SqlTransaction Trx)
    {
      Int64 _seat_id;
      Boolean _auto_action;
      Int32 _table_idle_plays;           // Gaming Table - Idle plays
      Int32 _play_to_auto_paused;        // Gaming Table - Play to auto paused
      Int32 _play_to_auto_excluded;      // Gaming Table - Play to auto excluded
      Int32 _counter_update_bet;         // Play Session - Counter for update now
      CashierSessionInfo _cashier_info;  // CashierSessionInfo
      try
      {
        foreach (DataRow _row in PlaySessions)
        {
          // With both thresholds unset, this session has no auto action, and no cashier or seat
          // lookup is made.
          if (_row.IsNull("GT_PLAYSTOAUTOPAUSE") && _row.IsNull("GT_PLAYSTOAUTOEXCLUDED"))
          {
            continue;
          }

          // Tables with an integrated cashier act as the gaming-hall system user. Other tables act
          // as the system cashier of the terminal named in CT_NAME.
          if (_row.IsNull("GT_HAS_INTEGRATED_CASHIER") ? false : (Boolean)_row["GT_HAS_INTEGRATED_CASHIER"])
          {
            _cashier_info = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_GAMING_HALL);
          }
          else
          {
            _cashier_info = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_CASHIER, Trx, (String)_row["CT_NAME"]);
          }

          _seat_id = (Int64)_row["GTPS_SEAT_ID"];
          // Exclusion of an Away session needs the session's own auto-action flag.
          _auto_action = (GTPlaySessionStatus)_row["GTPS_STATUS"] == GTPlaySessionStatus.Away && (Boolean)_row["GTPS_AUTO_ACTION"];
          _table_idle_plays = (Int32)_row["GT_TABLE_IDLE_PLAYS"];
          _play_to_auto_paused = 0;
          _play_to_auto_excluded = 0;
          // The snapshot counter is used, before this pass's increment; null counts as 0.
          _counter_update_bet = _row.IsNull("GTPS_COUNTER_UPDATE_BET") ? 0 : (Int32)_row["GTPS_COUNTER_UPDATE_BET"];

          if (!_row.IsNull("GT_PLAYSTOAUTOPAUSE"))
          {
            _play_to_auto_paused = (Int32)_row["GT_PLAYSTOAUTOPAUSE"];
          }
          if (!_row.IsNull("GT_PLAYSTOAUTOEXCLUDED"))
          {
            _play_to_auto_excluded = (Int32)_row["GT_PLAYSTOAUTOEXCLUDED"];
          }

          Seat _seat;
          // A failed seat read is only logged and the stored session id is still used below.
          if (!GamingTableBusinessLogic.ReadSeat(_gaming_table_id, _seat_id, _row.IsNull("GTPS_GAMING_TABLE_SESSION_ID") ? 0 : (long)_row["GTPS_GAMING_TABLE_SESSION_ID"], Trx, out _seat))
          {
            Log.Error("PlayerTracking_CalculatePlaysThread. ReadSeat");
          }

          // A seat read that did not fill the play session id gets the snapshot id, so the
          // following call targets the right session.
          if (_seat.PlaySession.PlaySessionId == 0)
          {
            _seat.PlaySession.PlaySessionId = (Int64)_row["GTPS_PLAY_SESSION_ID"];
          }

          // Opened session with auto-pause set: once the counter reaches idle plus pause plays,
          // UpdateSeatWalk is called. Example: idle 3 and pause 5 trigger at counter 8.
          if ((GTPlaySessionStatus)_row["GTPS_STATUS"] == GTPlaySessionStatus.Opened && _play_to_auto_paused > 0 && _counter_update_bet >= _table_idle_plays + _play_to_auto_paused)
          {
            if ((int)GamingTableBusinessLogic.UpdateSeatWalk(_seat, _cashier_info.UserId, _cashier_info.TerminalId, true, Trx, false) != 0)
            {
              Log.Error("PlayerTracking_CalculatePlaysThread.UpdateSeatWalk");
            }
          }
          else if ((GTPlaySessionStatus)_row["GTPS_STATUS"] == GTPlaySessionStatus.Away && _play_to_auto_excluded > 0 && _play_to_auto_paused > 0 && _auto_action
            && _counter_update_bet >= _table_idle_plays + _play_to_auto_paused + _play_to_auto_excluded)
          {
            // Away session with both thresholds and its auto-action flag: ended once the counter
            // reaches idle plus pause plus exclude. Example: 3, 5 and 10 end it at counter 18.
            if (GamingTableBusinessLogic.EndGTPlaySession(_seat, _cashier_info.UserId, _cashier_info.TerminalId, _cashier_info.TerminalName, true, Trx, null, false) == GamingTableBusinessLogic.GT_RESPONSE_CODE.ERROR_GENERIC)
            {
              Log.Error("PlayerTracking_CalculatePlaysThread.GTManageAutoPauseAndAutoExclude - auto pause set");
            }
          }
          else if ((GTPlaySessionStatus)_row["GTPS_STATUS"] == GTPlaySessionStatus.Opened && _play_to_auto_paused == 0 && _play_to_auto_excluded > 0 && _counter_update_bet >= _table_idle_plays + _play_to_auto_excluded)
          {
            // With no auto-pause, an Opened session is ended directly at idle plus exclude plays.
            // Example: 3 and 10 end it at counter 13.
            if (GamingTableBusinessLogic.EndGTPlaySession(_seat, _cashier_info.UserId, _cashier_info.TerminalId, _cashier_info.TerminalName, true, Trx, null, false) == GamingTableBusinessLogic.GT_RESPONSE_CODE.ERROR_GENERIC)
            {
              Log.Error("PlayerTracking_CalculatePlaysThread.GTManageAutoPauseAndAutoExclude - no auto pause set");
            }
          }
        }
        // Returns true even when individual pause or end calls logged errors.
        return true;
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GTManageAutoPauseAndAutoExclude


    /// <summary>
    /// Reports in IsOpened whether the table has at least one gaming-table session whose cashier
    /// session is open. Returns false only when the query throws.
    /// </summary>
    private static Boolean IsGTSessionOpen(Int64 GamingTableId, SqlTransaction Trx, out Boolean IsOpened)
    {
      IsOpened = false;

      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        // COUNT always returns one row, so a table with no sessions gives 0, not null.
        _sql_txt.AppendLine("SELECT   COUNT(1)");
        _sql_txt.AppendLine("  FROM   GAMING_TABLES_SESSIONS ");
        _sql_txt.AppendLine(" INNER   JOIN CASHIER_SESSIONS ON CS_SESSION_ID = GTS_CASHIER_SESSION_ID");
        _sql_txt.AppendLine(" WHERE   GTS_GAMING_TABLE_ID = @pGamingTableID");
        _sql_txt.AppendLine("   AND   CS_STATUS = @pStatusOpened ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGamingTableID", SqlDbType.BigInt).Value = GamingTableId;
          _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

          Object _count_obj;
          _count_obj = _sql_cmd.ExecuteScalar();

          if (_count_obj != null && _count_obj != DBNull.Value)
          {
            Int32 _session_count;

            _session_count = (Int32)_count_obj;

            // Any open cashier session counts as open.
            if (_session_count >= 1)
            {
              IsOpened = true;
            }

            // More than one open cashier session still counts as open, but a warning is logged.
            if (_session_count > 1)
            {
              Log.Warning(String.Format("IsGTSessionOpen: More that one {0} open cashier session found. (GamingTableId: {1})", _session_count.ToString(), GamingTableId.ToString()));
            }
          }
        }

        // True means the query ran; the answer itself is in IsOpened.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // IsOpened stays false on an exception, but the caller goes by the return value and skips
      // the table.
      return false;
    } // iSGTSessionOpen

    /// <summary>
    /// Validates minimum and maximum current bets in context of the table they belong to.
    /// </summary>
    private static void ValidateGTPlaySessionMinMaxBet(Decimal TableMin, Decimal TableMax, Decimal CurrentBet, ref Decimal PlaySessionPlayedMin, ref Decimal PlaySessionPlayedMax)
    {
      // A zero or negative current bet leaves both recorded values unchanged.
      if (CurrentBet > 0)
      {
        // The caller passes the current bet as TableMin when the table has no limit, so that case
        // also lands here and records the bet itself.
        if (CurrentBet <= TableMin)
        {
          //Bet is outside allowed range, we consider the PlaySession to start playing at table min
          PlaySessionPlayedMin = TableMin;
        }
        else
        {
          //Take the minimum value between the player minimum and the current bet.
          PlaySessionPlayedMin = Math.Min(PlaySessionPlayedMin, CurrentBet);

          //No player minimum yet: take the current bet.
          PlaySessionPlayedMin = (PlaySessionPlayedMin == 0) ? CurrentBet : PlaySessionPlayedMin;
        }

        // A TableMax of 0 is treated as no upper limit, so the current bet is recorded.
        if (CurrentBet > TableMax)
        {
          //Bet is above table max: take table max, or the current bet when the table has no max.
          PlaySessionPlayedMax = (TableMax == 0) ? CurrentBet : TableMax;
        }
        else
        {
          // Within the limit, the recorded maximum only grows. Example: recorded 40 and bet 25
          // keeps 40.
          PlaySessionPlayedMax = Math.Max(PlaySessionPlayedMax, CurrentBet);
        }
      }
    }// ValidateGTPlaySessionMinMaxBet
  }

}
// WELVOLIA.Common
