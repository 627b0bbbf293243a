/*
 * Builds the study-period request for one draw, carrying only the draw id and the two schedule
 * callbacks.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetPosStudyPeriodFactory
    {
        public static GetPosStudyPeriodRequestDto Create(long drawId)
        {
            // The callbacks come from CommonDrawingsDelegates, whereas IsScheduleFactory takes
            // them straight from ScheduleDay.
            return new GetPosStudyPeriodRequestDto
            {
                DrawId = drawId,
                ScheduleDayIsTimeInRange = CommonDrawingsDelegates.ScheduleDayIsTimeInRange,
                ScheduleDayWeekDayIsInSchedule = CommonDrawingsDelegates.ScheduleDayWeekDayIsInSchedule
            };
        }
    }
}
