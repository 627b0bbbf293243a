/*
 * Runs a background loop that queues gaming days for account history statistics and then executes
 * SP_HistoryStats. Init sets the starting tracker day and starts the thread. Each cycle sleeps,
 * then goes on only if this WCP instance is principal and History.MinutesToCheck is positive. It
 * then queues the tracked day and runs the procedure inside one DB_TRX. After Init, only the
 * thread touches the static m_last_closed_system_session, and it advances to the current opening
 * day only when the transaction commits.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.History
{
  public static class AccountHistory
  {
    private static ManualResetEvent m_ev_data_available = new ManualResetEvent(false);

    /// <summary>
    /// Last day whose queueing committed; each cycle compares it with TodayOpening to decide
    /// whether to queue it.
    /// </summary>
    private static DateTime m_last_closed_system_session;

    private static Int32 m_minutes_to_check;

    #region " Constants "

    private const String EXCEPTION_WCP_ACCOUNT_HISTORY_UPDATE_TASK = "Exception into class AccountHistory.";

    private const String EXCEPTION_MESSAGE = ". Message: ";

    #endregion " Constants "

    #region " Public methods "
    
    public static void Init()
    {
      try
      {
        // Starting one day back makes the first active cycle queue yesterday whenever it differs
        // from today's opening.
        m_last_closed_system_session = WGDB.Now.Date.AddDays(-1);

        Thread _account_history_thread = new Thread(AccountHistoryThread);
        _account_history_thread.Name = "AccountHistoryThread";
        _account_history_thread.Start();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(string.Format(EXCEPTION_WCP_ACCOUNT_HISTORY_UPDATE_TASK + "Init" + EXCEPTION_MESSAGE + "{0} - {1} .", _ex.Message, WGDB.Now));
      }

    }

    #endregion

    #region " Private methods"


    /// <summary>
    /// AccountHistory Thread main programa
    /// </summary>
    private static void AccountHistoryThread()
    {
      Int32 _sleep_time;

      // The first wait is one minute, whatever interval is configured.
      _sleep_time = 60000;

      while (true)
      {
        try
        {
          //Thread.Sleep of 1 minute
          Thread.Sleep(_sleep_time);

          // Reset before the checks, so a skipped cycle waits one minute instead of the last
          // configured interval.
          _sleep_time = 60000;

          //Check if the WCP service is the principal.
          if (!Services.IsPrincipal("WCP"))
          {
            continue;
          }

          m_minutes_to_check = GeneralParam.GetInt32("Accounts", "History.MinutesToCheck", 0);

          // Zero or negative turns processing off for this cycle. Otherwise, with a value of 5 the
          // next sleep becomes 5 * 60 * 1000 = 300000 ms.
          if (m_minutes_to_check <= 0)
          {
            continue;
          }

          //Set new SleepTime
          _sleep_time = m_minutes_to_check * 60 * 1000;

          DateTime _day_to_process;
          _day_to_process = WELVOLIA.CommonA.Misc.TodayOpening();

          using (DB_TRX _db_trx = new DB_TRX())
          {
            // Queues the previously tracked day, not the new one. Example: tracker yesterday and
            // opening today means yesterday is queued, and the tracker moves to today after
            // commit.
            if (m_last_closed_system_session != _day_to_process)
            {
              InsertDayToProcess(m_last_closed_system_session, _db_trx.SqlTransaction);
            }

            // Process account history statistics
            ProcessAccountHistory(_db_trx.SqlTransaction);

            // Queueing and the statistics run share one transaction; a failed queueing step is passed
            // on, the statistics step logs and swallows its own errors, and the tracker moves only
            // when the commit succeeds (Commit returns false, it does not throw).
            if (_db_trx.Commit())
            {
              // If the commit fails, the tracker stays put, so the same day is queued again next
              // cycle; the NOT EXISTS guards stop that from adding duplicates.
              m_last_closed_system_session = _day_to_process;
            }
          }

        }
        catch (Exception _ex)
        {
          // An exception ends only the current cycle; the loop resumes after the next sleep.
          Log.Exception(_ex);
          Log.Warning(string.Format(EXCEPTION_WCP_ACCOUNT_HISTORY_UPDATE_TASK + "AccountHistoryThread" + EXCEPTION_MESSAGE + "{0} - {1} .", _ex.Message, WGDB.Now));
        }
      } // End while true

    } // AccountHistoryThread

    #region " Private methods "

    /// <summary>
    /// Insert day to process.
    /// </summary>
    /// <param name="Day"></param>
    /// <param name="Trx"></param>
    private static void InsertDayToProcess(DateTime Day, SqlTransaction Trx)
    {
      // Queues the day, plus a month-level row when it is the month's last day and a year-level
      // row when it is the year's last day. Each insert is guarded by NOT EXISTS, so reruns add
      // nothing. Month keys are the first six digits of dbo.DateTimeToInt followed by 00, and year
      // keys the first four followed by 0000.
      String _sql_txt;
      _sql_txt = "";

      // The month end adds (year - 1900) * 12 + month months to day -1 (1899-12-31). For
      // 2024-02-10 that is 1490 months, which lands on 2024-02-29 because the day clamps. The year
      // end adds DATEDIFF(yy, 0, day) + 1 years to the same base, which gives 2024-12-31.
      _sql_txt = @" 

			DECLARE @_gamingDay AS DATETIME
			DECLARE @_lastDayMonth AS DATETIME
			DECLARE @_lastDayYear AS DATETIME

			IF NOT EXISTS (SELECT 1 FROM HISTORY_STATS_TO_WORK WHERE HSW_DAY_TO_PROCESS = dbo.DateTimeToInt(@pDay) AND HSW_TYPE = 'ACCOUNTS' ) 	
			BEGIN

			INSERT INTO HISTORY_STATS_TO_WORK (HSW_DAY_TO_PROCESS, HSW_TYPE) 
			VALUES (dbo.DateTimeToInt(@pDay), 'ACCOUNTS') 
			END 

			SET @_gamingDay = @pDay 

			SELECT @_lastDayMonth = DATEADD(month, ((YEAR(@_gamingDay) - 1900) * 12) + MONTH(@_gamingDay), -1)
			SELECT @_lastDayYear = DATEADD(yy, DATEDIFF(yy, 0, @_gamingDay) + 1, -1)

			IF dbo.DateTimeToInt(@_gamingDay) = dbo.DateTimeToInt(@_lastDayMonth) 
			BEGIN

				IF NOT EXISTS (SELECT 1 FROM HISTORY_STATS_TO_WORK WHERE HSW_DAY_TO_PROCESS = CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 6) + '00') AND HSW_TYPE = 'ACCOUNTS' )
				BEGIN

					INSERT INTO HISTORY_STATS_TO_WORK (HSW_DAY_TO_PROCESS, HSW_TYPE) 
					VALUES (CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 6) + '00') , 'ACCOUNTS')
	
				END 

			END

			IF dbo.DateTimeToInt(@_gamingDay) = dbo.DateTimeToInt(@_lastDayYear) 
			BEGIN

				IF NOT EXISTS (SELECT 1 FROM HISTORY_STATS_TO_WORK WHERE HSW_DAY_TO_PROCESS = CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 4) + '0000') AND HSW_TYPE = 'ACCOUNTS' )
				BEGIN

					INSERT INTO HISTORY_STATS_TO_WORK (HSW_DAY_TO_PROCESS, HSW_TYPE) 
					VALUES (CONVERT(INT, LEFT(CONVERT(VARCHAR, dbo.DateTimeToInt(@_gamingDay)), 4) + '0000') , 'ACCOUNTS')
	
				END 

			END

			";
      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sql_txt, Trx.Connection, Trx))
        {
          // .Date drops the time part, so only the calendar day is passed.
          _cmd.Parameters.Add("@pDay", SqlDbType.DateTime).Value = Day.Date;
          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(string.Format(EXCEPTION_WCP_ACCOUNT_HISTORY_UPDATE_TASK + "InsertDayToProcess" + EXCEPTION_MESSAGE + "{0} - {1} .", _ex.Message, WGDB.Now));
        // Rethrown so the thread's handler ends the cycle before ProcessAccountHistory and Commit
        // run.
        throw;
      }
    }
    /// <summary>
    /// Process Account History.
    /// </summary>
    /// <param name="Trx"></param>
    private static void ProcessAccountHistory(SqlTransaction Trx)
    {
      String _sql_txt;
      _sql_txt = "";

      _sql_txt = @" 
									EXEC SP_HistoryStats 
								";
      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sql_txt, Trx.Connection, Trx))
        {
          // SP_HistoryStats gets 300 seconds instead of the 30-second SqlCommand default.
          _cmd.CommandTimeout = 300;
          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(string.Format(EXCEPTION_WCP_ACCOUNT_HISTORY_UPDATE_TASK + "ProcessAccountHistory" + EXCEPTION_MESSAGE + "{0} - {1} .", _ex.Message, WGDB.Now));
      }
    } // ProcessAccountHistory
    #endregion

    #endregion
  } // Class
} // namespace
