/*
 * Builds the request for evaluating draw parameters from cash-in records. It passes the account's
 * gender and level tier, the per-provider parameters, the cash-in list and the draw, plus the
 * terminal-group and level-allowed callbacks.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetDrawParametersByCashInFactory
    {
        /// <summary>
        /// The two lists and the draw are stored by reference as given, with no null or empty check
        /// here.
        /// </summary>
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetDrawParametersByCashInRequestDto
            Create(int accountGender, int accountLevelTier, IList<ParamsByProviderDto> paramsByProvider, IList<AllCashInDto> allCashIn, DrawTicketDto draw)
        {
            // ExploitElementTypeDraws carries the numeric value of ExploitElementType.DRAWS, so
            // the receiver sees a plain int rather than this program's enum type.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetDrawParametersByCashInRequestDto
            {
                MiscOpening = Misc.Opening,
                AccountGender = accountGender,
                AccountLevelTier = accountLevelTier,
                GroupsServiceIsTerminalIncluded = CommonDrawingsDelegates.GroupsServiceIsTerminalIncluded,
                MiscIsLevelAllowed = CommonDrawingsDelegates.MiscIsLevelAllowed,
                ParamsByProvider = paramsByProvider,
                AllCashIn = allCashIn,
                Draw = draw,
                ExploitElementTypeDraws = (int)Common.Exploitation.ExploitElementType.DRAWS
            };
        }

    }
}
