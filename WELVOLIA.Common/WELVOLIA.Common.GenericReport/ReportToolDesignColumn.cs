// One column of a report tool sheet: its code, label in the GUI language and format.
namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolDesignColumn
  {
    public string ColumnName
    {
      get
      {
        return LanguageResources.GetLabel();
      }
    }

    public string Code { get; set; }

    public LanguageResources LanguageResources { get; set; }

    public ReportToolFormat Format { get; set; }
    public EquityMatchType EquityMatchType { get; set; }
  } // ReportToolDesignColumn
}
