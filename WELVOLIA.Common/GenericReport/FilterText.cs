/*
 * Two text holders whose Label is read from the assigned LanguageResources on every access, so
 * reading Label before LanguageResources is set throws a NullReferenceException.
 */
using System;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Report Tool Custom Text Filter
  /// </summary>
  public class ReporToolItemText
  {
    public String Label
    {
      get { return this.LanguageResources.GetLabel(); }
    }

    public LanguageResources LanguageResources { get; set; }
  }

  public class ReportToolFilterText
  {
    public String Label
    {
      get { return this.LanguageResources.GetLabel(); }
    }

    public LanguageResources LanguageResources { get; set; }
  }
}
