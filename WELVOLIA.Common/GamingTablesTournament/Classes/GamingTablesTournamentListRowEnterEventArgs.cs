/*
 * Carries the id of the tournament whose list row was entered, for handlers of that event.
 */
using System;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentListRowEnterEventArgs : EventArgs
  {
    public Int64    TournamentId { get; set; }
    
    public GamingTablesTournamentListRowEnterEventArgs(Int64 tournamentId)
    { 
      this.TournamentId     = tournamentId;
    }
  }
}
