/*
 * Carries per-account entry counts for one draw; Id is nullable, so it can be left unset.
 */
using System;

namespace WELVOLIA.Common
{
  public class DrawPendingTicketsNotification
  {
    public Nullable<Int64> Id { get; set; }
    public Int64 AccountId { get; set; }
    public Int64 DrawId { get; set; }
    public String DrawName { get; set; }
    public Int64 NewEntries { get; set; }
    public Int64 TotalEntries { get; set; }
  }
}
