/*
 * Common response fields: numeric code, message, success flag and an extended message.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalResponseBase
  {
    /// <summary>
    /// Code request
    /// </summary>
    public string Message { get; set; }

    public int Code { get; set; }

    public bool Success { get; set; }

    public string MessageExtended { get; set; }

  }
}
