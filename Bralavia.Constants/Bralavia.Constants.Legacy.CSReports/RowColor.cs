// Colour of a flash report row (stored as Int32 in the report's colour column). Numbers of the copy
// in 005 CSReports/FlashReport.cs; GREY follows.
namespace Bralavia.Constants.Legacy.CSReports
{
  public enum RowColor
  {
    NONE = 0,
    YELLOW = 1,
    ORANGE = 2,
    GREY = 3
  } // RowColor
}
