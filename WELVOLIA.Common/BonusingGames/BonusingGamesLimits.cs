/*
 * Keeps per-account bonusing-game limits in the database through stored procedures and runs a
 * background thread that clears working-day and month limits. Init seeds the two last-run fields
 * one day and one month back from WGDB.Now and starts the thread. InitLimitsByPlayerDB inserts a
 * limits row in its own transaction, SaveBetAmountByPlayer updates that row inside the caller's
 * transaction, and GetLimitsByAccount reads it back. The thread retries every five minutes until
 * both resets succeed, then sleeps until the next opening; only the thread writes the last-run
 * fields after Init.
 */
using System;
using System.Data.SqlClient;
using System.Threading;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.BonusingGames.Persistence;

namespace WELVOLIA.Common.BonusingGames
{
    public static class BonusingGamesLimits
    {

        #region MEMBERS

        /// <summary>
        /// Created and started by Init; each further call to Init starts one more reset thread.
        /// </summary>
        static Thread m_thread;
        /// <summary>
        /// Opening of the last working day whose reset succeeded or was skipped;
        /// ResetWorkingDayLimits runs only when this is earlier than today's opening.
        /// </summary>
        static DateTime m_datetime_workingday_last_running_limit;
        /// <summary>
        /// Only the Month part of this value is read by ResetMonthLimits, so the year plays no part
        /// in the check.
        /// </summary>
        static DateTime m_datetime_month_last_running_limit;


        #endregion MEMBERS

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Must run before the reset thread exists; the seed values below let the thread's first
        /// pass compare against a point earlier than the current day and month.
        /// </summary>
        public static void Init()
        {
            m_datetime_workingday_last_running_limit = WGDB.Now.Date.AddDays(-1);
            m_datetime_month_last_running_limit = WGDB.Now.Date.AddMonths(-1);

            m_thread = new Thread(LimitThread);
            m_thread.Name = "LimitThread";
            m_thread.Start();
        } // Init

        /// <summary>
        /// Creates the limits row for an account and game in its own transaction and commits it.
        /// Returns true after the commit, or false with the exception logged.
        /// </summary>
        public static Boolean InitLimitsByPlayerDB(Int64 AccountId, Int64 GameId)
        {
            try
            {
                using (DB_TRX _db_trx = new DB_TRX(null))
                {
                    using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_InsertUpdateBonusingLimitsByAccount", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        _sql_cmd.Parameters.Add("@pAccoundId", System.Data.SqlDbType.BigInt).Value = AccountId;
                        _sql_cmd.Parameters.Add("@pGameId", System.Data.SqlDbType.BigInt).Value = GameId;
                        // Insert mode starts the accumulated bet at zero; pInsert true and pUpdate
                        // false select the insert branch of the procedure that
                        // SaveBetAmountByPlayer also calls.
                        _sql_cmd.Parameters.Add("@pBetAmount", System.Data.SqlDbType.Money).Value = 0;
                        _sql_cmd.Parameters.Add("@pInsert", System.Data.SqlDbType.Bit).Value = true;
                        _sql_cmd.Parameters.Add("@pUpdate", System.Data.SqlDbType.Bit).Value = false;
                        _sql_cmd.ExecuteNonQuery();
                    }
                    _db_trx.Commit();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Adds a bet inside the caller's transaction and never commits, so the caller owns commit
        /// or rollback. A null Trx throws inside the try and ends as a logged false.
        /// </summary>
        public static Boolean SaveBetAmountByPlayer(Int64 AccountId, Int64 GameId, Int64 BetAmount, SqlTransaction Trx)
        {
            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_InsertUpdateBonusingLimitsByAccount", Trx.Connection, Trx))
                {
                    _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    _sql_cmd.Parameters.Add("@pAccoundId", System.Data.SqlDbType.BigInt).Value = AccountId;
                    _sql_cmd.Parameters.Add("@pGameId", System.Data.SqlDbType.BigInt).Value = GameId;
                    _sql_cmd.Parameters.Add("@pBetAmount", System.Data.SqlDbType.BigInt).Value = BetAmount;
                    _sql_cmd.Parameters.Add("@pInsert", System.Data.SqlDbType.Bit).Value = false;
                    _sql_cmd.Parameters.Add("@pUpdate", System.Data.SqlDbType.Bit).Value = true;
                    // Success means exactly one affected row; zero rows or more than one give
                    // false.
                    return _sql_cmd.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// LimitsData is never null on return, even on failure, and keeps default values when no
        /// row is read.
        /// </summary>
        public static Boolean GetLimitsByAccount(Int64 AccountId, Int64 GameId, SqlTransaction Trx, Boolean CheckIfExists, out BonusingGamesAccountLimitsEntity LimitsData)
        {
            LimitsData = new BonusingGamesAccountLimitsEntity();

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_GetBonusingLimitsByAccount", Trx.Connection, Trx))
                {
                    _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    _sql_cmd.Parameters.Add("@pAccoundId", System.Data.SqlDbType.BigInt).Value = AccountId;
                    _sql_cmd.Parameters.Add("@pGameId", System.Data.SqlDbType.BigInt).Value = GameId;

                    using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
                    {
                        if (!_reader.Read())
                        {
                            // With no row, CheckIfExists chooses the result: true asks for a row
                            // and gives false, false accepts an absent row and gives true with an
                            // empty entity.
                            return !CheckIfExists;
                        }
                         
                        // Column 0 is the working-day limit and column 1 the month limit; NULL
                        // reads as 0 and the decimal cast truncates, so 12.75 becomes 12.
                        LimitsData.WorkingDayLimit = _reader.IsDBNull(0) ? 0 : (Int64)_reader.GetDecimal(0);
                        LimitsData.MonthLimit = _reader.IsDBNull(1) ? 0 : (Int64)_reader.GetDecimal(1);
                        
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
        #endregion PUBLIC FUNCTIONS

        #region PRIVATE METHODS

        /// <summary>
        /// Returns true without touching the database when today's reset already happened, so the
        /// thread still records the opening. It does not update the last-run field itself;
        /// LimitThread does that on success.
        /// </summary>
        static private Boolean ResetWorkingDayLimits()
        {
            DateTime _workday_date_today = WELVOLIA.CommonA.Misc.TodayOpening();

            // Is it needed run yet?
            if (m_datetime_workingday_last_running_limit >= _workday_date_today)
                return true;


            try
            {
                using (DB_TRX _db_trx = new DB_TRX(null))
                {
                    using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_ResetBonusingWorkingDayLimits", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        _sql_cmd.ExecuteNonQuery();
                    }
                    _db_trx.Commit();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Skips when the last-run month number equals the month of today's opening; otherwise it
        /// runs the month reset in its own committed transaction.
        /// </summary>
        static private Boolean ResetMonthLimits()
        {
            DateTime _workday_date_today = WELVOLIA.CommonA.Misc.TodayOpening();

            // Is it needed run yet?
            if (m_datetime_month_last_running_limit.Month == _workday_date_today.Month)
                return true;


            try
            {
                using (DB_TRX _db_trx = new DB_TRX(null))
                {
                    using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_ResetBonusingMonthLimits", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        _sql_cmd.ExecuteNonQuery();
                    }
                    _db_trx.Commit();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Loops forever: the first pass runs at once, later passes wait five minutes unless both
        /// resets succeed.
        /// </summary>
        static private void LimitThread()
        {
            Int32 _num_sleep;

            _num_sleep = 0;

            while (true)
            {
                Thread.Sleep(_num_sleep);
                _num_sleep = 300000;  // 5 min

                // When this instance is not principal for "WCP", or bonusing games are disabled,
                // the pass does nothing and the five-minute sleep applies.
                if (!Services.IsPrincipal("WCP"))
                {
                    continue;
                }

                if (!WELVOLIA.CommonA.Misc.IsBonusingGamesEnabled())
                {
                    continue;
                }

                // Read once so both last-run fields get the same value even if the opening moves
                // during the pass.
                DateTime _today_opening = WELVOLIA.CommonA.Misc.TodayOpening();

                // The working-day reset must succeed before the month reset is tried; on failure
                // neither field changes and the next try is in five minutes.
                if (!ResetWorkingDayLimits())
                {
                    Log.Error("BonusingGames Error: LimitThread ==> ResetWorkingDayLimits()");

                    continue;
                }

                m_datetime_workingday_last_running_limit = _today_opening;

                if (!ResetMonthLimits())
                {
                    Log.Error("BonusingGames Error: LimitThread ==> ResetMonthLimits()");

                    continue;
                }

                m_datetime_month_last_running_limit = _today_opening;

                TimeSpan _ts_next_day_change;
                // Sleeps until 24 hours after today's opening: with the opening at 08:00 and now
                // 08:02, the wait is 23 h 58 min. A past target clamps to 0, and a full day is
                // 86,400,000 ms, well inside Int32.
                _ts_next_day_change = _today_opening.AddDays(1) - WGDB.Now;
                _num_sleep = Math.Max(0, (Int32)_ts_next_day_change.TotalMilliseconds);
            }
        }



        #endregion PRIVATE METHODS
    }

}
