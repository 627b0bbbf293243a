// ILoyaltyProgramLevelsBusinessLogic: the levels (tiers) of the loyalty program and their parameters.
using System;
using System.Collections.Generic;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;

namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.Interfaces
{
  public interface ILoyaltyProgramLevelsBusinessLogic
  {
    GetBralaviaGeneralParamsDto GetBralaviaGeneralParams();
    IList<TierLevelDto> GetInitialTierLevelList();
    IList<TierLevelDto> GetLevels(IList<TierLevelDto> TierLevels);
    /// <summary>
    /// LoyaltyProgramLevelsBusinessLogic forwards this and GetLevels to GetDefinedLevelList with
    /// Order 0.
    /// </summary>
    IList<TierLevelDto> GetLevelsList(Boolean IncludeAnonymous, IList<TierLevelDto> TierLevels);
    /// <summary>
    /// There, Order 0 sorts by ascending id and any other value sorts descending, and a null list
    /// gives an empty one.
    /// </summary>
    IList<TierLevelDto> GetDefinedLevelList(Boolean IncludeAnonymous, Int32 Order, IList<TierLevelDto> TierLevels);
    /// <summary>
    /// There, this is true when PlayerTracking.Levels.DaysCountingPoints is 0.
    /// </summary>
    Boolean IsStudyPeriodManual();
  } // ILoyaltyProgramLevelsBusinessLogic
}
