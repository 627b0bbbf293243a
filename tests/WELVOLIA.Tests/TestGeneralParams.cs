using System;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace WELVOLIA.Tests
{
  // The general params are process-wide: each test sets the ones it reads through this one helper.
  internal static class TestGeneralParams
  {
    private static readonly Object m_lock = new Object();

    // Adds the given "Group.Subject" values to the process-wide general params (keeping the others); a null
    // value takes the param out.
    public static void Set(IDictionary<String, String> Values)
    {
      lock (m_lock)
      {
        GeneralParamDictionary _params = new GeneralParamDictionary();
        foreach (KeyValuePair<String, String> _pair in GeneralParam.m_params)
        {
          _params[_pair.Key] = _pair.Value;
        }
        foreach (KeyValuePair<String, String> _pair in Values)
        {
          if (_pair.Value == null)
          {
            _params.Remove(_pair.Key);
          }
          else
          {
            _params[_pair.Key] = _pair.Value;
          }
        }
        GeneralParam.ReloadGPFromPromobox(_params);
        GeneralParam.SetDataAvaiable();
      }
    }
  }
}
