using System;

namespace Bralavia.CommonExtended
{
  // The type of Currency.FormatGetFormattedDecimalsDelegate: the decimals an amount in that ISO code is shown with.
  public partial class Format
  {
    public delegate int GetFormattedDecimalsDelegate(string IsoCode);
  } // Format
}
