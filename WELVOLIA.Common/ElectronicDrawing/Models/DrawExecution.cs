using System;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  using Bralavia.Constants.Legacy;

  /// <summary>
  /// This class is like a POCO, but he "id" properties and
  /// StatusDate are mutable for new objects
  /// </summary>
  public class DrawExecution
  {
    /// <summary>
    /// Status and StatusDate come from the stored execution; a brand-new one has only Status set to
    /// Created.
    /// </summary>
    public long ID { get; set; }
    public long DrawID { get; set; }
    public int UserID { get; set; }
    public ElectronicDrawing.ExecutionDrawStatus Status { get; set; }
    public DateTime StatusDate { get; set; }
    public string Comment { get; set; }
  }
}
