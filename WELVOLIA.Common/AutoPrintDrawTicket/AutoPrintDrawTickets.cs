/*
 * Runs one background loop, started by Init, that keeps a printing thread for each enabled and
 * installed printer and enqueues pending draw tickets. Each pass removes dead threads from
 * m_running_printers, emptying m_queue_draw_tickets when none remain, then sleeps for the wait
 * chosen by the previous pass. Only on the principal WCP service, and only when auto print is
 * enabled or an electronic drawing exists, does it start threads for printers that lack one and
 * ask AutoPrintDrawProcessTickets to enqueue tickets. The public printer dictionary is locked with
 * Monitor on itself while entries are removed or added.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using WELVOLIA.Common;

using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;

using System.Drawing.Printing;
using Bralavia.Logger;
using Bralavia.Utilities;
using WELVOLIA.Common.ElectronicDrawing.DB;
using Bralavia.Constants;
using Bralavia.Database;

namespace WELVOLIA.Common.AutoPrintDrawTicket
{
  public static class AutoPrintDrawTickets
  {
    public enum AutoPrintDrawTicketStatus_old
    {
      None = 0x00,
      PendingPrint = 0x01, // Pendiente de imprimir
      Printing = 0x02, // Imprimiendo
      Printed = 0x03
    }

    private const string EXCEPTION_WCP_AUTOPRINT_TASK = "Exception into class AutoPrintDrawTickets.";
    private const string EXCEPTION_MESSAGE = ". Message: ";

    static private Thread m_thread_process_init;

    //this is a list of pair (printername, thread)
    public static WaitableQueue m_queue_draw_tickets = new WaitableQueue();
    public static Dictionary<string, Thread> m_running_printers = new Dictionary<string, Thread>();

    public static bool IsAutoPrintDrawTicketEnabled()
    {
      // Reads group AutoprintDrawticket, key Enabled, with false as the default.
      return GeneralParam.GetBoolean("AutoprintDrawticket", "Enabled", false);
    }

    public static String[] GetEnabledPrinters()
    {
      String str = GeneralParam.GetString("AutoprintDrawticket", "EnabledPrinters", String.Empty);

      // Names are separated by '|' and empty pieces are dropped, so "A||B|" gives A and B, and an
      // empty setting gives an empty array.
      return str.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static int GetSleepTime()
    {
      // Passes a default of 1 and the limits 1 and 30.
      return GeneralParam.GetInt32("AutoprintDrawticket", "SecondsOfSleepTimeBetweenPrints", 1, 1, 30);
    }

    /// <summary>
    /// True only when the name matches an entry of the enabled list and an installed printer, both
    /// ignoring case. The search stops at the first matching enabled entry, whether or not that
    /// printer is installed.
    /// </summary>
    public static Boolean IsPrinterEnabledAndInstalled(String PrinterName)
    {
      String[] printers;
      Boolean is_enabled;

      printers = GetEnabledPrinters();

      is_enabled = false;

      foreach(String printer in printers)
      {
        if(String.Compare(printer, PrinterName, true) == 0)
        {
          foreach(String installed_printer in PrinterSettings.InstalledPrinters)
          {
            if(String.Compare(installed_printer, PrinterName, true) == 0)
            {
              is_enabled = true;
              break;
            }
          }

          break;
        }
      }

      return is_enabled;
    }

    /// <summary>
    /// Init
    /// </summary>
    public static void Init()
    {
      // Returns at once; all further work happens on the new thread.
      m_thread_process_init = new Thread(AutoPrintDrawStartThread);
      m_thread_process_init.Name = String.Format("AutoPrintDrawStart");
      m_thread_process_init.Start();
    }

    /// <summary>
    /// Starts a printing thread for each enabled printer and enqueues the draw tickets pending to print.
    /// </summary>
    private static void AutoPrintDrawStartThread()
    {
      // Starts at 0 so the first pass runs without sleeping.
      Int32 _time_wait;

      _time_wait = 0;

      AutoPrintDrawProcessTickets.Init();

      while(true)
      {
        try
        {
          Boolean _db_ready; 
          String[] _printers;

          //clean threads from dictionary
          Monitor.Enter(m_running_printers);
          try
          {
            {
              // The keys are copied first, because removing entries while enumerating the
              // dictionary's own Keys would throw.
              List<String> printer_names = new List<String>(m_running_printers.Keys);

              foreach(String printer_name in printer_names)
              {
                if(!m_running_printers[printer_name].IsAlive)
                {
                  m_running_printers.Remove(printer_name);
                }
              }

              //keep the queue clean
              if(m_running_printers.Count <= 0)
              {
                // With no printer thread left, queued tickets are dropped.
                m_queue_draw_tickets.Clear();
              }
            }
          }
          finally
          {
            Monitor.Exit(m_running_printers);
          }

          // Sleeps for the wait set by the previous pass; 60000 ms is the default for the next
          // one, overridden below.
          Thread.Sleep(_time_wait);
          _time_wait = 60000; // (* 1 minute *)

          //check if this for pricipal
          if(!Services.IsPrincipal("WCP"))
          {
            continue;
          }

          _db_ready = IsAutoPrintDrawTicketEnabled();
          //check if is enabled in GP
          if (!_db_ready)
          {
            var electronicDrawing = new DataBaseRepository();
            // Work goes on when the general param is on, or otherwise when the repository reports
            // an electronic drawing.
            _db_ready = electronicDrawing.ExistElectronicDrawing();
          }
          //distribut draw tikcets
          if (_db_ready)
          {
            //get enabled printers
            _printers = GetEnabledPrinters();
            if(_printers.Length == 0)
            {
              Log.Warning(String.Format("{0} :: EnabledPrinters is empty.", "AutoPrintDrawStartThread()"));

              // A missing printer list is retried after 15 minutes, so the warning is logged at
              // most four times an hour.
              _time_wait = 900000; //15 mins to prevent log over load
              continue;
            }

            foreach(String printer in _printers)
            {
              if(IsPrinterEnabledAndInstalled(printer))
              {
                Monitor.Enter(m_running_printers);
                try
                {
                  // If the print already exists, don't create again.
                  if(m_running_printers.ContainsKey(printer))
                  {
                    // The finally block still runs on continue, so the lock is released.
                    continue;
                  }

                  Thread _new_thread = AutoPrintDrawTicketPrintingTickets.StartPrintingThread(printer);
                  // A printer whose thread has ended is removed at the start of a later pass and
                  // gets a new thread on that same pass.
                  m_running_printers.Add(printer, _new_thread);
                }
                finally
                {
                  Monitor.Exit(m_running_printers);
                }
              }
            }

            if(m_running_printers.Count > 0)
            {
              // Enqueueing is skipped while the queue holds more than 100 items.
              if(m_queue_draw_tickets.Count <= 100)
              {
                AutoPrintDrawProcessTickets.DrawTicketPendingPrintEnqueue();
              }

              // Seconds from general params, default 30 with limits 15 and 300, turned into ms: 30
              // gives 30000. With no running printer the wait stays 60000.
              _time_wait = 1000 * GeneralParam.GetInt32("AutoprintDrawticket", "TimeSecondsPeriodForGetTickets", 30, 15, 300);
            }
          }
        }
        catch(Exception _ex)
        {
          // Any exception is logged and the loop goes on with the wait set before the failure.
          Log.Exception(_ex);
          Log.Warning(String.Format("Exception into class AutoPrintDrawTickets.AutoPrintDrawStartThread. Message: {0} - {1} .", _ex.Message, WGDB.Now));
        }
      }
      // ReSharper disable once FunctionNeverReturns
    }

  }
}
