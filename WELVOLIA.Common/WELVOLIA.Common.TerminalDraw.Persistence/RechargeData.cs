namespace WELVOLIA.Common.TerminalDraw.Persistence
{
  // RechargeData: a recharge of an account that takes part in a terminal draw: its game, its welcome
  // screens, its bets and prizes, as TerminalDrawAccountEntity.AddRecharge records them.
  public class RechargeData
  {
    public long AccountId;
    public long TerminalId;
    public long TdrId;
    public long OperationId;
    public long AccountPromoId;

    public string GameUrl;
    public string FirstScreenMessageLine0;
    public string FirstScreenMessageLine1;
    public string FirstScreenMessageLine2;
    public long FirstScreenTimeOut;
    public bool TimeOutExpiresParticipateInDraw;
    public bool ForceParticipateInDraw;
    public string SecondScreenMessageLine0;
    public string SecondScreenMessageLine1;
    public string SecondScreenMessageLine2;
    public string SecondScreenMessageLine3;
    public long SecondScreenTimeOut;
    public bool ForceExecuteDraw;

    public long GameId;
    public long GameType;
    public decimal AmountTotalCashIn;
    public decimal AmountReBet;
    public decimal AmountNrBet;
    public decimal AmountPointsBet;
    public decimal BasePrize;
    public decimal NetPrize;
    public decimal PyramidPrize;
    public decimal DrawPrice;
    public decimal PriceReturn;
    public decimal TotalPrize;
    public Buffet Buffet;

    public long PlaySessionId;
    public decimal TotalBetAmount;
    public decimal BalanceAmount;
  } // RechargeData
}
