/*
 * Carries one report's URL and menu placement numbers; ReportName is not stored but read from
 * Language on each access, so Language must be set.
 */
using System;

namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolConfigOnlyPowerBIDTO
  {
    public Int32 ReportID { get; set; }
    public String ReportName
    {
      get { return this.Language.GetLabel(); }
    }
    public LanguageResources Language { get; set; }
    public String Url { get; set; }
    public Int32 MenuOrder { get; set; }
    public Int32 SubmenuOrder { get; set; }
    public Int32 MenuNLS { get; set; }
    public Int32 FormId { get; set; }
  }
}
