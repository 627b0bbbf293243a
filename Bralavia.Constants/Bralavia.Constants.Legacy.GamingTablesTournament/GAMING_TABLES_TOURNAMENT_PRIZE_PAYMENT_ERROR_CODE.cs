// GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE: the result of paying a tournament prize. OK (0) and ERROR (the generic error, 1) keep the 006 Utils numbers; TOURNAMENT_ERROR_PRIZE_NONE follows.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE
  {
    OK = 0,
    ERROR = 1,
    TOURNAMENT_ERROR_PRIZE_NONE = 3,
  } // GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE
}
