/*
 * Drives an external PDF reader for printing. It looks in the registry for an installed reader,
 * can launch a silent installer, and prints a file by starting the reader with print arguments
 * once per copy. Static fields cache the install check and remember the install path and whether
 * an install was started, so Installed, Install, NotInstalledDialog and the Print methods all
 * share that state. Printing needs Installed to have found the path it uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  public class AdobeReader
  {
    /// <summary>
    /// m_init marks that Installed has already computed m_installed; m_installing is set once the
    /// installer process has started.
    /// </summary>
    private static Boolean m_installing = false;
    private static Boolean m_init       = false;
    private static Boolean m_installed  = false;
    private static String  m_install_path = "";

    private const int SW_MINIMIZE = 6;
    private const int SW_MAXIMIZE = 3;
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Builds a hidden process with shell execute off and standard output redirected; the caller
    /// starts it.
    /// </summary>
    private static Process PrepareProcess(String FileName, String Argument)
    {
      ProcessStartInfo _proc_info = new ProcessStartInfo();
      _proc_info.Arguments = Argument;
      _proc_info.FileName = FileName;
      _proc_info.CreateNoWindow = true;
      _proc_info.WindowStyle = ProcessWindowStyle.Hidden;
      _proc_info.RedirectStandardOutput = true;
      _proc_info.UseShellExecute = false;
      _proc_info.RedirectStandardOutput = true;

      Process process = new Process();
      process.StartInfo = _proc_info;

      return process;
    }

    public static Boolean Installed
    {
      get
      {
        // A cached result is returned without reading the registry again.
        if (m_init)
        { 
          return m_installed;    
        }

        m_init = true;

        Microsoft.Win32.RegistryKey _rk;
        Boolean _ret;

        // Tries the 11.0, 10.0 and 9.0 keys in that order under the current user and takes the
        // first that exists; its default value is the install folder.
        _rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Adobe\\Acrobat Reader\\11.0\\InstallPath");
        if (_rk == null)
        {
          _rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Adobe\\Acrobat Reader\\10.0\\InstallPath");
        }
        if (_rk == null)
        {
          _rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Adobe\\Acrobat Reader\\9.0\\InstallPath");
        }
    
        _ret = (_rk != null);

        if (_rk != null)
        {
          m_install_path = _rk.GetValue("").ToString();

          m_installing = false;
          m_installed = true;

          return _ret;
        }

        // While an install is running, a miss is not cached, so the next call looks in the
        // registry again; otherwise a miss stays cached as false.
        if (m_installing == true)
        {
          m_init = false;
        }

        return _ret;
      }
    }

    public static void Install()
    {

      // Returns early when an install has already started or the reader is found.
      if (m_installing)
      {
        return;
      }

      if (Installed)
      {
        return;
      }

      Process process;
      String _cmd_adobe;

      _cmd_adobe = "AdbeRdr1012_es_ES.exe";

      process = PrepareProcess(_cmd_adobe, "/msi EULA_ACCEPT=YES /qn");
      try
      {
        process.Start();

        // Set only after Start succeeds, so a missing installer file leaves it false and a later
        // call tries again.
        m_installing = true;
      }
      catch
      {
        Log.Error("Error AdobeReader.Install: The file "+_cmd_adobe+" is not available or does not exist."); 
      }
    }

    public static Boolean ShowPrintDialong(String Filename)
    {
      String _printer_name;
      using (PrintDialog _print_dlg = new PrintDialog())
      {
      // Two copies are preset; nothing is printed when the user cancels the dialog.
      _print_dlg.PrinterSettings.Copies = 2;                    
      _print_dlg.PrinterSettings.PrintRange = PrintRange.AllPages;
      _print_dlg.UseEXDialog            = true;
      _print_dlg.PrintToFile            = false;                
      _print_dlg.AllowPrintToFile       = false;
      _print_dlg.AllowSomePages         = false;

      // Cancelling returns false; otherwise the chosen printer and copy count are passed on.
      if (_print_dlg.ShowDialog() != DialogResult.OK)
      {
        return false;
      }

      _printer_name = _print_dlg.PrinterSettings.PrinterName;

      return Print(Filename, _printer_name, _print_dlg.PrinterSettings.Copies);
      }
    }

    /// <summary>
    /// Prints to the default printer of a new PrintDocument with the given copy count.
    /// </summary>
    public static bool Print(string FileName, short Copies)
    {
      using (PrintDocument _print_doc = new PrintDocument())
      {
        _print_doc.PrinterSettings.Copies = Copies;
   
        string _printer_name;
        _printer_name = _print_doc.PrinterSettings.PrinterName;

        return Print(FileName, _printer_name, Copies);
      }
    }

    /// <summary>
    /// Returns No when the reader is installed, OK from an information box while installing, or the
    /// user's Yes or No answer to the not-installed prompt.
    /// </summary>
    public static DialogResult NotInstalledDialog(string NotInstalled, string BeingInstalled)
    {
      if (AdobeReader.Installed)
      {
        return DialogResult.No;
      }

      if (m_installing)
      {
        return MessageBox.Show(BeingInstalled, "", MessageBoxButtons.OK);
      }

      return MessageBox.Show(NotInstalled, "", MessageBoxButtons.YesNo);
    }

    
    public static Boolean Print(String FileName, String PrinterName, Int16 Copies)
    {
      if (!Installed)
      {
        return false;
      }

      try
      {
        {
          String argument;
          Process process;
          // Each copy starts a separate reader process with the hidden and print-to arguments, so
          // Copies 2 starts two processes one after the other.
          for(Int16 count = 0; count < Copies; count++) 
          {
            argument = " /h /t \"" + FileName + "\" \"" + PrinterName + "\""; 
            process = PrepareProcess(Path.Combine(m_install_path, "AcroRd32.exe"), argument);
            process.Start();

            // Waits at most 5 seconds for a running process before asking it to close its main
            // window.
            if (!process.HasExited)
            {
              //Print to file generates a new window open and close mandatory.
              process.WaitForExit(5000);

              process.CloseMainWindow();
              process.Close();
            }
          }
        }

        //Priting to POSTPrinters is ASYNC, we must wait a little.
        System.Threading.Thread.Sleep(5000);

        // Minimizes the main window of every process named AcroRd32, not only the ones started
        // here.
        foreach (Process _p in Process.GetProcesses())
        {
          if (_p.ProcessName == "AcroRd32")
          {
            ShowWindow(_p.MainWindowHandle, SW_MINIMIZE);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Printer.PrinterPDF FileName=" + FileName.ToString());
        Log.Exception(_ex);
        return false;
      }

       return true;
    }
  }
}
