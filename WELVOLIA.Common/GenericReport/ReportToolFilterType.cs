/*
 * Selects how a report is filtered: by month and year, by a date range, or by custom filters.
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
