namespace Bralavia.Drawings.Application.DataAccessLayer.Model
{
  // DrawingFlags: a row of the drawing flags of a draw.
  public class DrawingFlags
  {
    public int? FlagCount { get; set; }
    public int? FlagCountAssign { get; set; }
    public int? FlagCountExcluded { get; set; }
    public int? FlagCountSpend { get; set; }
    public long FlagId { get; set; }
    public int FlagPurposeType { get; set; }
  } // DrawingFlags
}
