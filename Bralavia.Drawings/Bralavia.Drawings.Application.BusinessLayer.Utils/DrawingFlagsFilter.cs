using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Enums;
using Bralavia.Drawings.Application.Enums;

namespace Bralavia.Drawings.Application.BusinessLayer.Utils
{
  // DrawingFlagsFilter: the account flag rules of a draw. Only filter flags (purpose 0) take part: a row
  // with no excluded count is a requirement, a row with no required count is an exclusion.
  public static class DrawingFlagsFilter
  {
    //------------------------------------------------------------------------------
    // PURPOSE: True when the account passes both the required and the excluded flags of the draw.
    //          FlagRequireType false: every required flag must be held at least its count times;
    //          true: holding any one of them at its count is enough.
    //
    public static bool IsAccountAllowed(IList<DrawingFlagsDto> DrawingFlags, IList<AccountFlagsDto> AccountFlags, bool FlagRequireType)
    {
      List<DrawingFlagsDto> _required;
      List<DrawingFlagsDto> _excluded;

      _required = new List<DrawingFlagsDto>();
      _excluded = new List<DrawingFlagsDto>();

      if (DrawingFlags != null)
      {
        foreach (DrawingFlagsDto _flag in DrawingFlags)
        {
          if (_flag.FlagPurposeType != (int)FlagPurposeType.Filter)
          {
            continue;
          }

          if (!_flag.FlagCountExcluded.HasValue && _flag.FlagCount.HasValue)
          {
            _required.Add(_flag);
          }
          else if (!_flag.FlagCount.HasValue && _flag.FlagCountExcluded.HasValue)
          {
            _excluded.Add(_flag);
          }
        }
      }

      return HasRequiredFlags(_required, AccountFlags, FlagRequireType) && HasNoExcludedFlags(_excluded, AccountFlags);
    } // IsAccountAllowed

    //------------------------------------------------------------------------------
    // PURPOSE: Required flags. No requirement passes; requirements and no active flags fail.
    //
    public static bool HasRequiredFlags(IList<DrawingFlagsDto> Required, IList<AccountFlagsDto> AccountFlags, bool FlagRequireType)
    {
      AccountFlagsDto _held;
      FlagsRequirement _requirement;

      _requirement = FlagRequireType ? FlagsRequirement.Any : FlagsRequirement.All;

      if (Required == null || Required.Count == 0)
      {
        return true;
      }

      if (AccountFlags == null || AccountFlags.Count == 0)
      {
        return false;
      }

      foreach (DrawingFlagsDto _flag in Required)
      {
        _held = Find(AccountFlags, _flag.FlagId);

        if (_held == null)
        {
          if (_requirement == FlagsRequirement.All)
          {
            return false;
          }

          continue;
        }

        if (_requirement == FlagsRequirement.All && _held.FlagCount < _flag.FlagCount.Value)
        {
          return false;
        }

        if (_requirement == FlagsRequirement.Any && _held.FlagCount >= _flag.FlagCount.Value)
        {
          return true;
        }
      }

      // The end of the list means every requirement was met ("all") or none was ("any").
      return _requirement == FlagsRequirement.All;
    } // HasRequiredFlags

    //------------------------------------------------------------------------------
    // PURPOSE: Excluded flags: holding one at least its excluded count rejects the account.
    //
    public static bool HasNoExcludedFlags(IList<DrawingFlagsDto> Excluded, IList<AccountFlagsDto> AccountFlags)
    {
      AccountFlagsDto _held;

      if (Excluded == null || Excluded.Count == 0 || AccountFlags == null || AccountFlags.Count == 0)
      {
        return true;
      }

      foreach (DrawingFlagsDto _flag in Excluded)
      {
        _held = Find(AccountFlags, _flag.FlagId);

        if (_held != null && _held.FlagCount >= _flag.FlagCountExcluded.Value)
        {
          return false;
        }
      }

      return true;
    } // HasNoExcludedFlags

    private static AccountFlagsDto Find(IList<AccountFlagsDto> AccountFlags, long FlagId)
    {
      foreach (AccountFlagsDto _account_flag in AccountFlags)
      {
        if (_account_flag.FlagId == FlagId)
        {
          return _account_flag;
        }
      }

      return null;
    } // Find
  } // DrawingFlagsFilter
}
