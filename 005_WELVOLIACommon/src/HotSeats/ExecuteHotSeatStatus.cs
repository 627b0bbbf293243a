namespace WELVOLIA.Common.HotSeats
{
  /// <summary>
  /// PendingValidation is 0, so a new request starts there by default; the states then run to
  /// Validated and Relaunched.
  /// </summary>
  public enum ExecuteHotSeatStatus
  {
    /// <summary>
    /// Initial state after request.
    /// </summary>
    PendingValidation = 0,
    /// <summary>
    /// State after screen validation ok.
    /// </summary>
    Validated = 1,
    /// <summary>
    /// State after doing the relaunch.
    /// </summary>
    Relaunched = 2
  }
}
