using System;
using System.IO;
using ConfigurationFile = Bralavia.CommonExtended.ConfigurationFile;
using Bralavia.Database;
using Bralavia.Logger;
using Resource = WELVOLIA.Common.Resource;

namespace Example
{
  // Starts the libraries as a program of the system does: the logger first, then the configuration
  // file, the resources and the database connection, printing each step.
  public static class Program
  {
    public static Int32 Main(String[] Args)
    {
      SimpleLogger _file_logger;
      String _log_dir;
      String _config;

      // The loggers write to "..\LogFiles" beside the folder the program runs in.
      _log_dir = Path.GetFullPath(Path.Combine("..", "LogFiles"));
      _file_logger = new SimpleLogger("Example");
      Log.AddListener(_file_logger);
      Log.Message("Example started.");
      Console.WriteLine("Logger: writing to " + _log_dir);

      // The configuration file names the database servers: Example.cfg points them at this machine.
      _config = Args.Length > 0 ? Args[0] : "Example.cfg";
      ConfigurationFile.Init(_config, "<Configuration><DBPrincipal>localhost</DBPrincipal><DBId>0</DBId></Configuration>");
      Console.WriteLine("Configuration: " + _config + ", DBPrincipal=" + ConfigurationFile.GetSetting("DBPrincipal")
                        + ", DBId=" + ConfigurationFile.GetSetting("DBId") + ", Language=" + ConfigurationFile.GetSetting("Language"));

      Resource.Init(ConfigurationFile.GetSetting("Language"));
      Console.WriteLine("Resources: STR_NUMBERTOLETTER_TWENTY-ONE = \"" + Resource.String("STR_NUMBERTOLETTER_TWENTY-ONE") + "\"");

      // Without a SQL Server on this machine the connection fails cleanly and the attempt is logged.
      WGDB.Init(Int32.Parse(ConfigurationFile.GetSetting("DBId")), ConfigurationFile.GetSetting("DBPrincipal"), ConfigurationFile.GetSetting("DBMirror"));
      Console.WriteLine("Database: initialized = " + WGDB.Initialized + ", connected = " + WGDB.IsMainDatabaseConnected);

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
