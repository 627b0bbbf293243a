using System;

namespace Bralavia.Enums
{
  // CurrencyExchangeTypeExtensions: the chip check of FeatureChips, called on a CurrencyExchangeType.
  public static class CurrencyExchangeTypeExtensions
  {
    public static Boolean IsCurrencyExchangeTypeChips(this CurrencyExchangeType Type)
    {
      return Bralavia.CommonExtended.FeatureChips.IsCurrencyExchangeTypeChips(Type);
    } // IsCurrencyExchangeTypeChips
  } // CurrencyExchangeTypeExtensions
}
