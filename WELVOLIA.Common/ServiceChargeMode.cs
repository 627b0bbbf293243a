namespace WELVOLIA.Common
{
  /// <summary>
  /// None is zero; the two enabled modes differ only in when the prize is computed, at deposit or
  /// at recharge.
  /// </summary>
  public enum ServiceChargeMode
  {
    None = 0                              //! Select the service charge that will be applied - None
    , EnabledPrizeComputedOnDeposit = 1   //! Select the service charge that will be applied - Enabled - The prize on the bill is calculated when the bills are paid
    , EnabledPrizeComputedOnRecharge = 2  //! Select the service charge that will be applied - Enabled - The prize on the bill is calculated when the recharge is done
  }
}
