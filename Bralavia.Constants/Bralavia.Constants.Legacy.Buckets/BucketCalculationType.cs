// BucketCalculationType: when bucket points are computed; the numbers of the WELVOLIA.Common copy are kept.
namespace Bralavia.Constants.Legacy.Buckets
{
  public enum BucketCalculationType
  {
    PlaySession = 1,
    GamingDay = 2,
    ByTransaction = 4,
    Daily = 5,
  } // BucketCalculationType
}
