/*
 * Copies one play-session DataRow into a PlaySessionBucket by direct unboxing casts, so each
 * column must hold exactly the cast type (bigint for long, int for int, decimal for decimal), and
 * a DBNull in any column makes the cast throw.
 */
using System.Data;

namespace WELVOLIA.Common
{
  public class PlaySessionBucketFactory
  {
    internal static PlaySessionBucket Create(DataRow item)
    {
      return new PlaySessionBucket()
      {
        PlaySessionID = (long)item["PS_PLAY_SESSION_ID"],
        CoinIN = (decimal)item["PS_PLAYED_AMOUNT"],
        AccountID = (long)item["PS_ACCOUNT_ID"],
        AccountLevel = (int)item["PS_HOLDER_LEVEL"],
        TerminalID = (int)item["PS_TERMINAL_ID"],
        TerminalName = (string)item["PS_TERMINAL_NAME"],
        CurrencyCode = (string)item["PS_CURRENCY_CODE"],
        TheoreticalPayout = (decimal)item["PS_TERMINAL_PAYOUT"]
      };
    }
  }
}
