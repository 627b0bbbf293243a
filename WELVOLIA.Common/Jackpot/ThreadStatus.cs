namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// IDLE, CHECK and ERROR states, numbered 0 to 2. IDLE is the default.
  /// </summary>
  public enum ThreadStatus
  {
    IDLE = 0,
    CHECK = 1,
    ERROR = 2,
  }
}
