// ChipsSaleAction: what a chips operation of the cashier does; the hourly score report passes it as @pChipRE.
namespace WELVOLIA.Common
{
  public enum ChipsSaleAction
  {
    // The number the older GetHourlyScoreReport uses (@pChipRE = CageCurrencyType.ChipsRedimible, 1001)
    ChipPurchase = (System.Int32)Bralavia.Enums.CageCurrencyType.ChipsRedimible,
  } // ChipsSaleAction
}
