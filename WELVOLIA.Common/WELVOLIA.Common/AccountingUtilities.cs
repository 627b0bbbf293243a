// AccountingUtilities: the rounding the cashier applies to amounts it posts (the tax of a redeemed prize).
using System;

namespace WELVOLIA.Common
{
  public static class AccountingUtilities
  {
    // Rounds an amount to cents, halves away from zero (as the cashier splits round): 10.005 gives 10.01.
    public static Decimal RoundCurrency(Decimal Amount)
    {
      return Math.Round(Amount, 2, MidpointRounding.AwayFromZero);
    } // RoundCurrency
  } // AccountingUtilities
}
