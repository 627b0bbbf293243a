// Format (part): an amount as text the way the Currency struct writes it, with or without the currency
// symbol (the gift names PlayerGiftBusinessLogic builds for a points redemption).
using System;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public partial class Format
  {
    /// <summary>
    /// The amount written by Currency.ToString(ShowCurrencySymbol): with the symbol, or trimmed of it
    /// </summary>
    public static String FormatCurrency(Decimal Amount, Boolean ShowCurrencySymbol)
    {
      return ((Currency)Amount).ToString(ShowCurrencySymbol);
    } // FormatCurrency
  } // Format
}
