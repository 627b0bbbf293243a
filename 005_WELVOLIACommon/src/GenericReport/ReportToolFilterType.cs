/*
 * Report filter kinds numbered from 1; the zero default matches no member.
 */
namespace WELVOLIA.Common.GenericReport
{
  public enum ReportToolFilterType
  {
    MonthYear = 1,
    FromToDate = 2,
    CustomFilters = 3
  }
}
