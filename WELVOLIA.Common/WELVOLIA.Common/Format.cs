/*
 * Converts between display text and values: date and time format patterns built from the current
 * thread culture, numbers moved between the local culture and the en-US form used for storage, and
 * day/month strings parsed in Spanish day-first order. Failed number conversions are logged and
 * give "0" instead of throwing.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // WELVOLIA.Common.Format: date, number and currency text helpers.
  public class Format
  {
    public const string FEBRUARY_28 = "28/02";
    public const string FEBRUARY_29 = "29/02";

    /// <summary>
    /// A Decimal goes through "G29", which drops trailing zeros: 1.500m gives "1.5". Any other type
    /// uses its own ToString.
    /// </summary>
    public static String CompactNumber(Object Value)
    {
      if (Value.GetType() == typeof(Currency))
      {
        return ((Currency)Value).ToString("G29");
      }
      if (Value.GetType() == typeof(Decimal))
      {
        return ((Decimal)Value).ToString("G29");
      }

      return Value.ToString();
    }

    public static System.String DateTimeNormalizedString()
    {
      var _culture = System.Threading.Thread.CurrentThread.CurrentCulture;

      // Normalizes date with specific format.
      var _date_time_format = _culture.DateTimeFormat;
      var _date_pattern = _date_time_format.ShortDatePattern;
      var _date_tokens = _date_pattern.Split(new[] { _date_time_format.DateSeparator }, StringSplitOptions.RemoveEmptyEntries);

      // Each date part is widened with its own letter: year parts ('y' or 'a') to four and the
      // others to two. For example, "d/M/yy" becomes "dd/MM/yyyy", while "dd/MM/yyyy" stays as it
      // is.
      foreach (var _token in _date_tokens)
      {
        var _char = _token[0];
        var _count = _char == 'y' || _char == 'a' ? 4 : 2; 
        _date_pattern = _date_pattern.Replace(_token, _token.PadLeft(_count, _char));
      }

      return _date_pattern;
    } // DateTimeNormalizedString

    public static System.String CustomFormatDateTime(DateTime DateTime, Boolean ShowTime)
    {
      String _dateTimeFormat = DateTimeCustomFormatString(ShowTime);

      return DateTime.ToString(_dateTimeFormat);
    }

    public static System.String DateTimeCustomFormatString(Boolean ShowTime)
    {
      return DateTimeCustomFormatString(ShowTime, true);
    }

    public static System.String DateTimeCustomFormatString(Boolean ShowTime, bool ShowSeconds)
    {
      String _dateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
      if (ShowTime)
      {
        _dateFormat = _dateFormat + " " + TimeCustomFormatString(ShowSeconds);
      }

      return _dateFormat;
    }

    public static System.String CustomFormatTime(DateTime Time, Boolean ShowSeconds)
    {
      String _timeFormat = TimeCustomFormatString(ShowSeconds);

      return Time.ToString(_timeFormat);
    }

    public static System.String TimeCustomFormatString(Boolean ShowSeconds)
    {
      DateTimeFormatInfo _culture = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;

      // Hours are always "HH", so times show 00-23 whatever the culture's AM/PM usage; only the
      // separator comes from the culture.
      String _timeFormat = "HH" + _culture.TimeSeparator + "mm";
      if (ShowSeconds)
      {
        _timeFormat = _timeFormat + _culture.TimeSeparator + "ss";
      }

      return _timeFormat;
    }


    public static DateTime DBDatetimeToLocalDateTime(String Datetime)
    {

      // A day/month text takes the current year, so "29/02" would not parse in a non-leap year; it
      // is moved to "28/02".
      if (!DateTime.IsLeapYear(DateTime.Today.Year) && Datetime == FEBRUARY_29)
      {
        Datetime = FEBRUARY_28; 
      }
      
      return Convert.ToDateTime(Datetime, CultureInfo.GetCultureInfo("es-ES").DateTimeFormat);
    }

    public static String LocalNumberToDBNumber(String LocalNumber)
    {
      try
      {
        Double _numValue = Convert.ToDouble(LocalNumber);

        // Parses with the current culture and writes with en-US. For example, "1,5" under es-ES
        // becomes "1.5".
        return _numValue.ToString (CultureInfo.GetCultureInfo("en-US").NumberFormat);
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return "0";
    }

    public static String DBNumberToLocalNumber(String DBNumber)
    {
      try
      {
        // The reverse: "1.5" is read as en-US and written in the current culture.
        Double _numValue = Convert.ToDouble(DBNumber, CultureInfo.GetCultureInfo("en-US").NumberFormat);

        return _numValue.ToString();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "0";
    }

    
    /// <summary>
    /// Convert a currency String to Decimal
    /// </summary>
    /// <param name="StringValue">The currency in String format</param>
    /// <returns>The currency in Decimal format</returns>
    public static Decimal ParseCurrency(String StringValue)
    {
      Decimal _result;

      // A null provider means the current culture; text that does not parse gives 0.
      if (!Decimal.TryParse(StringValue, System.Globalization.NumberStyles.Currency, null, out _result))
      {
        return 0;
      }

      return _result;
    }


    //------------------------------------------------------------------------------
    // PURPOSE: Converts a TimeSpan in a localized formatted String.
    //
    //    - INPUT: -TimeSpan.
    //             -ShowSeconds.
    //
    //    - OUTPUT:
    //
    // RETURNS: The formatted String with the specified time.
    public static String TimeSpanToString(TimeSpan TimeSpan, Boolean ShowSeconds)
    {
      String _formatedTimeSpan = "";

      // Days and fractions of a second are dropped here, which leaves "hh:mm:ss".
      _formatedTimeSpan = new TimeSpan(TimeSpan.Hours, TimeSpan.Minutes, TimeSpan.Seconds).ToString();
      if (TimeSpan.Days > 0)
      {
        _formatedTimeSpan = TimeSpan.Days + "d " + _formatedTimeSpan;
      }
      // The last three characters, ":ss", are cut when seconds are hidden or days are shown. For
      // example, 1 day 02:03:04 gives "1d 02:03".
      if (!ShowSeconds || TimeSpan.Days > 0)
      {
        _formatedTimeSpan = _formatedTimeSpan.Substring(0, _formatedTimeSpan.Length - 3);
      }

      return _formatedTimeSpan;
    }

    public static int GetFormattedDecimals(String IsoCode)
    {
      return 0;
    }
  } // Format
}
