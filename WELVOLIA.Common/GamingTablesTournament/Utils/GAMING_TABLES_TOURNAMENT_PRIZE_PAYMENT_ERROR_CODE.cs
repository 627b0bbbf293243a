/*
 * Result codes for paying a tournament prize, where zero (OK) means success.
 */
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE
  {
    OK = 0,
    ERROR_GENERIC,
    TOURNAMENT_NOT_FOUND,
    /// <summary>
    /// ERROR is an alias, so it equals ERROR_GENERIC (1).
    /// </summary>
    ERROR = ERROR_GENERIC,
    TOURNAMENT_ERROR_PRIZE_NONE = 3
  }
}
