// FeatureChips.IsIntegratedChipAndCreditOperations (part of FeatureChips): whether chips are
// bought and sold against the player's account credit (chips sale with recharge, chips purchase with cash out).
using System;

namespace Bralavia.CommonExtended
{
  public static partial class FeatureChips
  {
    /// <summary>
    /// True when the cashier sells chips with the chips feature on and the account is a player's,
    /// not a virtual cashier or terminal account
    /// </summary>
    public static Boolean IsIntegratedChipAndCreditOperations(Boolean IsVirtualCard)
    {
      if (IsVirtualCard)
      {
        return false;
      }

      return CashierChipsSaleMode(false);
    } // IsIntegratedChipAndCreditOperations
  } // FeatureChips
}
