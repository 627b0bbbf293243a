using System;
using System.Diagnostics;

namespace WELVOLIA.Common
{
  /// <summary>
  ///  Aid to access the performance counters in the machine 
  /// </summary>
  public static class Performance
  {
    /// <summary>
    /// Started when the class is first used, so times are relative to that moment, not to process
    /// start.
    /// </summary>
    static Stopwatch m_stop_watch = Stopwatch.StartNew();

    /// <summary>
    /// Get the elapsed time since the application started
    /// </summary>
    public static TimeSpan GetTickCount()
    {
      return m_stop_watch.Elapsed;
    } // GetTickCount

    public static TimeSpan GetElapsedTicks(TimeSpan FirstSample)
    {
      return GetElapsedTicks(FirstSample, m_stop_watch.Elapsed);
    } // GetElapsedTicks

    /// <summary>
    /// Difference of two samples; when Last is below First the unsigned subtraction wraps, and
    /// results beyond Int64.MaxValue are capped.
    /// </summary>
    public static TimeSpan GetElapsedTicks(TimeSpan FirstSample, TimeSpan LastSample)
    {
      UInt64 _first_counter;
      UInt64 _last_counter;
      UInt64 _elapsed;

      _first_counter = (UInt64) FirstSample.Ticks;
      _last_counter = (UInt64) LastSample.Ticks;

      _elapsed = _last_counter;
      // Adding MaxValue and then 1 in UInt64 is a net addition of 2^64, which wraps back to the
      // same value; the subtraction below does the wrapping.
      if (_elapsed < _first_counter)
      {
        // Handle rollover
        _elapsed += UInt64.MaxValue;
        _elapsed++;
      }

      _elapsed -= _first_counter;

      // Negative tick values cast to UInt64 become huge, so the result is capped to fit a
      // TimeSpan.
      if (_elapsed > Int64.MaxValue)
      {
        _elapsed = (UInt64) Int64.MaxValue;
      }

      return new TimeSpan((Int64) _elapsed);
    } // GetElapsedTicks

  } // class Performance
}
