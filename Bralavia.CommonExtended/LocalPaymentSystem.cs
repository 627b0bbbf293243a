/*
 * Detects whether the local payment system (LPS) is installed by looking for
 * LocalPaymentSystem.cfg, and chooses between the Main and LPS database connections. Installed
 * checks the current directory and InstalledWpk checks the application base directory, each only
 * once, caching the result in a static field. Installed falls back to the cached Wpk field rather
 * than the property, so that fallback only counts after InstalledWpk has been read. The remaining
 * properties combine these flags with the current thread or process name and the main database
 * state.
 */
using System;
using System.IO;
using Bralavia.Database;
using Bralavia.Logger;
using System.Threading;
using System.Diagnostics;

namespace Bralavia.CommonExtended
{
 public static  class LocalPaymentSystem
  {
    private const string ConfigFileName = "LocalPaymentSystem.cfg";

    public static int VenueId { get; set; }
    /// <summary>
    /// These flags make each file check happen once per process. A later file change is not seen.
    /// </summary>
    static bool firstReadLpsFile = true;
    static bool firstReadLpsFileWpk = true;
    static bool isInstalled = false;
    static bool isInstalledWpk = false;

    public static Boolean Installed
    {

      get 
      {
        if (firstReadLpsFile)
        {
          isInstalled = File.Exists(Path.Combine(Environment.CurrentDirectory, ConfigFileName));
          firstReadLpsFile = false;
        }

        if (!isInstalled)
        {
          // Once true, isInstalled stays true for the process.
          isInstalled = isInstalledWpk;
        }

        return isInstalled; }
    }
    public static Boolean IsExploitDataThread
    {
      get
      {
        return ExecutingThreadName("LPSOperations_ExploitDataThread");
      }
    }
    public static Boolean IsBralaviaComponentsLpsOperationsProcess
    {
      get
      {
        return ExecutingProcessName("Bralavia.Components.LPSOperations.Console");
      }
    }
    public static Boolean IsLpsInstalledAndConnectedMain
    {
      get
      {
        return Installed && WGDB.IsMainDatabaseConnected;
      }
  }
    public static Boolean LpsThreadConnected
    {
      get
      {
        // This reads as !Installed || (IsExploitDataThread && IsLpsInstalledAndConnectedMain), so
        // it is always true when LPS is not installed.
        return ! Installed ||  IsExploitDataThread && IsLpsInstalledAndConnectedMain;
      }
    }

    public static Boolean InstalledWpk
    {

      get
      {
        if (firstReadLpsFileWpk)
        {
          Log.Message("Path file Wpk: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName));
          isInstalledWpk = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName));
          firstReadLpsFileWpk = false;
        }

        return isInstalledWpk;
      }
    }

    public static Boolean IsLpsInstalledAndConnectedMainWpk
    {

      get
      {
        return InstalledWpk && WGDB.IsMainDatabaseConnected;
      }
    }
    /// <summary>
    /// Returns LPS only when LPS is installed and the main database is not connected.
    /// </summary>
    public static WGDB.DbConnection GetConnectionIdentifier()
    {
      if (Installed)
      {
        if (!WGDB.IsMainDatabaseConnected)
        {
          return WGDB.DbConnection.LPS;
        }
        else
        {
          return WGDB.DbConnection.Main;
        }
      }
      else
      {
        return WGDB.DbConnection.Main;
      }
    }

    /// <summary>
    /// Prefers LPS when it is installed and a test connection succeeds. It also returns LPS when
    /// the main database is not connected, even if LPS is not installed.
    /// </summary>
    public static WGDB.DbConnection GetConnectionIdentifierLPSForced()
    {
      if(Installed && WGDB.TestConnection(WGDB.DbConnection.LPS))
      {
        return WGDB.DbConnection.LPS;
      }
      else if (!WGDB.IsMainDatabaseConnected)
      {
        return WGDB.DbConnection.LPS;
      }

     return WGDB.DbConnection.Main;
    }


    private static bool ExecutingProcessName(string processName)
    {
      return Process.GetCurrentProcess().ProcessName.Equals(processName);
    }

    private static bool ExecutingThreadName(string threadName)
    {
      string name = Thread.CurrentThread.Name;
      // A thread with no name never matches.
      return !string.IsNullOrEmpty(name) && name.Equals(threadName);
    }

  }
}
