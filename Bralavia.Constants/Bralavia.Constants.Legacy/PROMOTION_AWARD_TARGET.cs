// PROMOTION_AWARD_TARGET: the kind of machines a promotion is awarded on; numbered in order.
namespace Bralavia.Constants.Legacy
{
  public enum PROMOTION_AWARD_TARGET
  {
    MACHINES_WIN = 0,
    MACHINES_3GS = 1,
    MACHINES_T3GS = 2,
    MACHINES_MESAS_JUEGO = 3,
  } // PROMOTION_AWARD_TARGET
}
