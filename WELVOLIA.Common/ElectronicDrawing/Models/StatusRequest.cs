/*
 * Names the draw execution whose status is changed, with user and entry count.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  public class StatusRequest
  {
    public long DrawExecutionID { get; set; }
    public int UserID { get; set; }
    public int TotalEntries { get; set; }
  }
}
