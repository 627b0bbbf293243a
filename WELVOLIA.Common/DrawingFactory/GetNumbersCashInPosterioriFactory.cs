/*
 * Builds the GetNumbersCashInPosteriori request from a draw, account info and a list of
 * GetGroupByOperations responses. The output of the grouping request therefore becomes input here.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetNumbersCashInPosterioriFactory
    {
        public static
            Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetNumbersCashInPosterioriRequestDto
            Create(DrawTicketDto draw, GenerateTicketsAccountInfoDto card, IList<GetGroupByOperationsResponseDto> trackingList)
        {
            // ScheduleDayIsTimeInRange is taken straight from ScheduleDay, while MiscOpening and
            // MiscIsLevelAllowed come from CommonDrawingsDelegates. The card is already a
            // GenerateTicketsAccountInfoDto, so no mapping happens.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetNumbersCashInPosterioriRequestDto
            {
                Card = card,
                Draw = draw,
                MiscIsLevelAllowed = CommonDrawingsDelegates.MiscIsLevelAllowed,
                MiscOpening = CommonDrawingsDelegates.MiscOpening,
                TrackingList = trackingList,
                ScheduleDayIsTimeInRange = ScheduleDay.IsTimeInRange
            };
        }

    }
}
