namespace Bralavia.LPS.Domain.Dto
{
  // LiveOperationSessionDto: the user and cashier session a cashier terminal works under.
  public class LiveOperationSessionDto
  {
    public int CashierTerminalId { get; set; }
    public int UserId { get; set; }
    public long CashierSessionId { get; set; }
    public int VenueId { get; set; }
  } // LiveOperationSessionDto
}
