/*
 * Decides which machine runs a service for a protocol, using one row per protocol and machine that
 * is read and written through the Services helpers. InitService registers this machine's row
 * first. Outside standby it then forces the row to RUNNING. In standby it polls until no row is
 * RUNNING and claims the role under a lock. RunningService is the heartbeat loop that a running
 * instance calls afterwards: it keeps its row RUNNING and times out stale peers, and with Restart
 * it ends the process when it has lost the role. Services.m_status, the last status this process
 * wrote, is shared by all three methods.
 */
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Timers;
using Bralavia.Utilities;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ServiceStatus
  {

    /// <summary>
    /// Returns true once this machine's row is RUNNING. It returns false if StopEvent is signalled
    /// first or an error escapes the setup steps.
    /// </summary>
    public static Boolean InitService (WaitHandle StopEvent, String Protocol, String IpAddress, Boolean StandBy, String ServiceVersion)
    {
      SqlTransaction _trx;
      SqlConnection _dba_con;
      int Timeout;
      Boolean _running;

      _trx = null;
      _dba_con = null;
      _running = false;

      try
      {

        _dba_con = WGDB.Connection();
        _trx = _dba_con.BeginTransaction();
        // DB_UpdateService succeeds only when exactly one row matched, so a first start on this
        // machine finds no row and falls through to the insert. If both fail, the process waits 5
        // seconds and exits with code 0.
        if (!Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx))
        {
          if (!Services.DB_InsertService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx))
          {
            Log.Error(" Error updating service");

            _trx.Rollback();

            Thread.Sleep(5000);

            Environment.Exit(0);
          }
        }
        _trx.Commit();

        _dba_con.Close();
        _dba_con = null;

        // Outside standby, this machine takes the RUNNING status without checking other machines,
        // and the result of the update is not checked.
        if (!StandBy)
        {
          _dba_con = WGDB.Connection();
          _trx = _dba_con.BeginTransaction();

          // Force running.  
          Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _trx);
          _trx.Commit();
          _running = true;
        }
        else
        {
          // A first timeout of 0 makes the first pass run at once. Later passes wait CHECK_TIMEOUT
          // (5000 ms by default) until StopEvent is signalled.
          Timeout = 0;
          while (!StopEvent.WaitOne(Timeout))
          {
            Timeout = Services.CHECK_TIMEOUT;

            // 1. Update standby ip_address every CHECK_TIMEOUT miliseconds
            //    Update all standby timeouted to UNKNOWN.
            try
            {
              _dba_con = WGDB.Connection();
              _trx = _dba_con.BeginTransaction();

              // Writing STANDBY also refreshes SVC_LAST_ACCESS, so other machines'
              // DB_UpdateTimeOuts calls do not reset this row.
              Services.DB_UpdateService(Protocol, IpAddress, "STANDBY", ServiceVersion, _trx);
              _trx.Commit();

              // 2. Get number of running services
              _trx = _dba_con.BeginTransaction();
              // Stale rows of other machines are set to UNKNOWN before counting. A crashed RUNNING
              // peer therefore stops counting once it has been silent longer than SERVICE_TIMEOUT
              // seconds.
              Services.DB_UpdateTimeOuts(Protocol, _trx);

              int NumberOfRunnings = Services.DB_GetRunnings(Protocol, _trx);

              _trx.Commit();

              // 3. IF NUMBER OF RUNNINGS == 0 THEN PUT THIS SERVICE IS RUNNING STATE
              if (NumberOfRunnings == 0)
              {
                _trx = _dba_con.BeginTransaction();

                // The lock holds the protocol's rows until the transaction ends. If two standby
                // machines both saw zero, the second one blocks, then its recount sees 2 and it
                // rolls back.
                if (Services.DB_LockServices(Protocol, _trx))
                {
                  // 4. Update this service to RUNNNING state
                  Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _trx);

                  // 5. If number of runnings is 1 then OK, else goto 3.
                  if (Services.DB_GetRunnings(Protocol, _trx) == 1)
                  {
                    // After the commit, SqlTransaction.Connection becomes null, so the rollback
                    // guard in finally skips this transaction.
                    _trx.Commit();
                    _running = true;

                    break;
                  } // if _num_running
                } // if DB_LockServices

                // *****************************************************************
                //
                // This "rollback" fails when TRX has already commited.
                //
                _trx.Rollback();
                // *****************************************************************
              } // NumberOfRunnings
            }

            // Exception.
            catch (Exception _ex)
            {
              // An error ends only the current pass, and the loop continues after the next wait.
              Log.Error(" Error Initializing service status manager.");
              Log.Exception(_ex);
            }
            finally
            {
              // *****************************************************************
              //
              // This "rollback" fails when TRX has already commited.
              //
              if (_trx != null && _trx.Connection != null)
              {
                try
                {
                  _trx.Rollback();
                }
                catch { }
              }
              // *****************************************************************

              if (_dba_con != null)
              {
                // Each pass opens and closes its own connection, so no connection is held during
                // the wait.
                _dba_con.Close();
                _dba_con = null;
              }
            }

          }
        } // while Stop
      }
      catch (Exception _ex)
      {
        Log.Error(" Error Initializing service status manager.");
        Log.Exception(_ex);
      }
      finally
      {

        // Cleans up when an error escapes the setup, and also after a normal finish, where the
        // connection from the non-standby path is still open.
        if (_trx != null)
        {
          if (_trx.Connection != null)
          {
            // *****************************************************************
            //
            // This "rollback" fails when TRX has already commited.
            //
            try
            {
              _trx.Rollback();
            }
            catch { }
            // *****************************************************************
          }

          _trx = null;
        }

        if (_dba_con != null)
        {
          try
          {
            _dba_con.Close();
          }
          catch { }

          _dba_con = null;
        }
      }

      return _running;
    } // InitService

    /// <summary>
    /// Writes NewStatus for this machine's row in its own transaction. Every failure is swallowed,
    /// so the caller gets no indication that the write failed.
    /// </summary>
    public static void SetServiceStatus (string Protocol, string IpAddress, Boolean StandBy, String ServiceVersion, String NewStatus)
    {
      SqlTransaction _trx;
      SqlConnection _dba_con;

      _trx = null;
      _dba_con = null;

      try
      {

        _dba_con = WGDB.Connection();
        _trx = _dba_con.BeginTransaction();
        {
          Services.DB_UpdateService(Protocol, IpAddress, NewStatus, ServiceVersion, _trx);
          _trx.Commit();
        }

        _dba_con.Close();

        return;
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
            // *****************************************************************
            //
            // This "rollback" fails when TRX has already commited.
            //
            try
            {
              _trx.Rollback();
            }
            catch { }
            // *****************************************************************
          }

          _trx = null;
        }

        if (_dba_con != null)
        {
          try
          {
            _dba_con.Close();
          }
          catch { }

          _dba_con = null;
        }
      }
    } // SetServiceStatus

    //RunningService.
    // If the service goes down for some reason. Retart after 5 seconds.

    public static void RunningService (String Protocol, String IpAddress, Boolean Restart, String ServiceVersion)
    {

      // Passes an event that is never signalled, so the heartbeat only stops when the process
      // ends.
      RunningService (new ManualResetEvent(false), Protocol, IpAddress, Restart, ServiceVersion);

    } // RunningService
    
    /// <summary>
    /// The heartbeat loop runs every CHECK_RUNNING milliseconds, measured from the start of one
    /// pass to the start of the next, until EvStop is signalled.
    /// </summary>
    public static void RunningService(WaitHandle EvStop, String Protocol, String IpAddress, Boolean Restart, String ServiceVersion)
    {
      SqlTransaction _trx;
      SqlConnection _dba_con;
      Int32 Timeout;
      Int32 _tick_start;

      _trx = null;
      _dba_con = null;
      Timeout = 0;
      // The tick is set back by one period so that the first computed timeout is 0 and the first
      // pass runs at once.
      _tick_start = Tools.GetTickCount() - Services.CHECK_RUNNING;

      while (!EvStop.WaitOne(0))
      {
        // The wait is whatever is left of the period. With CHECK_RUNNING at 3000, a pass that took
        // 1200 ms leads to an 1800 ms wait, and a pass longer than 3000 ms leads to none.
        Timeout = Math.Max(0, Services.CHECK_RUNNING - (int)Tools.GetElapsedTicks(_tick_start));
        if (EvStop.WaitOne(Timeout))
        {
          break;
        }
        _tick_start = Tools.GetTickCount();

        try
        {
          _dba_con = WGDB.Connection();

          // Once a status of STOPPING or STOPPED has been written through DB_UpdateService, the
          // loop stops setting this row back to RUNNING.
          if (Services.m_status != "STOPPING" && Services.m_status != "STOPPED")
          {
            _trx = _dba_con.BeginTransaction();

            // 1. Update this service to RUNNING.
            Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _trx);

            _trx.Commit();

            // 2. Update all standby timeouted to UNKNOWN
            _trx = _dba_con.BeginTransaction();
            Services.DB_UpdateTimeOuts(Protocol, _trx);
            _trx.Commit();
          }

          if (Restart)
          {
            // 3. Check this service is RUNNING state
            _trx = _dba_con.BeginTransaction();

            // DB_GetStatus returns "RUNNING" on an SQL timeout, so a slow database does not end
            // the process. A missing row yields an empty string, which does end it.
            if (Services.DB_GetStatus(Protocol, _trx) != "RUNNING")
            {
              // 4. Mark and return error.
              Log.Error(" Service not RUNNING! Restarting ...");
              // The row is marked UNKNOWN and committed before the exit, so standby machines can
              // claim the role.
              Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx);

              _trx.Commit();

              Thread.Sleep(5000);

              Environment.Exit(0);
            }

            // True only when other machines still showed a RUNNING row after every locked recount.
            if (Services.DB_CheckLivingService(Protocol, _trx))
            {
              // Mark and return Error;
              Log.Error(" Found other RUNNING service! Restarting ...");
              Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _trx);

              _trx.Commit();

              Thread.Sleep(5000);

              Environment.Exit(0);
            }

            _trx.Commit();
          }
        }

        // Exception.
        catch (Exception _ex)
        {
          // An error is logged and the loop keeps beating on the next period.
          Log.Error(" Error Running service status manager.");
          Log.Exception(_ex);
        }
        finally
        {
          // *****************************************************************
          //
          // This "rollback" fails when TRX has already commited.
          //
          if (_trx != null && _trx.Connection != null)
          {
            try
            {
              _trx.Rollback();
            }
            catch { }
          }
          // *****************************************************************

          if (_dba_con != null)
          {
            _dba_con.Close();
            _dba_con = null;
          }

        }

      } // while Stop
    } // RunningService

  } // ServiceStatus
} // WELVOLIA.Common
