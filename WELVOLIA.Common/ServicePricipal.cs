/*
 * Tracks on a dedicated thread whether this machine is the principal service for one protocol, and
 * exposes the answer through a ManualResetEvent. The loop in PrincipalCheckerThread calls
 * ReadIsPrincipal, which compares the machine name with the principal name stored in the database.
 * The loop sets the event while principal and resets it otherwise, and logs memory and role on
 * each role change and periodically. Callers poll or wait on the event through WaitIsPrincipal,
 * and the static helpers create one shared instance lazily on first use.
 */
using System;
using System.Threading;
using System.Diagnostics;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ServicePricipal
  {
    private ManualResetEvent m_event;
    private String m_protocol;
    private Thread m_thread;

    public ServicePricipal(String Protocol)
    {
      m_protocol = Protocol;
      // Starts unsignalled, so waiters see "not principal" until a check reports otherwise.
      m_event = new ManualResetEvent(false);
      m_thread = new Thread(PrincipalCheckerThread);
      m_thread.Name = "PrincipalCheckerThread";
      m_thread.Start();
    }

    private Boolean ReadIsPrincipal()
    {
      Boolean _isPrincipal;
      Int32 _sleepSecondary;

      _isPrincipal = false;
      // Delay applied after each check while secondary. It is replaced by the Principal value
      // below when this machine is principal, and skipped when zero or less.
      _sleepSecondary  = GeneralParam.GetInt32("IsPrincipal", "Secondary", 1000, 100, 30000);

      try
      {
        // Without an open connection the role is reported as secondary and no query is attempted.
        if (WGDB.ConnectionState != System.Data.ConnectionState.Open)
        {
          _isPrincipal = false;
        }
        else
        {
          using (DB_TRX _db_trx = new DB_TRX("CheckIsPrincipal"))
          {
            _isPrincipal = (Environment.MachineName.Equals(Services.DB_GetPrincipalService(m_protocol, _db_trx.SqlTransaction), StringComparison.InvariantCultureIgnoreCase));
          }
        }
      }
      catch (Exception ex)
      {
        _isPrincipal = false;
        Log.Exception(ex);
      }

      if (_isPrincipal)
      {
        _sleepSecondary = GeneralParam.GetInt32("IsPrincipal", "Principal", 100, 0, 1000);
      }

      if (_sleepSecondary > 0)
      {
        Thread.Sleep(_sleepSecondary);
      }

      return _isPrincipal; 
    }

    private void PrincipalCheckerThread()
    {
      int _wait_ms;
      Boolean _new_is_principal;
      Int32 _is_principal_int;
      Int32 _last_is_principal_int;
      Int32 _cycle;
      const Int32 LOG_PEAK_CYCLES = 12;
      Process _process;

      // Initialize variable to status UNKNOWN
      _new_is_principal = false;
      // Role codes are 0 unknown, 1 principal and 2 secondary; starting at 0 means the first
      // result is always logged as a change.
      _last_is_principal_int = 0;
      _cycle = 0;

      _wait_ms = 10000;

      // Peak memory Log every 60 cycles
      _process = Process.GetCurrentProcess();

      while (true)
      {
        // With LOG_PEAK_CYCLES at 12 this logs on cycles 0, 60, 120 and so on, which is about
        // every five minutes at the 5 second wait plus the check's own sleep.
        if (_cycle % (5 * LOG_PEAK_CYCLES) == 0)
        {
          LogMemoryAndRole(_new_is_principal, _process);
       }
        _cycle++;

        Thread.Sleep(_wait_ms);

        // After the first iteration, reduce wait to 5 seconds
        _wait_ms = 5000;

        _new_is_principal = false;

        try
        {
          _new_is_principal = ReadIsPrincipal();

          // The continue still runs the finally block, so the role bookkeeping and the event
          // update happen on every iteration, whether the check succeeded or failed.
          continue;
        }
        catch
        {
          // Reached only when ReadIsPrincipal lets an exception escape. The 10 second value is
          // used by the next Sleep, because the reset to 5000 comes after that Sleep.
          _new_is_principal = false;

          // On errors wait 10 seconds for next iteration
          _wait_ms = 10000;
        }
        finally
        {
          // Log changes of role
          _is_principal_int = (_new_is_principal ? 1 : 2);
          if (_last_is_principal_int != _is_principal_int)
          {
            _last_is_principal_int = _is_principal_int;

            LogMemoryAndRole(_new_is_principal, _process);
          }

          // Raise or reset event
          if (_new_is_principal)
          {
            m_event.Set();
          }
          else
          {
            m_event.Reset();
          }
        }
      } // while
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Log memory instance metrics using the process argument
    //           and logs the ROLE
    //
    //  PARAMS:
    //      - INPUT:
    //            - Boolean isPrincipal
    //            - Process p
    //      - OUTPUT : NONE
    //
    private static void LogMemoryAndRole(Boolean      isPrincipal
                                        ,Process      p)
    {
      // This is 2^20 bytes, so 52428800 bytes prints as 50.00.
      const Decimal MB = 1048576.0m;

      // Update Process info
      p.Refresh();

      String role = (isPrincipal ? "PRINCIPAL" : "SECONDARY");

      String mem_str;
      Boolean connected = (WGDB.ConnectionState == System.Data.ConnectionState.Open);

      mem_str = string.Format("ROLE={0}, CONNECTED={1}, MEMORY (MB)", role, connected);
      // Each pair is a right-aligned 10-character name followed by a 6-wide value with two
      // decimals.
      mem_str += string.Format(" {0,10}={1,6:0.00}", "Private", p.PrivateMemorySize64 / MB);
      mem_str += string.Format(" {0,10}={1,6:0.00} Peak:{2,6:0.00} ", "WorkingSet", p.WorkingSet64 / MB, p.PeakWorkingSet64 / MB);
      mem_str += string.Format(" {0,10}={1,6:0.00} Peak:{2,6:0.00}", "Virtual", p.VirtualMemorySize64 / MB, p.PeakVirtualMemorySize64 / MB);
      mem_str += string.Format(" {0,10}={1,6:0.00} Peak:{2,6:0.00}", "Paged", p.PagedMemorySize64 / MB, p.PeakPagedMemorySize64 / MB);
      mem_str += string.Format(" {0,10}={1,6:0.00}", "Nonpaged", p.NonpagedSystemMemorySize64 / MB);

      Log.Message(mem_str);

    }


    public Boolean WaitIsPrincipal(Int32 waitTimeout)
    {
      // A timeout of 0 samples the event state without blocking.
      return m_event.WaitOne(waitTimeout);
    }

    #region Static Methods

    static ServicePricipal helper = null;

    /// <summary>
    /// Return true if the current server configured on General Param as Principal for the given protocol
    /// </summary>
    /// <param name="Protocol">WCP,WXP</param>
    /// <returns></returns>
    internal static Boolean IsPrincipal(String Protocol)
    {
      if (helper == null)
      {
        // Created with the first Protocol passed; later calls reuse this instance whatever
        // Protocol they pass.
        helper = new ServicePricipal(Protocol);
      }

      return helper.WaitIsPrincipal(0);
    }

    /// <summary>
    /// Wait until the current server is Principal for the given protocol, or 60 seconds is reached.
    /// </summary>
    /// <param name="Protocol">WCP,WXP</param>
    /// <returns></returns>
    internal static Boolean WaitIsPrincipal(String Protocol)
    {
      if (IsPrincipal(Protocol))
      {
        return true;
      }

      // Blocks up to 60000 ms for the event and returns false if it stays reset.
      return helper.WaitIsPrincipal(1000 * 60);
    }

    #endregion
  }
}
