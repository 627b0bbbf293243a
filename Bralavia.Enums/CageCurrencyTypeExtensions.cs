using System;

namespace Bralavia.Enums
{
  // CageCurrencyTypeExtensions: the chip checks and conversions of FeatureChips, called on a CageCurrencyType.
  public static class CageCurrencyTypeExtensions
  {
    // One of the three chip kinds (redeemable, non redeemable, color).
    public static Boolean IsChipsType(this CageCurrencyType Type)
    {
      return Bralavia.CommonExtended.FeatureChips.IsCageCurrencyTypeChips(Type);
    } // IsChipsType

    public static Boolean IsCageCurrencyTypeChips(this CageCurrencyType Type)
    {
      return Bralavia.CommonExtended.FeatureChips.IsCageCurrencyTypeChips(Type);
    } // IsCageCurrencyTypeChips

    public static CurrencyExchangeType ConvertToCurrencyExchangeType(this CageCurrencyType Type)
    {
      return Bralavia.CommonExtended.FeatureChips.ConvertToCurrencyExchangeType(Type);
    } // ConvertToCurrencyExchangeType
  } // CageCurrencyTypeExtensions
}
