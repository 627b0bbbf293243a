using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Represent the factory for create instance of Warning
  /// </summary>
  public class WarningFactory
  {
    /// <summary>
    /// Create a instance of Warning.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="rowNumer"></param>
    /// <returns></returns>
    internal static Warning Create(String message, Int32 rowNumer)
    {
      // Both arguments are stored as given; no check is made on the message or the row number.
      return new Warning
      {
        Message = message,
        RowNumber = rowNumer
      };
    }
  }
}
