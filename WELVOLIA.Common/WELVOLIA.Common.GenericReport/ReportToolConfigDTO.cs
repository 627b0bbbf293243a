// Configuration of one report tool report (a REPORT_TOOL_CONFIG row): menu, name, stored procedure,
// sheets, filters, header and footer.
using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolConfigDTO
  {
    #region Properties
    public int ReportID { get; set; }
    public int FormID { get; set; }

    /// <summary>
    /// Depends on Language being set, otherwise reading the name throws.
    /// </summary>
    public string ReportName { get { return Language.GetLabel(); } }

    public String StoreName { get; set; }

    public LocationMenu LocationMenu { get; set; }
    public LocationMenuMultiSite LocationMenuMultiSite { get; set; }

    public LanguageResources Language { get; set; }

    public ReportToolDesignSheetsDTO[] Sheets { get; set; }
    public ReportToolDesignFilterDTO Filters { get; set; }

    public ENUM_FEATURES ModeType { get; set; }
    public bool IsExecute { get; set; }

    public String Header { get; set; }
    public String Footer { get; set; }
    #endregion
  } // ReportToolConfigDTO
}
