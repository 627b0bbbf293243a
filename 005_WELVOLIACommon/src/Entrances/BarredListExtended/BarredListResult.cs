using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Return a result by operation
  /// </summary>
  /// <typeparam name="T">Result type</typeparam>
  public class BarredListResult<T>
  {
    public T Result { get; set; }

    public Boolean Success { get; set; }
  }
}
