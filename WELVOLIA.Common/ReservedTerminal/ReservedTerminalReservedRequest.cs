/*
 * Identifies a reservation by terminal ID, account ID and terminal name.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalReservedRequest
  {
    public int TerminalID { get; set; }

    public long AccountID { get; set; }

    public string TerminalName { get; set; }
  }
}
