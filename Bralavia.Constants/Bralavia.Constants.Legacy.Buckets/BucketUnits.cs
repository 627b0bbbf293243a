// BucketUnits: the units of a bucket; Money = 1 and Points = 2 as in the 005 copy.
namespace Bralavia.Constants.Legacy.Buckets
{
  public enum BucketUnits
  {
    Money = 1,
    Points = 2,
    Point = Points,
    Currency = Money,
  } // BucketUnits
}
