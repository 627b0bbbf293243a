using System;
using System.Collections.Generic;
using System.Text;

namespace Bralavia.Logger.PerformanceLog
{
  // PerformanceMeterCollector: times a block made of steps (each one a meter from GetMeter) and, when it
  // ends, writes the total and each step's time in one log line (when Log.WriteLog.PerformanceLog is on).
  public class PerformanceMeterCollector : IDisposable
  {
    private readonly PerformanceMeter m_total;
    private readonly List<PerformanceMeter> m_meters;
    private Boolean m_disposed;

    // The steps measured so far, in the order they ended.
    public IList<PerformanceMeter> Meters
    {
      get { return m_meters.AsReadOnly(); }
    }

    public PerformanceMeterCollector(String Name)
    {
      m_total = new PerformanceMeter(Name, false, false);
      m_meters = new List<PerformanceMeter>();
    } // PerformanceMeterCollector

    // A meter for one step; its time is added to this collector when it ends.
    public PerformanceMeter GetMeter(String Name, Boolean LogStart, Boolean LogEnd)
    {
      PerformanceMeter _meter;

      _meter = new PerformanceMeter(m_total.Name + "." + Name, LogStart, LogEnd);
      _meter.SetCollector(this);

      return _meter;
    } // GetMeter

    internal void Add(PerformanceMeter Meter)
    {
      lock (m_meters)
      {
        m_meters.Add(Meter);
      }
    } // Add

    public void Dispose()
    {
      StringBuilder _sb;

      if (m_disposed)
      {
        return;
      }
      m_disposed = true;
      m_total.Dispose();

      if (!PerformanceMeter.IsPerformanceLogEnabled())
      {
        return;
      }

      _sb = new StringBuilder();
      _sb.AppendFormat("Performance: {0} took {1} ms", m_total.Name, (Int64)m_total.Elapsed.TotalMilliseconds);
      foreach (PerformanceMeter _meter in m_meters)
      {
        _sb.AppendFormat("; {0} {1} ms", _meter.Name, (Int64)_meter.Elapsed.TotalMilliseconds);
      }
      Log.Message(_sb.ToString());
    } // Dispose
  } // PerformanceMeterCollector
}
