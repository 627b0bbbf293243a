/*
 * Play-session figures: the played amount as CoinIN, the account and its holder level, the
 * terminal, the currency and the theoretical payout.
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
