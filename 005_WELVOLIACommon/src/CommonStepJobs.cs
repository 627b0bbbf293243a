/*
 * Runs periodic account maintenance jobs against the ACCOUNTS, ACCOUNT_MOVEMENTS and
 * ACCOUNT_POINTS_CACHE tables. The jobs zero the points of accounts idle for a configured number
 * of days, recalculate each account's holder level from points counted over a window, clear stale
 * points-cache rows, and execute a stored procedure for exchange rates. Init must run first: it
 * seeds the static last-run markers to yesterday and draws a random 0–10 minute shift that delays
 * the daily level and cache jobs. The public jobs return true both when they finish and when it is
 * not yet time to run, and false on a logged failure, so a caller can invoke them repeatedly. The
 * points, levels and cache jobs read candidate rows first, then change each account in its own
 * transaction, so a later failure does not undo accounts already committed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class CommonStepJobs
  {
    /// <summary>
    /// Closing time at which AccountsLevels last completed; a marker equal to or after today's
    /// closing time makes the level job skip, so it runs at most once per business day within this
    /// process.
    /// </summary>
    static DateTime m_last_running_accounts_levels;
    /// <summary>
    /// Opening time of the day on which ClearAccountPointsCache last finished its delete loop;
    /// equality with Misc.TodayOpening() skips further runs that day.
    /// </summary>
    static DateTime m_last_running_clear_account_points_cache;
    /// <summary>
    /// Calendar date of the last successful ManteinanceExchangeRates run, compared with
    /// DateTime.Today.
    /// </summary>
    static DateTime m_last_running_manteinance_exchange_rates;

    /// <summary>
    /// Random delay of 0 to 10 minutes (the upper bound 11 of Next is exclusive) added to the start
    /// thresholds of the level and cache jobs.
    /// </summary>
    static Int32    m_rand_minutes_shift;

    /// <summary>
    /// Must be called before any job: setting each marker to midnight of the previous day makes it
    /// differ from today's markers, so each job can run on its first eligible check.
    /// </summary>
    public static void Init()
    {
      m_last_running_accounts_levels = WGDB.Now.Date.AddDays(-1);
      m_last_running_clear_account_points_cache = WGDB.Now.Date.AddDays(-1);
      m_last_running_manteinance_exchange_rates = WGDB.Now.Date.AddDays(-1);
      // Seeded from Environment.TickCount; Next(0, 11) yields a whole number from 0 to 10.
      m_rand_minutes_shift = new Random(Environment.TickCount).Next(0, 11);
    }

    #region "Accounts Points Expiration"

    //------------------------------------------------------------------------------
    // Points Expiration.
    //
    public static bool AccountsPointsExpiration()
    {
      // Zeroes the points of accounts whose last activity falls in a 30-day band ending
      // PointsExpirationDays ago and that have no open play session, writing a PointsExpired
      // movement for each. Returns false only when the candidate query fails; per-account failures
      // are logged and skipped.
      int _points_expiration_days_exp;
      DataTable _dt_accounts_expired;

      // A missing or non-numeric parameter becomes 0, and the clamp below turns negatives into 0;
      // in both cases expiration is off and the job reports success.
      if (!Int32.TryParse(Misc.ReadGeneralParams("PlayerTracking", "PointsExpirationDays"), out _points_expiration_days_exp))
      {
        _points_expiration_days_exp = 0;
      }

      _points_expiration_days_exp = Math.Max(0, _points_expiration_days_exp);
      if (_points_expiration_days_exp == 0)
      {
        return true;
      }
      try
      {
        using (DB_TRX _db_Trx = new DB_TRX())
        {
          // Example: with 90 expiration days, till is now minus 90 days and from is now minus 120
          // days; an account last active 100 days ago is selected, one active 130 days ago is not,
          // because only this 30-day band is scanned on each run.
          DateTime _points_last_activity_date_till= WGDB.Now.AddDays(-1 * _points_expiration_days_exp);
          DateTime _points_last_activity_date_from = _points_last_activity_date_till.AddDays(-30);

          StringBuilder _sb = new StringBuilder();
          _sb.AppendLine("SELECT   AC_ACCOUNT_ID ");
          _sb.AppendLine("       , AC_POINTS ");
          _sb.AppendLine("       , AC_LAST_ACTIVITY ");
          // The index hint forces the range scan on AC_LAST_ACTIVITY through IX_ac_last_activity.
          _sb.AppendLine("  FROM   ACCOUNTS WITH (INDEX (IX_ac_last_activity)) ");
          _sb.AppendLine(" WHERE   AC_LAST_ACTIVITY >= @pLastActivity1 ");
          _sb.AppendLine("   AND   AC_LAST_ACTIVITY <  @pLastActivity2 ");
          _sb.AppendLine("   AND   AC_POINTS                                      > 0 ");
          // Accounts in a play session are left out here and are checked again by the UPDATE in
          // ExpireAccountPoints.
          _sb.AppendLine("   AND   AC_CURRENT_PLAY_SESSION_ID IS NULL ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_Trx.SqlTransaction.Connection, _db_Trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pLastActivity1", SqlDbType.DateTime).Value = _points_last_activity_date_from;
            _cmd.Parameters.Add("@pLastActivity2", SqlDbType.DateTime).Value = _points_last_activity_date_till;

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _dt_accounts_expired = new DataTable("ACCOUNTS");
              _da.Fill(_dt_accounts_expired);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      // Each candidate gets its own transaction, committed only when ExpireAccountPoints returns
      // true; otherwise the DB_TRX is disposed without a commit.
      foreach (DataRow _dr in _dt_accounts_expired.Rows)
      {
        try
        {
          using (DB_TRX _db_Trx = new DB_TRX())
          {
            if (ExpireAccountPoints(_dr, _db_Trx.SqlTransaction))
            {
              _db_Trx.Commit();
            }
          }
        }
        catch (Exception _ex)
        {
          // The exception is logged and the loop moves on to the next account.
          Log.Exception(_ex);
        }
      }
      return true;
    } // AccountsPointsExpiration

    /// <summary>
    /// Zeroes one account's points only if the row still holds the points and last activity read by
    /// the selection query and has no open play session. An account that played or changed points
    /// since then matches 0 rows, and false is returned. It then records a PointsExpired movement
    /// for the removed points in the same transaction. Any exception yields false, and the caller
    /// decides on the commit.
    /// </summary>
    private static Boolean ExpireAccountPoints(DataRow DataRowAccount, SqlTransaction SqlTrx)
    {
      StringBuilder    _sb;
      Int64            _account_id;
      Decimal          _account_points;
      DateTime         _account_last_activity;

      _account_id = (Int64)DataRowAccount["AC_ACCOUNT_ID"];
      _account_points = (Decimal)DataRowAccount["AC_POINTS"];
      _account_last_activity = (DateTime)DataRowAccount["AC_LAST_ACTIVITY"];

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   ACCOUNTS ");
      _sb.AppendLine("   SET   AC_POINTS        = 0 ");
      _sb.AppendLine(" WHERE   AC_ACCOUNT_ID    = @pAccountId ");
      _sb.AppendLine("   AND   AC_POINTS        = @pPoints ");
      _sb.AppendLine("   AND   AC_LAST_ACTIVITY = @pLastActivity ");
      _sb.AppendLine("   AND   AC_CURRENT_PLAY_SESSION_ID IS NULL ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId",    SqlDbType.BigInt).Value   = _account_id;
          _cmd.Parameters.Add("@pPoints",       SqlDbType.Money).Value    = _account_points;
          _cmd.Parameters.Add("@pLastActivity", SqlDbType.DateTime).Value = _account_last_activity;

          // Anything other than exactly one affected row means the account changed after it was
          // selected.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        // The movement is saved with the same SqlTrx as the update, so both are committed together
        // by the caller.
        var _account_movement = new AccountMovementsTable(0, "");
        if (!_account_movement.Add(0, _account_id, MovementType.PointsExpired, _account_points, _account_points, 0, 0))
        {
          return false;
        }

        if (!_account_movement.Save(SqlTrx))
        {
          return false;
        }        
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
    #endregion

    #region "Accounts Levels"

    //------------------------------------------------------------------------------
    // Accounts Levels.
    //
    public static Boolean AccountsLevels(SqlConnection SqlConn)
    {
      // Recomputes holder levels once per business day, after today's closing hour plus 15 minutes
      // and the random shift. The selection covers every account at level 1 or above that was
      // active within the last _max_days days. For each, it sums qualifying movements over the
      // counting window before today's closing and syncs those sums into three customer buckets.
      // It then decides the new level and expiration and writes any change in a transaction of its
      // own. A bad level configuration, a bucket sync failure or an exception while updating
      // returns false without advancing the run marker, so the next call retries.
      SqlCommand  _cmd;
      DataTable   _dt_account_levels;
      StringBuilder _sb;
      Int32 _closing_time;
      Int32[] _points_to_enter_level;
      Int32[] _points_to_remain_level;
      Int32[] _days_no_activity_level;
      Int32[] _days_on_level;
      DateTime?[] _level_expiration;
      DateTime _now_closing;
      Int32 _days_counting_points;
      Boolean _expiration_is_fixed;
      DateTime _expiration_fixed_date;
      Int32 _max_days;
      GeneralParam.Dictionary _params;

      _params = GeneralParam.GetDictionary();

      _closing_time = _params.GetInt32("BralaviaGUI", "ClosingTime");

      // ClosingTime is an hour offset added to today's midnight, e.g. 8 gives 08:00 today.
      _now_closing = WGDB.Now.Date.AddHours(_closing_time);

      // Example: with closing at 08:00 and a shift of 7, every call before 08:22 returns
      // immediately.
      if (WGDB.Now < _now_closing.AddMinutes(15 + m_rand_minutes_shift))
      {
        return true;
      }

      // A marker equal to today's closing means the job already completed for this business day.
      if (m_last_running_accounts_levels >= _now_closing)
      {
        return true;
      }

      _days_counting_points = _params.GetInt32("PlayerTracking", "Levels.DaysCountingPoints");

      // The arrays are indexed by level number 0 to 4; slots 0 and 1 stay zero or null, so level 1
      // has no entry threshold, no inactivity limit and no expiration.
      _points_to_enter_level  = new Int32[5];
      _points_to_remain_level = new Int32[5];
      _days_no_activity_level = new Int32[5];
      _days_on_level          = new Int32[5];
      _level_expiration       = new DateTime?[5];

      // Reports whether level expirations are pinned to a fixed date rather than counted forward
      // from today's closing.
      Accounts.GetMinExpiration(out _expiration_is_fixed, out _expiration_fixed_date);

      // Activity look-back in days, e.g. 365 counting days gives 765, which becomes @pMaxDays in
      // the query.
      _max_days = 400 + _days_counting_points;

      for (int _i = 0; _i < 5; _i++)
      {
        if (_i <= 1)
        {
          _points_to_enter_level[_i]  = 0;
          _points_to_remain_level[_i] = 0;
          _days_no_activity_level[_i] = 0;
          _days_on_level[_i]          = 0;
          _level_expiration[_i]       = null;
        }
        else
        {
          _points_to_enter_level[_i]  = _params.GetInt32("PlayerTracking", "Level" + _i.ToString("00") + ".PointsToEnter");
          _points_to_remain_level[_i] = _params.GetInt32("PlayerTracking", "Level" + _i.ToString("00") + ".PointsToKeep");
          _days_no_activity_level[_i] = _params.GetInt32("PlayerTracking", "Level" + _i.ToString("00") + ".MaxDaysNoActivity", 0);
          // DaysOnLevel is forced to at least 1, so a granted level never expires at the same
          // closing at which it was granted.
          _days_on_level[_i]          = Math.Max(1, _params.GetInt32("PlayerTracking", "Level" + _i.ToString("00") + ".DaysOnLevel"));

          // Levels 2 to 4 must have a positive entry threshold; otherwise the whole run aborts
          // before touching any account.
          if (_points_to_enter_level[_i] <= 0)
          {
            Log.Error(String.Format("Points to enter level {0}: {1}", _i, _points_to_enter_level[_i]));

            return false;
          }

          // Example: closing at 08:00 today with 30 days on level gives an expiration 30 days
          // later at 08:00.
          _level_expiration[_i] = _now_closing.AddDays(_days_on_level[_i]);

          // With a fixed expiration date, a computed expiration after that date rolls to the same
          // date one year later, and one on or before it is replaced by the fixed date itself.
          if (_expiration_is_fixed)
          {
            if (_level_expiration[_i] > _expiration_fixed_date)
            {
              _level_expiration[_i] = _expiration_fixed_date.AddYears(1);
            }
            else
            {
              _level_expiration[_i] = _expiration_fixed_date;
            }
          }
        }
      }

      // Redrawn once the time checks pass, so the next day's level run and the cache job's
      // threshold use a new delay.
      m_rand_minutes_shift = new Random(Environment.TickCount).Next(0, 11);

      _dt_account_levels = new DataTable("ACCOUNTS");
      SqlDataAdapter _da = new SqlDataAdapter();

      // Data Adapter
      _cmd = new SqlCommand();
      _cmd.Connection = SqlConn;
      // Allows the aggregate query up to 900 seconds before the command times out.
      _cmd.CommandTimeout = 900;
      _da.SelectCommand = _cmd;

      _sb = new StringBuilder();
      _sb.AppendLine("                                                                                                          ");
      _sb.AppendLine("declare @pCountFromDate      datetime                                                                     ");
      _sb.AppendLine("declare @pLastActivity       datetime                                                                     ");
      _sb.AppendLine("                                                                                                          ");
      // Movements are counted from today's closing minus the counting window up to, but not
      // including, today's closing.
      _sb.AppendLine("set @pCountFromDate  = DATEADD (DAY, -@pDaysCountingPoints,  @pToday)                                     ");
      _sb.AppendLine("set @pLastActivity   = DATEADD (DAY, -@pMaxDays,             @pToday)                                     ");
      _sb.AppendLine("                                                                                                          ");
      // The OLD_ and NEW_ columns start as copies; the loop overwrites NEW_LEVEL and
      // NEW_EXPIRATION, and AccountLevelsUpdate reads both pairs back from the row.
      _sb.AppendLine("SELECT   AC.ACCOUNT_ID      AS ACCOUNT_ID                                                                 ");
      _sb.AppendLine("       , LEVEL              AS OLD_LEVEL                                                                  ");
      _sb.AppendLine("       , EXPIRATION         AS OLD_EXPIRATION                                                             ");
      _sb.AppendLine("       , LEVEL              AS NEW_LEVEL                                                                  ");
      _sb.AppendLine("       , EXPIRATION         AS NEW_EXPIRATION                                                             ");
      _sb.AppendLine("       , ISNULL (POINTS, 0) AS POINTS                                                                     ");
      _sb.AppendLine("       , ISNULL(POINTS_GENERATED, 0)    AS POINTS_GENERATED                                               ");
      _sb.AppendLine("       , ISNULL (POINTS_DISCRETIONAL, 0) AS POINTS_DISCRETIONAL                                           ");
      _sb.AppendLine("       , LAST_ACTIVITY      AS LAST_ACTIVITY                                                              ");
      _sb.AppendLine("FROM                                                                                                      ");
      _sb.AppendLine("(                                                                                                         ");
      _sb.AppendLine("--                                                                                                        ");
      _sb.AppendLine("-- Account Level Expired Expiration                                                                       ");
      _sb.AppendLine("--                                                                                                        ");
      _sb.AppendLine("    SELECT   AC_ACCOUNT_ID              AS ACCOUNT_ID                                                     ");
      _sb.AppendLine("           , AC_HOLDER_LEVEL            AS LEVEL                                                          ");
      _sb.AppendLine("           , AC_HOLDER_LEVEL_EXPIRATION AS EXPIRATION                                                     ");
      _sb.AppendLine("           , AC_LAST_ACTIVITY           AS LAST_ACTIVITY                                                  ");
      _sb.AppendLine("      FROM   ACCOUNTS WITH (INDEX (IX_ac_last_activity))                                                  ");
      _sb.AppendLine("     WHERE   AC_LAST_ACTIVITY >= @pLastActivity                                                           ");
      _sb.AppendLine("       AND   AC_HOLDER_LEVEL  >= 1                                                                        ");
      _sb.AppendLine("                                                                                                          ");
      _sb.AppendLine(") AC                                                                                                      ");
      _sb.AppendLine("LEFT JOIN                                                                                                 ");
      _sb.AppendLine("(                                                                                                         ");
      _sb.AppendLine("--                                                                                                        ");
      _sb.AppendLine("-- Account Points                                                                                         ");
      _sb.AppendLine("--                                                                                                        ");
      _sb.AppendLine("    SELECT   AM_ACCOUNT_ID      AS ACCOUNT_ID                                                             ");
      // POINTS adds every selected type's add amount, except expirations and manual subtractions,
      // which count as negative sub amounts, and manual sets, which count add minus sub.
      _sb.AppendLine("           , SUM( CASE WHEN AM_TYPE = @pExpirationPointsLevel THEN (0 - AM_SUB_AMOUNT)                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualSubPointsLevel  THEN (0 - AM_SUB_AMOUNT)                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualSetPointsLevel  THEN (AM_ADD_AMOUNT - AM_SUB_AMOUNT)        ");
      _sb.AppendLine("                       ELSE AM_ADD_AMOUNT END) AS POINTS                                                  ");
      _sb.AppendLine("                                                                                                          ");
      // POINTS_GENERATED counts only awarded and bucket-level adds, minus expirations; every other
      // type contributes 0.
      _sb.AppendLine("           , SUM( CASE WHEN AM_TYPE = @pPointsAwarded               THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pBucketIdPointsLevel         THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pExpirationPointsLevel       THEN (0 - AM_SUB_AMOUNT)              ");
      _sb.AppendLine("                       ELSE 0 END) AS POINTS_GENERATED                                                    ");
      _sb.AppendLine("                                                                                                          ");
      // POINTS_DISCRETIONAL covers the manually added, imported, manual add/sub/set and
      // discretional add/sub/set types, with subtractions negative and sets as add minus sub.
      _sb.AppendLine("           , SUM( CASE WHEN AM_TYPE = @pManuallyAddedPointsForLevel THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pImportedPointsForLevel      THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pImportedPointsHistory       THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualAddPointsLevel        THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualSubPointsLevel        THEN (0 - AM_SUB_AMOUNT)              ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualSetPointsLevel        THEN (AM_ADD_AMOUNT - AM_SUB_AMOUNT)  ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualDiscAddPointsLevel        THEN AM_ADD_AMOUNT                    ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualDiscSubPointsLevel        THEN (0 - AM_SUB_AMOUNT)              ");
      _sb.AppendLine("                       WHEN AM_TYPE = @pManualDiscSetPointsLevel        THEN (AM_ADD_AMOUNT - AM_SUB_AMOUNT)  ");
      _sb.AppendLine("                       ELSE 0 END) AS POINTS_DISCRETIONAL                                                 ");
      _sb.AppendLine("                                                                                                          ");
      _sb.AppendLine("      FROM   ACCOUNT_MOVEMENTS WITH (INDEX (IX_type_date_account))                                        ");
      _sb.AppendLine("     WHERE   AM_TYPE IN ( @pPointsAwarded                                                                 ");
      _sb.AppendLine("                        , @pManuallyAddedPointsForLevel                                                   ");
      _sb.AppendLine("                        , @pImportedPointsForLevel                                                        ");
      _sb.AppendLine("                        , @pImportedPointsHistory                                                         ");
      _sb.AppendLine("                        , @pBucketIdPointsLevel                                                           ");
      _sb.AppendLine("                        , @pExpirationPointsLevel                                                         ");
      _sb.AppendLine("                        , @pManualDiscAddPointsLevel                                                          ");
      _sb.AppendLine("                        , @pManualDiscSubPointsLevel                                                          ");
      _sb.AppendLine("                        , @pManualDiscSetPointsLevel                                                          ");
      _sb.AppendLine("                        , @pManualAddPointsLevel                                                          ");
      _sb.AppendLine("                        , @pManualSubPointsLevel                                                          ");
      _sb.AppendLine("                        , @pManualSetPointsLevel)                                                         ");
      _sb.AppendLine("       AND   AM_DATETIME  >= @pCountFromDate                                                              ");
      _sb.AppendLine("       AND   AM_DATETIME  <  @pToday                                                                      ");
      _sb.AppendLine("  GROUP BY   AM_ACCOUNT_ID                                                                                ");
      _sb.AppendLine("                                                                                                          ");
      // The LEFT JOIN keeps accounts with no movements in the window; their sums come out as 0
      // through ISNULL.
      _sb.AppendLine(") PO ON AC.ACCOUNT_ID = PO.ACCOUNT_ID                                                                     ");
      _sb.AppendLine("                                                                                                          ");
      _sb.AppendLine("WHERE ( LEVEL >= 1 )                                                                                      ");
      _sb.AppendLine("                                                                                                          ");

      _cmd.CommandText = _sb.ToString();

      // Today
      _cmd.Parameters.Add("@pToday", SqlDbType.DateTime).Value = _now_closing;

      // Days counting points
      _cmd.Parameters.Add("@pDaysCountingPoints", SqlDbType.Int).Value = _days_counting_points;

      // Points to enter level 02
      _cmd.Parameters.Add("@pPointsToEnterLevel02", SqlDbType.Int).Value = _points_to_enter_level[2];

      // End max days no activity
      _cmd.Parameters.Add("@pMaxDays", SqlDbType.Int).Value = _max_days;

      // Movement Types
      _cmd.Parameters.Add("@pPointsAwarded", SqlDbType.Int).Value = 36;
      // Movement type codes bound to the parameter names that the IN list and CASE expressions
      // test against AM_TYPE.
      _cmd.Parameters.Add("@pBucketIdPointsLevel", SqlDbType.Int).Value = 1102;
      _cmd.Parameters.Add("@pExpirationPointsLevel", SqlDbType.Int).Value = 1202;
      _cmd.Parameters.Add("@pImportedPointsForLevel", SqlDbType.Int).Value = 72;
      _cmd.Parameters.Add("@pImportedPointsHistory", SqlDbType.Int).Value = 73;
      _cmd.Parameters.Add("@pManuallyAddedPointsForLevel", SqlDbType.Int).Value = 68;
      _cmd.Parameters.Add("@pManualAddPointsLevel", SqlDbType.Int).Value = 1302;
      _cmd.Parameters.Add("@pManualSubPointsLevel", SqlDbType.Int).Value = 1402;
      _cmd.Parameters.Add("@pManualSetPointsLevel", SqlDbType.Int).Value = 1502;
      _cmd.Parameters.Add("@pManualDiscAddPointsLevel", SqlDbType.Int).Value = 1309;
      _cmd.Parameters.Add("@pManualDiscSubPointsLevel", SqlDbType.Int).Value = 1409;
      _cmd.Parameters.Add("@pManualDiscSetPointsLevel", SqlDbType.Int).Value = 1509;

      // The fill opens and closes SqlConn on its own only if it is not already open; exceptions
      // from it are not caught in this method.
      _da.Fill(_dt_account_levels);

      foreach (DataRow _dr in _dt_account_levels.Rows)
      {
        Int32 _new_level;
        Decimal _points;
        Decimal _points_discretional;
        Decimal _points_generated;
        Int32 _old_level;
        Boolean _update;
        Boolean _do_calculation;
        DateTime _last_activity;
        TimeSpan _last_activity_days;
        DateTime? _expiration;

        _points = (Decimal)_dr["POINTS"];
        _points_discretional = (Decimal)_dr["POINTS_DISCRETIONAL"];
        _points_generated = (Decimal)_dr["POINTS_GENERATED"];

        _old_level = (Int32)_dr["OLD_LEVEL"];
        _expiration = null;
        if (!_dr.IsNull("OLD_EXPIRATION"))
        {
          _expiration = (DateTime)_dr["OLD_EXPIRATION"];
        }

        _new_level = _old_level;
        _update = false;
        _do_calculation = true;

        // Bucket sync runs for each selected account even when its level will not change, and a
        // sync failure stops the whole run.
        if (_old_level >= 1)
        {
          if (!SynchronizeBucket_LevelPoints((Int64)_dr["ACCOUNT_ID"],
                                            _points,
                                            _points_discretional,
                                            _points_generated))
          {
            return false;
          }

          // A level-1 account below the level-2 entry threshold cannot move, so no level or
          // expiration update is made for it.
          if (_old_level == 1
           && _points < _points_to_enter_level[2])
          {
          }
          else
          {
            _last_activity = (DateTime)_dr["LAST_ACTIVITY"];
            // Days are measured back from today's closing, and the (int) casts below truncate,
            // e.g. 30 days and 23 hours counts as 30.
            _last_activity_days = _now_closing - _last_activity;

            if (_old_level > 1)
            {
              // An account above level 1 is reset for recalculation once its expiration has
              // passed; a null expiration compares today's closing with itself and so also counts
              // as passed.
              if (_now_closing >= (_expiration != null ? (DateTime)_dr["OLD_EXPIRATION"] : _now_closing))
              {
                _update = true;
              }

              // Reaching the current level's inactivity limit resets the account and turns off the
              // upward search, so it ends at level 1.
              if (_days_no_activity_level[_old_level] > 0
               && (int)_last_activity_days.TotalDays >= _days_no_activity_level[_old_level])
              {
                _update = true;
                _do_calculation = false;
              }

              // Falling below the keep threshold also resets to level 1, but the upward search
              // still runs and can lift the account straight back.
              if (_points < (Decimal)_points_to_remain_level[_old_level])
              {
                _update = true;
              }
            }

            if (_update)
            {
              _new_level = 1;
            }

            if (_do_calculation)
            {
              // Climbs from one above the current level, stopping at the first level whose entry
              // threshold is not met and skipping, without stopping, a level whose inactivity
              // limit is reached. Example: thresholds 1000, 5000 and 20000 for levels 2 to 4, no
              // limits, 6000 points from level 1 gives level 3.
              for (int _idx_level = _new_level + 1; _idx_level < 5; _idx_level++)
              {
                if (_points < (Decimal)_points_to_enter_level[_idx_level])
                {
                  break;
                }

                if (_days_no_activity_level[_idx_level] <= 0
                  || (int)_last_activity_days.TotalDays < _days_no_activity_level[_idx_level])
                {
                  _new_level = _idx_level;
                }
              }
            }

            // Keeps the result at level 1 or above, so the level arrays are read from index 1 up.
            _new_level = Math.Max(1, _new_level);

            // A changed level takes that level's precomputed expiration, which is null for level
            // 1.
            if (_new_level != _old_level)
            {
              _expiration = _level_expiration[_new_level];
            }
            else
            {
              if (_new_level <= 1)
              {
                _expiration = _level_expiration[1];
              }
              else
              {
                // For an unchanged level above 1, a fixed expiration is replaced only after a
                // reset that regains the same level; otherwise the expiration is renewed from
                // today's closing whenever points still meet the entry threshold.
                if (_expiration_is_fixed)
                {
                  if (_update)
                  {
                    _expiration = _level_expiration[_new_level];
                  }
                }
                else
                {
                  if (_points >= (Decimal)_points_to_enter_level[_new_level])
                  {
                    _expiration = _level_expiration[_new_level];
                  }
                }
              }
            }

            _dr["NEW_LEVEL"] = _new_level;
            if (_expiration != null)
            {
              _dr["NEW_EXPIRATION"] = _expiration;
            }
            else
            {
              _dr["NEW_EXPIRATION"] = DBNull.Value;
            }

            // Writes only when the level changed, exactly one of the expirations is null, or both
            // are set and differ.
            if (_new_level != _old_level
              || (_expiration != null) != (!_dr.IsNull("OLD_EXPIRATION")) // One is null and the other not
              || (_expiration != null && !_dr.IsNull("OLD_EXPIRATION") && _expiration != (DateTime)_dr["OLD_EXPIRATION"])) // Both are not null and they differ
            {
              try
              {
                using (DB_TRX _db_Trx = new DB_TRX())
                {
                  // Each account is committed or rolled back on its own; an exception ends the run
                  // without advancing the marker.
                  if (AccountLevelsUpdate(_dr, _now_closing, _db_Trx.SqlTransaction))
                  {
                    _db_Trx.Commit();
                  }
                  else
                  {
                    _db_Trx.Rollback();
                  }
                }
              }
              catch (Exception _ex)
              {
                Log.Exception(_ex);

                return false;
              }
            }
          }
        }
      }

      // Set only after every row was processed without an early return, which stops further runs
      // until the next closing.
      m_last_running_accounts_levels = _now_closing;

      return true;
    } // Accounts Levels

    /// <summary>
    /// Sets the generated value of the redemption, player-tracking and discretional buckets to the
    /// three sums in one transaction. The commit happens only when all three updates succeed; any
    /// failure or exception returns false.
    /// </summary>
    private static Boolean SynchronizeBucket_LevelPoints(Int64 AccountId, Decimal Points, Decimal Points_Discretional, Decimal Points_Generated)
    {
      try
      {
        using (DB_TRX _db_Trx = new DB_TRX())
        {
          if (BucketsUpdate.UpdateCustomerBucket(AccountId, Buckets.BucketId.RedemptionPoints, null, Points,
                                           Buckets.BucketOperation.SET_GENERATED, true, true, _db_Trx.SqlTransaction))
          {
            if (BucketsUpdate.UpdateCustomerBucket(AccountId, Buckets.BucketId.PlayerTrackingPoints, null, Points_Generated,
                                    Buckets.BucketOperation.SET_GENERATED, true, true, _db_Trx.SqlTransaction))
            {
              if (BucketsUpdate.UpdateCustomerBucket(AccountId, Buckets.BucketId.PlayerTrackingDiscretionalPoints, null, Points_Discretional,
                                           Buckets.BucketOperation.SET_GENERATED, true, true, _db_Trx.SqlTransaction))
              {
                _db_Trx.Commit();
                return true;
              }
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
    #endregion

    #region "Account Levels Update"
    /// <summary>
    /// Applies one row's NEW_LEVEL and NEW_EXPIRATION, guarded by AC_HOLDER_LEVEL still being
    /// OLD_LEVEL. For a real level change it then records an operation, skipped when
    /// MultiSite.IsCenter is set, plus a HolderLevelChanged movement and any configured block.
    /// Returns false when the guard or a later step fails, and the caller then rolls back.
    /// </summary>
    private static Boolean AccountLevelsUpdate(DataRow Row, DateTime OpenDateTime, SqlTransaction SqlTrx)
    {
      try
      {
        SqlCommand _sql_command;
        Int64 _account_id;
        Decimal _points;
        Int64 _operation_id;
        SqlDataReader _sql_reader;
        Int32 _new_level;
        Int32 _old_level;
        Int32 _level_host;

        Boolean _block_unblock = GeneralParam.GetBoolean("MultiSite", "IsCenter", false);

        _account_id = (Int64)Row["ACCOUNT_ID"];
        _new_level = (Int32)Row["NEW_LEVEL"];
        _old_level = (Int32)Row["OLD_LEVEL"];
        _level_host = 0;
#region sql_query
        // AC_HOLDER_LEVEL_NOTIFY accumulates the signed level difference, e.g. 3 to 1 adds -2, and
        // level 1 always gets a null expiration. The trailing SELECT returns the redemption bucket
        // balance and stored level only when the UPDATE hit exactly one row.
        _sql_command = new SqlCommand(" UPDATE   ACCOUNTS "
                                    + "    SET   AC_HOLDER_LEVEL            = @pNewLevel "
                                    + "        , AC_HOLDER_LEVEL_NOTIFY     = ISNULL (AC_HOLDER_LEVEL_NOTIFY, 0) + (@pNewLevel - @pOldLevel) "
                                    + "        , AC_HOLDER_LEVEL_ENTERED    = CASE WHEN (@pNewLevel <> @pOldLevel) THEN @pOpenDateTime ELSE AC_HOLDER_LEVEL_ENTERED END "
                                    + "        , AC_HOLDER_LEVEL_EXPIRATION = CASE WHEN (@pNewLevel = 1)           THEN NULL    ELSE @pLevelExpiration END "
                                    + "  WHERE   AC_ACCOUNT_ID   = @pAccountId "
                                    + "    AND   AC_HOLDER_LEVEL = @pOldLevel "
                                    + "; IF (@@ROWCOUNT = 1) "
                                    + "    SELECT   ISNULL(CBU_VALUE, 0) AC_POINTS" 
                                    + ",            AC_HOLDER_LEVEL        FROM   ACCOUNTS LEFT JOIN CUSTOMER_BUCKET ON CBU_CUSTOMER_ID = @pAccountId AND CBU_BUCKET_ID = @pBucketId" 
                                    + "      WHERE   AC_ACCOUNT_ID = @pAccountId ",
                                    SqlTrx.Connection, SqlTrx);
#endregion
        _sql_command.Parameters.Add("@pAccountId",  SqlDbType.BigInt).Value = _account_id;
        _sql_command.Parameters.Add("@pNewLevel",   SqlDbType.Int).Value = _new_level;
        _sql_command.Parameters.Add("@pOldLevel",   SqlDbType.Int).Value = _old_level;
        _sql_command.Parameters.Add("@pOpenDateTime", SqlDbType.DateTime).Value = OpenDateTime;
        _sql_command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = Buckets.BucketId.RedemptionPoints;
        if (Row.IsNull("NEW_EXPIRATION"))
        {
          _sql_command.Parameters.Add("@pLevelExpiration", SqlDbType.DateTime).Value = DBNull.Value;
        }
        else
        {
          _sql_command.Parameters.Add("@pLevelExpiration", SqlDbType.DateTime).Value = (DateTime)Row["NEW_EXPIRATION"];
        }

        // If the guard failed, no row is read and _level_host stays 0, which never equals a new
        // level of 1 or more, so false is returned.
        _points = 0;
        _sql_reader = _sql_command.ExecuteReader();
        if (_sql_reader.Read()) {
          _points = _sql_reader.GetDecimal(0);
          _level_host = _sql_reader.GetInt32(1);
        }
        _sql_reader.Close();

        if (_level_host != _new_level)
        {
          return false;
        }

        if (_new_level != _old_level)
        {
          _operation_id = 0;
          if (!_block_unblock)
          {
            // Old and new levels are packed as old * 100 + new, e.g. 3 to 2 gives 302.
            Operations.DB_InsertOperation(OperationCode.HOLDER_LEVEL_CHANGED, _account_id, 0, 0, 0, 0, 0, _old_level * 100 + _new_level, 0, String.Empty, out _operation_id, SqlTrx);
          }

          // The movement carries the redemption balance read back above and is saved in the
          // caller's transaction.
          var _account_movement = new AccountMovementsTable(0, "");
          if(!_account_movement.Add(_operation_id, _account_id, MovementType.HolderLevelChanged, _points, _old_level, _new_level, _points))
          {
            return false;
          }

          if(!_account_movement.Save(SqlTrx))
          {
            return false;
          }          
          
          // Blocking runs in the same transaction, so a failure here rolls back the level change
          // as well.
          if (!BlockAccountOnUpgradeDowngrade(_old_level, _new_level, _account_id, SqlTrx))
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
    /// Blocks and / or unblocks the account according to the general parameters
    /// </summary>
    private static bool BlockAccountOnUpgradeDowngrade(Int32 OldLevel, Int32 NewLevel, Int64 AccountID, SqlTransaction SqlTrx)
    {
      // Reads the UpgradeDowngradeAction parameter of the level being left and of the level being
      // entered. Both is reduced to BlockOnLeave for the old level and BlockOnEnter for the new
      // one. If neither applies, nothing is done and true is returned. Otherwise it loads the card
      // data and runs AccountBlockUnblock with an upgrade or downgrade source chosen by the
      // direction of the change.
      if (OldLevel == NewLevel)
      {
        return true;
      }
      try
      {
        // The key is built with a literal 0 before the level, e.g. level 3 reads
        // Level03.UpgradeDowngradeAction.
        UpgradeDowngradeAction _upgrade_downgrade_action_on_leave = (UpgradeDowngradeAction)GeneralParam.GetInt32("PlayerTracking", String.Format("Level0{0}.UpgradeDowngradeAction", OldLevel));
        UpgradeDowngradeAction _upgrade_downgrade_action_on_enter = (UpgradeDowngradeAction)GeneralParam.GetInt32("PlayerTracking", String.Format("Level0{0}.UpgradeDowngradeAction", NewLevel));

        if (_upgrade_downgrade_action_on_leave == UpgradeDowngradeAction.Both)
        {
          _upgrade_downgrade_action_on_leave = UpgradeDowngradeAction.BlockOnLeave;
        }
        if (_upgrade_downgrade_action_on_enter == UpgradeDowngradeAction.Both)
        {
          _upgrade_downgrade_action_on_enter = UpgradeDowngradeAction.BlockOnEnter;
        }

        if (_upgrade_downgrade_action_on_leave != UpgradeDowngradeAction.BlockOnLeave && _upgrade_downgrade_action_on_enter != UpgradeDowngradeAction.BlockOnEnter)
        {
          return true;
        }

        AccountBlockUnblockSource _block_unblock_source;
        String _block_unblock_description;
        CardData _account_data = new CardData();
        CardData.DB_CardGetAllData(AccountID, _account_data);

        if (NewLevel > OldLevel)
        {
          _block_unblock_source = AccountBlockUnblockSource.SYSTEM_LEVEL_UPGRADE;
          _block_unblock_description = Resource.String("STR_UC_CARD_BLOCK_DESCRIPTION_HOLDER_LEVEL_UPGRADE");
        }
        else
        {
          _block_unblock_source = AccountBlockUnblockSource.SYSTEM_LEVEL_DOWNGRADE;
          _block_unblock_description = Resource.String("STR_UC_CARD_BLOCK_DESCRIPTION_HOLDER_LEVEL_DOWNGRADE");
        }

        CashierSessionInfo _cashier_session_info;
        // When no system cashier session is returned, an empty session info with zero ids and
        // blank names is used.
        _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        if (_cashier_session_info == null)
        {
          _cashier_session_info = new CashierSessionInfo();
          _cashier_session_info.AuthorizedByUserName = "";
          _cashier_session_info.TerminalId = 0;
          _cashier_session_info.TerminalName = "";
          _cashier_session_info.CashierSessionId = 0;
        }

        AccountBlockUnblock _block_unblock_account = new AccountBlockUnblock(_account_data, _block_unblock_source, _block_unblock_description, false);
        if (_block_unblock_account.ProceedToBlockUnblockAccount(_cashier_session_info, SqlTrx))
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion

    #region "Account Points Cache"

    /// <summary>
    /// Delete points for the terminals before today
    /// </summary>
    public static Boolean ClearAccountPointsCache()
    {
      // Once per business day, 10 minutes plus the random shift after today's opening, deletes
      // ACCOUNT_POINTS_CACHE rows dated before that opening, one account per transaction. A failed
      // delete is logged and skipped, and the marker is still set after the loop, so the day is
      // not retried.
      DataTable _dt;
      StringBuilder _sb;
      SqlConnection _sql_conn = null;
      SqlTransaction _sql_trx = null;

      // Example: with opening at 06:00 and a shift of 4, calls before 06:14 return true without
      // work.
      if (m_last_running_clear_account_points_cache == Misc.TodayOpening() ||
          WGDB.Now < Misc.TodayOpening().AddMinutes(10 + m_rand_minutes_shift))
      {
        return true;
      }

      try
      {
        using (DB_TRX _db_Trx = new DB_TRX())
        {
          _sb = new StringBuilder();
          _sb.AppendLine("SELECT   APC_ACCOUNT_ID ");
          _sb.AppendLine("       , APC_TODAY ");
          _sb.AppendLine("  FROM   ACCOUNT_POINTS_CACHE ");
          _sb.AppendLine(" WHERE   APC_TODAY < @pOpenToday ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_Trx.SqlTransaction.Connection, _db_Trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pOpenToday", SqlDbType.DateTime).Value = Misc.TodayOpening();

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _dt = new DataTable("ACCOUNT_POINTS_CACHE");
              _da.Fill(_dt);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      // With no stale rows, true is returned without setting the marker, so the query runs again
      // on the next call.
      if (_dt.Rows.Count == 0)
      {
        return true;
      }

      _sb = new StringBuilder();
      _sb.AppendLine("DELETE   FROM ACCOUNT_POINTS_CACHE ");
      _sb.AppendLine(" WHERE   APC_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine("   AND   APC_TODAY < @pOpenToday ");

      try
      {
        // One connection serves every delete, and the finally block closes it.
        _sql_conn = WGDB.Connection();

        foreach (DataRow _dr in _dt.Rows)
        {
          // Each row gets a new transaction; an account listed twice simply deletes nothing the
          // second time.
          _sql_trx = _sql_conn.BeginTransaction();

          try
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
            {
              _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = (Int64)_dr["APC_ACCOUNT_ID"];
              _cmd.Parameters.Add("@pOpenToday", SqlDbType.DateTime).Value = Misc.TodayOpening();

              _cmd.ExecuteNonQuery();
            }

            // After a commit, SqlTransaction.Connection becomes null, which the finally block
            // checks before rolling back.
            _sql_trx.Commit();
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }

        m_last_running_clear_account_points_cache = Misc.TodayOpening();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        // Only the last transaction is still referenced here, and it is rolled back only if it was
        // never completed.
        if (_sql_trx != null)
        {
          if (_sql_trx.Connection != null)
          {
            _sql_trx.Rollback();
          }

          _sql_trx.Dispose();
          _sql_trx = null;
        }

        if (_sql_conn != null)
        {
          _sql_conn.Close();
          _sql_conn = null;
        }
      }

      return false;
    } // ClearAccountPointsCache
    #endregion

    #region "Maintenance Exchange Rates"

    public static Boolean ManteinanceExchangeRates()
    {
      // Executes the ManteinanceExchangeRates stored procedure at most once per calendar day. The
      // date marker is set only after the commit, so a failure is logged and the procedure is
      // tried again on the next call.
      if (m_last_running_manteinance_exchange_rates == DateTime.Today)
      {
        return true;
      }
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("EXECUTE   ManteinanceExchangeRates ");

        using (DB_TRX _db_Trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_Trx.SqlTransaction.Connection, _db_Trx.SqlTransaction))
          {
            _sql_cmd.ExecuteNonQuery();
            _db_Trx.Commit();
            m_last_running_manteinance_exchange_rates = DateTime.Today;
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }  // ManteinanceExchangeRates

    #endregion

  } // CommonStepJobs
}
