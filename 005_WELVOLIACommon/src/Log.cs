/*
 * Static fan-out logger. Error, Warning, Message and Exception build a line of text and hand it to
 * every ILogger added through AddListener; the overloads taking LogId send it to just one
 * listener, chosen by its position in the list. The timed Warning overload writes only when
 * elapsed ticks exceed a threshold, which the PROCESS_TIME_LOGGER environment variable may
 * override. Close closes all listeners.
 */
using System;
using System.Text;
using System.Collections;

namespace WELVOLIA.Common
{
  public static class Log
  {
    /// <summary>
    /// Registration order fixes each listener's LogId: 0 is the first logger added, 1 the second,
    /// and so on.
    /// </summary>
    static ArrayList listeners = new ArrayList();

    public enum Type
    {
      Error = 0,
      Exception = 1,
      Message = 2,
      Warning = 3,
    }

    private static void WriteLine(string Log)
    {
      foreach (ILogger item in listeners)
      {
        item.WriteLine(Log);
      }
    }

    /// <summary>
    /// LogId must be below the number of added listeners, since the ArrayList indexer throws
    /// ArgumentOutOfRangeException otherwise; the line goes to that listener alone.
    /// </summary>
    private static void WriteLine(Int16 LogId, string Log)
    {
      ((ILogger)listeners[LogId]).WriteLine(Log);
    }

    public static void Close()
    {
      foreach (ILogger item in listeners)
      {
        item.Close();
      }
    }

    public static void Error(String Msg)
    {
      WriteLine("Error:" + Msg);
    }

    public static void Warning(String Msg)
    {
      WriteLine("Warning:" + Msg);
    }

    public static void Warning(String ProcessName, Int32 AcceptTimeToLogger, Int32 NumItems, Int32 Tick0)
    {
      Int64 _elapsed_time;
      int _accept_time;
      int _new_accept_time;
      String _env_var;

      _elapsed_time = Misc.GetElapsedTicks(Tick0);

      // Set the default accept time.
      _accept_time = AcceptTimeToLogger;

      // Check if the user has defined his own accept time
      _env_var = System.Environment.GetEnvironmentVariable("PROCESS_TIME_LOGGER");

      // An empty, missing or non-numeric value keeps the caller's threshold; for example "abc"
      // fails TryParse and AcceptTimeToLogger stays in force.
      if (!String.IsNullOrEmpty(_env_var))
      {
        if (Int32.TryParse(_env_var, out _new_accept_time))
        {
          _accept_time = _new_accept_time;
        }
      }
      

      // The test is strictly greater: an elapsed time equal to the threshold writes nothing.
      if (_elapsed_time > _accept_time)
      {
        WriteLine("Warning: Delayed Process Time: " + _elapsed_time + ", NumItems: " + NumItems + " ----> " + ProcessName);
      }
    }

    public static void Message(String Msg)
    {
      WriteLine(Msg);
    }

    public static void Message(Int16 LogId, String Msg)
    {
      WriteLine(LogId, Msg);
    }

    public static void Exception(Exception Ex)
    {
      StringBuilder _complete_error_msg;

      _complete_error_msg = new StringBuilder();

      _complete_error_msg.Append("EXCEPTION: ");
      _complete_error_msg.AppendLine(Ex.Message);

      Exception _ex = Ex;
      int idx = 1;

      // Each pass moves one level down the InnerException chain, so two nested inner exceptions
      // give "- INNER #1" and "- INNER #2" lines, outermost first.
      while (_ex.InnerException != null)
      {
        _complete_error_msg.Append("- INNER #");
        _complete_error_msg.Append(idx.ToString());
        _complete_error_msg.Append(": ");
        _complete_error_msg.AppendLine(_ex.InnerException.Message);
        _ex = _ex.InnerException;
        idx += 1;
      }

      _complete_error_msg.Append("- STACK: ");

      try
      { _complete_error_msg.AppendLine(Ex.StackTrace); }
      catch { ; }

      WriteLine(_complete_error_msg.ToString());
    }

    public static void Exception(Int16 LogId, Exception Ex)
    {
      StringBuilder _complete_error_msg;

      _complete_error_msg = new StringBuilder();

      _complete_error_msg.Append("EXCEPTION: ");
      _complete_error_msg.AppendLine(Ex.Message);

      Exception _ex = Ex;
      int idx = 1;

      while (_ex.InnerException != null)
      {
        _complete_error_msg.Append("- INNER #");
        _complete_error_msg.Append(idx.ToString());
        _complete_error_msg.Append(": ");
        _complete_error_msg.AppendLine(_ex.InnerException.Message);
        _ex = _ex.InnerException;
        idx += 1;
      }

      _complete_error_msg.Append("- STACK: ");
      // This overload reads StackTrace without a surrounding try, so an exception raised there
      // reaches the caller and nothing is written.
      _complete_error_msg.AppendLine(Ex.StackTrace);

      WriteLine(LogId, _complete_error_msg.ToString());
    }

    public static void AddListener(ILogger NewLogger)
    {
      lock (listeners)
      {
        listeners.Add(NewLogger);
      }
    }

  }

}
