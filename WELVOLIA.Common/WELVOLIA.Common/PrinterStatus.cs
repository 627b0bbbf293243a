// Status of a ticket (TITO) printer as the printer classes report it.
namespace WELVOLIA.Common
{
  public enum PrinterStatus
  {
    Ok = 0,
    Unknown = 1,
    Error = 2,
    NotOpenPort = 3,
    PrinterFailedOpenPort = 4,
    PrinterNotConnected = 5,
    PrinterOffline = 6,
    LostConnection = 7,
    PrinterBusy = 8,
    OutOfPaper = 9,
    PaperLow = 10,
    PaperJam = 11,
    TicketInPath = 12,
    TicketInPathAndPaperLow = 13
  } // PrinterStatus
}
