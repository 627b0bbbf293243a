/*
 * Builds the request for point-of-sale pending electronic draws to display, holding the draw and
 * account ids and the two schedule callbacks.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetPosPendingElecDrawsForDisplayFactory
    {
        public static GetPosPendingElecDrawsForDisplayRequestDto
            Create(long drawId, long accountId)
        {
            // The argument order is drawId then accountId, the reverse of
            // GetCashierTotalsFactory.Create. Because both are longs, swapping them still
            // compiles.
            return new GetPosPendingElecDrawsForDisplayRequestDto
            {
                AccountId = accountId,
                DrawId = drawId,
                ScheduleDayIsTimeInRange = CommonDrawingsDelegates.ScheduleDayIsTimeInRange,
                ScheduleDayWeekDayIsInSchedule = CommonDrawingsDelegates.ScheduleDayWeekDayIsInSchedule
            };
        }

    }
}
