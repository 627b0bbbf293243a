// PROMOTION_FLAG_TYPE: the kind of a promotion flag (PROMOTION_FLAGS.PF_TYPE): the flags a promotion
// awards to the account, and the flags an account needs for the promotion. Numbered in order, as the
// hot seat flags (HOT_SEAT_FLAG_TYPE) are.
namespace WELVOLIA.Common
{
  public enum PROMOTION_FLAG_TYPE
  {
    AWARDED = 0,
    REQUIRED = 1,
  } // PROMOTION_FLAG_TYPE
}
