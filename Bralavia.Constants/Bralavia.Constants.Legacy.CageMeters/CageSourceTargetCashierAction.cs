// Whether a cage source/target concept moves cash into or out of the cashier.
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum CageSourceTargetCashierAction
  {
    CashIn = 0,
    CashOut = 1,
    NotApply = 2
  } // CageSourceTargetCashierAction
}
