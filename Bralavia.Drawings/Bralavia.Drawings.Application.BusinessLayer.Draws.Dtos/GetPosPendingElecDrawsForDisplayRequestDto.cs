using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetPosPendingElecDrawsForDisplayRequestDto: the request the draw engine takes (get pos pending elec draws for display request), with the values and callbacks its factory sets.
  public class GetPosPendingElecDrawsForDisplayRequestDto
  {
    public long AccountId { get; set; }
    public long DrawId { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
  } // GetPosPendingElecDrawsForDisplayRequestDto
}
