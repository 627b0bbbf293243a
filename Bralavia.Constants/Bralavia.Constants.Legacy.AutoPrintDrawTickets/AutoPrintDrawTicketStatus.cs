// AutoPrintDrawTicketStatus: the print state of an auto-printed draw ticket. Pending keeps the number of the
// 005 copy's PendingPrint (005 AutoPrintDrawTicket/AutoPrintDrawTickets.cs).
namespace Bralavia.Constants.Legacy.AutoPrintDrawTickets
{
  public enum AutoPrintDrawTicketStatus
  {
    None = 0,
    Pending = 1,
    Printing = 2,
    Printed = 3,
  } // AutoPrintDrawTicketStatus
}
