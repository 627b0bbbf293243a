namespace WELVOLIA.Common
{
  #region Enums

  /// <summary>
  /// Enumerates a set of possible operations that apply to multiple meters.
  /// </summary>
  public enum MetersComputedOperations
  {
    /// <summary>
    /// There is no computed operation on meters.
    /// </summary>
    OPERATION_NONE = 0,

    /// <summary>
    /// Sum (with possible multipliers) of meters.
    /// </summary>
    OPERATION_SUM = 1,

    /// <summary>
    /// Sum (with possible multipliers) of meters excluding Canceled Credits
    /// and Total Handpays
    /// </summary>
    OPERATION_SUM_BY_TOTAL_METER_DENOMINATION = 2,
  }
  #endregion
}
