/*
 * Holds general parameters in a dictionary keyed by "Group.Subject" and reads them back as typed
 * values. Value builds the key and returns an empty string for a missing key. Every typed getter
 * goes through Value and falls back to its default when the text is empty or does not parse.
 * GetBoolean builds on GetInt32, GetCurrency builds on GetDecimal, and the shorter overloads only
 * supply default values and ranges.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace WELVOLIA.Common
{
  public class GeneralParamDictionary : Dictionary<String, String>
  {
    public const String ALIAS_PREFIX = "$$ALIAS$$";
    public const String ALIAS_SERVICES_C2GO = "$$C2GO.SERVICES.DEFAULT$$";

    public string Value(String GroupKey, String SubjectKey)
    {
      String _full_key;
      String _value;

      // The group and subject are joined with a dot, so "Site" and "SystemMode" look up
      // "Site.SystemMode"; entries are found only if stored under that joined form.
      _full_key = GroupKey + "." + SubjectKey;

      if (!this.TryGetValue(_full_key, out _value))
      {
        // A missing key gives an empty string rather than null, but a key stored with a null value
        // still returns null.
        _value = String.Empty;
      }

      return _value;
    }

    /// <summary>
    /// An empty or non-numeric value returns DefaultValue without clamping. A parsed value is
    /// clamped into MinValue..MaxValue: with range 0..100, "150" gives 100 and "-5" gives 0.
    /// </summary>
    public Int32 GetInt32(String GroupKey, String SubjectKey, Int32 DefaultValue, Int32 MinValue, Int32 MaxValue)
    {
      String _value;
      Int32 _int_value;

      _value = this.Value(GroupKey, SubjectKey);

      if (String.IsNullOrEmpty(_value))
      {
        return DefaultValue;
      }

      if (!Int32.TryParse(_value, out _int_value))
      {
        return DefaultValue;
      }

      if (_int_value < MinValue)
      {
        _int_value = MinValue;
      }
      if (_int_value > MaxValue)
      {
        _int_value = MaxValue;
      }

      return _int_value;
    }

    public Int32 GetInt32(String GroupKey, String SubjectKey)
    {
      // The full Int32 range means no clamping takes place, and 0 is the fallback.
      return GetInt32(GroupKey, SubjectKey, 0, Int32.MinValue, Int32.MaxValue);
    }

    public Int32 GetInt32(String GroupKey, String SubjectKey, Int32 DefaultValue)
    {
      return GetInt32(GroupKey, SubjectKey, DefaultValue, Int32.MinValue, Int32.MaxValue);
    }

    public Boolean GetBoolean(String GroupKey, String SubjectKey, Boolean DefaultValue)
    {
      // The stored text must be an integer: "0" is false and any other number, such as "2", is
      // true. Text like "true" fails Int32 parsing and yields DefaultValue.
      return (GetInt32(GroupKey, SubjectKey, DefaultValue ? 1 : 0) != 0);
    }

    public Boolean GetBoolean(String GroupKey, String SubjectKey)
    {
      return GetBoolean(GroupKey, SubjectKey, false);
    }

    public Decimal GetDecimal(String GroupKey, String SubjectKey, Decimal DefaultValue)
    {
      String _value;
      Decimal _decimal_value;
      NumberFormatInfo _nfi;

      _value = this.Value(GroupKey, SubjectKey);
      if (String.IsNullOrEmpty(_value))
      {
        return DefaultValue;
      }

      // Parsing is fixed to en-US with NumberStyles.Any, so "." is the decimal point whatever the
      // thread culture, and "$1,234.50" reads as 1234.50.
      _nfi = CultureInfo.GetCultureInfo("en-US").NumberFormat;
      if (!Decimal.TryParse(_value, NumberStyles.Any, _nfi, out _decimal_value))
      {
        return DefaultValue;
      }

      return _decimal_value;
    }

    public Decimal GetDecimal(String GroupKey, String SubjectKey)
    {
      return GetDecimal(GroupKey, SubjectKey, 0);
    }

    public Currency GetCurrency(String GroupKey, String SubjectKey, Currency DefaultValue)
    {
      // The default is passed through as a decimal and the parsed decimal is cast back, so
      // currency values follow GetDecimal's parsing rules.
      return (Currency)this.GetDecimal(GroupKey, SubjectKey, (Decimal)DefaultValue);
    }

    public Currency GetCurrency(String GroupKey, String SubjectKey)
    {
      return (Currency)this.GetDecimal(GroupKey, SubjectKey);
    }

    public String GetString(String GroupKey, String SubjectKey)
    {
      return GetString(GroupKey, SubjectKey, String.Empty);
    }

    public String GetString(String GroupKey, String SubjectKey, String DefaultValue)
    {
      String _value;

      _value = this.Value(GroupKey, SubjectKey);
      // A stored empty string counts as missing and is replaced by DefaultValue.
      if (String.IsNullOrEmpty(_value))
      {
        _value = DefaultValue;
      }

      return _value;
    }

    /// <summary>
    /// The Int32 default is widened to Int64, and no range clamping is applied, unlike GetInt32.
    /// </summary>
    public Int64 GetInt64(String GroupKey, String SubjectKey, Int32 DefaultValue)
    {
      String _value;
      Int64 _int64_value;

      _value = this.Value(GroupKey, SubjectKey);

      if (String.IsNullOrEmpty(_value))
      {
        return DefaultValue;
      }

      if (!Int64.TryParse(_value, out _int64_value))
      {
        return DefaultValue;
      }

      return _int64_value;
    }

    public Int64 GetInt64(String GroupKey, String SubjectKey)
    {
      return GetInt64(GroupKey, SubjectKey, 0);
    }

  } // GeneralParamDictionary

} // WELVOLIA.Common
