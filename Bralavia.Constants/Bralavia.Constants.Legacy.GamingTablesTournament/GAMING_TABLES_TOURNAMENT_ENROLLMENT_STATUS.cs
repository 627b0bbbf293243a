// GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS: the state of a player's enrolment. ENROLLED (1) keeps the 006 Utils number and WITHDRAWN is its UNENROLLED (2); CANCELED follows.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS
  {
    ENROLLED = 1,
    WITHDRAWN = 2,
    CANCELED = 3,
  } // GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS
}
