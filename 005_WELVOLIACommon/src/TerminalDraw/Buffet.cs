/*
 * Holds one set of buffet draw figures: whether it applies, the draw type, price, play and winner
 * counts, bet and win totals, buffet amount and service charge on losers.
 */
namespace WELVOLIA.Common.TerminalDraw
{
  public class Buffet
  {
    public const int BUFFET_DRAW_TYPE = 2;

    public bool Apply;
    public int DrawType;
    public decimal DrawPrice;
    public int DrawNumPlays;
    public int DrawNumWinnerPlays;
    public decimal TotalBet;
    public decimal TotalWin;
    public decimal BuffetAmount;
    public decimal ServiceChargeOnLoser;

    public Buffet()
    {
      Apply = false;
      DrawType = 0;
      DrawPrice = 0;
      DrawNumPlays = 0;
      DrawNumWinnerPlays = 0;
      TotalBet = 0;
      TotalWin = 0;
      BuffetAmount = 0;
      ServiceChargeOnLoser = 0;
    }
  }
}
