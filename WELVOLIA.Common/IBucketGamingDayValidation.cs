/*
 * Splits level validation into separate checks for zeros, from-to ranges, overlaps, gaps and
 * ascending percentages. Each check returns its own result, and IsValid turns a result into a yes
 * or no.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public interface IBucketGamingDayValidation
  {
    BucketValidateResult CheckZeros(IList<BucketGamingDayLevel> levels);
    BucketValidateResult CheckFromToRange(IList<BucketGamingDayLevel> levels);
    BucketValidateResult CheckOverlapSequence(IList<BucketGamingDayLevel> levels);
    BucketValidateResult CheckGapSequence(IList<BucketGamingDayLevel> levels);
    BucketValidateResult CheckPercentageAscendent(IList<BucketGamingDayLevel> levels);
    Boolean IsValid(BucketValidateResult result);
  }
}
