namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Chooses a jackpot process: checking conditions (0) or awarding (1).
  /// </summary>
  public enum TypeProcess
  {
    CHECK_CONDITIONS = 0,
    AWARD = 1,
  }
}
