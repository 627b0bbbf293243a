/*
 * Creates a blank BarredList for each row read from the spreadsheet.
 */
using System;
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public class BarredListFactory
  {
    internal static BarredList Create()
    {
      // An UNKNOWN BarType adds no bar-type condition to the match filter.
      return new BarredList() { BarType = ENUM_BLACKLIST_REASON.UNKNOWN, Action = ActionExtendImport.Unknown };
    }
  }
}
