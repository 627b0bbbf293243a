/*
 * Holds one set of Currency amounts for a session: withdrawal, deposit and ticket increments, a
 * collected amount, and money-in, money-out, inserted-ticket and swapped-ticket amounts, with no
 * behavior of its own.
 */
namespace WELVOLIA.Common.CountR
{
  public class CountRSessionDeltas
  {
    public Currency WithdrawalIncrement { get; set; }
    public Currency DepositIncrement    { get; set; }
    public Currency TicketIncrement     { get; set; }

    public Currency CollectedAmount     { get; set; }

    public Currency MoneyInAmount       { get; set; }
    public Currency MoneyOutAmount      { get; set; }
    public Currency TicketsInsertedAmount {get; set;}
    public Currency TicketsSwapAmount   { get; set; }
  } // CountRSessionDeltas
} // WELVOLIA.Common.CountR
