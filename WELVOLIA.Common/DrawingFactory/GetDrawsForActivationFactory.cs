/*
 * Builds the request for finding draws to activate for an account on a given date. It carries an
 * optional entry type and the two schedule callbacks.
 */
using System;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;


namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetDrawsForActivationFactory
    {
        /// <summary>
        /// entryType is nullable and copied as is, so a null entry type reaches the request
        /// unchanged. The date is not normalised either, so its time-of-day part is kept.
        /// </summary>
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetDrawsForActivationRequestDto
            Create(DateTime date, long accountId, int? entryType)
        {
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetDrawsForActivationRequestDto
            {
                AccountId = accountId,
                Date = date,
                EntryType = entryType,
                ScheduleDayIsTimeInRange = CommonDrawingsDelegates.ScheduleDayIsTimeInRange,
                ScheduleDayWeekDayIsInSchedule = CommonDrawingsDelegates.ScheduleDayWeekDayIsInSchedule
            };
        }

    }
}
