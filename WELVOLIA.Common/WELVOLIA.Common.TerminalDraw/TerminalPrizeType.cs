namespace WELVOLIA.Common.TerminalDraw
{
  // TerminalPrizeType: how a terminal draw prize is paid (general params
  // CashDesk.DrawConfiguration.02 / WinnerPrizeN.PrizeType, LoserPrize1.PrizeType): as a cover
  // coupon or as non-redeemable credits. No number is given by the code: numbered in order.
  public enum TerminalPrizeType
  {
    CoverCoupon = 0,
    NonRedeemableCredits = 1,
  } // TerminalPrizeType
}
