/*
 * Times a using block: Start returns an instance whose stopwatch is already running, and Dispose
 * stops it and passes the elapsed time to the handler given to Start, unless that handler was
 * null.
 */
using System.Diagnostics;
using System;

namespace Bralavia.Utilities
{

  /// <summary>
  /// Logs timespan
  /// </summary>
  public class Profiler : IDisposable
  {

    private event Action<TimeSpan> OnFinish;

    public static Profiler Start(Action<TimeSpan> finishHandler)
    {

      return new Profiler(finishHandler);

    }


    Stopwatch watch = new Stopwatch();
    
    Profiler(Action<TimeSpan> finishHandler)
    {

      OnFinish += finishHandler;

      watch.Start();
    }


    public void Dispose()
    {

      watch.Stop();

      if (OnFinish != null)
      {

        OnFinish(watch.Elapsed);
      }
    }

  }

}
