using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Factory for ErrorDetail objetcts
  /// </summary>
  public class ErrorDetailFactory
  {
    /// <summary>
    /// Create a new ErrorDetail instance
    /// </summary>
    /// <param name="description">Error description</param>
    /// <param name="rowNumber">Row number</param>
    /// <returns>New ErrorDetail instance</returns>
    internal static ErrorDetail Create(String description, Int32 rowNumber)
    {
      return new ErrorDetail
      {
        DescriptionError = description,
        RowNumber = rowNumber
      };
    }
  }
}
