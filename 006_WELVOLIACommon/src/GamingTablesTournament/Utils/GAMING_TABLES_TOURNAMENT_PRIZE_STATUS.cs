namespace WELVOLIA.Common.GamingTablesTournament.Utils
{
  /// <summary>
  /// NOT_AWARDED is 0, so a default value reads as not awarded.
  /// </summary>
  public enum GAMING_TABLES_TOURNAMENT_PRIZE_STATUS
  {
    NOT_AWARDED = 0,
    AWARDED,
    PAID,
    EXPIRED,
    CANCELLED
  }
}
