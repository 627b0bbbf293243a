namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Describes available types of Jackpot meters.
  /// </summary>
  public enum JackpotMeterType
  {
    /// <summary>
    /// Undefined
    /// </summary>
    None = 0,
    /// <summary>
    /// Identified by working-day.
    /// </summary>
    ByWorkingDay = 1
  }
}
