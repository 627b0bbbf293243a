/*
 * Common outcome fields: a numeric code, a success flag, a message and an extended message.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalResponseBase : object
  {
    public string Message { get; set; }
    public int Code { get; set; }
    public bool Success { get; set; }
    public string MessageExtended { get; set; }
  }
}
