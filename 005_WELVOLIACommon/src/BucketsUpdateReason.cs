/*
 * Reasons are numbered 1 to 11, plus OTHERS at 99. That leaves 12 to 98, and the default zero,
 * without a member.
 */
namespace WELVOLIA.Common
{
  public enum BucketsUpdateReason
  {
    POINTS_USED_IN_MACHINES = 1,
    POINTS_USED_IN_RESTAURANT = 2,
    POINTS_USED_BY_TAXI = 3,
    POINTS_USED_IN_COMPETITIONS = 4,
    POINTS_USED_IN_EVENTS = 5,
    AWARDED_POINTS = 6,
    POINTS_FOR_SWEEPSTAKES_OR_PROMOTION = 7,
    ELIMINATED_POINTS = 8,
    EXPIRED_POINTS = 9,
    REFUNDED = 10,
    RETAIL_SHOP = 11,
    OTHERS = 99
  }
}
