namespace Bralavia.Drawings.Application.Records
{
  // DrawingTables: the tables whose records the draw engine reads.
  public static class DrawingTables
  {
    public const string DrawingFlags = "DRAWING_FLAGS";
  } // DrawingTables
}
