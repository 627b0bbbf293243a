/*
 * Renders a document to PNG images in-process through the Ghostscript DLL, prints those images
 * with a .NET PrintDocument, then deletes them. Print builds the Ghostscript arguments from a
 * GhostScriptParameter and runs one API instance per call. It then collects the images and drives
 * PrintPage and EndPrint through static fields holding the image list, page cursor and remaining
 * copies. A static lock serialises Print calls because those fields are shared.
 * GhostScriptParameter also builds GSPrint's command line.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;  // Load dll's
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace WELVOLIA.Common
{
  public class GhostScript
  {

    /// <summary>
    /// Guards m_list_img, m_current_page and m_copies, which PrintPage and EndPrint use while Print
    /// holds the lock.
    /// </summary>
    private static object m_resource_lock = new object();
    /// <summary>
    /// Copies still to print; PrintPage decrements this after each full pass over the images.
    /// </summary>
    private static Int16 m_copies;
    /// <summary>
    /// Index into m_list_img of the image that the next PrintPage call draws.
    /// </summary>
    private static Int16 m_current_page;
    /// <summary>
    /// PNG paths to print in order; replaced on every Print call and deleted by EndPrint.
    /// </summary>
    private static List<String> m_list_img;

    /// <summary>
    /// Ghostscript API entry points: an instance is created, initialised with arguments, then
    /// exited and deleted, and Cleanup does the last two steps in that order.
    /// </summary>
    [DllImport("gsdll32.dll", EntryPoint = "gsapi_new_instance")]
    private static extern int CreateAPIInstance(out IntPtr pinstance,
                                                IntPtr caller_handle);

    [DllImport("gsdll32.dll", EntryPoint = "gsapi_init_with_args")]
    private static extern int InitAPI(IntPtr instance,
                                      int argc,
                                      string[] argv);

    [DllImport("gsdll32.dll", EntryPoint = "gsapi_exit")]
    private static extern int ExitAPI(IntPtr instance);

    [DllImport("gsdll32.dll", EntryPoint = "gsapi_delete_instance")]
    private static extern void DeleteAPIInstance(IntPtr instance);

    public static Boolean Print(GhostScriptParameter PrintParams)
    {
      IntPtr _instancePtr;
      string _tempFile;
      string _tempFileName;

      PrintDocument _pd;
      PrintDialog _pdiag;
      int _gsResult;
      string[] _parameters;
      string[] _list_files;
      string _temp_directory;
      Boolean _has_multiple_files;

      _instancePtr = new IntPtr();
      _tempFile = "";
      lock (m_resource_lock)
      {
        GhostScript.CreateAPIInstance(out _instancePtr, System.IntPtr.Zero);

        try
        {
          _has_multiple_files = false;
          _tempFileName = "";
          _temp_directory = "";

          m_list_img = new List<String>();

          // With no output file given, Ghostscript writes one PNG per page next to a fresh temp
          // file, and the %d becomes the page number, e.g. tmpA.tmp.1.png, tmpA.tmp.2.png.
          if (String.IsNullOrEmpty(PrintParams.OutputFile))
          {
            _tempFile = Path.GetTempFileName();
            PrintParams.OutputFile = _tempFile + ".%d.png";

            _tempFileName = Path.GetFileName(_tempFile);
            _temp_directory = Path.GetDirectoryName(_tempFile);
            _has_multiple_files = true;
          }
          else
          {
            // An explicit output file is treated as the single image to print.
            m_list_img.Add(PrintParams.OutputFile);
          }

          _parameters = PrintParams.GetParametersGhostScript();

          // Runs the whole conversion synchronously; a negative return is a Ghostscript error
          // code.
          _gsResult = GhostScript.InitAPI(_instancePtr, _parameters.Length, _parameters);
          if (_gsResult < 0)
          {
            // The instance is released before throwing, so the catch below only has to log.
            Cleanup(_instancePtr);
            throw new System.Runtime.InteropServices.ExternalException("Ghostscript conversion error",
                                                                        _gsResult);
          }

          // The instance is released as soon as conversion ends, because only the images on disk
          // are needed from here on.
          Cleanup(_instancePtr);

          if (_has_multiple_files)
          {
            // Sorting by path length before name keeps page order: .9.png comes before .10.png,
            // which a plain name sort would reverse. The temp file itself lacks the .png suffix,
            // so it is not matched.
            _list_files = Directory.GetFiles(_temp_directory, _tempFileName + "*.png").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            m_list_img.AddRange(_list_files);
          }

          _pd = new PrintDocument();
          // Printer and copies come from the parameters, and the optional dialog below may
          // override both.
          _pd.PrinterSettings.Copies = PrintParams.Copies;
          _pd.PrinterSettings.PrinterName = PrintParams.PrinterName;

          if (PrintParams.PrinterDialog)
          {
            _pdiag = new PrintDialog();
            try
            {
              _pdiag.PrinterSettings = _pd.PrinterSettings;
              _pdiag.UseEXDialog = true;
              if (_pdiag.ShowDialog() != DialogResult.OK)
              {
                // A cancelled dialog returns false without printing.
                return false;
              }
              _pd.PrinterSettings = _pdiag.PrinterSettings;
            }
	          finally
	          {
              _pdiag.Dispose();
	          }
          }

          // PrintPage's loop takes over the copy count and the printer is asked for a single copy,
          // so each copy is a full pass over all pages.
          m_copies = _pd.PrinterSettings.Copies;
          _pd.PrinterSettings.Copies = 1;
          m_current_page = 0;
          _pd.PrintController = new StandardPrintController();
          _pd.PrintPage += new PrintPageEventHandler(GhostScript.PrintPage);
          _pd.EndPrint += new PrintEventHandler(GhostScript.EndPrint);
          // Print raises PrintPage for each page and EndPrint at the end, all before it returns,
          // so the static state is used only while the lock is held.
          _pd.Print();

          return true;
        }
        catch (Exception _ex)
        {
          // Any failure, including a Ghostscript error, is logged and reported as false.
          Log.Exception(_ex);

          return false;
        }
      }
    }

    /// <summary>
    /// Only the DLL is checked, because this path runs Ghostscript in-process.
    /// </summary>
    public static bool ApplicationAvailable()
    {
      if (!File.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "gsdll32.dll"))) return false;

      return true;
    }

    private static void Cleanup(IntPtr InstancePtr)
    {
      GhostScript.ExitAPI(InstancePtr);
      GhostScript.DeleteAPIInstance(InstancePtr);
    }

    private static void PrintPage(Object o, PrintPageEventArgs e)
    {
      string _file; 
      FileStream _fs; 
      Image _img; 
      Point _p;

      // With an empty list this indexing throws, and Print's catch logs the exception.
      _file = m_list_img[m_current_page];

      // A missing image still uses up a page, which prints blank.
      if (File.Exists(_file))
      {
        using (_fs = new FileStream(_file, FileMode.Open))
        using (_img = Image.FromStream(_fs))
        {
          _p = new Point(0, 0);
          // Drawn at the page's top-left corner without fitting it to the page.
          e.Graphics.DrawImageUnscaled(_img, _p);
        }
      }

      // Example with three images and two copies: pages 0, 1 and 2 print, then 2 > 1 restarts at 0
      // with one copy left. After the second pass 1 > 1 is false, so six pages print in all.
      if (m_current_page < m_list_img.Count - 1)
      {
        e.HasMorePages = true;
        m_current_page++;
      }
      else
      {
        e.HasMorePages = (m_copies-- > 1);
        m_current_page = 0;
      }

    }

    private static void EndPrint(Object o, PrintEventArgs e)
    {
      // Deletes every listed image, including an explicitly given output file. A failed delete is
      // logged and the remaining files are still tried.
      foreach (string _item in m_list_img)
      {
        if (File.Exists(_item))
        {
          try
          {
            File.Delete(_item);
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }
      }
    }
  }


    #region Parameters

    /// <summary>
    /// Holds print options and turns them into a Ghostscript argument array or a gsprint command
    /// line. Unset page bounds (-1) and DEFAULT orientation are left out of both.
    /// </summary>
    public class GhostScriptParameter
    {

        public enum DEEP_COLOR { MONO, GREY, COLOUR }

        public enum ORIENTATION { DEFAULT = -1, PORTRAIT = 0, LANDSCAPE = 1 }

        DEEP_COLOR m_deep_color = DEEP_COLOR.COLOUR;
        bool m_printer_dialog;
        string m_printer;
        /// <summary>
        /// -1 means no page bound; any other value is emitted as it stands.
        /// </summary>
        Int16 m_from_page = -1;
        Int16 m_to_page = -1;
        ORIENTATION m_orientation = GhostScriptParameter.ORIENTATION.DEFAULT;
        Int16 m_copies = 1;
        string m_file_name;
        string m_output_file = "";
        PaperSize m_paper_size;
        /// <summary>
        /// Dots per inch, used only to convert Paper to a pixel size on the gsprint command line.
        /// </summary>
        int m_res = 600;

        public DEEP_COLOR DeepColor
        {
            get { return DEEP_COLOR.COLOUR; }
            set { m_deep_color = value; }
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

        public Int16 FromPage
        {
            get { return m_from_page; }
            set { m_from_page = value; }
        }

        public Int16 ToPage
        {
            get { return m_to_page; }
            set { m_to_page = value; }
        }

        public ORIENTATION Orientation
        {
            get { return m_orientation; }
            set { m_orientation = value; }
        }

        public Int16 Copies
        {
            get { return m_copies; }
            set { m_copies = value; }
        }

        public string FileName
        {
            get { return m_file_name; }
            set { m_file_name = value; }
        }

        public string OutputFile
        {
            get { return m_output_file; }
            set { m_output_file = value; }
        }

        public PaperSize Paper
        {
            get { return m_paper_size; }
            set { m_paper_size = value; }
        }

        public int Resolution
        {
            get { return m_res; }
            set { m_res = value; }
        }

        /// <summary>
        /// The constructors without a printer argument look up the system default printer at once.
        /// Those taking a printer name do not, and an empty name is filled in when arguments are
        /// built.
        /// </summary>
        public GhostScriptParameter(string FileName)
        {
            m_file_name = FileName;
            SetDefaultPrinter();
        }

        public GhostScriptParameter(string FileName, Int16 Copies)
        {
            m_file_name = FileName;
            m_copies = Copies;
            SetDefaultPrinter();
        }

        public GhostScriptParameter(string FileName, Int16 Copies, string Printer)
        {
            m_file_name = FileName;
            m_copies = Copies;
            m_printer = Printer;
        }

        public GhostScriptParameter(string FileName, Int16 Copies, PaperSize Paper, string Printer)
        {
            m_file_name = FileName;
            m_copies = Copies;
            m_printer = Printer;
            m_paper_size = Paper;
        }

        public String[] GetParametersGhostScript()
        {
            
            ArrayList _arr;
            _arr = new ArrayList();
            _arr.Add("-q");
            _arr.Add("-dQUIET");
            _arr.Add("-dPARANOIDSAFER");
            _arr.Add("-dBATCH");
            _arr.Add("-dNOPAUSE");
            _arr.Add("-dNOPROMPT");
            _arr.Add(string.Format("-dMaxBitmap={0}", 500000000));
            _arr.Add(string.Format("-dNumRenderingThreads={0}", 4));
            _arr.Add(string.Format("-dAlignToPixels={0}", 0));
            _arr.Add(string.Format("-dGridFitTT={0}", 0));
            _arr.Add(string.Format("-dTextAlphaBits={0}", 4));
            _arr.Add(string.Format("-dGraphicsAlphaBits={0}", 4));

            switch (m_deep_color)
            {
              case GhostScriptParameter.DEEP_COLOR.MONO:
                _arr.Add(string.Format("-sDEVICE={0}", "pngmono"));
                break;

              case GhostScriptParameter.DEEP_COLOR.GREY:
                _arr.Add(string.Format("-sDEVICE={0}", "pnggray"));
                break;

              case GhostScriptParameter.DEEP_COLOR.COLOUR:
                _arr.Add(string.Format("-sDEVICE={0}", "png16m"));
                break;

              default:
                _arr.Add(string.Format("-sDEVICE={0}", "pnggray"));
                break;
            }

            // Fills m_printer as a side effect, although the Ghostscript arguments never use it.
            if (m_printer == null || m_printer.Length == 0)
            {
                SetDefaultPrinter();
            }

            if (m_from_page != -1)
            {
                _arr.Add(string.Format("-dFirstPage={0}", m_from_page));
            }

            if (m_to_page != -1)
            {
                _arr.Add(string.Format("-dLastPage={0}", m_to_page));
            }

            _arr.Add(string.Format("-r{0}", 300));
            // The output file and input file come last, because Ghostscript reads switches in
            // order and processes a file when it reaches it.
            _arr.Add(string.Format("-sOutputFile={0}", m_output_file));
            if (!string.IsNullOrEmpty(m_file_name))
                _arr.Add(string.Format("{0}", m_file_name));

            // Converted to string[] to match the argv array the DLL import expects.
            return (String[])_arr.ToArray(typeof(string));

        }
        public string GetParametersGSPrint()
        {
            List<String> _results = new List<string>();

            switch (m_deep_color)
            {
                case GhostScriptParameter.DEEP_COLOR.MONO:
                    _results.Add("-mono");
                    break;
                                
                case GhostScriptParameter.DEEP_COLOR.GREY:
                    _results.Add("-grey");
                    break;
                
                case GhostScriptParameter.DEEP_COLOR.COLOUR:
                    _results.Add("-colour");
                    break;
            }

            if (m_printer_dialog)
            {
                _results.Add("-query");
            }

            if (m_printer == null || m_printer.Length == 0)
            {
                SetDefaultPrinter();
            }

            // Quoted so that printer names with spaces stay a single argument.
            _results.Add(string.Format("-printer \"{0}\"", m_printer));

            if (m_from_page != -1)
            {
                _results.Add(string.Format("-from {0}", m_from_page));
            }

            if (m_to_page != -1)
            {
                _results.Add(string.Format("-to {0}", m_to_page));
            }

            switch (m_orientation)
            {
                case GhostScriptParameter.ORIENTATION.PORTRAIT:
                    _results.Add("-portrait");
                    break;
                
                case GhostScriptParameter.ORIENTATION.LANDSCAPE:
                    _results.Add("-landscape");
                    break;
            }

            _results.Add(string.Format("-copies {0}", m_copies));
            _results.Add(string.Format("-ghostscript \"{0}\"", "gswin32c.exe"));

            // PaperSize is in hundredths of an inch, so a Width of 850 at the default 600 dpi
            // gives 850 * 600 / 100 = 5100 pixels.
            if (m_paper_size != null)
                _results.Add(string.Format("-g{0}x{1}", (m_paper_size.Width * m_res) / 100, (m_paper_size.Height * m_res) / 100));

            if (!string.IsNullOrEmpty(m_file_name))
                _results.Add(string.Format("\"{0}\"", m_file_name));
            
            return string.Join(" ", _results.ToArray());
        }

        /// <summary>
        /// A new PrintDocument starts on the system default printer, so its name becomes the
        /// default here.
        /// </summary>
        private void SetDefaultPrinter()
        {
            PrintDocument _pd;

            _pd = new PrintDocument();
            m_printer = _pd.PrinterSettings.PrinterName;
            _pd.Dispose();
        }
    }


    #endregion

}
