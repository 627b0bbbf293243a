/*
 * Two-state report inclusion flag; InReport is zero, hence the default value.
 */
namespace WELVOLIA.Common.Enums
{
  public enum InReportMode
  {
    InReport,
    OutOfReport
  }
}
