/*
 * Base response extended with a typed Result payload.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalResponse<T> : ReservedTerminalResponseBase
  {
    public T Result { get; set; }
  }
}
