/*
 * Sets out a loyalty program's level configuration: level counts, point and inactivity expiry
 * settings, the study period and the list of tier levels. It also covers operations to clone, save
 * and query levels. It is IDisposable, so whoever holds an instance should dispose of it when
 * done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.LoyaltyProgram;

namespace WELVOLIA.Common
{
  public interface ILoyaltyProgramLevels : IDisposable
  {
    Int32 MaxLevels { get; set; }

    Int32 DefinedLevels { get; set; }

    Int32 Levels_DaysCountingPoints { get; set; }
    String Levels_ExpirationDayMonth { get; set; }

    Int32 MaxDaysWithoutActivity { get; set; }

    Boolean MultisiteEnabled { get; set; }

    String NoGender_Name { get; set; }

    String NoLevel_Name { get; set; }

    Int32 PointsExpirationDayMonth { get; set; }

    Int32 PointsExpirationDays { get; set; }

    Boolean TierColor_Enabled { get; set; }

    List<ITierLevel> TierLevels { get; set; }

    Int32 StudyPeriodMode { get; set; }
    String InitialDate { get; set; }
    Int32 NumberOfMonths { get; set; }
    Boolean AutomaticUpLevel { get; set; }

    ILoyaltyProgramLevels Clone();

    void SaveLoyaltyProgram();

    DataTable GetLevels();

    /// <summary>
    /// IncludeAnonymous selects whether the anonymous level is part of the returned list.
    /// </summary>
    List<ITierLevel> GetLevelsList(Boolean IncludeAnonymous);

    /// <summary>
    /// Order is a TIER_LEVELS_ORDER from the Bralavia legacy loyalty-program constants.
    /// </summary>
    List<ITierLevel> GetDefinedLevelList(Boolean IncludeAnonymous, TIER_LEVELS_ORDER Order);

    /// <summary>
    /// Level and Days are ref parameters, so the caller passes in its current values and the
    /// implementation may overwrite them based on the given ranking points.
    /// </summary>
    void GetLevelAndDaysExpiration(Int32 RankingLevelPoints, ref Int32 Level, ref Int32 Days);

    String GetCurrentPeriod();

    Boolean IsStudyPeriodManual();
    Boolean MustLevelUp();

  }
}
