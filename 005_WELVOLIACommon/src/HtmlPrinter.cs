/*
 * Prints HTML vouchers one at a time on a dedicated STA thread that owns a hidden form and a
 * WebBrowser control. Init starts that thread and waits for it. AddHtml queues the HTML and posts
 * OnAddHtmlElement to the form's thread, which writes the HTML to a numbered file and navigates
 * the browser to it. Once the document has loaded it is printed and a timer starts. The timer tick
 * clears the busy flag and posts the next item; for one printer model it first holds back while
 * the spooler still has jobs, and cancels a hung one. m_processing, m_processed_tick and the timer
 * interval are shared across these steps under m_lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Printing;
using WELVOLIA.Common.Resources;
using Bralavia.Utilities;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class HtmlPrinter
  {
    private const string EPS_PRINTER_NAME = "EPSON BA-T500 Receipt";

    private static Thread m_thread;
    private static ReaderWriterLock m_lock;
    private static WebBrowser m_web_browser;
    private static WaitableQueue m_queue;

    /// <summary>
    /// Next voucher file number, kept between 0 and 9999 by SaveHTMLOnFile.
    /// </summary>
    private static int m_file_sequence;

    private static Form m_form;
    private static System.Windows.Forms.Timer m_timer_print_processed;

    /// <summary>
    /// True from navigation until the timer tick after printing. While it is set, OnAddHtmlElement
    /// leaves the queue alone and EnqueuedItems counts one extra item.
    /// </summary>
    private static Boolean m_processing;
    private static Int32 m_processed_tick;
    /// <summary>
    /// Set by PrintingThread only after the form and timer exist. Init polls it, and AddHtml and
    /// EnqueuedItems check it.
    /// </summary>
    private static Boolean m_init;

    private static String m_vouchers_path;
    private static String m_printer_name;
    private static Boolean m_is_epson_bat500_model;
    private static Boolean m_queue_full;
    private static Int32 m_queue_full_tick;

    // To control the Default Printer
    public static void TestPrinter()
    {
      PrinterSettings _local_settings;
      String _printer_name;

      _local_settings = new PrinterSettings();
      _printer_name = _local_settings.PrinterName;

      // Keeps the current browser when the default printer name is unchanged. Otherwise a new
      // WebBrowser replaces it on the form, and the name is stored for the next comparison.
      if (String.Compare(m_printer_name, _printer_name) == 0 && m_web_browser != null)
      {
        return;
      }

      if (m_web_browser != null)
      {
        m_form.Controls.Remove(m_web_browser);
      }

      m_web_browser = new WebBrowser();
      m_web_browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(OnDocumentCompleted);
      m_form.Controls.Add(m_web_browser);

      m_printer_name = _printer_name;

    } // TestPrinter

    private static void PrintingThread()
    {
      try
      {
        m_form = new Form();

        Log.Message("Initializating printer ...");

        PrinterSettings _local_settings;

        _local_settings = new PrinterSettings();
        m_printer_name = _local_settings.PrinterName;

        // Case-insensitive match on the default printer name. Only for this model does the timer
        // tick check the spooler queue before releasing the next voucher.
        if (String.Compare(m_printer_name, EPS_PRINTER_NAME, true) == 0)
        {
          m_is_epson_bat500_model = true;
        }

        TestPrinter();

        Log.Message("Printer Initializated.");

        m_timer_print_processed = new System.Windows.Forms.Timer();
        m_timer_print_processed.Enabled = false;
        m_timer_print_processed.Interval = 1000;
        m_timer_print_processed.Tick += new EventHandler(OnTimerPrintProcessedTick);

        // Showing and then hiding the form at zero opacity creates its window handle, which
        // BeginInvoke needs, without the form ever becoming visible.
        m_form.Opacity = 0.0;
        m_form.Show();
        m_form.Hide();

        m_init = true;

        // Runs the message loop that executes the posted calls, the timer ticks and the browser
        // events.
        Application.Run();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // PrintingThread

    private static void OnTimerPrintProcessedTick(Object Sender, EventArgs EventArgs)
    {
      Int32 _pStatus;
      Int32 _pNumJobs;

      try
      {
        // Stopped so that each print gets one tick. The queue-full branch restarts it; otherwise
        // OnDocumentCompleted starts it again after the next print.
        m_timer_print_processed.Stop();

        // Print on EPSON BA-T500 Recipt
        if (m_is_epson_bat500_model
            && Printer.GetStatus(out _pStatus, out _pNumJobs))
        {
          // GetStatus already adds EnqueuedItems to the spooler count, so subtracting it leaves
          // only the spooler's own jobs. For example, 3 spooler jobs plus 2 queued returns 5, and
          // 5 - 2 = 3, which holds the queue back.
          _pNumJobs = _pNumJobs - EnqueuedItems();
          if (_pNumJobs > 1)
          {
            if (!m_queue_full)
            {
              // The first full tick records when the full period began. After more than 2000 ms of
              // staying full, each later tick asks PrinterJobs to cancel a hung job, polling every
              // 250 ms.
              m_queue_full_tick = Tools.GetTickCount();
            }

            if (Tools.GetElapsedTicks(m_queue_full_tick) > 2000)
            {
              PrinterJobs.CancelHungPrintJob(m_printer_name);
            }

            m_queue_full = true;
            m_timer_print_processed.Interval = 250;
            m_timer_print_processed.Start();
            return;
          }
        }
        m_queue_full = false;

        m_lock.AcquireWriterLock(-1);

        // clear
        m_timer_print_processed.Interval = 1000;
        // Marks when a print last finished. OnAddHtmlElement uses it to lengthen the next wait
        // after more than 10 s without printing.
        m_processed_tick = Tools.GetTickCount();

        m_processing = false;
        m_lock.ReleaseWriterLock();

        // Posted rather than called, so the next voucher starts on the message loop after this
        // tick handler returns.
        m_form.BeginInvoke((AddHtmlElementEventHandler)OnAddHtmlElement);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // TimerPrintProcessed

    private static void OnDocumentCompleted(object Sender, WebBrowserDocumentCompletedEventArgs EventArgs)
    {
      try
      {
        ((WebBrowser)Sender).Print();
        // Only the timer tick releases m_processing, so the next voucher waits at least one timer
        // interval after Print is called.
        m_timer_print_processed.Start();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // OnDocumentCompleted


    private static void DeleteOldFiles(Boolean OnOldFolders)
    {
      String[] _path_list;

      if (OnOldFolders)
      {
        // At startup the current and temp directories are swept as well as the voucher folder.
        // Matching files that cannot be deleted, for example because they are still open, are
        // skipped silently.
        _path_list = new String[] { m_vouchers_path, Directory.GetCurrentDirectory(), Path.GetTempPath() };
      }
      else
      {
        _path_list = new String[] { m_vouchers_path };
      }

      foreach (String _path in _path_list)
      {
        try
        {
          DirectoryInfo _d;
          FileInfo[] _fi;

          _d = new DirectoryInfo(_path);
          _fi = _d.GetFiles("HtmlPrinterVoucher*.html");

          foreach (FileInfo _f in _fi)
          {
            try
            {
              File.Delete(Path.Combine(_d.FullName, _f.Name));
            }
            catch { }
          }
        }
        catch { }
      }
    } // DeleteOldFiles

    private static void OnAddHtmlElement()
    {
      m_lock.AcquireWriterLock(-1);
      try
      {
        // One voucher at a time: anything arriving during a print stays queued until the timer
        // tick posts this method again.
        if (m_processing)
        {
          return;
        }

        String _file_full_name;
        Object _voucher_html;

        // A zero timeout keeps the form's thread from blocking. An empty queue means every voucher
        // is done, so their files are removed.
        if (!m_queue.Dequeue(out _voucher_html, 0))
        {
          DeleteOldFiles(false);

          return;
        }

        // After more than 10 s without a finished print, the timer started after this print waits
        // 2000 ms instead of 1000 ms. For example, an m_processed_tick 12 s old gives 2000 ms; the
        // tick handler sets it back to 1000.
        if (Tools.GetElapsedTicks(m_processed_tick) > 10000)
        {
          m_timer_print_processed.Interval = 2000;
        }

        _file_full_name = SaveHTMLOnFile((String)_voucher_html);

        // The default printer is checked before every voucher, so a change takes effect between
        // prints.
        TestPrinter();

        // Printing itself happens in OnDocumentCompleted once the file has loaded.
        m_web_browser.Navigate(_file_full_name);

        m_processing = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        m_lock.ReleaseWriterLock();
      }
    } // OnAddHtmlElement

    private static String SaveHTMLOnFile(String VoucherHTML)
    {
      StreamWriter _stream_writer;
      String _file_full_name;

      _stream_writer = null;

      // With m_file_sequence 1 the name is HtmlPrinterVoucher0001.html. After 9999 the counter
      // wraps to 0, so names repeat every 10000 vouchers.
      _file_full_name = "HtmlPrinterVoucher" + m_file_sequence.ToString("0000") + ".html";
      _file_full_name = Path.Combine(m_vouchers_path, _file_full_name);
      m_file_sequence = (m_file_sequence + 1) % 10000;

      // The barcode scripts are written into the same folder as the voucher file.
      VoucherManager.CreateJSFile(m_vouchers_path);

      try
      {
        _stream_writer = new StreamWriter(new FileStream(_file_full_name, FileMode.Create, FileAccess.Write));
        _stream_writer.BaseStream.Seek(0, SeekOrigin.Begin);
        _stream_writer.Write(VoucherHTML);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        if (_stream_writer != null)
        {
          _stream_writer.Close();
        }
      }

      // The path is returned even if writing failed; the error is only logged.
      return _file_full_name;
    } // SaveHTMLOnFile

    private static void OnStop()
    {
    } // OnStop

    public static Boolean Init()
    {
      if (m_init)
      {
        return true;
      }

      try
      {
        m_file_sequence = 1;
        try
        {
          // The window object is not kept, and any exception, including a failed class
          // registration, is ignored.
          new CustomWindow("PrintTray_Notify_WndClass");
        }
        catch { }

        m_lock = new ReaderWriterLock();
        m_queue = new WaitableQueue();

        // Vouchers go to Temp\HtmlPrinter under the current directory. If the folder cannot be
        // created, that error is ignored, and later file writes fail and are logged.
        m_vouchers_path = Path.Combine(Directory.GetCurrentDirectory(), "Temp");
        m_vouchers_path = Path.Combine(m_vouchers_path, "HtmlPrinter");
        if (!Directory.Exists(m_vouchers_path))
        {
          try
          {
            Directory.CreateDirectory(m_vouchers_path);
          }
          catch { }
        }

        DeleteOldFiles(true);

        m_processed_tick = Tools.GetTickCount();

        m_thread = new Thread(PrintingThread);
        m_thread.Name = "HtmlPrinter.PrintingThread";
        // The WebBrowser control requires a single-threaded apartment.
        m_thread.SetApartmentState(ApartmentState.STA);
        m_thread.Start();

        Int32 _tickstart;

        _tickstart = Tools.GetTickCount();

        // Polls every 100 ms and returns false if the thread has not set m_init within about 10 s;
        // the thread is left running.
        while (!m_init)
        {
          if (Tools.GetElapsedTicks(_tickstart) > 10000)
          {
            return false;
          }

          Thread.Sleep(100);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Init

    public static void Stop()
    {
      try
      {
        // Posts the empty OnStop handler to the form's thread. Any exception, such as m_form still
        // being null, is ignored.
        m_form.BeginInvoke((AddHtmlElementEventHandler)OnStop);
      }
      catch { }
    } // Stop


    public static void AddHtml(String Html)
    {
      // Before Init has succeeded, the HTML is dropped without notice.
      if (!m_init)
      {
        return;
      }
      try
      {
        m_queue.Enqueue(Html);
        m_form.BeginInvoke((AddHtmlElementEventHandler)OnAddHtmlElement);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // AddHtml

    public static Int32 EnqueuedItems()
    {
      Int32 _items;

      if (!m_init)
      {
        // Int32.MaxValue is returned before initialisation and on error.
        return Int32.MaxValue;
      }
      try
      {
        _items = m_queue.Count;
        // The voucher currently printing counts too: 2 queued plus one in progress gives 3.
        if (m_processing)
        {
          _items++;
        }

        return _items;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return Int32.MaxValue;
    } // EnqueuedItems
  } // HtmlPrinter
} // WELVOLIA.Common
