/*
 * TITO ticket printer contract: initialize, print TicketInfo tickets, and report status and error
 * text.
 */
namespace WELVOLIA.Common
{
  public interface ITitoPrinter
  {
    int PrintTime { get; set; }

    bool Init();

    bool PrintTicket(TicketInfo Ticket);

    void GetStatus(out bool IsReady, out PrinterStatus Status, out string PrinterErrorText);
  }
}
