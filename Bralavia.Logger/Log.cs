/*
 * Two static hubs send text to listeners: ELPLog and Log each keep their own ArrayList of ILogger
 * listeners, which AddListener fills. Each Error, Warning, Message or Exception call builds one
 * string and hands it to every listener in the order they were added. Log also has LogId overloads
 * that pick one listener by its position in that list. Its GetLogger adapter sends an ILogger's
 * writes back through Log.Message, and WriteLog picks the call from a Type value. Close calls
 * Close on each registered listener in turn.
 */
using System;
using System.Text;
using System.Collections;

namespace Bralavia.Logger
{
  public interface ILogger
  {
    void WriteLine(string LogMsg);
    void Close();
    void Close(string CloseMsg);
  }

  public static class ELPLog
  {
    /// <summary>
    /// Listeners in the order AddListener added them; only AddListener takes the lock on this list.
    /// </summary>
    private static ArrayList listeners = new ArrayList();

    /// <summary>
    /// If no listener is registered, the message goes nowhere and no error is raised.
    /// </summary>
    private static void WriteLine(String Log)
    {
      foreach (ILogger LogEvent in listeners)
      {
        LogEvent.WriteLine(Log);
      }
    }

    public static void Close()
    {
      foreach (ILogger LogEvent in listeners)
      {
        LogEvent.Close();
      }
    }

    public static void Error(String Msg)
    {
      // There is no space after the colon: Error("disk") sends "Error:disk".
      WriteLine("Error:" + Msg);
    }

    public static void Warning(String Msg)
    {
      WriteLine("Warning:" + Msg);
    }

    /// <summary>
    /// Writes only when the ticks since Tick0, as Tools.GetElapsedTicks reports them, exceed the
    /// limit. A PROCESS_TIME environment variable that parses as an Int32 replaces
    /// AcceptTimeToLogger; otherwise the argument stands. Example: with a limit of 500 and
    /// PROCESS_TIME unset, 620 elapsed ticks writes the warning and 400 writes nothing.
    /// </summary>
    public static void Warning(String ProcessName, Int32 AcceptTimeToLogger, Int32 NumItems, Int32 Tick0)
    {
      Int64 _ticks_processing;
      Int32 _limit_time_to_log;
      Int32 _process_time;
      _ticks_processing = Bralavia.Utilities.Tools.GetElapsedTicks(Tick0);

      _limit_time_to_log = AcceptTimeToLogger;
      if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESS_TIME")))
      {
        if (Int32.TryParse(Environment.GetEnvironmentVariable("PROCESS_TIME"), out _process_time))
        {
          _limit_time_to_log = _process_time;
        }
      }

      // The test is strictly greater, so an elapsed time equal to the limit is not logged.
      if (_ticks_processing > _limit_time_to_log)
      {
        WriteLine("Warning: Delayed Process Time: " + _ticks_processing + ", NumItems: " + NumItems + " ----> " + ProcessName);
      }
    }

    public static void Message(String Msg)
    {
      WriteLine(Msg);
    }

    /// <summary>
    /// Builds one multi-line entry: the message, then each inner exception numbered from 1 going
    /// inward, then the stack trace. Example: an exception wrapping one inner exception gives
    /// "EXCEPTION: ...", "- INNER #1: ...", "- STACK: ...".
    /// </summary>
    public static void Exception(Exception Ex)
    {
      StringBuilder _exception;
      Exception _inner_exception;
      Int32 _num_ex;

      _exception = new StringBuilder();

      _exception.Append("EXCEPTION: ");
      _exception.AppendLine(Ex.Message);

      _num_ex = 1;
      for (_inner_exception = Ex.InnerException; _inner_exception != null; _inner_exception = _inner_exception.InnerException)
      {
        _exception.Append("- INNER #");
        _exception.Append(_num_ex.ToString());
        _exception.Append(": ");
        _exception.AppendLine(_inner_exception.Message);

        _num_ex += 1;
      }

      _exception.Append("- STACK: ");
      // If reading StackTrace throws, the error is swallowed and "- STACK: " is left with nothing
      // after it.
      try
      {
        _exception.AppendLine(Ex.StackTrace);
      }
      catch { ;}


      WriteLine(_exception.ToString());
    }


    public static void AddListener(ILogger NewLogger)
    {
      lock (listeners)
      {
        listeners.Add(NewLogger);
      }
    }
  }

  public static class Log
  {
    private static ArrayList listeners = new ArrayList();

    /// <summary>
    /// WriteLog writes Exception and DEBUG through its default branch as plain messages.
    /// </summary>
    public enum Type : int { Error = 0, Exception = 1, Message = 2, Warning = 3, DEBUG = 4 };

    private static void WriteLine(String Log)
    {
      foreach (ILogger LogEvent in listeners)
      {
        LogEvent.WriteLine(Log);
      }
    }

    /// <summary>
    /// LogId is a position in listeners, counted from 0 for the first AddListener call. An index
    /// past the end makes the ArrayList indexer throw ArgumentOutOfRangeException.
    /// </summary>
    private static void WriteLine(short LogId, String Log)
    {
      ILogger LogEvent = (ILogger)listeners[LogId];
      LogEvent.WriteLine(Log);
    }

    public static void Close()
    {
      foreach (ILogger LogEvent in listeners)
      {
        LogEvent.Close();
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
      Int64 _ticks_processing;
      Int32 _limit_time_to_log;
      Int32 _process_time;
      _ticks_processing = Bralavia.Utilities.Tools.GetElapsedTicks(Tick0);

      _limit_time_to_log = AcceptTimeToLogger;
      if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESS_TIME")))
      {
        if (Int32.TryParse(Environment.GetEnvironmentVariable("PROCESS_TIME"), out _process_time))
        {
          _limit_time_to_log = _process_time;
        }
      }

      if (_ticks_processing > _limit_time_to_log)
      {
        WriteLine("Warning: Delayed Process Time: " + _ticks_processing + ", NumItems: " + NumItems + " ----> " + ProcessName);
      }
    }

    public static void Message(String Msg)
    {
      WriteLine(Msg);
    }

    /// <summary>
    /// Goes only to the listener at position LogId, with no prefix added.
    /// </summary>
    public static void Message(short LogId, String Msg)
    {
      WriteLine(LogId, Msg);
    }

    public static void Exception(Exception Ex)
    {
      StringBuilder _exception;
      Exception _inner_exception;
      Int32 _num_ex;

      _exception = new StringBuilder();

      _exception.Append("EXCEPTION: ");
      _exception.AppendLine(Ex.Message);

      _num_ex = 1;
      for (_inner_exception = Ex.InnerException; _inner_exception != null; _inner_exception = _inner_exception.InnerException)
      {
        _exception.Append("- INNER #");
        _exception.Append(_num_ex.ToString());
        _exception.Append(": ");
        _exception.AppendLine(_inner_exception.Message);

        _num_ex += 1;
      }

      _exception.Append("- STACK: ");
      try
      {
        _exception.AppendLine(Ex.StackTrace);
      }
      catch { ;}

      WriteLine(_exception.ToString());
    }

    /// <summary>
    /// Builds the same entry layout as Exception(Exception), but sends it only to the listener at
    /// position LogId.
    /// </summary>
    public static void Exception(short LogId, Exception Ex)
    {
      StringBuilder _exception;
      Exception _inner_exception;
      Int32 _num_ex;

      _exception = new StringBuilder();

      _exception.Append("EXCEPTION: ");
      _exception.AppendLine(Ex.Message);

      _num_ex = 1;
      for (_inner_exception = Ex.InnerException; _inner_exception != null; _inner_exception = _inner_exception.InnerException)
      {
        _exception.Append("- INNER #");
        _exception.Append(_num_ex.ToString());
        _exception.Append(": ");
        _exception.AppendLine(_inner_exception.Message);

        _num_ex += 1;
      }

      _exception.Append("- STACK: ");
      _exception.AppendLine(Ex.StackTrace);

      WriteLine(LogId,_exception.ToString());
    }

    public static void AddListener(ILogger NewLogger)
    {
      lock (listeners)
      {
        listeners.Add(NewLogger);
      }
    }

    /// <summary>
    /// The logger handed to the business controllers: what they write goes to every listener.
    /// </summary>
    public static ILogger GetLogger()
    {
      return new ListenersLogger();
    }

    /// <summary>
    /// The same logger; the name tells whose controllers ask for it and is not written.
    /// </summary>
    public static ILogger GetLogger(String Name)
    {
      return GetLogger();
    }

    /// <summary>
    /// Lets code that expects an ILogger write through Log's listeners. WriteLine and Close(string)
    /// both go through Log.Message, so their text gets no Error or Warning prefix.
    /// </summary>
    private class ListenersLogger : ILogger
    {
      public void WriteLine(string LogMsg)
      {
        Log.Message(LogMsg);
      }

      // The listeners belong to Log: closing the controllers' logger leaves them open.
      public void Close()
      {
      }

      public void Close(string CloseMsg)
      {
        Log.Message(CloseMsg);
      }
    }

    /// <summary>
    /// Error and Warning are written whatever IsWriteLogEnabled says. Message, Exception and DEBUG
    /// are written as plain messages only when it is true. Example: WriteLog("x", Type.DEBUG,
    /// false) writes nothing.
    /// </summary>
    public static void WriteLog(string text, Type logType, bool IsWriteLogEnabled)
    {
      switch (logType)
      {
        case Type.Error:
          Log.Error(text);
          break;
        case Type.Warning:
          Log.Warning(text);
          break;
        case Type.Message:
          if (IsWriteLogEnabled) { Log.Message(text); }
          break;
        default:
          if (IsWriteLogEnabled) { Log.Message(text); }
          break;
      }
    }
  }
}
