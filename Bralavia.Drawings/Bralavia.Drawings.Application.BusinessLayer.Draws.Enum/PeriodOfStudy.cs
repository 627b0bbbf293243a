namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Enum
{
  // PeriodOfStudy: the period of a draw's schedule that a schedule check studies. The callers only pass
  // a value through (IsScheduleFactory), so no member is named yet.
  public enum PeriodOfStudy
  {
  } // PeriodOfStudy
}
