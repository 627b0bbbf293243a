using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetPosStudyPeriodRequestDto: the request the draw engine takes (get pos study period request), with the values and callbacks its factory sets.
  public class GetPosStudyPeriodRequestDto
  {
    public long DrawId { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
  } // GetPosStudyPeriodRequestDto
}
