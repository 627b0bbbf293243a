namespace WELVOLIA.Common.TerminalDraw
{
  // TerminalPrizeType: how a terminal draw prize is paid, as the general params
  // CashDesk.DrawConfiguration.02 / WinnerPrizeN.PrizeType and LoserPrize1.PrizeType hold it. Those
  // params hold a cash desk draw prize type (Misc reads them as CashDeskDraw.PrizeType), so the
  // numbers are that enum's: a cover coupon is paid as redeemable credit (RE; the undo takes it back
  // from the redeemable / promo redeemable balance), the other as non-redeemable credit (NR).
  public enum TerminalPrizeType
  {
    CoverCoupon = (int)Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.RE,
    NonRedeemableCredits = (int)Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NR,
  } // TerminalPrizeType
}
