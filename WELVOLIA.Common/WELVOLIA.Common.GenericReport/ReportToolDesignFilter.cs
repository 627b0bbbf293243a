// One filter control of a report tool report: its control type, label, stored procedure parameter
// and source of items.
namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolDesignFilter
  {
    public ReportToolTypeControl TypeControl { get; set; }
    public ReporToolTextControl TextControl { get; set; }
    public ReportToolParameterStoredProcedure ParameterStoredProcedure { get; set; }

    public Property[] Propertys { get; set; }
    public Method[] Methods { get; set; }
    public TypeSourceItems TypeSource { get; set; }
    public string Query { get; set; }
    public Item[] Items { get; set; }

    public string Value { get; set; }
  } // ReportToolDesignFilter
}
