/*
 * Fills a ReservedTerminalResponse<T> from its arguments in one call. When messageExtended is
 * omitted it is an empty string, not null.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalResponseFactory<T> : object
  {
    public static ReservedTerminalResponse<T> Create(T result, int code, string message, bool success, string messageExtended = "")
    {
      return new ReservedTerminalResponse<T>()
      {
       Code = code,
       Message = message,
       Success = success,
       Result = result,
       MessageExtended = messageExtended
      };
    }
  }
}
