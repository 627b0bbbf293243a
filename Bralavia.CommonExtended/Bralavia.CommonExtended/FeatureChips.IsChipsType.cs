// FeatureChips.IsChipsType(CageCurrencyType) (part of FeatureChips): the cage-currency-type form
// that ClosingStocks, CageStock and CashierSessionsReports call; the same rule as IsCageCurrencyTypeChips.
using System;
using Bralavia.Enums;

namespace Bralavia.CommonExtended
{
  public static partial class FeatureChips
  {
    public static Boolean IsChipsType(CageCurrencyType Type)
    {
      return IsCageCurrencyTypeChips(Type);
    } // IsChipsType
  } // FeatureChips
}
