using System.Collections.Generic;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  /// <summary>
  /// This class is like a POCO, but methods "Create" is in
  /// ElectronicDrawing.Factories.GetDataDrawResultFactory class
  /// </summary>
  public class GetDataDrawResult
  {
    /// <summary>
    /// Built from the first and second tables of the data set, in that order.
    /// </summary>
    public IList<DrawExecutionEntry> Entries { get; set; }
    public IList<Patron> PreviousWinners { get; set; }
  }
}
