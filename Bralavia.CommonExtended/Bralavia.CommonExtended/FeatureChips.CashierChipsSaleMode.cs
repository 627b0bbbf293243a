// FeatureChips.CashierChipsSaleMode (part of FeatureChips): whether the cashier sells chips
// (general param GamingTables / Cashier.Mode) with the chips feature on.
using System;
using WELVOLIA.Common;

namespace Bralavia.CommonExtended
{
  public static partial class FeatureChips
  {
    /// <summary>
    /// The cashier chips sale mode; DefaultValue where the general param is not set
    /// </summary>
    public static Boolean CashierChipsSaleMode(Boolean DefaultValue = false)
    {
      if (!IsFeatureChipsEnabled)
      {
        return false;
      }

      return GeneralParam.GetBoolean("GamingTables", "Cashier.Mode", DefaultValue);
    } // CashierChipsSaleMode
  } // FeatureChips
}
