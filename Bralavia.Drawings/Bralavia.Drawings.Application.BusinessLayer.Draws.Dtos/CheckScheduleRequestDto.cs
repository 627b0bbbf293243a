using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // CheckScheduleRequestDto: the request the draw engine takes (check schedule request), with the values and callbacks its factory sets.
  public class CheckScheduleRequestDto
  {
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public DateTime DateToCheck { get; set; }
    public IList<DrawScheduleDto> List { get; set; }
  } // CheckScheduleRequestDto
}
