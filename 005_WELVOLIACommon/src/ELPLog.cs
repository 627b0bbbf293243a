/*
 * Static logger that passes each message to every ILogger added through AddListener, with a prefix
 * per kind: "Error:", "Warning:", none for plain messages, or a multi-line exception report. All
 * listeners receive the same text, and Close closes each of them in registration order.
 */
using System;
using System.Text;
using System.Collections;

namespace WELVOLIA.Common
{
  public static class ELPLog
  {
    /// <summary>
    /// Holds listeners in registration order; a logger added twice receives every line twice.
    /// </summary>
    static ArrayList listeners = new ArrayList();

    private static void WriteLine(string Log)
    {
      foreach (ILogger item in listeners)
      {
        item.WriteLine(Log);
      }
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

      if (!String.IsNullOrEmpty(_env_var))
      {
        if (Int32.TryParse(_env_var, out _new_accept_time))
        {
          _accept_time = _new_accept_time;
        }
      }


      // The PROCESS_TIME_LOGGER environment variable replaces AcceptTimeToLogger only when it
      // parses as an Int32. For example, with AcceptTimeToLogger 500, the variable set to "200"
      // and 300 elapsed, the line is written; without the variable, nothing is written.
      if (_elapsed_time > _accept_time)
      {
        WriteLine("Warning: Delayed Process Time: " + _elapsed_time + ", NumItems: " + NumItems + " ----> " + ProcessName);
      }
    }

    public static void Message(String Msg)
    {
      WriteLine(Msg);
    }

    public static void Exception(Exception Ex)
    {
      StringBuilder _complete_error_msg;

      _complete_error_msg = new StringBuilder();

      _complete_error_msg.Append("EXCEPTION: ");
      _complete_error_msg.AppendLine(Ex.Message);

      Exception _ex = Ex;
      int idx = 1;

      // Walks the InnerException chain numbering from 1. An exception with one inner exception
      // yields "EXCEPTION: outer", "- INNER #1: inner", then "- STACK: " followed by the outer
      // exception's stack trace only.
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

      // The StackTrace read is guarded so that a failure there still leaves the message and inner
      // chain to be written.
      try
      { _complete_error_msg.AppendLine(Ex.StackTrace); }
      catch { ; }

      WriteLine(_complete_error_msg.ToString());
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
