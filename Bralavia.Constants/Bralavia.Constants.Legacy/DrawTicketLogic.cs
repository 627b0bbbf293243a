// DrawTicketLogic: the result codes of draw ticket generation. The numbers are the 005 copy's
// (005 DrawTicket.cs, DrawTicketLogic.GetTicketCodes); the newer names of the same results are aliases,
// and the ticket creation steps that the newer code records follow in order.
namespace Bralavia.Constants.Legacy
{
  public static class DrawTicketLogic
  {
    public enum GetTicketCodes
    {
      OK = 0,
      Ok = 0,
      DB_ERROR = 1,
      NO_DRAW = 3,
      NotAvailableDraw = 3,
      MAX_NUMBERS = 7,
      NumberNotAvailableDraw = 7,
      DRAW_MAX_REACHED = 8,
      NumberNotAvailable = 8,
      TICKET_UPDATE_DATA = 13,
      TICKET_MAX_CHECK = 14,
      TICKET_INSERT = 15,
    } // GetTicketCodes
  } // DrawTicketLogic
}
