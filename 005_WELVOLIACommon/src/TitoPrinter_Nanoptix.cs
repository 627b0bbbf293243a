/*
 * Drives a USB ticket printer through the ITitoPrinter interface. Status requests poll the device
 * until it is ready or a timeout passes. A print request waits for readiness, builds one
 * pipe-delimited command string from the ticket, strips accents, encodes it as ASCII and writes it
 * to the open device handle. That handle lives in printerHandle: Printer_Handle opens it lazily by
 * trying each connected printer, and it stays open between polls unless reading status fails,
 * reports NotOpenPort or throws, in which case it is released and zeroed. Printing relies on the
 * wait step having opened the handle and set printers.Printer.
 */
using System;
using System.Text;
using WELVOLIA.Common.Utilities;
using System.Data;
using System.Globalization;

namespace WELVOLIA.Common
{
  public class TitoPrinter_Nanoptix : ITitoPrinter
  {
    #region ITitoPrinter Members

    /// <summary>
    /// Printing time 
    /// </summary>
    int ITitoPrinter.PrintTime
    {
      // The print time is fixed at 1000, and the setter throws away any value given to it.
      get { return 1000; }
      set {  }
    }

    /// <summary>
    /// GetStatus
    /// </summary>
    /// <param name="IsReady"></param>
    /// <param name="Status"></param>
    /// <param name="PrinterErrorText"></param>
    void ITitoPrinter.GetStatus(out Boolean IsReady, out PrinterStatus Status, out String PrinterErrorText)
    {
      // Busy states may last 3000 ms and other not-ready states 1000 ms; Status is the last polled
      // value even when IsReady ends up false.
      Status = Printer_WaitReady(3000, 1000, out IsReady, out PrinterErrorText);
    }

    /// <summary>
    /// Init
    /// </summary>
    /// <returns></returns>
    Boolean ITitoPrinter.Init()
    {
      // No setup happens here; the device handle is opened on the first status poll instead.
      return true;
    }

    /// <summary>
    /// PrintTicket
    /// </summary>
    /// <param name="Ticket"></param>
    /// <returns></returns>
    Boolean ITitoPrinter.PrintTicket(TicketInfo Ticket)
    {
      // Besides checking readiness, this wait opens the handle and selects printers.Printer, both
      // of which Printer_PrintTicket reads.
      if (!Printer_WaitReady())
      {
        return false;
      }

      if (!Printer_PrintTicket(Ticket))
      {
        return false;
      }

      return true;
    }

    #endregion

    /// <summary>
    /// Shared USB access object; Printer_Handle sets its Printer property to the device whose
    /// handle opened.
    /// </summary>
    NpxUsbPrinters printers = new NpxUsbPrinters();

    /// <summary>
    /// Printer is Ready
    /// </summary>
    /// <param name="printerStatus"></param>
    /// <returns></returns>
    private Boolean Printer_IsReady(PrinterStatus printerStatus)
    {
      // PaperLow still counts as ready, so printing goes ahead on a low paper warning.
      if (printerStatus == PrinterStatus.Ok || printerStatus == PrinterStatus.PaperLow)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Wait until the printer is ready
    /// </summary>
    /// <returns></returns>
    private Boolean Printer_WaitReady()
    {
      Boolean IsReady;
      String errText;
      // Only readiness is kept; the polled status and error text are dropped.
      Printer_WaitReady(3000, 1000, out IsReady, out errText);

      return IsReady;
    }
    
    /// <summary>
    /// Wait until the printer is ready with the especific input parameters
    /// </summary>
    /// <param name="WaitBusy"></param>
    /// <param name="WaitError"></param>
    /// <param name="IsReady"></param>
    /// <param name="errText"></param>
    /// <returns></returns>
    private PrinterStatus Printer_WaitReady(Int32 WaitBusy, Int32 WaitError, out Boolean IsReady, out String errText)
    {
      // Both timeouts are measured from entry across all polls, so time spent busy also counts
      // against WaitError and the other way round.
      System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

      while (true)
      {
        PrinterStatus printerStatus;

        printerStatus = Printer_RefreshStatus(out errText);
        
        IsReady = Printer_IsReady(printerStatus);
        // if the status of the printer is Ready, exit
        if (IsReady)
        {
          return printerStatus;
        }

        if (printerStatus == PrinterStatus.PrinterBusy)
        {
          // A negative WaitBusy waits without limit while busy; with 3000, a printer still busy on
          // the first poll at or after 3000 ms returns PrinterBusy.
          if (WaitBusy >= 0 && sw.ElapsedMilliseconds >= WaitBusy) 
          {
            return printerStatus;
          }
          // busy waiting.
          System.Threading.Thread.Sleep(100);
        }
        else
        {
          // With WaitError 1000, a persisting error or offline status is returned on the first
          // poll at or after one second; a negative value retries forever.
          if (WaitError >= 0 && sw.ElapsedMilliseconds >= WaitError)
          {
            return printerStatus;
          }
          // busy waiting.
          System.Threading.Thread.Sleep(250);
        }
      }
    }

    /// <summary>
    /// Remove diacritics from a string
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private String RemoveDiacritics(String text)
    {
      // FormD splits accented letters into a base letter plus combining marks, so "é" becomes "e"
      // and U+0301; the mark is dropped and FormC recomposes what is left.
      String normalizedString = text.Normalize(NormalizationForm.FormD);
      StringBuilder stringBuilder = new StringBuilder();

      foreach (Char c in normalizedString)
      {
        if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
        {
          stringBuilder.Append(c);
        }
      }

      return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Print Ticket 
    /// </summary>
    /// <param name="ticket"></param>
    /// <returns></returns>
    private Boolean Printer_PrintTicket(TicketInfo ticket)
    { 
      String stringTicketControlCode;
      String stringMachineLabel;
      String stringToPrint;

      // The placeholders follow field order in the command, not numeric order: {0} appears twice
      // with the {14} label between, and {9} is always filled with an empty string.
      stringTicketControlCode = "^P|9|1|{0}|{1}|{2}|{3}|{4}|{14}|{0}|{5}|{6}|{7}|{8}|{9}|{10}|{11}|{12}|{13}|^";

      stringMachineLabel = (ticket.LblMachine.Trim() + ' ' + ticket.StrMachine.Trim());
      // The label and value are joined by one space and right-aligned to 45 characters; longer
      // text is left unchanged by PadLeft.
      stringMachineLabel = stringMachineLabel.PadLeft(45, ' ');

      stringToPrint = String.Format(stringTicketControlCode,
                                                              ticket.StrValidationNumber,        // {0}
                                                              ticket.StrLocation,                // {1}
                                                              ticket.StrAddress1,                // {2}
                                                              ticket.StrAddress2,                // {3}
                                                              ticket.StrTitle,                   // {4}
                                                              ticket.StrDate,                    // {5}
                                                              ticket.StrTime,                    // {6}
                                                              ticket.LblSequence.Trim() + ' ' + ticket.StrSequence.Trim(), // {7}
                                                              ticket.StrAmountLetter,            // {8}
                                                              "",                                // {9}
                                                              ticket.StrAmount,                  // {10}
                                                              ticket.LblExpiration.Trim() + ' ' + ticket.StrExpiration.Trim(), // {11}
                                                              stringMachineLabel,                // {12}
                                                              ticket.StrBarcodeNumber,           // {13}
                                                              ticket.LblValidationNumber);       // {14} 

      // Accents must go before ASCII encoding, because Encoding.ASCII turns each non-ASCII
      // character into '?'.
      stringToPrint = RemoveDiacritics(stringToPrint);

      // Ordinal indicators are not non-spacing marks, so RemoveDiacritics keeps them; mapping them
      // to plain letters stops them becoming '?'.
      stringToPrint = stringToPrint.Replace('º', 'o');
      stringToPrint = stringToPrint.Replace('ª', 'a');

      Byte[] buffer;
      buffer = Encoding.ASCII.GetBytes(stringToPrint);

      // Only for this product id, a fixed five-byte prefix goes in front of the command bytes;
      // other printers get the command alone.
      if (printers.Printer.Pid == 5376)
      {
        Byte[] controlChar;
        Byte[] aux;

        controlChar = new Byte[] { 0x1B, 0x5B, 0x5E, 0x5D, 0x1B };

        aux = new byte[buffer.Length + controlChar.Length];

        System.Buffer.BlockCopy(controlChar, 0, aux, 0, controlChar.Length);
        System.Buffer.BlockCopy(buffer, 0, aux, controlChar.Length, buffer.Length);

        buffer = aux;
      }


      // Writes to the handle cached by the preceding wait; the write result is the print result.
      return printers.WriteUsbBytesToPrinter(printerHandle, buffer);
    }

    /// <summary>
    /// Zero means no device handle is open.
    /// </summary>
    int printerHandle = 0;
    
    /// <summary>
    /// Refresh the Printer Status
    /// </summary>
    /// <param name="errText"></param>
    /// <returns></returns>
    private PrinterStatus Printer_RefreshStatus(out String errText)
    {
      Boolean closeHandle;
      PrinterStatus printerStatus;
      // Starting true makes every exit release the handle unless a successful parse clears it.
      closeHandle = true;
      printerStatus = PrinterStatus.Unknown;
      errText = "Unknown";
      try
      {
        Int32 handleDevice;

        handleDevice = Printer_Handle(out printerStatus, out errText);
        // No usable handle; Printer_Handle has already set the status and text, and finally does
        // nothing because printerHandle is zero.
        if (handleDevice == 0)
        {
          return printerStatus;
        }

        String responseText = string.Empty;
        String responseData = string.Empty;
        
        // On failure the response data becomes the error text, and finally releases the handle so
        // the next poll reopens it.
        if (!printers.GetStatus(handleDevice, ref responseText, ref responseData))
        {
          responseText = string.Empty;
          errText = responseData;
          printerStatus = PrinterStatus.Error;
          return printerStatus;
        }

        printers.ParseStatus(responseText, out errText, out printerStatus);
        
        // Any parsed status except NotOpenPort keeps the handle open for later polls and printing.
        if (printerStatus != PrinterStatus.NotOpenPort)
        {
          closeHandle = false;
          Printer_TryHardReset(printerHandle, printerStatus, errText);
        }

        return printerStatus;
      }
      catch (Exception ex)
      {
        // An exception always forces the handle to be released.
        closeHandle = true;
        printerStatus = PrinterStatus.Error;
        errText = "EXCEPTION: " + ex.Message;
        return printerStatus;
      }
      finally
      {
        if (closeHandle && printerHandle != 0)
        {
          printers.ReleaseUsbDeviceHandle(printerHandle);
          printerHandle = 0;  
        }
      }
    }


    /// <summary>
    /// Return the handle printer, if it does not possible provides a valid handle a means the printer is not connected 
    /// and out the more valid printer error status
    /// </summary>
    /// <param name="printerStatus"></param>
    /// <param name="errText"></param>
    /// <returns></returns>
    private Int32 Printer_Handle(out PrinterStatus printerStatus, out String errText)
    {
      printerStatus = PrinterStatus.Unknown;
      errText = "Unknown";

      // A cached handle is reused as is; status stays Unknown here and the caller overwrites it.
      if (printerHandle != 0)
      {
        return printerHandle;
      }

      printers.Refresh();

      if (printers.ConnectedCount <= 0)
      {
        printerStatus = PrinterStatus.PrinterNotConnected;
        errText = "Printer Not Connected";
        
        return 0;
      }

      // The first connected printer whose handle opens becomes printers.Printer; if none opens,
      // the last one tried stays selected.
      foreach (NpxUsbPrinter printer in printers.ConnectedList)
      {
        printers.Printer = printer;
        printerHandle = printers.GetUsbDeviceHandle();

        if (printerHandle != 0)
        {
          return printerHandle;
        }
      }

      // Printers were found, but none gave a non-zero handle.
      printerStatus = PrinterStatus.PrinterFailedOpenPort;
      errText = "Null Device Handle";

      return 0;
    }

    /// <summary>
    /// Sometimes the printer has a error status and is it necessary restart the device
    /// </summary>
    /// <param name="handleDevice"></param>
    /// <param name="printerStatus"></param>
    /// <param name="printerStatusText"></param>
    private void Printer_TryHardReset(Int32 handleDevice, PrinterStatus printerStatus, string printerStatusText)
    {
      if (handleDevice == 0)
      {
        return;
      }

      // From the command reference guide published by Nanoptix:
      // ^r|^ (Printer is hung)
      // Send this command to reset the system software on the printer. 
      // The printer must be power-cycled at this point
      
      if (printerStatus != PrinterStatus.Error
        || !printerStatusText.Contains("SYS ERR"))
       return;

      // The reset is sent only for an Error whose text contains "SYS ERR"; the write result is
      // ignored.
      String command = "^r|^";
      Byte[] buffer = Encoding.ASCII.GetBytes(command);
      printers.WriteUsbBytesToPrinter(handleDevice, buffer);
    }
  }

  /// <summary>
  /// Plain holder for a USB printer's vendor id, product id and name; the default constructor sets
  /// zeros and an empty name.
  /// </summary>
  internal class NpxUsbPrinter
  {
    #region Properties

    public UInt32 Vid { get; set; }
    public UInt32 Pid { get; set; }
    public String Name { get; set; }

    #endregion // Properties
    #region Constructor

    public NpxUsbPrinter()
    {
      this.Vid = 0;
      this.Pid = 0;
      this.Name = "";
    }

    public NpxUsbPrinter(UInt32 vid, UInt32 pid, String name)
    {
      this.Vid = vid;
      this.Pid = pid;
      this.Name = name;
    }
    #endregion // Constructor
  }
}
