// BucketOperation: what an update does with a customer bucket value; numbered in order.
namespace Bralavia.Constants.Legacy.Buckets
{
  public enum BucketOperation
  {
    Add = 0,
    Add_and_forget_withhold = 1,
    Harvest = 2,
    InitialValueAdd = 3,
    EXPIRED = 4,
    PROMO_GENERATED = 5,
    REMAINING_AMOUNT_EXPIRED = 6,
    InsertOrAdd = 7,
    BlockedToAvailable = 8,
    AvailableToBlocked = 9,
    InsertOrSubtractIfIsLevelPoints = 10,
    InsertOrReplace = 11,
    InsertOrReplaceIfIsLevelPoints = 12,
    InsertOrSubtractIfIsLevelPointsWithoutNegatives = 13,
    GIFT_REQUEST = 14,
  } // BucketOperation
}
