namespace Bralavia.Constants.Legacy.Buckets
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
    // The names the bucket gaming day validation and service use for these results; Levels has no other name.
    IsValid               = OK,
    FromToOverlaped       = OverlapSequence,
    FromToGap             = GapSequence,
    PercentageDescendency = PercentageAscendent,
    FromToRangeError      = FromToRange,
    ZerosFound            = WithZeros,
    Levels                = 8,
  };
}
