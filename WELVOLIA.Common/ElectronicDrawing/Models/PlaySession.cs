/*
 * Play-session details of an entry; a null ID means the row had none.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  public class PlaySession
  {
    public long? ID { get; set; }
    public int? TerminalID { get; set; }
    public string FloorID { get; set; }
    public int Source { get; set; }
  }
}
