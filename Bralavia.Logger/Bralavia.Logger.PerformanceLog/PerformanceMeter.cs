using System;
using System.Diagnostics;
using WELVOLIA.Common;

namespace Bralavia.Logger.PerformanceLog
{
  // PerformanceMeter: times a block of code (a using block) and writes its duration to the log when
  // the general param Log.WriteLog.PerformanceLog is on.
  public class PerformanceMeter : IDisposable
  {
    private readonly String m_name;
    private readonly Boolean m_log_end;
    private readonly Boolean m_enabled;
    private readonly Stopwatch m_stopwatch;
    private PerformanceMeterCollector m_collector;
    private Boolean m_disposed;

    // The name of the measured block.
    public String Name
    {
      get { return m_name; }
    }

    // The time measured so far (or in total, once disposed).
    public TimeSpan Elapsed
    {
      get { return m_stopwatch.Elapsed; }
    }

    public PerformanceMeter(String Name)
      : this(Name, false, true)
    {
    }

    // LogStart: also write a line when the block starts; LogEnd: write the duration when it ends.
    public PerformanceMeter(String Name, Boolean LogStart, Boolean LogEnd)
    {
      m_name = Name;
      m_log_end = LogEnd;
      m_enabled = IsPerformanceLogEnabled();
      m_stopwatch = Stopwatch.StartNew();

      if (m_enabled && LogStart)
      {
        Log.Message(String.Format("Performance: {0} started", m_name));
      }
    } // PerformanceMeter

    // The meter reports its time to this collector when it ends.
    internal void SetCollector(PerformanceMeterCollector Collector)
    {
      m_collector = Collector;
    } // SetCollector

    public void Dispose()
    {
      if (m_disposed)
      {
        return;
      }
      m_disposed = true;
      m_stopwatch.Stop();

      if (m_collector != null)
      {
        m_collector.Add(this);
      }

      if (m_enabled && m_log_end)
      {
        Log.Message(String.Format("Performance: {0} took {1} ms", m_name, m_stopwatch.ElapsedMilliseconds));
      }
    } // Dispose

    internal static Boolean IsPerformanceLogEnabled()
    {
      try
      {
        return GeneralParam.GetBoolean("Log", "WriteLog.PerformanceLog", false);
      }
      catch (Exception)
      {
        // General params not loaded yet: no performance log.
        return false;
      }
    } // IsPerformanceLogEnabled
  } // PerformanceMeter
}
