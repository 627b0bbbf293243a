/*
 * Identifies a reservation by terminal id, terminal name and account id.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalReservedRequest : object
  {
    public int TerminalID { get; set; }
    public long AccountID { get; set; }
    public string TerminalName { get; set; }
  }
}
