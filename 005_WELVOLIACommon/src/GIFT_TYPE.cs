/*
 * Names gift kinds; UNKNOWN sits at 999, apart from the others.
 */
namespace WELVOLIA.Common
{
  public enum GIFT_TYPE
  {
    OBJECT = 0,
    NOT_REDEEMABLE_CREDIT = 1,
    DRAW_NUMBERS = 2,
    SERVICES = 3,
    REDEEMABLE_CREDIT = 4,
    UNKNOWN = 999
  }
}
