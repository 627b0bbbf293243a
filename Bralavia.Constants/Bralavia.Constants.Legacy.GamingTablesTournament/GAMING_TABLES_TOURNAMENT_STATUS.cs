// GAMING_TABLES_TOURNAMENT_STATUS: the state of a tournament. STARTED (5) and FINISHED (6) keep the numbers of the 006 Utils copy; the rest follow in order.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_STATUS
  {
    STARTED = 5,
    FINISHED = 6,
    SCHEDULED = 7,
    Pending = 8,
    Ready = 9,
    Waiting = 10,
    Aborted = 11,
    InProgress = 12,
    Finished = 13,
    TOURNAMENT_STATUS_MANUAL_ACTIVE = 14,
    TOURNAMENT_STATUS_STARTED = 15,
    TOURNAMENT_STATUS_FINISHED = 16,
    TOURNAMENT_STATUS_SCHEDULED = 17,
    TOURNAMENT_STATUS_PLANNED = 18,
    TOURNAMENT_STATUS_ACTIVE = 19,
  } // GAMING_TABLES_TOURNAMENT_STATUS
}
