// GAMING_TABLES_TOURNAMENT_ENABLED: whether a tournament is enabled; ENABLED is the YES (1) of the 006 Utils copy.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_ENABLED
  {
    ENABLED = 1,
  } // GAMING_TABLES_TOURNAMENT_ENABLED
}
