namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DrawingFlagsDto: an account flag a draw requires, assigns, excludes or spends.
  public class DrawingFlagsDto
  {
    public int? FlagCount { get; set; }
    public int? FlagCountAssign { get; set; }
    public int? FlagCountExcluded { get; set; }
    public int? FlagCountSpend { get; set; }
    public long FlagId { get; set; }
    public int FlagPurposeType { get; set; }
  } // DrawingFlagsDto
}
