/*
 * Keeps process-wide general parameters as text keyed "Group.Subject" and converts them to typed
 * values. A caller's default is used when a value is missing, empty or does not parse. A loader
 * swaps in a whole dictionary with ReloadGPFromPromobox and then calls SetDataAvaiable; until that
 * event is set, every read through Value blocks, except when the executable path contains
 * devenv.exe. Reads hold the reader lock and the swap holds the writer lock, so a reader sees
 * either the old dictionary or the new one.
 */
using System;
using System.Data;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public static partial class GeneralParam
  {       
    const Int32 NUM_COLUMNS = 3;
    
    public enum COLUMN_NAME
    {
      Group = 0,
      Subject = 1, 
      Value = 2,
      // Names the 006 callers use for the same three columns (GENERAL_PARAMS.GP_GROUP_KEY, GP_SUBJECT_KEY,
      // GP_KEY_VALUE) of an AddToList entry.
      GROUP_KEY = Group,
      SUBJECT_KEY = Subject,
      KEY_VALUE = Value,
      VALUE = Value,
      GP_GROUP_KEY = Group,
      GP_SUBJECT_KEY = Subject,
      GP_KEY_VALUE = Value
    }

    /// <summary>
    /// Manual-reset, so once set it lets every current and later Value call through; this code
    /// never resets it, so later reloads leave readers unblocked.
    /// </summary>
    public static ManualResetEvent m_ev_data_available = new ManualResetEvent(false);
    /// <summary>
    /// Replaced as a whole by ReloadGPFromPromobox rather than edited, and read only under
    /// m_rw_lock.
    /// </summary>
    public static GeneralParamDictionary m_params = new GeneralParamDictionary();
    public static ReaderWriterLock m_rw_lock = new ReaderWriterLock();

    /// <summary>
    /// Gets a typed general parameter.
    /// 
    /// If the type parameter is not supported, the default value will be returened.
    /// </summary>
    /// <typeparam name="T">The return type</typeparam>
    /// <param name="GroupKey">First part of the dot separated identifier of the GP</param>
    /// <param name="SubjectKey">Second part of the dot separated identifier of the GP</param>
    /// <param name="DefaultValue">The default value to be returned if there is no value in the globlal parameter list </param>
    /// <returns>The General Params value</returns>
    public static T Get<T>(string GroupKey, string SubjectKey, T DefaultValue)
    {
      // A T with no branch, such as double, and any exception thrown on the way both end at the
      // default. Example: Get<bool>("A","B",false) with text "2" goes through GetInt32 and returns
      // true, while "true" is not an integer and returns false.
      try
      {
        Type _type = typeof(T);

        // Suppress only a very specific warning
        #pragma warning disable 1718
        if (_type == typeof(bool) || _type == typeof(Boolean))
        {
          return (T)(object)GetBoolean(GroupKey, SubjectKey, (bool)(object)DefaultValue);
        }
        if (_type == typeof(string) || _type == typeof(string))
        {
          return (T)(object)GetString(GroupKey, SubjectKey, (string)(object)DefaultValue);
        }
        if (_type == typeof(int) || _type == typeof(int))
        {
          return (T)(object)GetInt32(GroupKey, SubjectKey, (int)(object)DefaultValue);
        }
        if (_type == typeof(long) || _type == typeof(long))
        {
          return (T)(object)GetInt64(GroupKey, SubjectKey, (long)(object)DefaultValue);
        }
        if (_type == typeof(decimal) )
        {
          return (T)(object)GetDecimal(GroupKey, SubjectKey, (decimal)(object)DefaultValue);
        }
        if (_type == typeof(Currency))
        {
          return (T)(object)GetCurrency(GroupKey, SubjectKey, (Currency)(object)DefaultValue);
        }
        #pragma warning restore 1718
      }
      catch 
      {
      }

      return DefaultValue;
    }

    /// <summary>
    /// Builds one row whose positions follow COLUMN_NAME: group, subject, value.
    /// </summary>
    public static String[] AddToList(string GroupKey, string SubjectKey, string Value)
    {
      return new string[] { GroupKey, SubjectKey, Value };
    }

    /// <summary>
    /// Only swaps the dictionary and does not set m_ev_data_available, so callers blocked in Value
    /// stay blocked until SetDataAvaiable runs.
    /// </summary>
    public static void ReloadGPFromPromobox(GeneralParamDictionary DictionaryGP)
    {
      try
      {
        GeneralParam.m_rw_lock.AcquireWriterLock(Timeout.Infinite);
        GeneralParam.m_params = DictionaryGP;
      }
      finally
      {
        GeneralParam.m_rw_lock.ReleaseWriterLock();
      }
    }

    public static void SetDataAvaiable()
    {
      GeneralParam.m_ev_data_available.Set();
    }

    public static Boolean IsDesignMode()
    {
      // Matches devenv.exe anywhere in the path, ignoring case.
      if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1 )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Joins the keys with a dot, so "TITO" and "Tickets.Location" read "TITO.Tickets.Location". A
    /// missing key and an empty value both return an empty string, which every getter treats as a
    /// request for its default. Outside design mode, the wait for the data event has no timeout.
    /// </summary>
    public static string Value(string groupKey, string subjectKey)
    {
      string _value;
      string _index;

      if (!IsDesignMode())
      {
        m_ev_data_available.WaitOne();
      }
      _index = groupKey + "." + subjectKey;

      try
      {
        GeneralParam.m_rw_lock.AcquireReaderLock(Timeout.Infinite);
        if (!m_params.TryGetValue(_index, out _value))
        {
          _value = String.Empty;
        }
      }
      finally
      {
        GeneralParam.m_rw_lock.ReleaseReaderLock();
      }

      return _value;
    }


    /// <summary>
    /// Empty or non-integer text returns the default unchanged; only a parsed value is clamped.
    /// Example: with range 1 to 10, "25" becomes 10 and "-3" becomes 1, while "abc" returns the
    /// default even if it lies outside the range.
    /// </summary>
    public static int GetInt32(string groupKey, string subjectKey, int defaultValue, int minValue, int maxValue)
    {
      int _value;
      string _text = Value(groupKey, subjectKey);
      if (string.IsNullOrEmpty(_text))
      {
        return defaultValue;
      }
      if (!int.TryParse(_text, out _value))
      {
        return defaultValue;
      }
      if (_value < minValue)
      {
        _value = minValue;
      }
      if (_value > maxValue)
      {
        _value = maxValue;
      }
      return _value;
    }
    public static int GetInt32(string GroupKey, string SubjectKey)
    {
      return GetInt32(GroupKey, SubjectKey, 0,
                            Int32.MinValue, Int32.MaxValue);
    } // GetInt32

    public static int GetInt32(string GroupKey, string SubjectKey, int DefaultValue)
    {
      return GetInt32(GroupKey, SubjectKey, DefaultValue,
                            Int32.MinValue, Int32.MaxValue);
    } // GetInt32

    /// <summary>
    /// Any non-zero integer is true; text that is not an integer, such as "true", yields the
    /// default.
    /// </summary>
    public static bool GetBoolean(string GroupKey, string SubjectKey, bool DefaultValue)
    {
      return GetInt32(GroupKey, SubjectKey, (DefaultValue ? 1 : 0)) != 0;
    } // GetBoolean

    public static bool GetBoolean(string GroupKey, string SubjectKey)
    {
      return GetBoolean(GroupKey, SubjectKey, false);
    } // GetBoolean

    /// <summary>
    /// With NumberStyles.Any and en-US, thousands separators, a "$" sign and parenthesised
    /// negatives are accepted, so "(1,234.50)" parses to -1234.50.
    /// </summary>
    public static decimal GetDecimal(string GroupKey, string SubjectKey, decimal DefaultValue)
    {
      decimal _value;

      string _text = Value(GroupKey, SubjectKey);
      if (string.IsNullOrEmpty(_text))
      {
        return DefaultValue;
      }

      // Use decimal.TryParse with NumberFormatInfo for English.
      if (!decimal.TryParse(_text, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US").NumberFormat, out _value))
      {
        return DefaultValue;
      }
      return _value;
    } // GetDecimal

    public static decimal GetDecimal(string GroupKey, string SubjectKey)
    {
      return GetDecimal(GroupKey, SubjectKey, 0);
    } // GetDecimal

    /// <summary>
    /// Runs through GetDecimal, so a Currency parameter follows the same parsing and fallback
    /// rules.
    /// </summary>
    public static Currency GetCurrency(string GroupKey, string SubjectKey, Currency DefaultValue)
    {
      return (Currency) GetDecimal(GroupKey, SubjectKey, DefaultValue);
    }

    public static Currency GetCurrency(string GroupKey, string SubjectKey)
    {
      return GetDecimal(GroupKey, SubjectKey, 0);
    } // GetCurrency

    public static string GetString(string GroupKey, string SubjectKey)
    {
      return GetString(GroupKey, SubjectKey, string.Empty);
    } // GetString

    /// <summary>
    /// Because empty text is replaced by the default, a parameter cannot be read as an empty string
    /// when a non-empty default is given.
    /// </summary>
    public static string GetString(string GroupKey, string SubjectKey, string DefaultValue)
    {
      string _str_value = Value(GroupKey, SubjectKey);
      if (string.IsNullOrEmpty(_str_value))
      {
        _str_value = DefaultValue;
      }

      return _str_value;
    } // GetString

    public static long GetInt64(string groupKey, string subjectKey, long defaultValue)
    {
      long _value;
      string _text = Value(groupKey, subjectKey);
      if (string.IsNullOrEmpty(_text))
      {
        return defaultValue;
      }
      if (!long.TryParse(_text, out _value))
      {
        return defaultValue;
      }
      return _value;
    }

    public static long GetInt64(string GroupKey, string SubjectKey)
    {
      return GetInt64(GroupKey, SubjectKey, 0);
    } // GetIn64

    public static UInt64 GetUInt64(string GroupKey, string SubjectKey, UInt64 DefaultValue)
    {
      UInt64 _value;

      String _text = Value(GroupKey, SubjectKey);
      if (String.IsNullOrEmpty(_text))
      {
        return DefaultValue;
      }

      if (!UInt64.TryParse(_text, out _value))
      {
        return DefaultValue;
      }

      return _value;
    } // GetUInt64

    public static UInt64 GetUInt64(string GroupKey, string SubjectKey)
    {
      return GetUInt64(GroupKey, SubjectKey, 0);
    } // GetUIn64

    /// <summary>
    /// Removes every "%" and splits on ';', and each of the two slots falls back to its own default
    /// when missing, empty or unparsable. Example: "10%;20%" gives 10 and 20, "5" gives 5 and
    /// DefaultValue2, and an empty parameter gives both defaults. A third part indexes past the
    /// two-slot array; the exception is caught and the slot check skips it, so extra parts are
    /// ignored.
    /// </summary>
    public static void GetDecimalRange(string GroupKey, string SubjectKey, out decimal Value1, out decimal Value2, decimal DefaultValue1, decimal DefaultValue2)
    {
      string _text;
      string _key;
      string[] _values;
      decimal[] _decimals = new decimal[2];
      decimal[] _defaults = new decimal[2];

      _text = "";
      _key  = "";

      _text = GetString(GroupKey,SubjectKey);    
      _text = _text.Replace("%","");
      _values = _text.Split(';');
      _defaults[0] = DefaultValue1;
      _defaults[1] = DefaultValue2;
      _decimals[0] = DefaultValue1;
      _decimals[1] = DefaultValue2;

      for (int _index = 0; _index < _values.Length; _index++)
      {
        try
        {
          _key = _values[_index];
          if ( String.IsNullOrEmpty (_key) )
          {
            _decimals[_index] = _defaults[_index];
            continue;
          }

          // Use decimal.TryParse with NumberFormatInfo for English.
          if (!decimal.TryParse(_key, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US").NumberFormat, out _decimals[_index]))
          {
            _decimals[_index] = _defaults[_index];
            continue;
          }
        }
        catch
        {
          if (_index < _decimals.Length)
          {
            _decimals[_index] = _defaults[_index];
          }
        }
      }

      Value1 = _decimals[0];
      Value2 = _decimals[1];
    } // GetDecimalRange

    public static void GetDecimalRange(string GroupKey, string SubjectKey, out decimal Value1, out decimal Value2)
    {
      GetDecimalRange(GroupKey, SubjectKey, out Value1, out Value2, Decimal.Zero, Decimal.Zero);
    } // GetDecimalRange

    public static string GetClientAddressBasedUrlString(string Group, string Key, string Default)
    {
      String _client_address;

      _client_address = GetString("$$C2GO.SERVICES.DEFAULT$$", "Name", "127.0.0.1");

      return String.Format(GetString(Group, Key, Default), _client_address);
    }
    
    public static string GetLocalAllInterfacesUrlString(string Group, string Key, string Default)
    {
      String _client_address;

      _client_address = "0.0.0.0"; // Force not to use the hostname or ip as the service should be listening at all interfaces.

      return String.Format(GetString(Group, Key, Default), _client_address);
    }

  } // GeneralParam

  /// <summary>
  /// Takes a snapshot of ticket defaults when constructed, so the three text fields do not follow
  /// later reloads, and construction waits for the data event like any Value read.
  /// </summary>
  public class TitoTicketDefault
  {
    public String Location;
    public String Address1;
    public String Address2;
    public String Machine;

    public TitoTicketDefault(String Machine)
    {
      this.Location = GeneralParam.GetString("TITO", "Tickets.Location", "");
      this.Address1 = GeneralParam.GetString("TITO", "Tickets.Address1", "");
      this.Address2 = GeneralParam.GetString("TITO", "Tickets.Address2", "");
      this.Machine = Machine;
    }
  } // TitoTicketDefault
}
