namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  /// <summary>
  /// This class is like a POCO, but he "id" properties are mutable for new objects
  /// </summary>
  public class Entry
  {
    /// <summary>
    /// FirstNumber and LastNumber bound an inclusive range of numbers.
    /// </summary>
    public long ID { get; set; }
    public long FirstNumber { get; set; }
    public long LastNumber { get; set; }
  }
}
