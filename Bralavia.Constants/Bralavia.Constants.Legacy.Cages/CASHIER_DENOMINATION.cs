// Special currency types of a money collection detail: coins and tokens counted as one amount
// (denomination 0) and hand pays (stored in the stock with currency type 0). No number is given
// anywhere, so numbered in order.
namespace Bralavia.Constants.Legacy.Cages
{
  public enum CASHIER_DENOMINATION
  {
    COINS_AND_TOKENS = 0,
    HAND_PAY = 1
  } // CASHIER_DENOMINATION
}
