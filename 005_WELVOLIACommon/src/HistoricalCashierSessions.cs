/*
 * Runs one background thread that repeatedly drives the four historical steps of
 * CashierMovementsGrouped, in order, until each reports no remaining work. Each pass sleeps, then
 * proceeds only on the principal service and within an hour window read from general params. Each
 * still-enabled step is run, timed and followed by another sleep. A step's flag is cleared only
 * after a successful call that reports nothing left, so failed calls are retried on later passes.
 * When all four flags are false, the loop exits and the thread ends.
 */
using System; 
using System.Data.SqlClient; 
using System.Data; 
using System.Text; 
using System.Threading; 
using Bralavia.Database;
using Bralavia.Logger;
 
namespace WELVOLIA.Common 
{ 
  public class HistoricalCashierSessions 
  { 
    /// <summary>
    /// Steps that take longer than this are logged as warnings; the value from Misc.GetElapsedTicks
    /// is compared with it as milliseconds.
    /// </summary>
    private const Int32 MAX_ELLAPSED_TIME_LOG_MS = 10000; // 10 sec 

    #region Threads 

    static Thread m_thread; 

    /// <summary>
    /// Starts the worker as a foreground thread, since IsBackground is left unset, so it can keep
    /// the process alive until the loop finishes. A second call starts another thread, and m_thread
    /// keeps only the latest one.
    /// </summary>
    public static void Init() 
    { 
      m_thread = new Thread(HistoricalCashierSessionsThread); 
      m_thread.Name = "HistoricalCashierSessionsThread"; 
      m_thread.Start(); 
    } 

    #endregion // Threads 

    public static void HistoricalCashierSessionsThread() 
    { 

      Int64 _elapsed_time; 
      Int32 _start_ticks; 
      String _thread_inner_method = ""; 
      Int32 _hours_to_process; 
      int _processed_elements; 
      bool _has_sessions; 

      // Preparing the control flags. 
      bool _flag1 = true;  // CashierMovementsOldHistoryById               --> default true  
      bool _flag2 = true;  // CashierMovementsOldHistoryByHour             --> default true                   
      bool _flag3 = true;  // LiabilitiesOldHistoryByHour                  --> default true       
      bool _flag4 = true;  // CashierShortOverMovementsOldHistory          --> default true      

      // Pause in seconds used before a pass and after each step, multiplied by 1000 for
      // Thread.Sleep.
      Int32 _wait_hint = GeneralParam.GetInt32("HistoricalData", "OldCashierSessions.Step.WaitSeconds", 30, 1, 300); // Default 30 sec.

      // Conversion of the proposed range to integer values.
      String _history_range;
      Int32 _range_start;
      Int32 _range_end;

      // Expected as start-end hours; "8-20" gives start 8 and end 20, so steps run while 8 <= hour
      // < 20. A missing part or a non-number throws into the catch and falls back to 0-24, the
      // whole day.
      _history_range = GeneralParam.GetString("HistoricalData", "OldCashierSessions.DateRange", "");
      try
      {
        _range_start = Int32.Parse(_history_range.Split('-')[0]);
        _range_end = Int32.Parse(_history_range.Split('-')[1]);

        // A reversed range such as "22-6" is not treated as overnight; it becomes the full day, 0
        // to 24.
        if (_range_start > _range_end)
        {
          _range_start = 0;
          _range_end = 24;
        }
      }
      catch
      {
        Log.Error("General Param: HistoricalData.OldCashierSessions.DateRange : Format Incorrect");
        _range_start = 0;
        _range_end = 24;
      }

      // By pass if one of the steps is completed.
      Int32 _local_hour;
      // True when the previous pass ran at least one step, which already ended with a sleep; the
      // next pass then skips its opening sleep so the pause is not doubled.
      Boolean _is_second_cicle = false;
      while (true)
      {
        try
        {
          if (!_flag1 && !_flag2 && !_flag3 && !_flag4)
          {
            // There is nothing to do.
            break;
          }

          #region Wait and check

          // Passes that hit a continue below leave the flag false, so the next pass sleeps first
          // instead of spinning.
          if (!_is_second_cicle)
          {
            // First wait.
            Thread.Sleep(_wait_hint * 1000);
          }

          _is_second_cicle = false;

          //Only principal 
          if (!Services.IsPrincipal("WCP"))
          {
            continue;
          }

          //only during specified hours 
          _local_hour = WGDB.Now.Hour;
          if (_local_hour < _range_start || _local_hour >= _range_end)
          {
            continue;
          }

          #endregion

          #region Steps (Business Logic)

          // Starting the logic works.
          if (_flag1) // CashierMovementsOldHistoryById
          {
            _start_ticks = Environment.TickCount;

            _thread_inner_method = "CashierMovementsOldHistoryById";
            if (!CashierMovementsGrouped.CashierMovementsOldHistoryById(out _processed_elements))
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread. Exception in function: {0}", _thread_inner_method));
            }
            else
            {
              // Only a successful call changes the flag, and zero processed elements marks the
              // step as done.
              _flag1 = _processed_elements > 0;
            }

            _elapsed_time = Misc.GetElapsedTicks(_start_ticks);
            if (_elapsed_time > MAX_ELLAPSED_TIME_LOG_MS)
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread [{0}], Duration: {1} ms.", _thread_inner_method, _elapsed_time));
            }

            Thread.Sleep(_wait_hint * 1000);
            _is_second_cicle = true;
          }

          if (_flag2) // CashierMovementsOldHistoryByHour
          {
            _start_ticks = Environment.TickCount;

            _thread_inner_method = "CashierMovementsOldHistoryByHour";
            if (!CashierMovementsGrouped.CashierMovementsOldHistoryByHour(out _hours_to_process))
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread. Exception in function: {0}", _thread_inner_method));
            }
            else
            {
              // Stops once the procedure reports zero hours left; a failure keeps the flag set so
              // the step runs again on the next pass.
              _flag2 = _hours_to_process != 0;
            }

            _elapsed_time = Misc.GetElapsedTicks(_start_ticks);
            if (_elapsed_time > MAX_ELLAPSED_TIME_LOG_MS)
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread [{0}], Duration: {1} ms.", _thread_inner_method, _elapsed_time));
            }

            Thread.Sleep(_wait_hint * 1000);
            _is_second_cicle = true;
          }

          if (_flag3) // LiabilitiesOldHistoryByHour
          {
            _start_ticks = Environment.TickCount;

            _thread_inner_method = "LiabilitiesOldHistoryByHour";
            if (!CashierMovementsGrouped.LiabilitiesOldHistoryByHour(out _hours_to_process))
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread. Exception in function: {0}", _thread_inner_method));
            }
            else
            {
              _flag3 = _hours_to_process != 0;
            }

            _elapsed_time = Misc.GetElapsedTicks(_start_ticks);
            if (_elapsed_time > MAX_ELLAPSED_TIME_LOG_MS)
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread [{0}], Duration: {1} ms.", _thread_inner_method, _elapsed_time));
            }

            Thread.Sleep(_wait_hint * 1000);
            _is_second_cicle = true;
          }

          if (_flag4) // CashierShortOverMovementsOldHistory
          {
            _start_ticks = Environment.TickCount;

            _thread_inner_method = "CashierShortOverMovementsOldHistory";
            if (!CashierMovementsGrouped.CashierShortOverMovementsOldHistory(out _has_sessions))
            {
              Log.Warning(String.Format("CashierShortOverMovementsOldHistory. Exception in function: {0}", _thread_inner_method));
            }
            else
            {
              // The short-over pass reports more work only when it read a full batch.
              _flag4 = _has_sessions;
            }

            _elapsed_time = Misc.GetElapsedTicks(_start_ticks);
            if (_elapsed_time > MAX_ELLAPSED_TIME_LOG_MS)
            {
              Log.Warning(String.Format("HistoricalCashierSessionsThread [{0}], Duration: {1} ms.", _thread_inner_method, _elapsed_time));
            }

            Thread.Sleep(_wait_hint * 1000);
            _is_second_cicle = true;
          }
          #endregion // Steps (Logic Business).
        }
        catch (Exception _ex)
        {
          // An unexpected error ends only this pass. The loop continues, and since
          // _is_second_cicle may already be true from an earlier step, the next pass can skip its
          // opening sleep.
          Log.Warning(String.Format("HistoricalCashierSessionsThread. Exception in function: {0}", _thread_inner_method));
          Log.Exception(_ex);
        }
      }

      Log.Message("HistoricalCashierSessionThread has finished the job.");
    } // HistoricalCashierSessionsThread 
  }
}
