/*
 * Builds a Warning that pairs a message with its row number.
 */
using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public class WarningFactory
  {
    internal static Warning Create(String message, Int32 rowNumer)
    {
      return new Warning() { Message = message, RowNumber = rowNumer };
    }
  }
}
