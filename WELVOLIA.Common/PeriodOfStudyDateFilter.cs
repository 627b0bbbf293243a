/*
 * A plain data holder with only auto-properties and no logic. It carries three on/off switches, a
 * lower limit date, and two from/to date pairs, each in a schedule form and a study form. It also
 * carries an integer for weekdays.
 */
namespace WELVOLIA.Common
{
  using System;

   public class PeriodOfStudyDateFilter
  {
    public Boolean PeriodOfStudyEnabled { get; set; }
    public Boolean StudyPeriod2Enabled { get; set; }
    public Boolean StudyPeriodAccumulated { get; set; }
    public DateTime LowerLimit { get; set; }
    public DateTime ScheduleFrom1 { get; set; }
    public DateTime StudyFrom1 { get; set; }
    public DateTime ScheduleTo1 { get; set; }
    public DateTime StudyTo1 { get; set; }
    /// <summary>
    /// The second set of four dates has the same shape as the first; nothing in this class links
    /// them to StudyPeriod2Enabled.
    /// </summary>
    public DateTime ScheduleFrom2 { get; set; }
    public DateTime StudyFrom2 { get; set; }
    public DateTime ScheduleTo2 { get; set; }
    public DateTime StudyTo2 { get; set; }
    public Int32 WeekDays { get; set; }
  }
}
