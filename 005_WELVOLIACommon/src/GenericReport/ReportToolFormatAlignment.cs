/*
 * Column alignments numbered 1 to 3; the zero default is not a defined alignment.
 */
namespace WELVOLIA.Common.GenericReport
{
  public enum ReportToolFormatAlignment
  {
    Left = 1,
    Center = 2,
    Right = 3
  }
}
