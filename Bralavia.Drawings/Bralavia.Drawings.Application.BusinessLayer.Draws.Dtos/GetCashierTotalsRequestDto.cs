using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetCashierTotalsRequestDto: the request the draw engine takes (get cashier totals request), with the values and callbacks its factory sets.
  public class GetCashierTotalsRequestDto
  {
    public long AccountId { get; set; }
    public long DrawId { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
  } // GetCashierTotalsRequestDto
}
