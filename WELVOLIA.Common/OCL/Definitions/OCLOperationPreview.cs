/*
 * Carries an HTML string together with a string-keyed dictionary of decimal amounts.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.OCL.Definitions
{
  public class OCLOperationPreview
  {
    public string HTML;
    public Dictionary<string, decimal> Fields;
  }
}
