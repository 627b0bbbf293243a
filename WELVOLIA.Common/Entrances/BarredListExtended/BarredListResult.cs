using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Contains the operation result 
  /// </summary>
  /// <typeparam name="T">Result type</typeparam>
  public class BarredListResult<T>
  {
    /// <summary>
    /// Result value
    /// </summary>
    public T Result { get; set; }
    /// <summary>
    /// success operation
    /// </summary>
    public Boolean Success { get; set; }
  }
}
