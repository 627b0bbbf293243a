using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Enum;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // IsScheduleRequestDto: the request the draw engine takes (is schedule request), with the values and callbacks its factory sets.
  public class IsScheduleRequestDto
  {
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public DateTime DateToCheck { get; set; }
    public IList<DrawScheduleDto> List { get; set; }
    public PeriodOfStudy Period { get; set; }
    public long PosId { get; set; }
  } // IsScheduleRequestDto
}
