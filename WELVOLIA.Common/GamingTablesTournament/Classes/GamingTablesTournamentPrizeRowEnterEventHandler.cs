/*
 * Event signature raised when a row of the gaming tables tournament prize list is entered.
 */
namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public delegate void GamingTablesTournamentPrizeRowEnterEventHandler(object sender, GamingTablesTournamentPrizeRowEnterEventArgs e);
}
