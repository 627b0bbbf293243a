namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  /// <summary>
  /// Values start at 1, so a default-initialized field (0) matches no member.
  /// </summary>
  public enum GAMING_TABLES_TOURNAMENT_OPERATION_RESULT
  {
    OK = 1,
    NOT_FOUND = 2,
    ERROR = 999,
    // The business and prize logic test the DAOs' OK and ERROR under these names.
    DB_OK = OK,
    OPERATION_OK = OK,
    OPERATION_ERROR = ERROR
  }
}
