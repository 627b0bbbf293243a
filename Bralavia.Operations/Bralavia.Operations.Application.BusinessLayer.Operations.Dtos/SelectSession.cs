using System;

namespace Bralavia.Operations.Application.BusinessLayer.Operations.Dtos
{
  // A play session picked to be moved to another account (see WELVOLIA.Common.AssignSessions).
  public class SelectSession
  {
    public Int64 IdSession { get; set; }
    public Int64 IdAccount { get; set; }
    public Int32 IdTerminal { get; set; }
    public String AccountName { get; set; }
    public DateTime EndSession { get; set; }
    public Decimal BetAmount { get; set; }
    public Int32 PlayedCount { get; set; }
  } // SelectSession
}
