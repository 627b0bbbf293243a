/*
 * Prints log lines to the console: the constructor moves the window to the top-left corner and
 * sets the buffer and window size, and each line or close message gets a timestamp from
 * SimpleLogger.FormatEvent first.
 */
using System;
using Bralavia.Logger;

namespace Bralavia.Logger
{
  public class ConsoleLogger : ILogger
  {
    public ConsoleLogger()
    {
      Console.SetWindowPosition(0, 0);
      Console.SetBufferSize(256, 10240);
      Console.SetWindowSize(Math.Min(150, Console.LargestWindowWidth), Math.Min(50, Console.LargestWindowHeight));
    }

    public void Close(String Log)
    {
      WriteLine(Log);
    }

    public void Close()
    {
      Close("");
    }

    public void WriteLine(String Log)
    {
      Console.WriteLine(SimpleLogger.FormatEvent(Log));
    }
  }
}
