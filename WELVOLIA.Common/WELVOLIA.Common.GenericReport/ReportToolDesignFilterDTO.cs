// The filters of a report tool report: type, controls, label and the variables shown in header and
// footer.
using System;

namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolDesignFilterDTO
  {
    public Boolean ShowPrint { get; set; }
    public VariableDTO[] Variables { get; set; }

    public ReportToolFilterType FilterType { get; set; }
    public ReportToolDesignFilter[] Filters { get; set; }
    public ReportToolFilterText FilterText { get; set; }
  } // ReportToolDesignFilterDTO
}
