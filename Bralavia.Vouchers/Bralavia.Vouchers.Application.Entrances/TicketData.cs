namespace Bralavia.Vouchers.Application.Entrances
{
  // Voucher model: ticket data, as the voucher code fills and reads it.
  public class TicketData
  {
  } // TicketData
}
