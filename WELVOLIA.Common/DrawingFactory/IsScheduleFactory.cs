/*
 * Builds the schedule-check request for a list of draw schedules, a date to test, a study period
 * and a point-of-sale id.
 */
using System;
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Enum;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class IsScheduleFactory
    {
        public static IsScheduleRequestDto Create(IList<DrawScheduleDto> list, DateTime dateToCheck, PeriodOfStudy period, long posId)
        {
            // The two schedule callbacks are taken straight from ScheduleDay rather than from
            // CommonDrawingsDelegates, unlike the other schedule-aware factories.
            return new IsScheduleRequestDto
            {
                ScheduleDayWeekDayIsInSchedule = ScheduleDay.WeekDayIsInSchedule,
                ScheduleDayIsTimeInRange = ScheduleDay.IsTimeInRange,
                DateToCheck = dateToCheck,
                List = list,
                Period = period,
                PosId = posId
            };
        }
    }
}
