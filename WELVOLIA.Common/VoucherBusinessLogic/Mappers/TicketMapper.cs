/*
 * Maps a ticket to the application ticket, copying only CreatedTerminalName; all other target
 * members stay at their defaults.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;
  public class TicketMapper : MapperBase<Ticket, _Application.Ticket>
  {
    protected override _Application.Ticket OnMap(Ticket ticket)
    {
      return new _Application.Ticket
      {
        CreatedTerminalName = ticket.CreatedTerminalName
      };
    }
  }
}
