//------------------------------------------------------------------------------
// 
//   MODULE NAME: AdobeReader.cs
// 
//   DESCRIPTION: PDF related functions, 
//                - Installation in the current computer.
//
//--------------------------------------------------------------------------------

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Diagnostics;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Finds an installed PDF reader through registry keys, and can start a silent install from a
  /// local installer. It prints files by launching the reader once per copy. Static fields cache
  /// the detection result and mark an install in progress; Print and NotInstalledDialog read that
  /// state through Installed.
  /// </summary>
  public class AdobeReader
  {
    #region CONSTANTS
    
    private const int SW_MINIMIZE = 6;
    private const int SW_MAXIMIZE = 3;
    private const int SW_RESTORE  = 9;
    
    #endregion // CONSTANTS
    
    #region DLL Imports

    /// <summary>
    /// Native call used to minimize reader windows after printing.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "ShowWindow")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    
    #endregion // DLL Imports
    
    #region PRIVATE MEMBERS

    /// <summary>
    /// Static state shared by every caller: m_init means the registry probe result is cached,
    /// m_installed holds that result, and m_installing marks an install started by Install.
    /// </summary>
    private static bool m_installing = false;
    private static bool m_init = false;
    private static bool m_installed = false;
    
    // Installation
    private static string m_install_path = "";
    
    #endregion // PRIVATE MEMBERS

    #region PUBLIC MEMBERS

    /// <summary>
    /// CheckIfInstalled
    /// </summary>
    /// <returns>true if Adobe Reader is installed</returns>
    public static Boolean Installed
    {
      get 
      {
        RegistryKey registryKey;

        // The probe runs once, and later reads return the cached result.
        if (m_init) 
        {
          return m_installed;
        }

        m_init = true;
        // Keys are tried in order, current-user ones first and then the local machine's 32-bit
        // view; the first key found wins.
        registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Adobe\Acrobat Reader\11.0\InstallPath");
        
        if (registryKey == null)
        {
          registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Adobe\Acrobat Reader\10.0\InstallPath");
        }
        
        if (registryKey == null)
        {
          registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Adobe\Acrobat Reader\9.0\InstallPath");
        }

        if (registryKey == null)
        {
          registryKey = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Adobe\Acrobat Reader\DC\InstallPath");
        }

        Boolean _installed;
        _installed = (registryKey != null);

        if (registryKey != null)  // Acrobat Reader  9.0or greater is installed
        {
          // The key's default value is the install folder that Print joins with AcroRd32.exe.
          m_install_path = registryKey.GetValue("").ToString();
          m_installing = false;
          m_installed = true;

          return _installed;
        }
        else 
        {
          if (m_installing)
          {
            // While an install is running and no key is found, the cache is cleared so the next
            // read probes again and can turn true once the install ends.
            m_init = false;
          }

          return _installed;
        }
      }
    }

    /// <summary>
    /// Install
    /// </summary>
    public static void Install()
    {
      string _exe_filename;

      // Does nothing while an install started here is running, or when the reader is already
      // found.
      if (m_installing)
      {
        return;
      }

      if (Installed)
      {
        return;
      }

      // The installer is looked up relative to the process's current working directory.
      _exe_filename = "AdbeRdr1012_es_ES.exe";

      if (System.IO.File.Exists(_exe_filename))
      {
        try
        {
          // Started hidden with silent arguments and not waited on; Installed keeps probing until
          // the key appears.
          PrepareProcess(_exe_filename, "/msi EULA_ACCEPT=YES /qn").Start();
          m_installing = true;
        }
        catch 
        {
          Log.Error("Error AdobeReader.Install: The file " + _exe_filename + " is not available or does not exist.");
        }
      }
      else
      {
        Log.Error("Error AdobeReader.Install: The file " + _exe_filename + " is not available or does not exist.");
        // With no installer file, m_installed becomes true, so cached reads of Installed return
        // true and Install won't try again.
        m_installed = true;
      }
    } // Install

    /// <summary>
    /// ShowPrintDialong
    /// </summary>
    /// <param name="Filename"></param>
    /// <returns></returns>
    public static Boolean ShowPrintDialong(String Filename)
    {
      String _printer_name;

      using (PrintDialog _print_dialog = new PrintDialog())
      {
        // Force the print dialog to default to the following settings:
        //  * Page range: all pages.
        //  * Number of copies: 2.
        //  * Print to file: no.
        //  * Ability to change destination printer: Has Windows Vista.
        
        _print_dialog.PrinterSettings.Copies = 2;
        _print_dialog.PrinterSettings.PrintRange = PrintRange.AllPages;
        _print_dialog.UseEXDialog = true;
        _print_dialog.PrintToFile = false;
        _print_dialog.AllowPrintToFile = false;
        _print_dialog.AllowSomePages = false;
        // Nothing is printed unless the user confirms the dialog.
        if (_print_dialog.ShowDialog() != DialogResult.OK)
        {
          return false;
        }
        
        _printer_name = _print_dialog.PrinterSettings.PrinterName;
        // The copy count chosen in the dialog is passed on, and each copy launches the reader
        // once.
        return Print(Filename, _printer_name, _print_dialog.PrinterSettings.Copies);

      }

    } // ShowPrintDialong
    
    /// <summary>
    /// Print
    /// </summary>
    /// <param name="FileName"></param>
    /// <param name="Copies"></param>
    /// <returns></returns>
    public static Boolean Print(String FileName, Int16 Copies)
    {
      String _printer_name;
      PrintDocument _Print_Document;
      Boolean _return;

      // The PrintDocument is created only to read the default printer's name and is disposed
      // afterwards.
      _Print_Document = new PrintDocument();
      _Print_Document.PrinterSettings.Copies = Copies;
      _printer_name = _Print_Document.PrinterSettings.PrinterName;

      _return = Print(FileName, _printer_name, Copies);

      _Print_Document.Dispose();

      return _return;

    } // Print
    
    /// <summary>
    /// Not Installed Dialog
    /// </summary>
    /// <returns></returns>
    public static DialogResult NotInstalledDialog(string NotInstalled, string BeingInstalled)
    {
      // Returns No when the reader is found. While installing it shows an OK-only notice;
      // otherwise it shows a Yes/No prompt and returns the answer.
      if (Installed)
      {
        return DialogResult.No;
      }

      if (m_installing)
      {
        return MessageBox.Show(BeingInstalled, "", MessageBoxButtons.OK);
      }
      else
      {
        return MessageBox.Show(NotInstalled, "", MessageBoxButtons.YesNo);
      }  
    } // NotInstalledDialog

    /// <summary>
    /// Print PDF File
    /// </summary>
    /// <param name="FileName"></param>
    /// <param name="PrinterName"></param>
    /// <param name="Copies"></param>
    /// <returns></returns>
    public static Boolean Print(String FileName, String PrinterName, Int16 Copies)
    {
      String _arg;
      Process _process;

      // Refuses to print until a reader is found and no install is running.
      if (!Installed || m_installing)
      {
        return false;
      }

      try
      {
        for (Int16 ii = 0; ii < Copies; ii++)
        {
          // The file and printer names are quoted so names with spaces stay single arguments.
          _arg = " /h /t \"" + FileName + "\" \"" + PrinterName + "\"";
          _process = PrepareProcess(System.IO.Path.Combine(m_install_path, "AcroRd32.exe"), _arg);
          _process.Start();

          // Waits up to 5 seconds per copy, then asks the main window to close and releases the
          // process handle.
          if (!_process.HasExited)
          {
            _process.WaitForExit(5000);
            _process.CloseMainWindow();
            _process.Close();
          }
        }

        // After a further 5-second pause, every process named AcroRd32 has its main window
        // minimized, including ones not started here.
        System.Threading.Thread.Sleep(5000);

        foreach (Process process in Process.GetProcesses())
        {
          if (process.ProcessName == "AcroRd32")
          {
            ShowWindow(process.MainWindowHandle, SW_MINIMIZE);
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

    } // PrinterPDF

    #endregion // PUBLIC MEMBERS

    #region PRIVATE FUNCTIONS

    /// <summary>
    /// Prepare a hidden process for the given file and arguments
    /// </summary>
    /// <param name="FileName"></param>
    /// <param name="Argument"></param>
    /// <returns></returns>
    private static Process PrepareProcess(String FileName, String Argument)
    {
      // Builds but does not start the process. UseShellExecute false is required for output
      // redirection and runs FileName directly, with no window.
      Process _process;
      ProcessStartInfo _start_info;
      

      _start_info = new ProcessStartInfo();
      _start_info.Arguments = Argument;
      _start_info.FileName = FileName;
      _start_info.CreateNoWindow = true;
      _start_info.WindowStyle = ProcessWindowStyle.Hidden;
      _start_info.RedirectStandardOutput = true;
      _start_info.UseShellExecute = false;
      _start_info.RedirectStandardOutput = true;

      _process = new Process();
      _process.StartInfo = _start_info;

      return _process;

    } // PrepareProcess

    #endregion // PRIVATE FUNCTIONS
  }
}
