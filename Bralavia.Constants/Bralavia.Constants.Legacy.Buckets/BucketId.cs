// BucketId: the customer buckets (CBU_BUCKET_ID of CUSTOMER_BUCKET); the numbers the 005 copy gives are kept, the other names follow in order.
namespace Bralavia.Constants.Legacy.Buckets
{
  public enum BucketId
  {
    None = 0,
    RedemptionPoints = 1,
    RankingLevelPoints = 2,
    RankingLevelPoints_Generated = 8,
    RankingLevelPoints_Discretional = 9,
    LoyaltyPoints = 10,
    ReenBalance = 11,
    GamingTableComputedPoints = 12,
    RedemptionNotAvailable = 13,
    RedemptionAvailable = 14,
    PromoRedimible = 15,
    PromoNoRedimible = 16,
    CompPromoRedimible = 17,
    CompPromoNoRedimible = 18,
    CompPromoGenerated = 19,
    LPG_ConsumptionPoints = 20,
    LPD_ConsumptionPoints = 21,
    UnRedeemable = 22,
    RedeemableAsCredit = 23,
    ProgressiveLevelPoints = 24,
    ProgressiveLevelPoints_Generated = 25,
    ProgressiveLevelPoints_Discretional = 26,
    GiftRedeemable = 27,
  } // BucketId
}
