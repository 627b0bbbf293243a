// LoyaltyProgramLevelsBusinessLogic: the levels (tiers) of the loyalty program, read from the general
// parameters PlayerTracking.LevelNN.* (through WELVOLIA.Common.TierLevel) and PlayerTracking.Levels.*.
// Level 0 is the anonymous level; up to five levels (0 to 4) exist, as in WELVOLIA.Common.LoyaltyProgram.
using System;
using System.Collections.Generic;
using System.Linq;
using Bralavia.Logger;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.Interfaces;
using WELVOLIA.Common;

namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels
{
  public class LoyaltyProgramLevelsBusinessLogic : ILoyaltyProgramLevelsBusinessLogic
  {
    public const Int32 MAX_LEVELS = 5;

    private readonly ILogger m_logger;

    public LoyaltyProgramLevelsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // LoyaltyProgramLevelsBusinessLogic

    //------------------------------------------------------------------------------
    // PURPOSE: The level parameters: the maximum number of levels, how many have a name
    //          (PlayerTracking.LevelNN.Name, levels 1 to 4) and the days points are counted over.
    //
    public GetBralaviaGeneralParamsDto GetBralaviaGeneralParams()
    {
      Int32 _defined;

      _defined = 0;
      for (Int32 _level = 1; _level < MAX_LEVELS; _level++)
      {
        if (!String.IsNullOrEmpty(GeneralParam.GetString("PlayerTracking", "Level" + _level.ToString("00") + ".Name")))
        {
          _defined = _level;
        }
      }

      return new GetBralaviaGeneralParamsDto
      {
        MaxLevels = MAX_LEVELS,
        DefinedLevels = _defined,
        LevelsDaysCountingPoints = GeneralParam.GetInt32("PlayerTracking", "Levels.DaysCountingPoints"),
      };
    } // GetBralaviaGeneralParams

    public static TierLevelDto ToDto(ITierLevel Level)
    {
      return new TierLevelDto
      {
        Id = Level.Id,
        Name = Level.Name,
        Color = Level.Color,
        Icon = Level.Icon,
        PointsToEnter = Level.PointsToEnter,
        UpgradeDowngradeAction = Level.UpgradeDowngradeAction,
      };
    } // ToDto

    // Every level, 0 (anonymous) to MAX_LEVELS - 1, as its general parameters define it.
    public IList<TierLevelDto> GetInitialTierLevelList()
    {
      List<TierLevelDto> _levels;

      _levels = new List<TierLevelDto>();
      for (Int32 _level = 0; _level < MAX_LEVELS; _level++)
      {
        _levels.Add(ToDto(new TierLevel(_level)));
      }

      return _levels;
    } // GetInitialTierLevelList

    // The defined levels (1 to DefinedLevels) of the list, without the anonymous level.
    public IList<TierLevelDto> GetLevels(IList<TierLevelDto> TierLevels)
    {
      return GetLevelsList(false, TierLevels);
    } // GetLevels

    public IList<TierLevelDto> GetLevelsList(Boolean IncludeAnonymous, IList<TierLevelDto> TierLevels)
    {
      return GetDefinedLevelList(IncludeAnonymous, 0, TierLevels);
    } // GetLevelsList

    //------------------------------------------------------------------------------
    // PURPOSE: The levels of the list up to the number of defined levels, with level 0 only when
    //          IncludeAnonymous; Order 0 lists them by ascending id, any other order descending.
    //
    public IList<TierLevelDto> GetDefinedLevelList(Boolean IncludeAnonymous, Int32 Order, IList<TierLevelDto> TierLevels)
    {
      Int32 _defined;
      IEnumerable<TierLevelDto> _levels;

      if (TierLevels == null)
      {
        return new List<TierLevelDto>();
      }
      _defined = GetBralaviaGeneralParams().DefinedLevels;
      _levels = TierLevels.Where(_l => _l.Id <= _defined && (IncludeAnonymous || _l.Id > 0));
      _levels = Order == 0 ? _levels.OrderBy(_l => _l.Id) : _levels.OrderByDescending(_l => _l.Id);

      return _levels.ToList();
    } // GetDefinedLevelList

    // Points are counted over a manual study period when no automatic window of days is set
    // (PlayerTracking.Levels.DaysCountingPoints is 0).
    public Boolean IsStudyPeriodManual()
    {
      return GeneralParam.GetInt32("PlayerTracking", "Levels.DaysCountingPoints") == 0;
    } // IsStudyPeriodManual
  } // LoyaltyProgramLevelsBusinessLogic
}
