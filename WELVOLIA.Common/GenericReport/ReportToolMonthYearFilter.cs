using System;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Custom filter that adds month and year values.
  /// </summary>
  public class ReportToolMonthYearFilter : ReportToolCustomFilter
  {
    public Int32 Month { get; set; }
    public Int32 Year { get; set; }
  }
}
