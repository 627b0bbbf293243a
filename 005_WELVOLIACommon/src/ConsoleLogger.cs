/*
 * Writes log lines to the console, each stamped and aligned by SimpleLogger.FormatEvent; the
 * constructor first sets a 256-column, 10240-line buffer and a window of at most 150 by 50.
 */
using System;


namespace WELVOLIA.Common
{
  public class ConsoleLogger : ILogger
  {
    public ConsoleLogger()
    {
      Console.SetWindowPosition(0, 0);
      Console.SetBufferSize(256, 10 * 1024);
      Console.SetWindowSize(Math.Min(150, Console.LargestWindowWidth), Math.Min(50, Console.LargestWindowHeight));
    }

    #region ILogger Members

    public void Close(String Log)
    {
      WriteLine(Log);
    }

    public void Close()
    {
      Close("");
    }

    public void WriteLine(string Log)
    {
      Console.WriteLine(SimpleLogger.FormatEvent(Log));
    }
    #endregion
  }
}
