namespace WELVOLIA.Common.GamingTablesTournament.Utils
{
  /// <summary>
  /// Members have implicit values 0 to 6 in declaration order, so inserting or reordering shifts
  /// every later value.
  /// </summary>
  public enum GAMING_TABLES_TOURNAMENT_STATUS
  {
    NONE,
    READY,
    INSCRIPTION,
    WAITING,
    STARTED_INSCRIPTION,
    STARTED,
    FINISHED
  };
}
