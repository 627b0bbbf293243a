using System;
using System.IO;
using Bralavia.Logger;

namespace Example
{
  // Starts the libraries as a program of the system does: the logger first, then the jobs.
  public static class Program
  {
    public static Int32 Main(String[] Args)
    {
      SimpleLogger _file_logger;
      String _log_dir;

      // The loggers write to "..\LogFiles" beside the folder the program runs in.
      _log_dir = Path.GetFullPath(Path.Combine("..", "LogFiles"));
      _file_logger = new SimpleLogger("Example");
      Log.AddListener(_file_logger);
      Log.Message("Example started.");
      Log.Warning("This is what a warning looks like.");
      Log.Exception(new InvalidOperationException("An exception, logged with its stack."));

      _file_logger.Close("Example stopped.");
      Console.WriteLine("What the logger wrote:");
      foreach (String _file in Directory.GetFiles(_log_dir, "Example_*.txt"))
      {
        Console.WriteLine(File.ReadAllText(_file));
      }

      return 0;
    } // Main
  } // Program
}
