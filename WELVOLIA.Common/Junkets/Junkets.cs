/*
 * Holds a junket operation's success flag, message and label, plus a pending-or-paid status.
 */
namespace WELVOLIA.Common.Junkets
{
  public struct JunketsResponse
  {
    public bool Success;
    public string Message;
    public string Label;
  }

  public enum Status
  {
    Pending = 0,
    Paid = 1,
  }
}
