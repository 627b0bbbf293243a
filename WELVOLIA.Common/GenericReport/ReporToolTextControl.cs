/*
 * A text control whose Label is fetched from LanguageResources on every read, so LanguageResources
 * must be assigned first.
 */
using System;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// ReportTool Text Control.
  /// </summary>
  public class ReporToolTextControl
  {
    public String Label
    {
       get { return this.LanguageResources.GetLabel(); }
    }

    public LanguageResources LanguageResources { get; set; }
  }
}
