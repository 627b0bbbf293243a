// PrizeType: the kind of prize a cash desk draw category gives (CashDesk.DrawConfiguration*.PrizeType).
namespace Bralavia.Constants.Legacy.CashDeskDraw
{
  public enum PrizeType
  {
    Nothing = 0,
    NoPrize = 1,
    Coin = 2,
    Cash = 3,
    Cash_Winner = 4,
    Cash_NotWinner = 5,
    NR = 6,
    NR2 = 7,
    RE = 8,
    RE2 = 9,
    POINTS = 10,
    UNRPrize = 11,
    UNRSplitPrize = 12,
    NextAwardedPrizePrinted = 13,
    Discount = 14,
    ReInKind = 15,
    RedeemCredit = 16,
    Prize = 17, // a bonusing game pyramid prize (CommonA BonusingGames); no number in the code, next in order
    NO_PRIZE = NoPrize,
  } // PrizeType
}
