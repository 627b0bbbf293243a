// PlayedWonMeters: the played and won meters a terminal reports for a play session.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class PlayedWonMeters
  {
    public Decimal BillInAmount;
    public Decimal FunCredit;
    public Decimal HandpaysCancelledCreditsAmount;
    public Decimal JackpotAmount;
    public Decimal PlayedAmount;
    public Int64 PlayedCount;
    public Decimal PlayedNonRestrictedAmount;
    public Decimal PlayedReedemable;
    public Decimal PlayedRestrictedAmount;
    public Decimal WonAmount;
    public Int64 WonCount;
  } // PlayedWonMeters
}
