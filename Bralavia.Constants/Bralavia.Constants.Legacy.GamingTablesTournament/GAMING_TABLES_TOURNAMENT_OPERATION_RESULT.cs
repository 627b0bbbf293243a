// GAMING_TABLES_TOURNAMENT_OPERATION_RESULT: the result of a tournament data operation. OK (1) and ERROR (999) keep the numbers of the 006 Utils copy; the rest follow.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_OPERATION_RESULT
  {
    OK = 1,
    DB_OK = 3,
    OPERATION_OK = 4,
    OPERATION_ERROR = 5,
    ERROR = 999,
  } // GAMING_TABLES_TOURNAMENT_OPERATION_RESULT
}
