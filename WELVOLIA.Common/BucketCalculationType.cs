/*
 * Bucket calculation types; PlaySession and ByTransaction share 1, so they compare equal.
 */
namespace Bralavia.Constants.Legacy.Buckets
 {
  public enum BucketCalculationType
  {
     PlaySession  = 1,
     GamingDay    = 2,
     ByTransaction = 1,
     Daily = 3,
  }


}
