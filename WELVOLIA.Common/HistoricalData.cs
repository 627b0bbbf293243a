/*
 * Runs a worker thread that keeps filling hourly historical movements through a stored procedure.
 * The first pass starts after one minute, and later passes wait a configured number of seconds.
 * Work is done only while this service is principal. Passes run back to back while rows remain
 * pending, and repeated SQL timeouts are logged only every tenth time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public class HistoricalData
  {
    /// <summary>
    /// Each Init call starts a new foreground thread and overwrites this reference. The thread's
    /// endless loop keeps the process alive.
    /// </summary>
    private static Thread m_thread;

    public static void Init()
    {
      m_thread = new Thread(HistoricalDataThread);
      m_thread.Name = "HistoricalDataThread";
      m_thread.Start();
    }

    public static void HistoricalDataThread()
    {
      Int32 _timeToSleep;
      Boolean _has_syncHourMovements_pending;
      _timeToSleep = 60000; // First time Wait a minute
      Int64 _elapsed_time;
      Int32 _num_items_updated;
      Int32 _num_items_pending;
      Int32 _num_timeout;

      _num_timeout = 0;
      while (true)
      {
        Thread.Sleep(_timeToSleep);            // NOTE: This is 1 minute first time to work all tables

        // After the first pass the wait comes from general params, called with 60, 10 and 120,
        // converted from seconds to milliseconds.
        _timeToSleep = 1000 * GeneralParam.GetInt32("HistoricalData", "PendingMovementsByHour.Step.WaitSeconds", 60, 10, 120); // Minimum &second between calls

        // A non-principal service skips the work but keeps sleeping and checking.
        if (!Bralavia.CommonExtended.Services.IsPrincipal("WCP"))
        {
          continue;
        }

        try
        {
          Int32 _start;

          _start = Environment.TickCount;
          GenerateMovementsByHour(out _num_items_updated, out _num_items_pending);
          _elapsed_time = Tools.GetElapsedTicks(_start);

          if (_elapsed_time > 40000)
          {
            Log.Warning("HistoricalDataThread, Pending: " + _num_items_pending.ToString() + " Updated:" + _num_items_updated.ToString()
                        + " Duration: " + _elapsed_time.ToString() + " ms.");
          }

          _has_syncHourMovements_pending = _num_items_pending > 0;
          if (_has_syncHourMovements_pending)
          {
            // A zero wait makes the next batch start at once until nothing is pending.
            _timeToSleep = 0;             // Don't wait, next iteration (procces all pending)
          }

        }
        catch (SqlException _sql_ex)
        {
          // SqlException number -2 is a client timeout. Only every tenth consecutive timeout is
          // logged and shortens the next wait to 5 seconds; any other error resets the counter.
          if (_sql_ex.Number == -2)
          {
            _num_timeout++;
            if (_num_timeout % 10 == 0)
            {
              Log.Exception(_sql_ex);
              Log.Message("HistoricalDataThread: TimeOut Error Counter " + _num_timeout.ToString());       // Every 10 timeOuts show warning message
              _timeToSleep = 5000;                    // Less per next iteration (for time out accumulated)
            }
          }
          else
          {
            Log.Exception(_sql_ex);
            _num_timeout = 0;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          _num_timeout = 0;
        }

      }
    }

    private static bool GenerateMovementsByHour(out Int32 ItemsUpdated, out Int32 ItemsPending)
    {
      Boolean _ok;

      _ok = true;
      ItemsUpdated = 0;
      ItemsPending = 0;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand("SP_GenerateHistoricalMovements_ByHour"))
        {
          _cmd.CommandType = CommandType.StoredProcedure;
          _cmd.CommandTimeout = 60; // WG-727 - Set Timeout to 60 secs
          _cmd.Parameters.Add("@pMaxItemsPerLoop", SqlDbType.Int).Value = GeneralParam.GetInt32("HistoricalData", "PendingMovementsByHour.Step.MaxItems", 500);
          _cmd.Parameters.Add("@pCurrecyISOCode", SqlDbType.VarChar, 20).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

          using (SqlDataReader _reader = _db_trx.ExecuteReader(_cmd))
          {
            // The procedure must return one row holding the updated and pending counts. Without it
            // nothing is committed and the transaction is disposed uncommitted.
            if (!_reader.Read())
            {
              _ok = false;
            }
            else
            {
              ItemsUpdated = _reader.GetInt32(0);
              ItemsPending = _reader.GetInt32(1);
            }
          }
        } // SqlCommand

        if (_ok)
        {
          _db_trx.Commit();
        }

      }  // DB_TRX 

      return _ok;

    }
  }
}
