// BucketType: the kind of a bucket (BU_BUCKET_TYPE of BUCKETS); RankingLevelPoints* keep the 005 numbers, the other names follow in order.
namespace Bralavia.Constants.Legacy.Buckets
{
  public enum BucketType
  {
    None = 0,
    RankingLevelPoints = 2,
    RankingLevelPoints_Generated = 8,
    RankingLevelPoints_Discretional = 9,
    CompRedemption = 10,
    Redemption = 11,
    CompCreditNR = 12,
    CreditNR = 13,
    CompCreditRE = 14,
    CreditRE = 15,
  } // BucketType
}
