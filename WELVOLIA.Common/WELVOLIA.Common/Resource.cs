using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace WELVOLIA.Common
{
  // The part of Resource that gives every text of one culture, by name (EGMsImport
  // looks the Excel column headers up among them).
  public static partial class Resource
  {
    // The texts that stand in the resources of exactly this culture (its parents are not merged); a
    // culture without resources gives an empty dictionary.
    public static IDictionary<String, String> GetResources(CultureInfo Culture)
    {
      Dictionary<String, String> _texts;
      ResourceSet _set;

      _texts = new Dictionary<String, String>();
      _set = m_resource_manager.GetResourceSet(Culture, true, false);
      if (_set == null)
      {
        return _texts;
      }

      foreach (DictionaryEntry _entry in _set)
      {
        if (_entry.Value is String)
        {
          _texts[(String)_entry.Key] = (String)_entry.Value;
        }
      }

      return _texts;
    } // GetResources
  } // Resource
}
