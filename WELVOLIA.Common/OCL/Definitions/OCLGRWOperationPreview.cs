/*
 * Carries an HTML string together with a string-keyed dictionary of Type/Value entries.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.OCL.Definitions
{
  public class OCLGRWOperationPreview
  {
    public string HTML;
    public Dictionary<string, OCLDictionaryEntryCommon> Balance;
  }
}
