/*
 * Wraps the Windows spooler and the print dialogs. WaitNotTooBusy and GetStatus open the printer
 * and read its level-2 information into PRINTER_INFO_2. Both add HtmlPrinter's pending vouchers to
 * the spooler job count; the first blocks while that total is 10 or more, the second returns it
 * with the status bits. Both store the default printer name in m_printer_name on first use and do
 * not refresh it. PrintPDF hands a file to an external PDF reader found through the registry and
 * ends it after a fixed wait. The remaining methods show the print dialog and read or set the
 * default printer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Windows.Forms;
using Bralavia.Utilities;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class Printer
  {
    public static Boolean WaitNotTooBusy()
    {
      Boolean _aux;

      // This flag is never set here, so this overload returns only when the count drops below the
      // limit or on failure.
      _aux = false;

      return WaitNotTooBusy(ref _aux);
    } // WaitNotTooBusy

    public static Boolean WaitNotTooBusy(ref Boolean Cancel)
    {
      IntPtr _hPrinter;
      int _need;
      IntPtr _pbuf = IntPtr.Zero;
      PRINTER_INFO_2 _info2;
      int _num_jobs = -1;

      _hPrinter = IntPtr.Zero;
      _pbuf = IntPtr.Zero;

      try
      {

        // Resolved once per process. Later changes of the default printer are not seen by this
        // class.
        if (String.IsNullOrEmpty(m_printer_name))
        {
          PrintDocument _print_doc;
          _print_doc = new PrintDocument();
          m_printer_name = _print_doc.PrinterSettings.PrinterName;
        }

        if (!OpenPrinter(m_printer_name, out _hPrinter, 0))
        {
          return false;
        }

        _need = 0;
        // The probing call passes no buffer and only fills _need with the required size. Zero
        // means the printer information could not be read.
        GetPrinter(_hPrinter, 2, IntPtr.Zero, 0, ref _need);
        if (_need == 0)
          return false;

        _pbuf = Marshal.AllocHGlobal(_need);

        do
        {
          // Cancel is passed by ref, so code run during Application.DoEvents can set it. The
          // method then returns true even though the queue has not drained.
          if (Cancel)
            break;

          if (!GetPrinter(_hPrinter, 2, _pbuf, _need, ref _need))
          {
            return false;
          }
          _info2 = (PRINTER_INFO_2)Marshal.PtrToStructure(_pbuf, typeof(PRINTER_INFO_2));
          _num_jobs = (Int32)_info2.cJobs;

          // Pending HtmlPrinter vouchers count as jobs. For example, 7 spooler jobs plus 3 queued
          // makes 10, which waits; 6 plus 3 makes 9, which returns true.
          _num_jobs = _num_jobs + HtmlPrinter.EnqueuedItems();

          Int32 _wait;
          Int32 _now;

          if (_num_jobs >= MAX_JOBS_IN_QUEUE)
          {
            _wait = 100;
            _now = Tools.GetTickCount();
            // Sleeps in 10 ms steps for about 100 ms while pumping the calling thread's messages,
            // then reads the printer again.
            while (Tools.GetElapsedTicks(_now) < _wait)
            {
              Thread.Sleep(10);
              Application.DoEvents();
              if (Cancel)
                break;
            }
          }
        }
        while (_num_jobs >= MAX_JOBS_IN_QUEUE);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        // Runs on every exit, including the early returns, so the buffer and the printer handle
        // are released on each path.
        if (_pbuf != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(_pbuf);
        }
        if (_hPrinter != IntPtr.Zero)
        {
          ClosePrinter(_hPrinter);
        }
      }
    } // WaitNotTooBusy

    public static Boolean GetStatus(out Int32 pStatus, out Int32 pNumJobs)
    {
      IntPtr _hPrinter;
      int _need;
      IntPtr _pbuf = IntPtr.Zero;
      PRINTER_INFO_2 _info2;

      // Both outputs stay -1 when false is returned before the printer information is read.
      pStatus = -1;
      pNumJobs = -1;

      _hPrinter = IntPtr.Zero;
      _pbuf = IntPtr.Zero;

      try
      {

        if (String.IsNullOrEmpty(m_printer_name))
        {
          PrintDocument _print_doc;
          _print_doc = new PrintDocument();
          m_printer_name = _print_doc.PrinterSettings.PrinterName;
        }

        if (!OpenPrinter(m_printer_name, out _hPrinter, 0))
        {
          return false;
        }

        _need = 0;
        GetPrinter(_hPrinter, 2, IntPtr.Zero, 0, ref _need);

        if (_need == 0)
        {
          return false;
        }

        // Triple the buffer size
        _need = _need * 3;

        // The second call receives three times the probed size as dwBuf, so it succeeds unless the
        // data has grown beyond that.
        _pbuf = Marshal.AllocHGlobal(_need);

        if (!GetPrinter(_hPrinter, 2, _pbuf, _need, ref _need))
        {
          return false;
        }

        _info2 = (PRINTER_INFO_2)Marshal.PtrToStructure(_pbuf, typeof(PRINTER_INFO_2));

        pStatus = (Int32)_info2.Status;
        pNumJobs = (Int32)_info2.cJobs;

        // Same sum as in WaitNotTooBusy. HtmlPrinter's tick handler subtracts EnqueuedItems again
        // to get the spooler count alone.
        pNumJobs = pNumJobs + HtmlPrinter.EnqueuedItems();

        // Only for this exact, case-sensitive printer name: when attribute bit 0x400 is set,
        // OfflineOrError (0x2) is reported in place of the spooler status.
        if(m_printer_name == "CUSTOM TG2480-H" && (_info2.Attributes & 0x00000400)==0x00000400)
        {
          pStatus = 0x00000002;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        if (_pbuf != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(_pbuf);
        }
        if (_hPrinter != IntPtr.Zero)
        {
          ClosePrinter(_hPrinter);
        }
      }
    } // GetStatus

    /// <summary>
    /// The ANSI entry point is bound, so the printer name is converted to the system code page.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    static extern Boolean OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, Int32 pDefault);

    [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
    static extern Boolean ClosePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "GetPrinter", SetLastError = true)]
    static extern Boolean GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 dwBuf, ref Int32 dwNeeded);

    [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool SetDefaultPrinter(String Name);

    private static String m_printer_name = "";

    /// <summary>
    /// Field order and types follow the native structure that GetPrinter returns at level 2. Only
    /// Attributes, Status and cJobs are read here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct PRINTER_INFO_2
    {
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pServerName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pPrinterName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pShareName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pPortName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pDriverName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pComment;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pLocation;
      public IntPtr pDevMode;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pSepFile;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pPrintProcessor;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pDatatype;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pParameters;
      public IntPtr pSecurityDescriptor;
      public UInt32 Attributes;
      public UInt32 Priority;
      public UInt32 DefaultPriority;
      public UInt32 StartTime;
      public UInt32 UntilTime;
      public UInt32 Status;
      public UInt32 cJobs;
      public UInt32 AveragePPM;
    }

    //http://msdn.microsoft.com/en-us/library/windows/desktop/dd144917(v=vs.85).aspx
    public enum Status
    {
      Ready = 0,
      OfflineOrError = 0x00000002,
      OutOfPaper = 0x00000010,
      Unknown = 99,
    }

    private const Int32 SW_MINIMIZE = 6;
    private const Int32 SW_MAXIMIZE = 3;
    private const Int32 SW_RESTORE = 9;

    /// <summary>
    /// When spooler jobs plus pending vouchers reach this count, WaitNotTooBusy waits.
    /// </summary>
    private const Int32 MAX_JOBS_IN_QUEUE = 10;

    [DllImport("user32.dll")]
    private static extern Boolean ShowWindow(IntPtr hWnd, int nCmdShow);

    public static Boolean PrintPDF(String FileName)
    {
      PrintDocument _print_doc;
      String _printer_name;
      Boolean _result;

      _print_doc = new PrintDocument();
      // Uses the default printer as it is at the time of each call.
      _printer_name = _print_doc.PrinterSettings.PrinterName;

      _result = PrintPDF(FileName, _printer_name);

      _print_doc.Dispose();

      return _result;
    } // PrintPDF

    public static Boolean PrintPDF(String FileName, String Printer)
    {
      Microsoft.Win32.RegistryKey _registry;
      String _cmd_line;
      String _adobe_dir;
      Boolean _registry_release_9;

      _registry_release_9 = false;
      try
      {
        // The install folder is looked up under three registry keys in turn. The first two give it
        // as their default value, the third as its Path value. If no key exists, the null key
        // throws below and the method returns false.
        _registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Adobe\Acrobat Reader\10.0\InstallPath");
        if (_registry == null)
        {
          _registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Adobe\Acrobat Reader\9.0\InstallPath");
        }
        if (_registry == null)
        {
          _registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe");
          if (_registry != null)
          {
            _registry_release_9 = true;
          }
        }

        if (!_registry_release_9)
        {
          _adobe_dir = _registry.GetValue("").ToString();
        }
        else
        {
          _adobe_dir = _registry.GetValue("Path").ToString();
        }

        // Quotes are stripped so each argument stays inside its own pair of quotes. For example,
        // file a.pdf and printer P give: /s /o /t "a.pdf" "P".
        _cmd_line = "/s /o /t " + "\"" + StripQuotes(FileName) + "\"" + " \"" + StripQuotes(Printer) + "\"";

        ProcessStartInfo ProcessInfo = new ProcessStartInfo();
        ProcessInfo.Arguments = _cmd_line;
        ProcessInfo.FileName = System.IO.Path.Combine(_adobe_dir, "AcroRd32.exe");
        ProcessInfo.CreateNoWindow = true;
        ProcessInfo.WindowStyle = ProcessWindowStyle.Minimized;
        ProcessInfo.RedirectStandardOutput = true;
        ProcessInfo.UseShellExecute = false;
        ProcessInfo.RedirectStandardOutput = true;

        var _process = new Process();
        _process.StartInfo = ProcessInfo;

        _process.Start();
        // Every running process with that name has its main window minimized, not only the one
        // started here.
        foreach (Process p in Process.GetProcesses())
        {
          if (p.ProcessName == "AcroRd32")
          {
            ShowWindow(p.MainWindowHandle, SW_MINIMIZE);
          }
        }


        // A fixed 6 s wait. The method never learns whether the job was actually printed.
        System.Threading.Thread.Sleep(6000);

        // A reader still running after the wait is closed and then killed; true is returned either
        // way.
        if (!_process.HasExited)
        {
          _process.WaitForInputIdle();
          _process.CloseMainWindow();
          _process.Kill();
        }
      }
      catch (Exception _x)
      {
        Log.Error("Printer.PrinterPDF FileName=" + FileName.ToString());
        Log.Exception(_x);
        return false;
      }

      return true;
    } // PrintPDF

    private static String StripQuotes(String Value)
    {
      if (Value == null)
      {
        return null;
      }

      // Null passes through unchanged.
      return Value.Replace("\"", "");
    } // StripQuotes

    // PURPOSE:  Select a printer through the print dialog
    // PARAMS:
    //   - INPUT:
    //   - OUTPUT:
    //
    // RETURNS:
    //     - Printer Name - SUCCESS
    //     - "" FAILS

    public static String GetPrinterName(ref Int16 NumCopies)
    {
      DialogResult dlgResult;

      // Use Print Dialog
      PrinterSettings _ps;

      _ps = new PrinterSettings();
      // The dialog is prefilled from NumCopies, and its copy count is written back even when the
      // user cancels.
      _ps.Copies = NumCopies;

      PrintDialog _pd = new PrintDialog();
      _pd.PrinterSettings = _ps;
      _pd.UseEXDialog = true;
      _pd.PrintToFile = false;
      _pd.AllowPrintToFile = false;
      _pd.AllowSomePages = false;

      dlgResult = _pd.ShowDialog();

      _ps = _pd.PrinterSettings;
      NumCopies = (Int16)_ps.Copies;

      _pd.Dispose();

      // Only OK returns the chosen name; any other result gives "".
      if (dlgResult == DialogResult.OK)
        return _ps.PrinterName;

      return "";
    } // GetPrinterName

    // PURPOSE:  Get Default Printer Name
    // PARAMS:
    //   - INPUT:
    //   - OUTPUT:
    //
    // RETURNS:
    //     - Printer Name

    public static String GetDefaultPrinter()
    {
      PrinterSettings _ps;

      _ps = new PrinterSettings();

      // Read fresh on each call, unlike the stored name used by WaitNotTooBusy and GetStatus.
      return _ps.PrinterName;
    } // GetDefaultPrinter

    // PURPOSE:  Set a printer as default printer
    // PARAMS:
    //   - INPUT: 
    //         - PrinterName
    //   - OUTPUT:
    //
    // RETURNS:
    //     - True: SUCCESS
    //    -  False FAILS

    public static Boolean SetPrinterAsDefault(String PrinterName)
    {
      // Returns the native result directly. On failure, Marshal.GetLastWin32Error holds the
      // reason.
      return SetDefaultPrinter(PrinterName);
    } // SetDefaultPrinter

  } //public static class Printer
} // WELVOLIA.Common
