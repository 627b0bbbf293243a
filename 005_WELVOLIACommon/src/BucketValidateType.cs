/*
 * Validation outcomes from 1 to 7, with OK as 1; the zero default is unnamed.
 */
namespace WELVOLIA.Common
{
  public enum BucketValidateType
  {
    OK = 1,
    OverlapSequence = 2,
    GapSequence = 3,
    PercentageAscendent = 4,
    FromToRange = 5,
    Undefined = 6,
    WithZeros = 7,
  }
}
