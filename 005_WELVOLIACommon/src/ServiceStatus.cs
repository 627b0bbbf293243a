//------------------------------------------------------------------------------
// File:   ServiceStatus.cs
//
// Description: set services status in DB
//------------------------------------------------------------------------------
using System;
using System.Data.SqlClient;
using System.Threading;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Service status manager
  /// </summary>
  public class ServiceStatus
  {
    /// <summary>
    /// Records this instance's row for Protocol and IpAddress as UNKNOWN, then either marks it
    /// RUNNING at once (StandBy false) or polls until it can take over or StopEvent is signalled.
    /// Returns true only when this instance ended up RUNNING; on StopEvent or an exception outside
    /// the poll loop it returns false.
    /// </summary>
    public static Boolean InitService(WaitHandle StopEvent, String Protocol, String IpAddress, Boolean StandBy, String ServiceVersion)
    {
      SqlTransaction _trx;
      SqlConnection _sql_conn = null;
      _trx = null;

      Boolean _running = false;

      try
      {
        _sql_conn = WGDB.Connection();
        _trx = _sql_conn.BeginTransaction();

        // The update is tried first and an insert is attempted only when it returns false; if both
        // fail, the transaction is rolled back and the process exits with code 0 after a five
        // second pause.
        if (!Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx))
        {
          if (!Services.DB_InsertService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx))
          {
            Log.Error(" Error updating service");
            _trx.Rollback();
            System.Threading.Thread.Sleep(5000);
            System.Environment.Exit(0);
          }
        }

        _trx.Commit();
        _sql_conn.Close();
        _sql_conn = null;

        // The non-standby path marks itself RUNNING without counting other instances; the
        // connection opened here is closed by the outer finally.
        if (!StandBy)
        {
          _sql_conn = WGDB.Connection();

          _trx = _sql_conn.BeginTransaction();
          Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _trx);
          _trx.Commit();

          _running = true;
        }
        else
        {
          Int32 _wait_stop_ms;

          // A zero first wait makes the first check run immediately; later passes wait
          // CHECK_TIMEOUT ms, and a signalled StopEvent ends the loop with the result still false.
          _wait_stop_ms = 0;

          while (!StopEvent.WaitOne(_wait_stop_ms))
          {
            _wait_stop_ms = Services.CHECK_TIMEOUT;

            try
            {
              _sql_conn = WGDB.Connection();

              _trx = _sql_conn.BeginTransaction();
              Services.DB_UpdateService(Protocol, IpAddress, "STANDBY", ServiceVersion, _trx);
              _trx.Commit();

              // Timeouts are refreshed in the same transaction that then counts RUNNING rows for
              // Protocol.
              _trx = _sql_conn.BeginTransaction();

              Services.DB_UpdateTimeOuts(Protocol, _trx);

              Int32 _num_running = Services.DB_GetRunnings(Protocol, _trx);

              _trx.Commit();

              // Takeover is tried only when no instance is RUNNING: take the lock, mark this row
              // RUNNING and recount. The commit happens only when the recount is exactly one; a
              // count of two, for example, means another instance also became RUNNING, so the
              // rollback below undoes this row's change and polling continues.
              if (_num_running == 0)
              {
                _trx = _sql_conn.BeginTransaction();

                if (Services.DB_LockServices(Protocol, _trx))
                {
                  Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _trx);

                  if (Services.DB_GetRunnings(Protocol, _trx) == 1)
                  {
                    _trx.Commit();

                    _running = true;

                    break;
                  }
                }
                _trx.Rollback();
              }

            }
            catch (Exception ex)
            {
              Log.Error(" Error Initializing service status manager.");
              Log.Exception(ex);

            }
            finally
            {
              // SqlTransaction.Connection is null once the transaction has been committed or
              // rolled back, so only a transaction left open by an exception or a failed takeover
              // is rolled back here.
              if (_trx != null && _trx.Connection != null)
              {
                _trx.Rollback();
              }

              if (_sql_conn != null)
              {
                _sql_conn.Close();
                _sql_conn = null;
              }
            }
          } // while
        }
      }
      catch (Exception _ex)
      {

        Log.Error(" Error Initializing service status manager.");
        Log.Exception(_ex);

      }
      finally
      {

        // Rollback and Close are wrapped because the connection may already be broken; errors here
        // must not replace the return value.
        if (_trx != null)
        {
          if (_trx.Connection != null)
          {
            try
            {
              _trx.Rollback();
            }
            catch { }
          }
          _trx = null;
        }

        if (_sql_conn != null)
        {
          try
          {
            _sql_conn.Close();
          }
          catch { }
          _sql_conn = null;
        }
      }

      return _running;
    } // InitService

    /// <summary>
    /// Writes NewStatus for this row in its own transaction. Any exception is swallowed, and the
    /// finally block still runs after the return.
    /// </summary>
    public static void SetServiceStatus(String Protocol, String IpAddress, Boolean StandBy, String ServiceVersion, String NewStatus)
    {
      SqlTransaction _trx;
      SqlConnection _sql_conn = null;

      _trx = null;
      try
      {
        _sql_conn = WGDB.Connection();
        _trx = _sql_conn.BeginTransaction();
        Services.DB_UpdateService(Protocol, IpAddress, NewStatus, ServiceVersion, _trx);
        _trx.Commit();
        _sql_conn.Close();
      }
      catch
      {
        return;
      }
      finally
      {

        if (_trx != null)
        {
          if (_trx.Connection != null)
          {
            try
            {
              _trx.Rollback();
            }
            catch { }
          }
          _trx = null;
        }

        if (_sql_conn != null)
        {
          try
          {
            _sql_conn.Close();
          }
          catch { }
          _sql_conn = null;
        }
      }
    }

    /// <summary>
    /// The event passed here is never signalled, so the loop ends only when the process exits.
    /// </summary>
    public static void RunningService(String Protocol, String IpAddress, Boolean Restart, String ServiceVersion)
    {
      RunningService(new ManualResetEvent(false), Protocol, IpAddress, Restart, ServiceVersion);
    }

    /// <summary>
    /// Heartbeat loop: every CHECK_RUNNING ms it rewrites RUNNING and refreshes timeouts. With
    /// Restart set it also checks whether this instance should keep the role and exits the process
    /// when it should not.
    /// </summary>
    public static void RunningService(WaitHandle EvStop, String Protocol, String IpAddress, Boolean Restart, String ServiceVersion)
    {
      SqlTransaction _trx;
      SqlConnection _sql_conn = null;

      _trx = null;

      Int32 _running_wait_ms;
      Int32 _last_check_ticks;

      _running_wait_ms = 0;
      // Starting one full period in the past makes the first computed wait zero, so the first
      // heartbeat is immediate.
      _last_check_ticks = Misc.GetTickCount() - Services.CHECK_RUNNING;

      while (!EvStop.WaitOne(0))
      {
        // The wait is the rest of the period: with CHECK_RUNNING at 10000 and 1500 elapsed it
        // waits 8500; after 12000 elapsed Math.Max gives 0 instead of a negative timeout.
        _running_wait_ms = Math.Max(0, Services.CHECK_RUNNING - (Int32)Misc.GetElapsedTicks(_last_check_ticks));

        if (EvStop.WaitOne(_running_wait_ms))
        {
          break;
        }

        // The time is taken before the database work, so periods are measured from start to start.
        _last_check_ticks = Misc.GetTickCount();

        try
        {
          _sql_conn = WGDB.Connection();

          _trx = _sql_conn.BeginTransaction();
          Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _trx);
          _trx.Commit();

          _trx = _sql_conn.BeginTransaction();
          Services.DB_UpdateTimeOuts(Protocol, _trx);
          _trx.Commit();

          if (Restart)
          {
            _trx = _sql_conn.BeginTransaction();

            // When the stored status for Protocol is no longer RUNNING, or another living service
            // is reported, this row is set to UNKNOWN and committed before the process exits with
            // code 0 after five seconds.
            if (Services.DB_GetStatus(Protocol, _trx) != "RUNNING")
            {
              Log.Error(" Service not RUNNING! Restarting ...");
              Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx);
              _trx.Commit();
              System.Threading.Thread.Sleep(5000);
              System.Environment.Exit(0);
            }

            if (Services.DB_CheckLivingService(Protocol, _trx) == true)
            {
              Log.Error(" Found other RUNNING service! Restarting ...");
              Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx);
              _trx.Commit();
              System.Threading.Thread.Sleep(5000);
              System.Environment.Exit(0);
            }
            _trx.Commit();

          }
        }
        catch (Exception ex)
        {
          Log.Error(" Error Running service status manager.");
          Log.Exception(ex);

        }
        finally
        {

          // As in InitService, only a transaction that is still open is rolled back; the
          // connection is closed on every pass, so each heartbeat opens a new one.
          if (_trx != null && _trx.Connection != null)
          {
            _trx.Rollback();
          }

          if (_sql_conn != null)
          {
            _sql_conn.Close();
            _sql_conn = null;
          }
        }

      } // while
    }

  } // ServiceStatus
} // WELVOLIA.Common
