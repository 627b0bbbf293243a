namespace WELVOLIA.Common
{
  // The alignment of a report column (ColumnSettings).
  public enum ColumnAlign
  {
    Left = 0,
    LeftCenter = 1,
    Center = 2,
    Right = 3,
    RightCenter = 4,
  }
}
