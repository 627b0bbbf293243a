/*
 * Builds an ErrorDetail that pairs an error description with its row number.
 */
using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public class ErrorDetailFactory
  {
    internal static ErrorDetail Create(String description, Int32 rowNumber)
    {
      return new ErrorDetail() { DescriptionError = description, RowNumber = rowNumber };
    }
  }
}
