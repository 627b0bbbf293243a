using System;
using System.Threading;
using WELVOLIA.Common.TITO;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public static class TitoPrinter
  {
    #region Private Members

    private static ReaderWriterLock m_data_lock = new ReaderWriterLock();
    private static ReaderWriterLock m_device_lock = new ReaderWriterLock();
    private static AutoResetEvent m_ticket_printed = new AutoResetEvent(true);
    private static AutoResetEvent m_status_available = new AutoResetEvent(false);

    private static ITitoPrinter m_printer_device;
    private static TicketInfo m_ticket_info;
    private static TitoTicketDefault m_ticket_template;

    private static PrinterStatus m_device_status = PrinterStatus.Unknown;
    private static String m_device_status_text = String.Empty;
    private static Boolean m_device_is_ready = false;
    private static Decimal m_wait_printer_response_seconds = 5;
    #endregion // Private Members

    #region "Public Properties"
    public enum TITO_PRINTER_PRINT_MODE
    {
      ASYNCHRONOUS = 0,
      REAL_TIME = 1,
      // The cashier's mode (CommonA.TitoPrinter): it waits for the printer's answer after the ticket, as REAL_TIME does
      ThreadAndWaitResult = 2
    }
    #endregion // End Public Properties

    #region Private Methods
    //------------------------------------------------------------------------------
    // PURPOSE : Manages printer status
    //           This thread gets printer status when it's near to complete printing
    //           the last ticket and an user asks aqbout printing a new ticket
    //
    //  PARAMS:
    //      - INPUT:  None
    //
    //      - OUTPUT : None
    //
    // RETURNS:
    //      None
    private static void TitoPrinterStatusThread()
    {
      // Runs for the life of the process; it is started once from Init and has no exit condition.
      for (; ; )
      {
        // Get device status if ticket printed or ticket has not been printed in 30 seconds
        if (m_ticket_printed.WaitOne(30000))
        {
          // Let the printer to finish printing the ticket
          // If printer is already inserting paper, at this point 
          // the status would be PrinterStatus.TicketInPath
          System.Threading.Thread.Sleep(m_printer_device.PrintTime);
        }

        TitoPrinterGetStatus(false);
      } // for ever        
    } // TitoPrinterStatusThread

    //------------------------------------------------------------------------------
    // PURPOSE : Manages printer stati
    //           If WaitForReady is set the method tries to get a status from the printer
    //           for m_wait_printer_response_seconds (every 100 msec) or while a ticket is in path
    //
    //  PARAMS:
    //      - INPUT:  
    //                WaitForReady
    //
    //      - OUTPUT : None
    //
    // RETURNS:
    //      None
    public static void TitoPrinterGetStatus(Boolean WaitForReady)
    {
      PrinterStatus _device_last_status;
      String _device_last_status_details;
      Boolean _device_last_status_ready;

      int ClockTimeOut = Tools.GetTickCount();
      Boolean _finish_and_response_received = false;
      Boolean _wait_for_print;

      _wait_for_print = false;

      // Wait printer response seconds or while printer has a ticket in path
      while (((decimal)(Tools.GetElapsedTicks(ClockTimeOut)) < m_wait_printer_response_seconds * 1000) || (m_device_status == PrinterStatus.TicketInPath))
      {
        Thread.Sleep(100);

        // The device lock is taken before the data lock and released after it; keeping that order
        // avoids a deadlock with PrintTicket, which holds the device lock and then reads through
        // IsReady.
        m_device_lock.AcquireWriterLock(Timeout.Infinite);
        // Get printer status
        m_printer_device.GetStatus(out _device_last_status_ready, out _device_last_status, out _device_last_status_details);

        m_data_lock.AcquireWriterLock(Timeout.Infinite);

        // Check if printer status has changed
        if (m_device_status != _device_last_status || m_device_is_ready != _device_last_status_ready)
        {
          Log.Message("TITOPrinter status changed. Status: " + _device_last_status.ToString() +
                                              ", IsReady: " + _device_last_status_ready.ToString() +
                                              ", StatusText: " + _device_last_status_details +
                                              " (Old: " + m_device_status.ToString() +
                                              ", IsReady: " + m_device_is_ready.ToString() +
                                              ", StatusText: " + m_device_status_text + ")");
        }
      
        m_device_status = _device_last_status;
        m_device_status_text = _device_last_status_details;
        m_device_is_ready = _device_last_status_ready;

        m_data_lock.ReleaseWriterLock();
        m_device_lock.ReleaseWriterLock();

        // Ticket in path is always critical
        if (m_device_status == PrinterStatus.TicketInPath || WaitForReady)
        {
          _finish_and_response_received = true;
        }

        // Paper low should cause a WARN error
        if (m_device_status == PrinterStatus.TicketInPathAndPaperLow)
        {
          _finish_and_response_received = true;
          _wait_for_print = true;
        }

        // Without WaitForReady the loop always stops after one read, which is what the background
        // thread relies on.
        if (_finish_and_response_received || !WaitForReady)
        {
          // If printer is printing, wait for ready just a little bit
          if (_wait_for_print && WaitForReady)
          {
            _finish_and_response_received = true;
            // Don't wait anymore
            WaitForReady = true;
          }
          else
          {
            break;
          }
        }
      }
      // Signalled on every return, so WaitOneStatusAvailable callers wake after any status
      // refresh, not only after a print.
      m_status_available.Set();
    } // TitoPrinterGetStatus
    #endregion // Private Methods

    #region Public Methods

    /// <summary>
    /// Returns false without starting the status thread when the device fails to initialise; the
    /// device reference is still kept.
    /// </summary>
    public static Boolean Init(TitoTicketDefault TicketTemplate)
    {
      m_ticket_template = TicketTemplate;
      // Set Printer
      m_printer_device = TitoPrinter_Selector.FirstConnectedPrinter(System.Environment.GetEnvironmentVariable("LKS_VC_DEV") != null);

      if (!m_printer_device.Init())
      {
        return false;
      }

      // Start thread who gets printer status when printing a ticket
      Thread _thread_Printer = new Thread(TitoPrinterStatusThread);
      _thread_Printer.Name = "TitoPrinterStatusThread";
      _thread_Printer.IsBackground = true;
      _thread_Printer.Start();

      return true;
    } // Init


    //------------------------------------------------------------------------------
    // PURPOSE : Print ticket
    //
    //  PARAMS:
    //      - INPUT: 
    //                BarCode
    //                Sequence
    //                Type
    //                Amount
    //                PrintDate
    //                Expiration
    //                Address1
    //                Address2
    //      - OUTPUT :
    //
    // RETURNS:
    //      true:          
    //      false:  

    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate, DateTime Expiration, String Address1, String Address2)
    {
      return PrintTicket(BarCode, Sequence, Type, Amount, PrintDate, Expiration, TITO_PRINTER_PRINT_MODE.ASYNCHRONOUS, Address1, Address2);
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Print ticket wrapper for LKT, nobody else should call this method
    //
    //  PARAMS:
    //      - INPUT: 
    //                BarCode
    //                Sequence
    //                Type
    //                Amount
    //                PrintDate
    //                Expiration
    //                PrintMode
    //                Address1
    //                Address2
    //
    //      - OUTPUT :
    //
    // RETURNS:
    //      true:          
    //      false:  
    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate, DateTime Expiration, TITO_PRINTER_PRINT_MODE PrintMode, String Address1, String Address2, int? printDelay = 0, CurrencyExchange AmountCurrency = null)
    {
      try
      {
        String _str_date;
        String _str_time;
        Int64 _validation_number;

        // Decrypt barcode number
        _validation_number = ValidationNumberManager.Decrypt(BarCode);

        // Check
        if (m_printer_device == null)
        {
          Log.Error("PrintTicket. Printer not initialized!");

          return false;
        }

        if (!IsReady())
        {
          Log.Error("Tito Printer is not ready. Status: " + m_device_status.ToString() + "Error: " + m_device_status_text);

          return false;
        }

        // The validation number must fit 18 digits, from 0 up to 999,999,999,999,999,999, to match
        // the barcode format below.
        if (_validation_number > 999999999999999999 || _validation_number < 0)
        {
          Log.Error("PrintTicket. Error Barcode not valid. Barcode: " + _validation_number.ToString());

          return false;
        }

        if (Expiration == DateTime.MinValue)
        {
          Log.Error("PrintTicket. Expiration date not defined.");

          return false;
        }

        Log.Message("Creating TicketInfo");
        // PrintData
        m_ticket_info = new TicketInfo(m_ticket_template);

        m_ticket_info.StrLocation = GeneralParam.GetString("TITO", "Tickets.Location", "");
        m_ticket_info.StrAddress1 = Address1;
        m_ticket_info.StrAddress2 = Address2;
        m_ticket_info.LblSequence = GeneralParam.GetString("TITO", "TicketInfo.LblSequence", "TICKET# ");
        m_ticket_info.LblMachine = GeneralParam.GetString("TITO", "TicketInfo.LblMachine", "MACHINE# ");
        m_ticket_info.LblExpiration = GeneralParam.GetString("TITO", "TicketInfo.LblExpiration", "Ticket Void after ");
        m_ticket_info.LblValidationNumber = GeneralParam.GetString("TITO", "TicketInfo.LblValidation", "VALIDATION ");


        _str_date = GeneralParam.GetString("TITO", "TicketInfo.FormatDate", Format.DateTimeCustomFormatString(false));
        _str_time = GeneralParam.GetString("TITO", "TicketInfo.FormatTime", Format.TimeCustomFormatString(true));
        m_ticket_info.StrTitle = "";

        m_ticket_info.StrSequence = Sequence.ToString("0000");
        m_ticket_info.TicketType = Type;
        m_ticket_info.StrTitle = m_ticket_info.GetNameTicketType();

        // Zero-padded to 18 digits, e.g. 123 gives 000000000000000123.
        m_ticket_info.StrBarcodeNumber = _validation_number.ToString("000000000000000000");
        // Dashes are literal in the format, e.g. 123 gives 00-0000-0000-0000-0123.
        m_ticket_info.StrValidationNumber = _validation_number.ToString("00-0000-0000-0000-0000");

        m_ticket_info.Amount = Amount;
        // The currency symbol and separators follow the current thread culture; a given currency prints its ISO code after the amount.
        m_ticket_info.StrAmount = (AmountCurrency == null) ? Amount.ToString("C") : Currency.Format(Amount, AmountCurrency.CurrencyCode);
        m_ticket_info.StrAmountLetter = NumberToLetter.CurrencyString(Amount);

        m_ticket_info.Expiration = Expiration;
        // The configured format string is embedded directly into a composite format, so a brace in
        // the general parameter breaks this call.
        m_ticket_info.StrExpiration = String.Format("{0:" + _str_date + "}", Expiration);

        m_ticket_info.Date = PrintDate;
        m_ticket_info.StrDate = String.Format("{0:" + _str_date + "}", PrintDate);
        m_ticket_info.StrTime = String.Format("{0:" + _str_time + "}", PrintDate);

        try
        {
          // The ready check is repeated under the device lock because the status thread can change
          // readiness between the earlier check and this point.
          m_device_lock.AcquireWriterLock(Timeout.Infinite);
          Log.Message("Checking is ready");
          // Check if printer status is ready to print
          if (!IsReady())
          {
            Log.Error("Printer is not ready");

            return false;
          }

          // Wait the requested delay for printer
          System.Threading.Thread.Sleep((int)printDelay);

          if (!m_printer_device.PrintTicket(m_ticket_info))
          {
            Log.Error("PrintTicket. Error in print. TicketSequence:" + m_ticket_info.StrSequence);

            return false;
          }
        }
        finally
        {
          if (PrintMode != TITO_PRINTER_PRINT_MODE.ASYNCHRONOUS)
          {
            // Print: Wait until OK is received or error
            // (m_ticket_printed (false) & m_device_status == PrinterStatus.TicketInPath)
            // --> Don't care about m_ticket_printed because printing is finished after
            // m_printer_device.PrintTicket method
            // m_device_status will always be PrinterStatus.TicketInPath y printer has finished
            // printing the ticket (m_printer_device.PrintTicket)
            TitoPrinterGetStatus(true);
          }
          else
          {
            // Asynchronous, the thread will peek status when printer finishes
            m_ticket_printed.Set();
          }
          // Releases the lock taken above; if the acquisition itself threw, this release throws as
          // well.
          m_device_lock.ReleaseWriterLock();
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // PrintTicket

    //------------------------------------------------------------------------------
    // PURPOSE : get whether printer device is ready
    //
    //  PARAMS:
    //      - INPUT: None
    //
    //      - OUTPUT : None
    //
    // RETURNS:
    //      true:  printer is ready
    //      false: printer is not ready
    public static Boolean IsReady()
    {
      try
      {
        m_data_lock.AcquireReaderLock(Timeout.Infinite);
        return m_device_is_ready;
      }
      finally
      {
        m_data_lock.ReleaseReaderLock();
      }
    } // IsReady

    public static void GetStatus(out PrinterStatus Status, out String StatusText)
    {
      try
      {
        m_data_lock.AcquireReaderLock(Timeout.Infinite);
        Status = m_device_status;
        StatusText = m_device_status_text;
      }
      finally
      {
        m_data_lock.ReleaseReaderLock();
      }
    } // GetStatus

    /// <summary>
    /// The event auto-resets, so only one waiter is released per status refresh; a timeout returns
    /// silently.
    /// </summary>
    public static void WaitOneStatusAvailable(int Milliseconds)
    {
      m_status_available.WaitOne(Milliseconds);
    } // WaitOneStatusAvailable

    /// <summary>
    /// Lets external code wake the status thread as if a ticket had just been printed.
    /// </summary>
    public static void SetTicketPrinted()
    {
      m_ticket_printed.Set();
    }

    #endregion

  } // TitoPrinter
} // WELVOLIA.Common
