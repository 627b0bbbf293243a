// ActionToPerform: what is done with an account promotion; numbered in order.
namespace Bralavia.Constants.Legacy.Promotions
{
  public enum ActionToPerform
  {
    EXPIRE = 0,
    CANCEL = 1,
    UNDO = 2,
    CANCELBYPLAYER = 3,
    CANCELBYCASHIER = 4,
    REDEEM_FROM_EXTERNAL_SOURCE = 5,
    EXCHANGE = 6,
    USE_WON = 7,
    USE_FOR_PRIZE_COUPON = 8,
    RETURN = 9,
    COLLECTED_DRAW = 10,
  } // ActionToPerform
}
