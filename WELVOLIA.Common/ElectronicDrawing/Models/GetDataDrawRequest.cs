namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  using static Bralavia.Constants.Legacy.ElectronicDrawing;

  /// <summary>
  /// Hold all values needed to retrieve the data by executing or preview.
  /// </summary>
  public class GetDataDrawRequest
  {
    /// <summary>
    /// Draw execution configuration
    /// </summary>
    public DrawExecution DrawExecution { get; set; }

    /// <summary>
    /// Origen execution type. Execute of Preview
    /// </summary>
    public OrigenExecutionType OrigenType { get; set; }
  }
}
