namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Describes process type
  /// </summary>
  public enum TypeProcess
  {
    /// <summary>
    /// CHECK_CONDITIONS is 0, the default process type.
    /// </summary>
    CHECK_CONDITIONS = 0,
    AWARD = 1,
  }


}
