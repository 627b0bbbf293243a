/*
 * Builds the request for evaluating draw parameters for an account's gender and level tier,
 * per-provider parameters and a draw.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GetDrawParametersFactory
    {
        /// <summary>
        /// accountGender and accountLevelTier are passed through unchanged; any level test is made
        /// through the MiscIsLevelAllowed callback, not here.
        /// </summary>
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetDrawParametersRequestDto
            Create(int accountGender, int accountLevelTier, IList<ParamsByProviderDto> paramsByProvider, IList<AllCashInDto> allCashIn, DrawTicketDto draw)
        {
            // Both terminal-group callbacks from CommonDrawingsDelegates are attached here,
            // whereas the cash-in variant attaches only GroupsServiceIsTerminalIncluded.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GetDrawParametersRequestDto
            {
                MiscOpening = Misc.Opening,
                GroupsServiceIsTerminalIncluded = CommonDrawingsDelegates.GroupsServiceIsTerminalIncluded,
                GroupServiceRefreshTerminals = CommonDrawingsDelegates.GroupServiceRefreshTerminals,
                ParamsByProvider = paramsByProvider,
                AccountGender = accountGender,
                AccountLevelTier = accountLevelTier,
                Draw = draw,
                ExploitElementTypeDraws = (int)Common.Exploitation.ExploitElementType.DRAWS,
                MiscIsLevelAllowed = CommonDrawingsDelegates.MiscIsLevelAllowed
            };
        }

    }
}
