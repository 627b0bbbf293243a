// DrawType: how a draw gives its numbers (DR_CREDIT_TYPE). CashIn and CashInPosteriori keep the numbers of
// the older copy (005 WELVOLIA.Common.Enums.cs: BY_CASH_IN 4, BY_CASH_IN_POSTERIORI 5); the rest follow in order.
namespace Bralavia.Constants.Legacy.Draws
{
  public enum DrawType
  {
    CashIn = 4,
    CashInPosteriori = 5,
    PlayPosterioriChips = 6,
    SpentPosterioriChips = 7,
    RedeemableSpentPosterioriChips = 8,
    NonRedeemableSpentPosterioriChips = 9,
    SpentPosteriori = 10,
    TotalSpentPosterioriChips = 11,
    PointsWonPosteriori = 12,
    Counter = 13,
    Opened = 14,
    Shots = 15,
    Round_Weekly = 16,
    Round_Monthly = 17,
    Ball_Bingo = 18,
    Dripping = 19,
    Counter_Shots = 20,
    StudyControl = 21,
    ANDROID = 22,
    Undefined = 23,
  } // DrawType
}
