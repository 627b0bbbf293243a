/*
 * Event signature raised when a row of the gaming tables tournament list is entered.
 */
namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public delegate void GamingTablesTournamentListRowEnterEventHandler(object sender, GamingTablesTournamentListRowEnterEventArgs e);
}
