using System;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Custom filter that adds a from and to date pair.
  /// </summary>
  public class ReportToolFromToDateFilter : ReportToolCustomFilter
  {
    public DateTime From { get; set; }
    public DateTime To { get; set; }
  }
}
