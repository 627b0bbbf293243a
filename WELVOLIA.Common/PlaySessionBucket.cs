/*
 * Play-session snapshot: session, account and terminal IDs, the played amount as CoinIN, holder
 * level, terminal name, currency and terminal payout.
 */
namespace WELVOLIA.Common
{
  public class PlaySessionBucket
  {
    public long PlaySessionID { get; set; }

    public decimal CoinIN { get; set; }

    public long AccountID { get; set; }

    public int AccountLevel { get; set; }

    public int TerminalID { get; set; }

    public string TerminalName { get; set; }

    public string CurrencyCode { get; set; }

    public decimal TheoreticalPayout { get; set; }

  }
}
