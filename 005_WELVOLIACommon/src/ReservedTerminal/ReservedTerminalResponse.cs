/*
 * The base response fields plus a Result payload of any type.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalResponse<T> : WELVOLIA.Common.ReservedTerminal.ReservedTerminalResponseBase
  {
    public T Result { get; set; }
  }
}
