namespace Bralavia.Drawings.Application.BusinessLayer.Metadata
{
  // DrawingFlagsColumns: the columns of DRAWING_FLAGS that the draw engine reads.
  public static class DrawingFlagsColumns
  {
    public const string FlagId = "DF_FLAG_ID";
    public const string FlagCount = "DF_FLAG_COUNT";
    public const string FlagCountExcluded = "DF_FLAG_COUNT_EXCLUDED";
    public const string FlagCountSpend = "DF_FLAG_COUNT_SPEND";
    public const string FlagCountAssign = "DF_FLAG_COUNT_ASSIGN";
    public const string FlagPurposeType = "DF_FLAG_PURPOSE_TYPE";
  } // DrawingFlagsColumns
}
