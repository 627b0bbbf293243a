/*
 * Builds the request for grouping a card's operations for one draw. It includes the terminal-group
 * callback, a lower date limit computed now, and two enum values passed as ints.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetGroupByOperationsFactory
    {
        public static
            Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetGroupByOperationsRequestDto
            Create(long cardId, DrawTicketDto draw)
        {
            // UndoStatusNone and ExploitElementTypeDraws hold the numeric values of
            // PlaySession.UndoStatus.None and ExploitElementType.DRAWS, so the receiver needs none
            // of this program's enum types.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetGroupByOperationsRequestDto
            {
                CardId = cardId,
                Draw = draw,
                ExploitElementTypeDraws = (int)Common.Exploitation.ExploitElementType.DRAWS,
                GroupsServiceIsTerminalIncluded = CommonDrawingsDelegates.GroupsServiceIsTerminalIncluded,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
                UndoStatusNone = (int)PlaySession.UndoStatus.None
            };
        }

    }
}
