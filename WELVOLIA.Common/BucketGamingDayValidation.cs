/*
 * Validates a bucket's gaming-day levels with five independent checks. Each check returns a
 * BucketValidateResult: IsValid at position 0 when every level passes, or the broken rule plus the
 * index of the first offending level. The checks cover all-zero rows, a From not below its To, a
 * To reaching the next From, gaps between neighbours outside 0.01 to 0.1, and percentages that
 * drop. The sequence checks compare neighbours in list order, so the levels must already be sorted
 * by range. Nothing here combines the checks; IsValid turns any single result into a Boolean.
 */
using System;
using System.Collections.Generic;

using WELVOLIA.Common;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class BucketGamingDayValidation : IBucketGamingDayValidation
  {
    /// <summary>
    /// Flags the first level whose percentage and both bounds are all zero; an empty list is valid.
    /// </summary>
    public BucketValidateResult CheckZeros(IList<BucketGamingDayLevel> levels)
    {
      const Int32 START_POSITION = 0;  //Por defecto
      BucketValidateResult _result;
      Int32 _index;

      _index = START_POSITION;
      _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.IsValid);

      foreach (var _level in levels)
      {
        if (_level.Percentage == 0 && _level.FromRange == 0 && _level.ToRange == 0)
        {
          _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.ZerosFound);
          break;
        }

        _index++;
      }

      return _result;
    }

    /// <summary>
    /// Each level needs FromRange strictly below ToRange, so equal bounds such as 5 to 5 fail.
    /// </summary>
    public BucketValidateResult CheckFromToRange(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult _result;
      Int32 _index;

      _index = 0;
      _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.IsValid);

      foreach (var _level in levels)
      {
        if (_level.FromRange >= _level.ToRange)
        {
          _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.FromToRangeError);
          break;
        }

        _index++;
      }

      return _result;
    }

    /// <summary>
    /// With zero or one level the loop never runs and the result is valid.
    /// </summary>
    public BucketValidateResult CheckOverlapSequence(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult _result;
      BucketGamingDayLevel _current;
      BucketGamingDayLevel _next;

      _result = BucketValidateResultFactory.Create(0, Bralavia.Constants.Legacy.Buckets.BucketValidateType.IsValid);

      for (int _index = 0; _index < levels.Count - 1; _index++)
      {
        _current = levels[_index];
        _next = levels[_index + 1];

        if (_current.ToRange >= _next.FromRange)
        {
          // Position is the earlier level of the pair, unlike the gap and percentage checks, which
          // report the later one.
          _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.FromToOverlaped);
          break;
        }
      }

      return _result;
    }

    public BucketValidateResult CheckGapSequence(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult _result;
      BucketGamingDayLevel _current;
      Decimal _difference;

      _result = BucketValidateResultFactory.Create(0, Bralavia.Constants.Legacy.Buckets.BucketValidateType.IsValid);

      for (int _index = 1; _index < levels.Count; _index++)
      {
        var _next = levels[_index];
        _current = levels[_index - 1];
        // The gap is rounded to two decimals and must lie in 0.01..0.1 inclusive: To 10.00 then
        // From 10.01 passes, but From 10.00 (gap 0), 10.50 (gap 0.5) or a gap of 0.004 (rounds to
        // 0) fails at the later level.
        _difference = _next.FromRange - _current.ToRange;
        _difference = Math.Round(_difference, 2);

        if (_difference > 0.1M || _difference < 0.01M)
        {
          _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.FromToGap);
          break;
        }
      }

      return _result;
    }

    public BucketValidateResult CheckPercentageAscendent(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult _result;
      BucketGamingDayLevel _current;

      _result = BucketValidateResultFactory.Create(0, Bralavia.Constants.Legacy.Buckets.BucketValidateType.IsValid);

      // Percentages may stay equal or rise; for 5 then 3 the drop is reported at position 1.
      for (int _index = 1; _index < levels.Count; _index++)
      {
        var _next = levels[_index];
        _current = levels[_index - 1];
        if (_next.Percentage < _current.Percentage)
        {
          _result = BucketValidateResultFactory.Create(_index, Bralavia.Constants.Legacy.Buckets.BucketValidateType.PercentageDescendency);
          break;
        }
      }

      return _result;
    }

    /// <summary>
    /// Decides from ValidateType alone, because Position is 0 both for a pass and for a failure at
    /// the first level.
    /// </summary>
    public Boolean IsValid(BucketValidateResult result)
    {
      var _result = result.ValidateType == Bralavia.Constants.Legacy.Buckets.BucketValidateType.IsValid;
      return _result;
    }
  }
}
