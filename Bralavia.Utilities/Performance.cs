/*
 * Measures elapsed time against one process-wide stopwatch that starts when the class is first
 * used. GetTickCount returns its current reading as a TimeSpan. GetElapsedTicks subtracts an
 * earlier reading from the current reading or from a given later sample, working in unsigned
 * ticks.
 */
using System;

namespace Bralavia.Utilities
{
    public static class Performance
    {
        private static System.Diagnostics.Stopwatch m_stop_watch = System.Diagnostics.Stopwatch.StartNew();

        public static TimeSpan GetTickCount()
        {
            return m_stop_watch.Elapsed;
        }
        public static TimeSpan GetElapsedTicks(TimeSpan FirstSample)
        {
            return GetElapsedTicks(FirstSample, m_stop_watch.Elapsed);
        }

        public static TimeSpan GetElapsedTicks(TimeSpan FirstSample, TimeSpan LastSample)
        {
            ulong _ticks;
            ulong _ticks2;

            _ticks = (ulong)FirstSample.Ticks;   
            _ticks2 = (ulong)LastSample.Ticks;

            if (_ticks2 < _ticks)
            {
                _ticks2 += ulong.MaxValue;
                _ticks2++;
            }
            _ticks2 -= _ticks;

            // Keeps the result within what a TimeSpan can hold by clamping it to long.MaxValue
            // ticks.
            if (_ticks2 > long.MaxValue)
            {
                _ticks2 = (ulong)long.MaxValue;
            }

            return new TimeSpan((Int64)_ticks2);
        }


    }
}
