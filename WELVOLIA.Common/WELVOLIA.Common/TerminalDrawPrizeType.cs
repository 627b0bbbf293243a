namespace WELVOLIA.Common
{
  // TerminalDrawPrizeType: the prize of a terminal draw as the undo compares it with CASHDESK_DRAWS.CD_PRIZE_ID:
  // under WONPRICE_MINUS_BET the cash-in also carried the session's winnings. Numbered after the prize ids that
  // column stores (0, a draw that gave nothing, to 5) and apart from the -1 of an operation without a draw.
  public enum TerminalDrawPrizeType
  {
    WONPRICE_MINUS_BET = 6
  } // TerminalDrawPrizeType
}
