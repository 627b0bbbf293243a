using System;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  /// <summary>
  /// This class is a POCO (Plain Old C# Object).
  /// </summary>
  public class Patron
  {
    public long ID { get; set; }
    public string FullName { get; set; }
    /// <summary>
    /// Filled from the execution time of the entry that was read.
    /// </summary>
    public DateTime WinnerDate { get; set; }
  }
}
