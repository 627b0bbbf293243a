namespace WELVOLIA.Common
{
  public enum PrizeComputationMode
  {
    /// <summary>
    /// Zero is the default mode when no value is set.
    /// </summary>
    RecalculateInitialCashInEveryTime = 0,
    KeepCountingInitialCashIn = 1,
    WithoutDevolution = 2,
    KeepCountingForever = 3
  }
}
