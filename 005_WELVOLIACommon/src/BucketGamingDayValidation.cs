/*
 * Checks an ordered list of gaming-day levels against separate rules: no all-zero level, From
 * below To, no overlap between neighbours, a small gap between neighbours, and non-decreasing
 * percentages. Each check stops at the first failing level and returns that failure type with a
 * position. When nothing fails, including for an empty list, it returns OK with position 0.
 * IsValid reduces any result to pass or fail by testing for OK only.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class BucketGamingDayValidation : IBucketGamingDayValidation
  {
    public BucketValidateResult CheckZeros(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult result;
      int pos = 0;

      result = BucketValidateResultFactory.Create(pos, BucketValidateType.OK);

      foreach (BucketGamingDayLevel level in levels)
      {
        if (level.Percentage == 0 && level.FromRange == 0 && level.ToRange == 0)
        {
          result = BucketValidateResultFactory.Create(pos, BucketValidateType.WithZeros);

          break;
        }

        pos++;
      }

      return result;
    }

    public BucketValidateResult CheckFromToRange(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult result;
      int pos = 0;

      result = BucketValidateResultFactory.Create(pos, BucketValidateType.OK);

      foreach (BucketGamingDayLevel level in levels)
      {
        // Equal bounds also fail, so each range must be strictly increasing.
        if (level.FromRange >= level.ToRange)
        {
          result = BucketValidateResultFactory.Create(pos, BucketValidateType.FromToRange);

          break;
        }

        pos++;
      }

      return result;
    }

    public BucketValidateResult CheckOverlapSequence(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult result;
      result = BucketValidateResultFactory.Create(0, BucketValidateType.OK);

      for (int pos = 0; pos < levels.Count - 1; pos++)
      {
        BucketGamingDayLevel current = levels[pos];
        BucketGamingDayLevel next = levels[pos + 1];

        // Touching bounds also fail. For example, a level ending at 100 followed by one starting
        // at 100 is reported at the earlier level's position.
        if (current.ToRange >= next.FromRange)
        {
          result = BucketValidateResultFactory.Create(pos, BucketValidateType.OverlapSequence);

          break;
        }
      }

      return result;
    }

    public BucketValidateResult CheckGapSequence(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult result;
      result = BucketValidateResultFactory.Create(0, BucketValidateType.OK);

      for (int pos = 1; pos < levels.Count; pos++)
      {
        BucketGamingDayLevel current = levels[pos];
        BucketGamingDayLevel prev = levels[pos - 1];

        decimal diff = current.FromRange - prev.ToRange;
        // Math.Round rounds midpoints to even by default, and the rounded gap must lie between
        // 0.01 and 0.1 inclusive. For example, To 100.00 followed by From 100.05 passes, while
        // From 100.50 or From 100.00 fails at the later level's position.
        diff = Math.Round(diff, 2);
        if (diff > 0.1M || diff < 0.01M)
        {
          result = BucketValidateResultFactory.Create(pos, BucketValidateType.GapSequence);

          break;
        }
      }

      return result;
    }

    public BucketValidateResult CheckPercentageAscendent(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult result;
      result = BucketValidateResultFactory.Create(0, BucketValidateType.OK);

      for (int pos = 1; pos < levels.Count; pos++)
      {
        BucketGamingDayLevel current = levels[pos];
        BucketGamingDayLevel prev = levels[pos - 1];

        // Equal percentages pass; only a decrease is reported.
        if (current.Percentage < prev.Percentage)
        {
          result = BucketValidateResultFactory.Create(pos, BucketValidateType.PercentageAscendent);

          break;
        }
      }

      return result;
    }

    public bool IsValid(BucketValidateResult result)
    {
      return result.ValidateType == BucketValidateType.OK;
    }
  }
}
