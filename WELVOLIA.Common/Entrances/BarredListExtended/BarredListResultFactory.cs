using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Pairs a result value with a success flag in a single step.
  /// </summary>
  public class BarredListResultFactory<T>
  {
    /// <summary>
    ///  Create a new instance of BarredListResult with the result and success parameters
    /// </summary>
    /// <param name="result">result value</param>
    /// <param name="success">success of the operation</param>
    /// <returns>instance of BarredListResult</returns>
    public static BarredListResult<T> Create(T result, Boolean success)
    {
      return new BarredListResult<T>() { Result = result, Success = success };
    }
  }
}
