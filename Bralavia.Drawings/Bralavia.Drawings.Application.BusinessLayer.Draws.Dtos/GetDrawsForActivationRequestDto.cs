using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetDrawsForActivationRequestDto: the request the draw engine takes (get draws for activation request), with the values and callbacks its factory sets.
  public class GetDrawsForActivationRequestDto
  {
    public long AccountId { get; set; }
    public DateTime Date { get; set; }
    public int? EntryType { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
  } // GetDrawsForActivationRequestDto
}
