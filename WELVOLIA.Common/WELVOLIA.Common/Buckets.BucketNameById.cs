// Buckets (part): GetBucketNameByType for a customer bucket id, as BucketsForm.GetBucketName asks it: the bucket id is
// taken to the bucket type of the same name (the older copy numbered both alike) and named by GetBucketNameByType; an id
// with no type of its name is named as the unknown type.
using Bralavia.Constants.Legacy.Buckets;

namespace WELVOLIA.Common
{
  public static partial class Buckets
  {
    public static string GetBucketNameByType(BucketId Id)
    {
      return GetBucketNameByType(ToBucketType(Id));
    } // GetBucketNameByType

    private static BucketType ToBucketType(BucketId Id)
    {
      switch (Id)
      {
        case BucketId.RedemptionPoints:
          return BucketType.Redemption;

        case BucketId.RankingLevelPoints:
          return BucketType.RankingLevelPoints;

        case BucketId.RankingLevelPoints_Generated:
          return BucketType.RankingLevelPoints_Generated;

        case BucketId.RankingLevelPoints_Discretional:
          return BucketType.RankingLevelPoints_Discretional;

        case BucketId.PromoNoRedimible:
          return BucketType.CreditNR;

        case BucketId.PromoRedimible:
          return BucketType.CreditRE;

        case BucketId.CompPromoNoRedimible:
          return BucketType.CompCreditNR;

        case BucketId.CompPromoRedimible:
          return BucketType.CompCreditRE;

        default:
          return BucketType.None;
      }
    } // ToBucketType

  } // Buckets
}
