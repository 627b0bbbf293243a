/*
 * Renders a document to PNG page images with the Ghostscript DLL loaded in process, then either
 * prints those images with System.Drawing or returns their paths. A second route passes the same
 * settings to the external gsprint.exe. GhostScriptParameter holds the settings and turns them
 * into either a Ghostscript argument array or a gsprint command line. GhostScript.Print and
 * GetImagesList each create a native instance, run it with the argument array, clean it up and
 * then collect the page files. Print keeps the image list, page index and copy count in static
 * fields that the PrintPage and EndPrint handlers read, so both entry points take one shared lock.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using System.Diagnostics;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  public class GhostScript
  {
    #region Members

    /// <summary>
    /// Print state shared with the PrintPage and EndPrint handlers, which have no other way to
    /// reach it; it holds meaningful values only while Print holds m_resource_lock.
    /// </summary>
    private static short m_copies;
    private static short m_current_page;
    /// <summary>
    /// Page image paths in print order; each Print or GetImagesList call points it at a new list.
    /// </summary>
    private static List<string> m_list_img;

    #endregion

    #region Public

    /// <summary>
    /// Returns true once the job has been sent, and false when the dialog is cancelled or any step
    /// throws; the exception is logged. The caller's PrintParams is changed: an empty OutputFile
    /// becomes the temporary PNG pattern, and GetParametersGhostScript fills an empty PrinterName
    /// with the default printer.
    /// </summary>
    public static bool Print(GhostScriptParameter PrintParams)
    {

      IntPtr _Instance = IntPtr.Zero;
      string _path_name = "";
      string _file_name;
      string _dir_name;
      bool _must_delete;

      _dir_name = "";
      _file_name = "";
      _must_delete = false;

      // The lock covers the native instance and the static print state until printDoc.Print()
      // returns, because the print events are raised within that call.
      lock (m_resource_lock)
      {
        CreateAPIInstance(out _Instance, IntPtr.Zero);
        try
        {
          m_list_img = new List<string>();
          // With no output file, pages go to files named after a new temporary file and are found
          // afterwards by listing its directory; with an output file, that single path is the
          // whole list.
          if (String.IsNullOrEmpty(PrintParams.OutputFile))
          {
            _path_name = Path.GetTempFileName();
            // Ghostscript replaces %d with the page number, so a temp file tmp1.tmp yields
            // tmp1.tmp.1.png, tmp1.tmp.2.png and so on.
            PrintParams.OutputFile = _path_name + ".%d.png";
            _file_name = Path.GetFileName(_path_name);
            _dir_name = Path.GetDirectoryName(_path_name);
            _must_delete = true;
          }
          else
          {
            m_list_img.Add(PrintParams.OutputFile);
          }

          String[] PrintArgs = PrintParams.GetParametersGhostScript();

          // A negative code means Ghostscript failed. The instance is cleaned up before the throw
          // because the catch below does not do it, and the throw ends as a logged false.
          int _result = InitAPI(_Instance, PrintArgs.Length, PrintArgs);
          if (_result < 0)
          {
            Cleanup(_Instance);
            throw new ExternalException("Ghostscript conversion error", _result);
          }
          Cleanup(_Instance);

          if (_must_delete)
          {
            // The pattern also matches the bare temp file, which is not a PNG. Files are sorted by
            // name length and then name, so page 10 follows page 9.
            var _files = Directory.GetFiles(_dir_name, _file_name + "*.png").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            m_list_img.AddRange(_files);
          }

          PrintDocument printDoc = new PrintDocument();
          printDoc.PrinterSettings.Copies = PrintParams.Copies;
          printDoc.PrinterSettings.PrinterName = PrintParams.PrinterName;

          if (PrintParams.PrinterDialog)
          {
            PrintDialog printDlg = new PrintDialog();

            try
            {
              // The dialog starts from the requested printer and copy count, and on OK its
              // settings replace the document's.
              printDlg.PrinterSettings = printDoc.PrinterSettings;
              printDlg.UseEXDialog = true;

              if (printDlg.ShowDialog() != DialogResult.OK)
              {
                return false;
              }
              printDoc.PrinterSettings = printDlg.PrinterSettings;

            }
            finally
            {
              printDlg.Dispose();
            }

          }

          // PrintPage loops all images once per copy, so the copy count is read after any dialog
          // change, and the printer itself is set to one copy.
          m_copies = printDoc.PrinterSettings.Copies;
          printDoc.PrinterSettings.Copies = 1;
          m_current_page = 0;

          // StandardPrintController prints without the status window that PrintDocument shows by
          // default.
          printDoc.PrintController = new StandardPrintController();
          // Handlers are attached to a new PrintDocument on each call, so they never pile up.
          printDoc.PrintPage += new PrintPageEventHandler(PrintPage);
          printDoc.EndPrint += new System.Drawing.Printing.PrintEventHandler(EndPrint);
          printDoc.Print();

          return true;

        }
        #region EXCEPTIONS
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          return false;
        }
        #endregion
      }
    }


    /// <summary>
    /// Runs the same conversion as Print but returns the page image paths instead of printing them.
    /// Nothing here deletes the files, so they remain for the caller. Any failure is logged and
    /// gives an empty list. The list returned is the object m_list_img refers to, and the next call
    /// replaces that reference rather than clearing the list.
    /// </summary>
    public static List<string> GetImagesList(GhostScriptParameter PrintParams)
    {
      IntPtr _Instance = IntPtr.Zero;
      string _path_name = "";
      string _file_name;
      string _dir_name;
      bool _must_delete;

      _dir_name = "";
      _file_name = "";
      _must_delete = false;

      lock (m_resource_lock)
      {
        CreateAPIInstance(out _Instance, IntPtr.Zero);

        try
        {
          m_list_img = new List<string>();
          if (String.IsNullOrEmpty(PrintParams.OutputFile))
          {
            _path_name = Path.GetTempFileName();
            PrintParams.OutputFile = _path_name + ".%d.png";
            _file_name = Path.GetFileName(_path_name);
            _dir_name = Path.GetDirectoryName(_path_name);
            _must_delete = true;
          }
          else
          {
            m_list_img.Add(PrintParams.OutputFile);
          }

          String[] PrintArgs = PrintParams.GetParametersGhostScript();

          int _result = InitAPI(_Instance, PrintArgs.Length, PrintArgs);
          if (_result < 0)
          {
            Cleanup(_Instance);
            throw new ExternalException("Ghostscript conversion error", _result);
          }
          Cleanup(_Instance);

          if (_must_delete)
          {
            // Same page ordering as in Print.
            var _files = Directory.GetFiles(_dir_name, _file_name + "*.png").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            m_list_img.AddRange(_files);
          }

          return m_list_img;

        }
        #region EXCEPTIONS
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          return new List<string>();
        }
        #endregion

      }
    }

    /// <summary>
    /// Only checks that gsdll32.dll sits beside the executable; it does not try to load it.
    /// </summary>
    public static bool ApplicationAvailable()
    {

      String _dll_path;

      _dll_path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "gsdll32.dll");

      if (!File.Exists(_dll_path)) { return false; }

      return true;
    }

    #endregion

    #region DLL call functions
    /// <summary>
    /// Bindings to the Ghostscript interpreter API in gsdll32.dll: create an instance, run it with
    /// command-line style arguments, exit it and free it.
    /// </summary>
    [DllImport("gsdll32.dll", EntryPoint = "gsapi_new_instance")]
    private static extern int CreateAPIInstance(out IntPtr pinstance, IntPtr caller_handle);

    [DllImport("gsdll32.dll", EntryPoint = "gsapi_init_with_args")]
    private static extern int InitAPI(IntPtr instance, int argc, string[] argv);

    [DllImport("gsdll32.dll", EntryPoint = "gsapi_exit")]
    private static extern int ExitAPI(IntPtr instance);

    [DllImport("gsdll32.dll", EntryPoint = "gsapi_delete_instance")]
    private static extern void DeleteAPIInstance(IntPtr instance);

    #endregion

    #region Private Functions

    /// <summary>
    /// Exit comes before delete, and both run after every conversion, whether it succeeded or not.
    /// </summary>
    private static void Cleanup(IntPtr InstancePtr)
    {
      // Exit from instance and clear memory
      ExitAPI(InstancePtr);
      DeleteAPIInstance(InstancePtr);
    }

    /// <summary>
    /// Called once per printed page. m_current_page walks the image list and wraps to 0 after the
    /// last image, and each wrap uses up one copy. With 3 images and 2 copies it prints 0,1,2,0,1,2
    /// and stops when m_copies drops from 1 to 0. A missing file still uses a page, which comes out
    /// blank. The list must hold at least one entry, since index 0 is read first.
    /// </summary>
    private static void PrintPage(object o, PrintPageEventArgs e)
    {
      String _file_name = m_list_img[m_current_page];

      if (File.Exists(_file_name))
      {
        // The stream stays open while the image is drawn; both are disposed afterwards.
        using (FileStream rec = new FileStream(_file_name, FileMode.Open))
        using (System.Drawing.Image i = System.Drawing.Image.FromStream(rec))
        {
          System.Drawing.Point loc = new System.Drawing.Point(0, 0);
          // The image is placed at the page origin at its own size, not scaled to fit the page.
          e.Graphics.DrawImageUnscaled(i, loc);
        }
      }
      if (m_current_page < m_list_img.Count - 1)
      {
        e.HasMorePages = true;
        m_current_page++;
      }
      else
      {
        e.HasMorePages = (--m_copies > 0);
        m_current_page = 0;
      }


    }
    /// <summary>
    /// Deletes every listed image once the job ends, including a caller-supplied OutputFile. A
    /// failed delete is logged and the loop moves on to the next file.
    /// </summary>
    private static void EndPrint(object o, PrintEventArgs e)
    {
      foreach (string srt in m_list_img)
      {
        if (File.Exists(srt))
        {
          try
          {
            File.Delete(srt);
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }
      }

    }


    #endregion

    /// <summary>
    /// Serializes Print and GetImagesList, since both use a native instance and the static fields
    /// above.
    /// </summary>
    private static object m_resource_lock = new Object();
  }

  /// <summary>
  /// Settings for one document: color depth, page range, printer, copies, paper and output path.
  /// FromPage and ToPage use -1 to mean no limit, and an empty printer name is replaced with the
  /// system default whenever arguments are built.
  /// </summary>
  public class GhostScriptParameter
  {
    private bool m_printer_dialog;
    private string m_printer;
    private string m_file_name;

    private PaperSize m_paper_size = null;

    // Deep color
    public enum DEEP_COLOR
    {
      MONO = 0,
      GREY = 1,
      COLOUR = 2
    }

    // Orientation

    public enum ORIENTATION
    {
      /// <summary>
      /// DEFAULT adds no orientation switch to the gsprint command line.
      /// </summary>
      DEFAULT = -1,
      PORTRAIT = 0,
      LANDSCAPE = 1
    }
    private DEEP_COLOR m_deep_color = DEEP_COLOR.COLOUR;

    /// <summary>
    /// Selected deep color
    /// </summary>
    public DEEP_COLOR DeepColor
    {
      set { m_deep_color = value; }
      get { return m_deep_color; }
    }

    public bool PrinterDialog
    {
      get { return m_printer_dialog; }
      set { m_printer_dialog = value; }
    }

    public string PrinterName
    {
      get { return m_printer; }
      set { m_printer = value; }
    }

    private short m_from_page = -1;

    public short FromPage
    {
      get { return m_from_page; }
      set { m_from_page = value; }
    }

    private short m_to_page = -1;

    public short ToPage
    {
      get { return m_to_page; }
      set { m_to_page = value; }
    }

    private ORIENTATION m_orientation = ORIENTATION.DEFAULT;

    /// <summary>
    /// Print orientation
    /// </summary>
    public ORIENTATION Orientation
    {
      get { return m_orientation; }
      set { m_orientation = value; }
    }

    private short m_copies = 1;

    /// <summary>
    /// The number of copies at print
    /// </summary>
    public short Copies
    {
      get { return m_copies; }
      set { m_copies = value; }
    }

    public string FileName
    {
      get { return m_file_name; }
      set { m_file_name = value; }
    }

    private string m_output_file = "";

    /// <summary>
    /// Full path name of the output file, if path is null GhostScript used tmpname
    /// A png file will be created for each page
    /// </summary>
    public string OutputFile
    {
      get { return m_output_file; }
      set { m_output_file = value; }
    }

    /// <summary>
    ///   Paper size in 1/100' inch
    /// </summary>
    public PaperSize Paper
    {
      get { return m_paper_size; }
      set { m_paper_size = value; }
    }


    /// <summary>
    /// Dots per inch, used only to turn Paper into a -g pixel size for gsprint; the in-process
    /// rendering uses a fixed 300 dpi.
    /// </summary>
    public int Resolution
    {
      get { return m_res; }
      set { m_res = value; }
    }

    private int m_res = 600;
    /// <summary>
    /// Construct with file name and single copy
    /// </summary>
    public GhostScriptParameter(string FileName)
    {
      this.m_file_name = FileName;
      // Constructors without a printer argument look up the default printer now. Those that take
      // one store it as given, even if empty, and the argument builders then fill it in.
      SetDefaultPrinter();
    }

    /// <summary>
    /// Construct with file name and multiple copies
    /// </summary>
    public GhostScriptParameter(string FileName, short Copies)
    {
      this.m_file_name = FileName;
      this.m_copies = Copies;
      SetDefaultPrinter();
    }


    /// <summary>
    /// Construct with file name, multiple copies and printer
    /// </summary>
    public GhostScriptParameter(string FileName, short Copies, string Printer)
    {
      this.m_file_name = FileName;
      this.m_copies = Copies;
      this.m_printer = Printer;
    }

    /// <summary>
    /// Construct with file name, multiple copies, paper size and printer
    /// </summary>
    public GhostScriptParameter(string FileName, short Copies, PaperSize Paper, string Printer)
    {
      this.m_file_name = FileName;
      this.m_copies = Copies;
      this.m_printer = Printer;
      this.m_paper_size = Paper;
    }

    /// <summary>
    /// Function generate string parameters
    /// </summary>
    public string[] GetParametersGhostScript()
    {
      // Builds the argument array for gsapi_init_with_args: a quiet batch run with no pauses or
      // prompts, a PNG device for the color depth, optional first and last page, 300 dpi, the
      // output file and then the input file. Copies, orientation and paper are not part of it;
      // Print handles copies itself.
      ArrayList _Arguments = new ArrayList();

      _Arguments.Add("-q");
      _Arguments.Add("-dQUIET");
      _Arguments.Add("-dPARANOIDSAFER");
      _Arguments.Add("-dBATCH");
      _Arguments.Add("-dNOPAUSE");
      _Arguments.Add("-dNOPROMPT");
      // MaxBitmap is in bytes, here 500,000,000, and rendering may use 4 threads.
      _Arguments.Add(string.Format("-dMaxBitmap={0}", 500000000));
      _Arguments.Add(string.Format("-dNumRenderingThreads={0}", 4));

      //Text tweaks
      _Arguments.Add(string.Format("-dAlignToPixels={0}", 0));
      _Arguments.Add(string.Format("-dGridFitTT={0}", 0));

      // Anti-aliasing at 4 bits, the highest setting, for both text and graphics.
      _Arguments.Add(string.Format("-dTextAlphaBits={0}", 4));
      _Arguments.Add(string.Format("-dGraphicsAlphaBits={0}", 4));


      // pngmono is 1-bit, pnggray 8-bit grey and png16m 24-bit color; a value outside the enum
      // falls back to grey.
      switch (m_deep_color)
      {
        case DEEP_COLOR.MONO:
          _Arguments.Add(string.Format("-sDEVICE={0}", "pngmono"));
          break;
        case DEEP_COLOR.GREY:
          _Arguments.Add(string.Format("-sDEVICE={0}", "pnggray"));
          break;
        case DEEP_COLOR.COLOUR:
          _Arguments.Add(string.Format("-sDEVICE={0}", "png16m"));
          break;
        default:
          _Arguments.Add(string.Format("-sDEVICE={0}", "pnggray"));
          break;
      }

      // The array does not use the printer, but filling it here means GhostScript.Print, which
      // calls this method before reading PrinterName, gets the default printer in place of an
      // empty name.
      if (String.IsNullOrEmpty(m_printer))
      {
        SetDefaultPrinter();
      }

      if (this.FromPage != -1)
      {
        _Arguments.Add(string.Format("-dFirstPage={0}", this.FromPage));
      }
      if (this.ToPage != -1)
      {
        _Arguments.Add(string.Format("-dLastPage={0}", this.ToPage));
      }



      //Resolution
      _Arguments.Add(string.Format("-r{0}", 300));

      // Output file
      _Arguments.Add(string.Format("-sOutputFile={0}", this.m_output_file));

      //Print file
      if (!string.IsNullOrEmpty(this.m_file_name))
      {
        // The input file goes after all switches; with no file name, none is passed.
        _Arguments.Add(string.Format("{0}", this.m_file_name));
      }

      return (string[])_Arguments.ToArray(typeof(string));
    }

    /// <summary>
    /// Builds one command line for gsprint.exe, wrapping the printer and file name in double quotes
    /// so that paths with spaces stay one argument. Unlike the Ghostscript array, it carries
    /// orientation, copies and paper size. A DEEP_COLOR value outside the enum adds no color
    /// switch.
    /// </summary>
    public string GetParametersGSPrint()
    {
      List<string> _arguments;
      _arguments = new List<string>();

      switch (m_deep_color)
      {
        case DEEP_COLOR.MONO:
          _arguments.Add("-mono");
          break;
        case DEEP_COLOR.GREY:
          _arguments.Add("-grey");
          break;
        case DEEP_COLOR.COLOUR:
          _arguments.Add("-colour");
          break;
      }

      if (m_printer_dialog)
      {
        _arguments.Add("-query");
      }

      if (String.IsNullOrEmpty(m_printer))
      {
        SetDefaultPrinter();
      }
      _arguments.Add(string.Format("-printer \"{0}\"", m_printer));


      if (this.FromPage != -1)
      {
        _arguments.Add(string.Format("-from {0}", this.FromPage));
      }
      if (this.ToPage != -1)
      {
        _arguments.Add(string.Format("-to {0}", this.ToPage));
      }

      switch (m_orientation)
      {
        case ORIENTATION.PORTRAIT:
          _arguments.Add("-portrait");
          break;
        case ORIENTATION.LANDSCAPE:
          _arguments.Add("-landscape");
          break;
      }

      _arguments.Add(string.Format("-copies {0}", this.m_copies));
      // gsprint is told to run gswin32c.exe for rendering.
      _arguments.Add(string.Format("-ghostscript \"{0}\"", "gswin32c.exe"));


      // Integer arithmetic truncates: A4 at 827 x 1169 and 600 dpi gives 496200/100 = 4962 and
      // 701400/100 = 7014.
      if (m_paper_size != null)
      {
        // Paper size is in hundredths of an inch; it is multiplied before dividing. For example,
        // 850 x 1100 at 600 dpi gives -g5100x6600.
        _arguments.Add(string.Format("-g{0}x{1}", (this.m_paper_size.Width * m_res) / 100, (this.m_paper_size.Height * m_res) / 100));
      }

      if (!string.IsNullOrEmpty(this.m_file_name))
      {
        _arguments.Add(string.Format("\"{0}\"", this.m_file_name));
      }

      return String.Join(" ", _arguments.ToArray());
    }

    /// <summary>
    /// A new PrintDocument starts with the system default printer, whose name is copied before the
    /// document is disposed.
    /// </summary>
    private void SetDefaultPrinter()
    {
      PrintDocument pd;
      pd = new PrintDocument();

      m_printer = pd.PrinterSettings.PrinterName;

      pd.Dispose();
    }
  }


  /// <summary>
  /// Prints by running gsprint.exe as a separate process rather than through the DLL.
  /// </summary>
  public class GSPrint
  {
    /// <summary>
    /// Verify all execute files exists <see cref="GSPrint"/>
    /// </summary>
    public static bool ApplicationAvailable()
    {
      String _app_path;

      _app_path = Path.GetDirectoryName(Application.ExecutablePath);

      // Both files must be beside the executable; gswin32c.exe, which is named on the command
      // line, is not checked.
      if (!File.Exists(Path.Combine(_app_path, "gsprint.exe"))) { return false; }
      if (!File.Exists(Path.Combine(_app_path, "gsdll32.dll"))) { return false; }

      return true;
    }

    /// <summary>
    /// Starts gsprint.exe with no window and blocks until it exits; the bounded wait is followed by
    /// an unbounded one, so the call returns only when the process ends. The exit code is not read,
    /// so true means only that the process started. A failure to start is logged and gives false.
    /// </summary>
    public static bool Print(GhostScriptParameter Params)
    {
      Process _proc_print = new Process();
      ProcessStartInfo _startinfo;

      _startinfo = new ProcessStartInfo();
      _startinfo.CreateNoWindow = true;
      _startinfo.WindowStyle = ProcessWindowStyle.Hidden;
      _startinfo.Arguments = Params.GetParametersGSPrint();
      // With UseShellExecute off, the bare name is resolved by the Windows process search, which
      // looks in the application's directory first.
      _startinfo.FileName = "gsprint.exe";
      _startinfo.UseShellExecute = false;

      _proc_print.StartInfo = _startinfo;

      try
      {
        _proc_print.Start();
        try
        {
          _proc_print.WaitForExit(10000);
          _proc_print.WaitForExit();
        }
        catch
        { }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    /// <summary>
    /// Shows the printer dialog starting at one copy, then prints the file with the chosen printer
    /// and copy count. Cancel returns true, the same as a print that started.
    /// </summary>
    public static bool PrintDialog(string Path)
    {
      PrinterSettings _actual_printer;
      DialogResult _dlg_res;

      _actual_printer = new PrinterSettings();

      _actual_printer.Copies = 1;

      _dlg_res = SelectPrinterDlg(_actual_printer, out _actual_printer);
      if (_dlg_res != DialogResult.OK) // Cancel
      {
        return true;
      }

      return Print(new GhostScriptParameter(Path, _actual_printer.Copies, _actual_printer.PrinterName));
    }

    /// <summary>
    /// Page ranges and print-to-file are turned off; the chosen settings come back through the out
    /// parameter along with the dialog result.
    /// </summary>
    private static DialogResult SelectPrinterDlg(PrinterSettings DefaultPrinterSetting
                                               , out PrinterSettings PrinterSettingsResults)
    {
      PrintDialog printDialog1;
      DialogResult _result;

      printDialog1 = new PrintDialog();
      printDialog1.PrinterSettings = DefaultPrinterSetting;
      printDialog1.UseEXDialog = true;

      printDialog1.PrintToFile = false;
      printDialog1.AllowPrintToFile = false;
      printDialog1.AllowSomePages = false;

      _result = printDialog1.ShowDialog();

      PrinterSettingsResults = printDialog1.PrinterSettings;

      printDialog1.Dispose();

      return _result;

    }

  }
}
