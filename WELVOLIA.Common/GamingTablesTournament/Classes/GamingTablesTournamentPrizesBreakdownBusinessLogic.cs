/*
 * Reads a tournament's prize breakdown list through PrizesBreakdownDAO inside the inherited DB_Trx
 * transaction, returning the DAO's operation result and passing its list straight out.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using System.Collections.Generic;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentPrizesBreakdownBusinessLogic : GamingTablesTournamentsBusinessLogicBase
  {
    public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournamentPrizes(Int64 TournamentId, out List<eGamingTablesTournamentPrizeBreakdown> ListPrizesBreakdown)
    {
      return PrizesBreakdownDAO.ReadTournamentPrizes(TournamentId, DB_Trx.SqlTransaction, out ListPrizesBreakdown);
    }
  }
}
