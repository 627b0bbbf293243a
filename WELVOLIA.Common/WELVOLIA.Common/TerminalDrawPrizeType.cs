namespace WELVOLIA.Common
{
  // TerminalDrawPrizeType: the prize of a terminal draw as the undo compares it with CASHDESK_DRAWS.CD_PRIZE_ID:
  // under WONPRICE_MINUS_BET the cash-in also carried the session's winnings. Numbered in order (the winner and
  // loser prizes of that column are 1 to 5).
  public enum TerminalDrawPrizeType
  {
    WONPRICE_MINUS_BET = 0
  } // TerminalDrawPrizeType
}
