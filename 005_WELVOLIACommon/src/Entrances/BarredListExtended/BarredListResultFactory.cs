using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Factory for BarredListService
  /// </summary>
  public class BarredListResultFactory<T>
  {
    /// <summary>
    /// Create a new instance for BarredListResult
    /// </summary>
    /// <param name="result">Result Type to set in Result</param>
    /// <param name="success">True if operation is Ok</param>
    /// <returns>New BarredListResult</returns>
    public static BarredListResult<T> Create(T result, Boolean success)
    {
      return new BarredListResult<T> { Result = result, Success = success };
    }
  }
}
