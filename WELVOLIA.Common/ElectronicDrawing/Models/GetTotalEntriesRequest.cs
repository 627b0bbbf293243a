namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  using static Bralavia.Constants.Legacy.ElectronicDrawing;

  /// <summary>
  /// Hold all values needed to get the total entries.
  /// </summary>
  public class GetTotalEntriesRequest
  {
    /// <summary>
    /// Electronic Draw ID
    /// </summary>
    public long DrawID { get; set; }

    /// <summary>
    /// Execute ID, you can get from a previous call, or, optional can be a value 0
    /// </summary>
    public long ExecuteID { get; set; }

    /// <summary>
    /// Origen execution type. Execute of Preview
    /// </summary>
    public OrigenExecutionType OrigenType { get; set; }
  }
}
