// GAMING_TABLES_TOURNAMENT_ACTION_RESULT: the result of a tournament action taken from the cashier. ERROR and OK keep the numbers of OPERATION_ERROR and OPERATION_OK in the 006 Utils copy.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_ACTION_RESULT
  {
    ERROR = 2,
    OK = 3,
  } // GAMING_TABLES_TOURNAMENT_ACTION_RESULT
}
