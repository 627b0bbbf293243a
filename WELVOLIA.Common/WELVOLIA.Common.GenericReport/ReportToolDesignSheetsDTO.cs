// One sheet of a report tool report: its name in the GUI language and its columns.
namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolDesignSheetsDTO
  {
    public string SheetName
    {
      get
      {
        return this.LanguageResources.GetLabel();
      }
    }

    public LanguageResources LanguageResources { get; set; }
    public ReportToolDesignColumn[] Columns { get; set; }
  } // ReportToolDesignSheetsDTO
}
