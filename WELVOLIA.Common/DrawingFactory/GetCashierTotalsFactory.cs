/*
 * Builds the cashier-totals request for one account in one draw. It attaches the time-range and
 * weekday callbacks from CommonDrawingsDelegates.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetCashierTotalsFactory
    {
        public static GetCashierTotalsRequestDto
            Create(long accountId, long drawId)
        {
            // Only ids and delegates are set, so building this request reads no setting and
            // computes no date limit.
            return new GetCashierTotalsRequestDto
            {
                AccountId = accountId,
                DrawId = drawId,
                ScheduleDayIsTimeInRange = CommonDrawingsDelegates.ScheduleDayIsTimeInRange,
                ScheduleDayWeekDayIsInSchedule = CommonDrawingsDelegates.ScheduleDayWeekDayIsInSchedule
            };
        }

    }
}
