using System;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  /// <summary>
  /// This class is like a POCO, but he "id" properties are mutable for new objects
  /// </summary>
  public class DrawExecutionEntry
  {
    /// <summary>
    /// Patron, Entry and Session are all built from the same data row.
    /// </summary>
    public long ID { get; set; }
    public long DrawExecutionID { get; set; }
    public bool IsWinner { get; set; }
    public DateTime DateTime { get; set; }
    public Patron Patron { get; set; }
    public Entry Entry { get; set; }
    public PlaySession Session { get; set; }
  }
}
