namespace WELVOLIA.Common
{
  /// <summary>
  /// Numbering starts at 1, so a default zero matches no member.
  /// </summary>
  public enum BucketValidateType
  {
    OK                  = 1,
    OverlapSequence     = 2,
    GapSequence         = 3,
    PercentageAscendent = 4,
    FromToRange         = 5,
    Undefined           = 6,
    WithZeros           = 7,
  };
}
