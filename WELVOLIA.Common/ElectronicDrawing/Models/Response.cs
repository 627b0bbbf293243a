/*
 * Result wrapper: callers check Success before DataOut; Message explains failures.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  public class Response<T>
  {
    public bool Success { get; set; }
    public string Message { get; set; }
    public T DataOut { get; set; }
  }
}
