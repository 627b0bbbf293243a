// InfoStudyPeriodDto: the study periods (dates and day schedules) a promotion counts over.
using System;

namespace Bralavia.Promotions.Application.BusinessLayer.Promotions.Dto
{
  /// <summary>
  /// PromotionsBusinessLogic.GetPeriods fills it. That method always sets StudyPeriod2Enabled and
  /// StudyPeriodAccumulated to false and leaves the second period's dates at their default.
  /// </summary>
  public class InfoStudyPeriodDto
  {
    public DateTime StudyPeriod1From { get; set; }
    public DateTime StudyPeriod1To { get; set; }
    public DateTime StudyPeriod2From { get; set; }
    public DateTime StudyPeriod2To { get; set; }
    public Boolean StudyPeriod2Enabled { get; set; }
    /// <summary>
    /// Only the time of day counts: the seconds from midnight are added to DateTime.MinValue, so
    /// 3600 gives 01:00.
    /// </summary>
    public DateTime Schedule1TimeFrom { get; set; }
    public DateTime Schedule1TimeTo { get; set; }
    public DateTime Schedule2TimeFrom { get; set; }
    public DateTime Schedule2TimeTo { get; set; }
    public Boolean StudyPeriodAccumulated { get; set; }
  } // InfoStudyPeriodDto
}
