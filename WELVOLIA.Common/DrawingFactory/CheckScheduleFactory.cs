/*
 * Builds the request for checking whether a date fits a draw's schedules. It passes the date and
 * the schedule list unchanged, with ScheduleDay's week-day and time-range checks as delegates.
 */
using System;
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class CheckScheduleFactory
  {
    public static CheckScheduleRequestDto Create
    (
      DateTime dateToCheck
      , IList<DrawScheduleDto> drawSchedules
    )
    {
      CheckScheduleRequestDto _request = new CheckScheduleRequestDto
      {
        // DELEGATES
          ScheduleDayWeekDayIsInSchedule = ScheduleDay.WeekDayIsInSchedule
        , ScheduleDayIsTimeInRange = ScheduleDay.IsTimeInRange

        // VALUES
        , DateToCheck = dateToCheck

        // ENTITIES
        , List = drawSchedules
      };

      return _request;
    }
  }
}
