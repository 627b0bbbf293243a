/*
 * Builds Response<T> results. Create marks success with an empty message. Error marks failure with
 * the message and sets DataOut to default(T), such as null or 0.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class ResponseFactory<T>
  {
    internal static Response<T> Create(T result)
    {
      return new Response<T>
      {
        DataOut = result,
        Message = string.Empty,
        Success = true
      };
    }

    internal static Response<T> Error(string message)
    {
      return new Response<T>()
      {
        DataOut = default(T),
        Message = message,
        Success = false
      };
    }
  }
}
