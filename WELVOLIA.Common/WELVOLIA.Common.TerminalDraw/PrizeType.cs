namespace WELVOLIA.Common.TerminalDraw
{
  // PrizeType: the prize a terminal draw gave, as CASHDESK_DRAWS.CD_PRIZE_ID stores it (the
  // PrizeCategory numbers: winner prizes 1 to 4, the loser prize 5 = PrizeCategory.NON_WINNER_PRIZE_ID).
  public enum PrizeType
  {
    WinnerPrize1 = 1,
    WinnerPrize2 = 2,
    WinnerPrize3 = 3,
    WinnerPrize4 = 4,
    LoserPrize1 = 5,
  } // PrizeType
}
