/*
 * States of a tournament. STARTED is 5, FINISHED is 6, and the explicit values run from 7 to 12.
 */
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_STATUS
  {
    NONE,
    READY,
    INSCRIPTION,
    WAITING,
    STARTED_INSCRIPTION,
    STARTED,
    FINISHED,
    /// <summary>
    /// These aliases share values with earlier members, so ToString on a shared value may print
    /// either name.
    /// </summary>
    Ready = READY,
    Waiting = WAITING,
    InProgress = STARTED,
    Finished = FINISHED,
    TOURNAMENT_STATUS_STARTED = STARTED,
    TOURNAMENT_STATUS_FINISHED = FINISHED,
    SCHEDULED = 7,
    TOURNAMENT_STATUS_SCHEDULED = SCHEDULED,
    Pending = 8,
    Aborted = 9,
    TOURNAMENT_STATUS_MANUAL_ACTIVE = 10,
    TOURNAMENT_STATUS_PLANNED = 11,
    TOURNAMENT_STATUS_ACTIVE = 12
  };
}
