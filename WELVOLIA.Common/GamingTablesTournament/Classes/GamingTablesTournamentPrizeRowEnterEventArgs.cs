/*
 * Carries one prize row's values (tournament, account, amount, prize status and ranking) to
 * handlers of the event raised when that row is entered. The constructor copies each argument to
 * the matching property.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentPrizeRowEnterEventArgs : EventArgs
  {
    public long TournamentId { get; set; }
    
    public long AccountId { get; set; }

    public decimal PrizeAmount { get; set; }

    public GAMING_TABLES_TOURNAMENT_PRIZE_STATUS PrizeStatus { get; set; }

    public int Ranking { get; set; }

    public GamingTablesTournamentPrizeRowEnterEventArgs(long tournamentId, long accountId, decimal prizeAmount, GAMING_TABLES_TOURNAMENT_PRIZE_STATUS prizeStatus, int Ranking)
    { 
      this.TournamentId = tournamentId;
      this.AccountId = accountId;
      this.PrizeAmount = prizeAmount;
      this.PrizeStatus = prizeStatus;
      this.Ranking = Ranking;
    }  
   }
}
