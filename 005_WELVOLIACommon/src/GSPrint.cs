/*
 * Prints a file by starting the external gsprint.exe with a command line built by
 * GhostScriptParameter.GetParametersGSPrint. The user can first pick a printer and copy count in a
 * Windows print dialog. ApplicationAvailable checks that gsprint.exe and gsdll32.dll sit beside
 * the running executable. Print only starts the process and waits for a bounded time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace WELVOLIA.Common
{
  public class GSPrint
  {

    public static Boolean ApplicationAvailable()
    {
      String _path = Path.GetDirectoryName(Application.ExecutablePath);

      if (!File.Exists(Path.Combine(_path, "gsprint.exe"))) return false;
      if (!File.Exists(Path.Combine(_path, "gsdll32.dll"))) return false;

      return true;
    }

    public static Boolean Print(GhostScriptParameter Params)
    {
      ProcessStartInfo _processStartInfo;
      Process _proccess;

      _proccess = new Process(); 
      _processStartInfo = new ProcessStartInfo();

      _processStartInfo.CreateNoWindow = true;
      _processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      _processStartInfo.Arguments = Params.GetParametersGSPrint();
      _processStartInfo.FileName = "gsprint.exe"; 
      _processStartInfo.UseShellExecute = false;

      _proccess.StartInfo = _processStartInfo;

      try
      {
        _proccess.Start();
        try
        {
          // Waits at most 10 seconds. If gsprint is still running after that, it is left running
          // and the call still reports success.
          _proccess.WaitForExit(10000);
        }
        catch
        {
          //  No se realiza operación alguna si el proceso termina.
        }

        return true;
      }
      catch(Exception _ex)
      {
        // A start failure, such as gsprint.exe not being found, is logged and reported as false.
        Log.Exception(_ex);

        return false;
      }
    }

    // Open Printer Dialog and print the file received as param.
    public static Boolean PrintDialog(String Path)
    {
      PrinterSettings _settings;
      _settings = new PrinterSettings();
      // The dialog opens on the default printer with one copy, and the printer and copy count
      // chosen there are passed on to gsprint.
      _settings.Copies = 1;

      PrinterSettings _final_pc;

      DialogResult _result;
      _result =  SelectPrinterDlg(_settings, out _final_pc );
      
      if( _result != DialogResult.OK)
      {
        return true;
      }

      return Print(new GhostScriptParameter(Path, _final_pc.Copies, _final_pc.PrinterName));
    }

    // Open PrintDialog to let user select the printer

    private static DialogResult SelectPrinterDlg(PrinterSettings DefaultPrinterSetting, out PrinterSettings PrinterSettingsResults)
    {
      DialogResult _dr;
      PrintDialog _pd;

      _pd = new PrintDialog();
      _pd.PrinterSettings = DefaultPrinterSetting;
      _pd.UseEXDialog = true;
      _pd.PrintToFile = false;
      _pd.AllowPrintToFile = false;
      _pd.AllowSomePages = false;

      _dr = _pd.ShowDialog();
      // The settings are read before Dispose so that the chosen printer and copies survive the
      // dialog.
      PrinterSettingsResults = _pd.PrinterSettings;
      _pd.Dispose();

      return _dr;
    }

  }
}
