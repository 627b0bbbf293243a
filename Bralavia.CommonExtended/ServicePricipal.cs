//-------------------------------------------------------------------
// New General params
// 
// Group             Key                   Default     Description
// -----             ---                   -------     -----------
// ForcedPrincipal.Service.<Protocol> ServerName              If is not empty: servername of forced principal service
// IsPrincipal            Secondary     1000        milliseconds to wait before return IsPricipal=false
// IsPrincipal            Principal       100        milliseconds to wait before return IsPricipal=true
//-------------------------------------------------------------------

using System;
using System.IO;
using System.Threading;
using Bralavia.Logger;
using Bralavia.Database;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Bralavia.Utilities;
using WELVOLIA.Common;


namespace Bralavia.CommonExtended
{
  /// <summary>
  /// Decides whether this machine is the principal server for a service protocol, and watches the
  /// process's memory and CPU use. Each instance starts a thread that rereads the role from a local
  /// installation flag, a forced server name or the database, and sets or resets a ManualResetEvent
  /// that WaitIsPrincipal and the static IsPrincipal helpers read. The same loop writes a periodic
  /// memory, CPU and role line to the log. That logging ends the process when virtual memory
  /// reaches the configured limit. CPU samples, the role marker and the last constructed protocol
  /// live in static fields shared by every instance and caller.
  /// </summary>
  public class ServicePricipal
  {
    /// <summary>
    /// Set while the latest check found this machine principal and reset otherwise, so waiters
    /// always see the newest role.
    /// </summary>
    private ManualResetEvent m_event;
    private string m_protocol;
    /// <summary>
    /// Static one-letter marker that shows how the role was decided. It appears inside ROLE(...) in
    /// the log line: "?" before any check, "-" database path, "L" local payment system installed,
    /// "F" or "f" forced name matched or not, "x" the check threw.
    /// </summary>
    private static string m_forced = "?";
    private Thread m_thread;

    public ServicePricipal(String Protocol)
    {
      m_protocol = Protocol;
      // Each construction overwrites the static protocol used by LogMemoryAndRole(StepName), so
      // the last instance built wins.
      m_saved_protocol = m_protocol;

      m_event = new ManualResetEvent(false);

      m_thread = new Thread(PrincipalCheckerThread);
      m_thread.Name = "PrincipalCheckerThread";
      m_thread.Start();
    } // ServicePricipal

    /// <summary>
    /// Checks in priority order: local installation, then forced server name, then database. The
    /// method also sleeps before returning, so its pause adds to the checker loop's period.
    /// </summary>
    private Boolean ReadIsPrincipal(out String forced)
    {
      bool _is_principal;
      string _server;
      int _wait_time_to_check;

      forced = "-";
      _is_principal = false;
      // Secondary pause, default 1000 ms, with bounds 100 and 30000 passed to GetInt32. It is
      // replaced below when the machine is principal.
      _wait_time_to_check = GeneralParam.GetInt32("IsPrincipal", "Secondary", 1000, 100, 30000);
      _server = GeneralParam.GetString("ForcedPrincipal.Service." + m_protocol, "ServerName");

      // With a local payment system installed, the machine is always secondary, whatever the
      // forced name or database says.
      if (LocalPaymentSystem.Installed)
      {
        _is_principal = false;
        forced = "L";
      }
      // Is forced ?
      else if (!String.IsNullOrEmpty(_server))
      {
        // The forced server name is compared ignoring case, like the database result below.
        _is_principal = System.Environment.MachineName.Equals(_server, StringComparison.InvariantCultureIgnoreCase);
        forced = (_is_principal ? "F" : "f");
      }
      else
      {
        try
        {
          // Server not available
          if (WGDB.ConnectionState != ConnectionState.Open)
          {
            _is_principal = false;
          }
          else
          {
            using (DB_TRX _db_trx = new DB_TRX("CheckIsPrincipal"))
            {
              // The machine is principal when the server name the database returns for this
              // protocol equals the machine name, ignoring case.
              _is_principal = System.Environment.MachineName.Equals(Services.DB_GetPrincipalService(m_protocol, _db_trx.SqlTransaction), StringComparison.InvariantCultureIgnoreCase);
            }
          }
        }
        catch (Exception _ex)
        {
          _is_principal = false;

          Log.Exception(_ex);
        }
      }

      if (_is_principal)
      {
        // Principal pause, default 100 ms, with bounds 0 and 1000. Zero skips the sleep below.
        _wait_time_to_check = GeneralParam.GetInt32("IsPrincipal", "Principal", 100, 0, 1000);
      }

      if (_wait_time_to_check > 0)
      {
        System.Threading.Thread.Sleep(_wait_time_to_check);
      }



      return _is_principal;
    } // ReadIsPrincipal

    /// <summary>
    /// Never returns. Each pass may log memory and worker status, then sleeps, rereads the role and
    /// updates m_event.
    /// </summary>
    private void PrincipalCheckerThread()
    {
      int _new_role;
      int _old_role;
      int _count;
      bool _is_principal;
      int _wait_time;
      long _WaitMinutesToLog;
      long _WaitMinutesToLogWorkers;
      String _MemoryWatchdog_Protocol;
      String _old_forced;
      // Multiplier that turns configured minutes into loop passes. Twelve passes fit a minute when
      // each pass takes about five seconds.
      Int32 _ticksInSeconds = 12;
      using (Process _process_this = Process.GetCurrentProcess())
      {

        _is_principal = false;
        _count = 0;
        _old_role = 0;

        _WaitMinutesToLog = 5;
        _WaitMinutesToLogWorkers = 15;
        _MemoryWatchdog_Protocol = "MemoryWatchdog.Service." + m_protocol;


        _old_forced = " ";
        // The first sleep is 10 s. Later passes use 5 s unless the previous role check threw.
        _wait_time = 10000;
        while (true)
        {
          // ConfigurationFile.ActivateLog
          ConfigurationFile.ActivateLog(GeneralParam.GetBoolean(_MemoryWatchdog_Protocol, "ConfigurationFile.ActivateLog", false));

          // Log Memory required ?
          _WaitMinutesToLog = GeneralParam.GetInt32(_MemoryWatchdog_Protocol, "WaitMinutesToLog", 5, 1, 10) * _ticksInSeconds;
          // _count starts at 0, so memory is logged on the very first pass. With WaitMinutesToLog
          // 5 the modulus is 60, so logging repeats on passes 0, 60, 120 and so on.
          if (_count % _WaitMinutesToLog == 0)
          {
            LogMemoryAndRole(_is_principal, _process_this, m_protocol);
          }
          //Log Worker required for WCP

          _WaitMinutesToLogWorkers = GeneralParam.GetInt32(_MemoryWatchdog_Protocol, "WaitMinutesToLogWorkers", 15, 1, 720) * _ticksInSeconds;
          // Worker status uses the same scheme: the default 15 minutes gives a modulus of 180
          // passes.
          if (_count % _WaitMinutesToLogWorkers == 0)
          {
            Log.Message(WorkerPool.GetStatusString());
          }
          _count++;

          Thread.Sleep(_wait_time);

          _wait_time = 5000;
          _is_principal = false;
          try
          {
            // Writes the static marker directly, so it reflects the latest check of whichever
            // instance ran last.
            _is_principal = ReadIsPrincipal(out m_forced);
          }
          catch
          {
            _is_principal = false;
            // After a failed check, the next pass sleeps 10 s instead of 5 s.
            _wait_time = 10000;
            m_forced = "x";
          }
          finally
          {
            // Role 1 means principal and 2 secondary. Because _old_role starts at 0, the first
            // pass always logs. Later passes log only when the role or the marker changes.
            _new_role = _is_principal ? 1 : 2;
            if (_old_role != _new_role
                          || _old_forced != m_forced)
            {
              _old_role = _new_role;
              _old_forced = m_forced;
              LogMemoryAndRole(_is_principal, _process_this, m_protocol);
            }

            if (_is_principal)
            {
              m_event.Set();
            }
            else
            {
              m_event.Reset();
            }
          }
        } // while (true)
      }
    } // PrincipalCheckerThread

    // PURPOSE: Log (LogMemoryAndRole), information from Process
    //
    //  PARAMS:
    //      - INPUT: 
    //                        Process:      Current Process
    //                        IsPrincipal:  
    //                        Protocol:     
    //      - OUTPUT: 
    //
    // RETURNS:
    //
    //   NOTES:
    //
    private static void LogMemoryAndRoleDeprecated(Boolean isPrincipal, Process p, String protocol)
    {
      p.Refresh();

      String role;
      Boolean connected;
      String message;

      role = (isPrincipal ? "PRINCIPAL" : "SECONDARY");
      connected = WGDB.ConnectionState == System.Data.ConnectionState.Open;

      message = String.Format("PROTOCOL={2}, ROLE={0}, CONNECTED={1}, MEMORY (MB)", role, connected, protocol);

      message += String.Format(" {0,10}={1,6:0.00}", "Private", (Decimal)p.PrivateMemorySize64 / 1048576.0m);
      message += String.Format(" {0,10}={1,6:0.00} Peak:{2,6:0.00} ", "WorkingSet", (Decimal)p.WorkingSet64 / 1048576.0m, (Decimal)p.PeakWorkingSet64 / 1048576.0m);
      message += String.Format(" {0,10}={1,6:0.00} Peak:{2,6:0.00}", "Virtual", (Decimal)p.VirtualMemorySize64 / 1048576.0m, (Decimal)p.PeakVirtualMemorySize64 / 1048576.0m);
      message += String.Format(" {0,10}={1,6:0.00} Peak:{2,6:0.00}", "Paged", (Decimal)p.PagedMemorySize64 / 1048576.0m, (Decimal)p.PeakPagedMemorySize64 / 1048576.0m);
      message += String.Format(" {0,10}={1,6:0.00}", "Nonpaged", (Decimal)p.NonpagedSystemMemorySize64 / 1048576.0m);

      Log.Message(message);
    } // LogMemoryAndRoleDeprecated

    /// <summary>
    /// Logs only when a debugger is attached or LogSteps is on for the saved protocol. The role
    /// comes from IsPrincipal, which creates the static helper, and with it a checker thread, if
    /// none exists yet.
    /// </summary>
    public static void LogMemoryAndRole(String StepName = "")
    {
      bool _log_steps;
      String _MemoryWatchdog_Protocol;

      _MemoryWatchdog_Protocol = "MemoryWatchdog.Service." + m_saved_protocol;


      _log_steps = System.Diagnostics.Debugger.IsAttached
                   || GeneralParam.GetBoolean(_MemoryWatchdog_Protocol, "LogSteps", false);

      if (_log_steps)
      {
        using (Process _process_current = Process.GetCurrentProcess())
        {
          LogMemoryAndRole(IsPrincipal(m_saved_protocol), _process_current, m_saved_protocol, StepName);
        }
      }

    }

    /// <summary>
    /// Computes the memory limit, logs CPU, memory and role in one line, and terminates the process
    /// when KillMode bit 0 is set and the limit is reached.
    /// </summary>
    private static void LogMemoryAndRole(Boolean isPrincipal, Process p, String protocol, String Step = "")
    {
      const long ONE_MEGABYTE = 1024 * 1024;
      const long ONE_GIGABYTE = 1024 * ONE_MEGABYTE;
      const long TWO_GIGABYTES = 2 * ONE_GIGABYTE;
      const long SIXTEEN_GIGABYTES = 16 * ONE_GIGABYTE;
      long DEFAULT_MINSIZE = 256 * ONE_MEGABYTE;

      // Pointer size 4 means a 2 GB ceiling, otherwise 16 GB. The default limit is five eighths of
      // that: 1280 MB or 10240 MB.
      long OS_MAX_MEMORY = (IntPtr.Size == 4 ? TWO_GIGABYTES : SIXTEEN_GIGABYTES);
      long DEFAULT_MAXSIZE = OS_MAX_MEMORY * 5 / 8;

      String _MemoryWatchdog_Protocol;
      Int64 _KillMode;
      Int64 _defMemoryLimit;
      Boolean _connected;

      // For these two protocols the default is seven eighths instead, for example 14336 MB on
      // 64-bit.
      if (protocol == "WWP CENTER" || protocol == "WWP SITE")
      {
        // WWP no longer has virtual memory limits, they were defined for 32 bits.

        DEFAULT_MAXSIZE = OS_MAX_MEMORY * 7 / 8;
      }

      _MemoryWatchdog_Protocol = "MemoryWatchdog.Service." + protocol;
      // Bit 0 terminates when over the limit, and bit 1 writes a mini dump first. The default 1
      // terminates without a dump.
      _KillMode = (1 << 0) | (0 << 1); // 01b

      _KillMode = GeneralParam.GetInt32(_MemoryWatchdog_Protocol, "KillMode", (int)_KillMode);

      // MemoryLimit is read in megabytes and converted to bytes. The next line clamps it between
      // 256 MB and the ceiling: 100 becomes 256 MB, and 20000 on 64-bit becomes 16384 MB.
      _defMemoryLimit = GeneralParam.GetInt64(_MemoryWatchdog_Protocol, "MemoryLimit", DEFAULT_MAXSIZE / ONE_MEGABYTE) * ONE_MEGABYTE;

      _defMemoryLimit = Math.Max(DEFAULT_MINSIZE, Math.Min(_defMemoryLimit, ((Int64)OS_MAX_MEMORY)));

      // The warning threshold is 80% of the limit: a 1280 MB limit gives 1024 MB.
      Int64 _sizeW = _defMemoryLimit * 4 / 5;

      String _role;

      _role = isPrincipal ? "PRINCIPAL" : "SECONDARY";
      _connected = true;

      String message;

      p.Refresh();

      Int64 _val_vmem;
      Int64 _peak_vmem;
      Char _flag;
      Boolean _proc_virtual_memory_is_high;
      Boolean _proc_virtual_memory_is_major_of_limit;
      Boolean _dump_only;
      TimeSpan _cpu_cur;
      DateTime _utc_cur;
      TimeSpan _delta_cpu;
      TimeSpan _delta_utc;
      decimal _cpu_percent;

      _val_vmem = p.VirtualMemorySize64;
      _peak_vmem = p.PeakVirtualMemorySize64;
      _flag = ' ';

      _proc_virtual_memory_is_high = (_val_vmem >= _sizeW);
      _proc_virtual_memory_is_major_of_limit = (_val_vmem >= _defMemoryLimit);

      if (_proc_virtual_memory_is_high)
      {
        _flag = 'w';
      }
      if (_proc_virtual_memory_is_major_of_limit)
      {
        // 'X' replaces 'w' because reaching the limit also passes the warning threshold.
        _flag = 'X';
      }

      // On the first call, both deltas measure from process start, since m_old_cpu begins at zero.
      if (m_old_utc == DateTime.MinValue)
      {
        m_old_utc = p.StartTime.ToUniversalTime();
      }
      // CPU
      _cpu_cur = p.TotalProcessorTime;
      _utc_cur = DateTime.UtcNow;
      _delta_cpu = _cpu_cur - m_old_cpu;
      _delta_utc = _utc_cur - m_old_utc;

      m_old_cpu = _cpu_cur;
      m_old_utc = _utc_cur;

      _cpu_percent = 0;
      if (_delta_utc.TotalMilliseconds > 0)
      {
        // CPU time divided by wall time. TotalProcessorTime sums all threads, so the value can
        // exceed 100 on several cores. For example, 3 s of CPU over 60 s gives 5%.
        _cpu_percent = (Decimal)_delta_cpu.Ticks * 100.0m / _delta_utc.Ticks;
      }
      //
      message = String.Format("v5.2 PID={0,6} | CPU={1,8:0.000} {2,8:0.000} {3,8:0.00}% |",
                                      p.Id,
                                      Math.Round(_delta_cpu.TotalSeconds, 3),
                                      Math.Round(_delta_utc.TotalSeconds, 3),
                                      Math.Round(_cpu_percent, 2));

      message += String.Format(" {0}{1}={2,6} {3,6} {4,6} {5,8:0.00}% |",
                              "VMEM",
                              String.Format("{0}", _flag),
                              _val_vmem / ONE_MEGABYTE,
                              _peak_vmem / ONE_MEGABYTE,
                              _defMemoryLimit / ONE_MEGABYTE,
                              Math.Round((Decimal)_val_vmem * 100.0m / _defMemoryLimit, 2));

      Int64 _ws;
      Int64 _peak_ws;

      _ws = p.WorkingSet64;
      _peak_ws = p.PeakWorkingSet64;

      message += String.Format(" {0}={1,6} {2,6} |",
                              "WS",
                              _ws / ONE_MEGABYTE,
                              _peak_ws / ONE_MEGABYTE);


      // Argument {4}, the marker, goes inside ROLE(), and KillMode prints as two hex digits.
      message += String.Format(" ROLE({4})={0}, Connected={1}, Protocol={2} KM={3}",
                             _role,
                             _connected,
                             protocol,
                             _KillMode.ToString("X2"),
                             m_forced);

      if (!String.IsNullOrEmpty(Step))
      {
        message += String.Format(", STEP={0}", Step);
      }

      Log.Message(message);

      if (_proc_virtual_memory_is_high)
      {
        Log.Message(WorkerPool.GetStatusString());
      }

      // The 'w' level only adds worker status to the log; stopping needs both bit 0 and memory at
      // or above the limit.
      _dump_only = ((_KillMode & 1) == 1)
                   && (_proc_virtual_memory_is_major_of_limit);

      if (_dump_only)
      {
        Log.Message("*** FATAL: -------------------------------------");
        Log.Message("*** FATAL: HIGH MEMORY USAGE");

        // By default, doesn't create mini_dump anymore
        if ((_KillMode & 2) == 2)
        {
          CreateMiniDump();
        }

        Log.Message("*** FATAL: TERMINATING ... ");
        Log.Message("*** FATAL: -------------------------------------");
        // Pauses half a second, then Environment.Exit(0) ends the whole process with exit code 0.
        Thread.Sleep(500);
        Environment.Exit(0);
      }
    } // LogMemoryAndRole

    /// <summary>
    /// Writes a dump of the current process into a DUMP folder one level above the working
    /// directory. Any exception is logged, not rethrown.
    /// </summary>
    public static void CreateMiniDump()
    {
      try
      {
        using (Process _process_this = Process.GetCurrentProcess())
        {
          FileInfo _app_path_filename;
          DirectoryInfo _dump_path;
          DateTime _sys_time;
          string _filename;
          string _full_path_filename;
          Stopwatch _sw;

          _app_path_filename = new System.IO.FileInfo(_process_this.MainModule.FileName);
          _dump_path = Directory.CreateDirectory("..\\DUMP");
          _sys_time = DateTime.Now;
          // Start time and current time both use yyyyMMddHHmmss. Process id 1234 becomes 00001234,
          // followed by the executable name in braces.
          _filename = "DUMP_" + _process_this.StartTime.ToString("yyyyMMddHHmmss");
          _filename += "_" + _sys_time.ToString("yyyyMMddHHmmss");
          _filename += "_" + _process_this.Id.ToString("00000000");
          _filename += "_{" + _app_path_filename.Name + "}";
          _filename += ".dmp";

          _full_path_filename = Path.Combine(_dump_path.FullName, _filename);

          Log.Message("*** DUMP: " + _full_path_filename);

          _sw = System.Diagnostics.Stopwatch.StartNew();
          if (MiniDump.CreateMiniDump(_process_this.Id, _full_path_filename))
          {
            _sw.Stop();
            Log.Message(String.Format("*** DUMP: created ({0} ms.)", _sw.ElapsedMilliseconds));
          }
          else
          {
            _sw.Stop();
            Log.Message(String.Format("*** DUMP: failed ({0} ms.)", _sw.ElapsedMilliseconds));
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // CreateMiniDump

    /// <summary>
    /// Returns true if the event is set within waitTimeout ms. A value of 0 tests the event without
    /// blocking.
    /// </summary>
    public bool WaitIsPrincipal(int waitTimeout)
    {
      return m_event.WaitOne(waitTimeout);
    }


    /// <summary>
    /// Previous CPU sample, shared by every LogMemoryAndRole call, so step logging and periodic
    /// logging split each other's intervals.
    /// </summary>
    private static System.TimeSpan m_old_cpu = TimeSpan.Zero;
    private static System.DateTime m_old_utc = DateTime.MinValue;

    static private String m_saved_protocol = String.Empty;

    /// <summary>
    /// Created on the first IsPrincipal call. The Protocol passed on later calls is ignored.
    /// </summary>
    static private ServicePricipal helper = null;

    internal static bool IsPrincipal(String Protocol)
    {
      if (helper == null)
      {
        helper = new ServicePricipal(Protocol);
      }

      // Returns false until the helper's thread finishes its first check, at least 10 s after
      // creation.
      return helper.WaitIsPrincipal(0);
    }

    internal static bool WaitIsPrincipal(String Protocol)
    {
      if (IsPrincipal(Protocol))
      {
        return true;
      }

      // When the machine is not yet principal, blocks up to 60 s for the event.
      return helper.WaitIsPrincipal(60000);

    }
  }
}
