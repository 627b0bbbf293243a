using System;

// Ticket, part: the name of the terminal of the handpay a ticket pays, as the kiosk (CountR) reads it with the
// ticket (TERMINAL_HANDPAY), empty when the ticket pays no handpay.
namespace WELVOLIA.Common
{
  public partial class Ticket
  {
    public String TerminalNameHandpay { get; set; }
  } // Ticket
}
