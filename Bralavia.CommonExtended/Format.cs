using System;

namespace Bralavia.CommonExtended
{
  // The delegate type of Currency.FormatGetFormattedDecimalsDelegate (from 005 Format.cs), part of 001's Format.
  public partial class Format
  {
    public delegate int GetFormattedDecimalsDelegate(string IsoCode);
  } // Format
}
