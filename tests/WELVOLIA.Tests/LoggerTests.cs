/*
 * Log calls fan out to a file listener and a console listener, with Console.Out swapped for a
 * StringWriter so the console text can be checked. NetLog events go to an hourly file and a
 * per-terminal file. Each file is read back through TestFolder.WaitForText, given a name prefix
 * and a text it must hold.
 */
using System;
using System.IO;
using Bralavia.Logger;
using Xunit;

namespace WELVOLIA.Tests
{
  [Collection("Logs")]
  public class LoggerTests
  {
    [Fact]
    public void LogWritesMessagesAndExceptionsToTheFileAndTheConsole()
    {
      String _root = TestFolder.Root;
      StringWriter _console = new StringWriter();
      TextWriter _old = Console.Out;
      // Redirected before any logging; the finally block restores the real writer even if a log
      // call throws.
      Console.SetOut(_console);
      try
      {
        Log.AddListener(new SimpleLogger("LoggerTest"));
        Log.AddListener(new ConsoleLogger());
        Log.Message("first line" + Environment.NewLine + "second line");
        Log.Error("disk full");
        Log.Exception(new InvalidOperationException("outer", new ArgumentException("inner cause")));
        Log.WriteLog("not written", Log.Type.Message, false);
      }
      finally
      {
        Console.SetOut(_old);
      }

      // Waits for the inner exception's text, the last event written, so the earlier lines are
      // present too.
      String _file = TestFolder.WaitForText("LoggerTest_", "INNER #1: inner cause");
      Assert.NotNull(_file);
      Assert.Contains("Error:disk full", _file);
      Assert.Contains("EXCEPTION: outer", _file);
      // A multi-line event is one block: its second line is indented under the timestamp.
      Assert.Contains("| second line", _file);
      Assert.DoesNotContain("not written", _file);

      String _out = _console.ToString();
      Assert.Contains("Error:disk full", _out);
      Assert.Contains("EXCEPTION: outer", _out);
    }

    [Fact]
    public void NetLogHandsEventsToItsListeners()
    {
      String _root = TestFolder.Root;
      NetLog.AddListener(new NetLogger());
      NetLog.AddListener(new NetLoggerPerTerminal());

      NetLog.Add(NetEvent.DataReceived, "TERM7", "raw bytes");
      NetLog.Add(NetEvent.MessageReceived, "TERM7", "hello from terminal");

      // The per-terminal file is written line by line; the hourly file keeps its writer open
      // and is flushed when the listeners close.
      String _per_terminal = TestFolder.WaitForText("NETLOG_" + DateTime.Now.ToString("yyyyMMdd") + "_TERM7", "hello from terminal");
      Assert.NotNull(_per_terminal);
      // Closing flushes the hourly writer, so the hourly file is read only after this.
      NetLog.Close();

      String _hourly = TestFolder.WaitForText("NETLOG_" + DateTime.Now.ToString("yyyyMMdd_HH"), "hello from terminal");
      Assert.NotNull(_hourly);
      Assert.Contains("-->  MessageReceived", _hourly);
      // The hourly file leaves out DataReceived events, while MessageReceived events appear in it.
      Assert.DoesNotContain("raw bytes", _hourly);
    }
  }
}
