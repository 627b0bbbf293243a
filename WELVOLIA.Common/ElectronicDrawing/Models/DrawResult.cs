/*
 * Outcome of a draw execution: a result code plus the entries, as built by DrawResultFactory.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  using Bralavia.Constants.Legacy;

  public class DrawResult
  {
    public long DrawExecutionID { get; set; }
    public IList<DrawExecutionEntry> Entries { get; set; }
    public ElectronicDrawing.DrawResultCode Code { get; set; }
  }
}
