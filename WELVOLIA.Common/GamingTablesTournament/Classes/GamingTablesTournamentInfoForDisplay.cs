/*
 * Holds one tournament's summary values for display: its identity, its status, the event dates,
 * and enrolled players against capacity. The status text is not stored; it is looked up from the
 * status every time it is read.
 */
using System;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentInfoForDisplay
  {
    public Int64 TournamentId { get; set; }
    public string TournamentName { get; set; }
    public GAMING_TABLES_TOURNAMENT_STATUS TournamentStatus { get; set; }
    public String TournamentStatusDescription
    {
      get
      {
        return GamingTablesTournamentsManageResources.GetTournamentStatusDescription(this.TournamentStatus);
      }
    }
    public DateTime EventStartDate { get; set; }
    public DateTime EventFinishDate { get; set; }
    public int EnrolledPlayers { get; set; }
    public int TournamentCapacity { get; set; }

  }
}
