// CashInTaxSplitMode: how the cash-in tax of a venue splits, read from its CashInTaxMode bit
// (0 when the bit is off, 1 when it is on; GetMexicoRouteParams).
using System;

namespace WELVOLIA.Common
{
  public enum CashInTaxSplitMode : byte
  {
    SplitA = 0,
    SplitAAndSplitB = 1
  } // CashInTaxSplitMode
}
