// Registers a COM control (the counter's CommPoint.ocx) with the system's regsvr32.
using System;
using System.Diagnostics;
using System.IO;
using Bralavia.Logger;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Services
{
  public class RegisterDllService
  {
    /// <summary>
    /// False when the file is missing or regsvr32 can't run or fails.
    /// </summary>
    public bool Register(string FilePath, bool Silent)
    {
      ProcessStartInfo _start_info;

      if (!File.Exists(FilePath))
      {
        Log.Warning("RegisterDllService: file not found: " + FilePath);

        return false;
      }
      try
      {
        _start_info = new ProcessStartInfo("regsvr32", (Silent ? "/s " : "") + "\"" + FilePath + "\"");
        _start_info.UseShellExecute = false;
        _start_info.CreateNoWindow = true;
        using (Process _process = Process.Start(_start_info))
        {
          _process.WaitForExit();

          return _process.ExitCode == 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // Register
  } // RegisterDllService
}
