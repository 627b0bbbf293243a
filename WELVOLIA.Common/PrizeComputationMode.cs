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
    KeepCountingForever = 3,
    // The names the callers use for the same modes; mode 4 is the account-level bucket logic of the
    // PrizeComputationMode4_ methods.
    DoNotAddPromoNR = KeepCountingInitialCashIn,
    KeepDevolution = KeepCountingForever,
    AccountLevel = 4,
    WithBucketLogic = AccountLevel
  }
}
