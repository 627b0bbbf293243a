// BucketValidateType: the result of checking the levels of a bucket gaming day; numbered in order.
namespace Bralavia.Constants.Legacy.Buckets
{
  public enum BucketValidateType
  {
    IsValid = 0,
    ZerosFound = 1,
    FromToRangeError = 2,
    FromToOverlaped = 3,
    FromToGap = 4,
    PercentageDescendency = 5,
    Levels = 6,
  } // BucketValidateType
}
