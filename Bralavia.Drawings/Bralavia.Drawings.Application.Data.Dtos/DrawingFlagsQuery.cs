namespace Bralavia.Drawings.Application.Data.Dtos
{
  // DrawingFlagsQuery: which flags of a draw to read: the draw, and one purpose type or all of them.
  public class DrawingFlagsQuery
  {
    public long DrawingId { get; set; }
    public int? PurposeType { get; set; }
  } // DrawingFlagsQuery
}
