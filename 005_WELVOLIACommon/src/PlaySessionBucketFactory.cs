/*
 * Maps one play-session row to a PlaySessionBucket by column name.
 */
using System;
using System.Data;

namespace WELVOLIA.Common
{
  public class PlaySessionBucketFactory
  {
    internal static PlaySessionBucket Create(DataRow item)
    {
      // Each value is cast directly, so every column must be non-null and hold exactly the cast
      // type, or the cast throws. For example, PS_HOLDER_LEVEL must hold an Int32, not a smaller
      // integer type.
      return new PlaySessionBucket
      {
        PlaySessionID = (Int64)item["PS_PLAY_SESSION_ID"],
        CoinIN = (Decimal)item["PS_PLAYED_AMOUNT"],
        AccountID = (Int64)item["PS_ACCOUNT_ID"],
        AccountLevel = (Int32)item["PS_HOLDER_LEVEL"],
        TerminalID = (Int32)item["PS_TERMINAL_ID"],
        TerminalName = (String)item["PS_TERMINAL_NAME"],
        CurrencyCode = (String)item["PS_CURRENCY_CODE"],
        TheoreticalPayout = (Decimal)item["PS_TERMINAL_PAYOUT"]
      };
    }
  }
}
