namespace WELVOLIA.Common.TerminalDraw.Persistence
{
  // PrizePlanData: the result of a terminal draw game for the account (won or lost, the amounts played and
  // won, the result screens), as TerminalDrawPrizePlanGames.AddPrizePlan records it.
  public class PrizePlanData
  {
    public long GameId;
    public long GameType;
    public string TerminalGameUrl;
    public string TerminalGameName;
    public long TerminalGameTimeOut;
    public string ResultWinnerScreenMessageLine0;
    public string ResultWinnerScreenMessageLine1;
    public string ResultWinnerScreenMessageLine2;
    public string ResultWinnerScreenMessageLine3;
    public string ResultLooserScreenMessageLine0;
    public string ResultLooserScreenMessageLine1;
    public string ResultLooserScreenMessageLine2;
    public string ResultLooserScreenMessageLine3;
    public bool IsWinner;
    public decimal AmountRePlayedDraw;
    public decimal AmountRePlayedWon;
    public decimal AmountNrPlayedDraw;
    public decimal AmountNrPlayedWon;
    public decimal AmountPointsPlayedDraw;
    public decimal AmountPointsPlayedWon;
    public decimal AmountTotalBalance;
    public long PlaySessionId;
    public bool Forced;
  } // PrizePlanData
}
