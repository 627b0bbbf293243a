using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  public class Format
  {
    public const string FEBRUARY_28 = "28/02";
    public const string FEBRUARY_29 = "29/02";

    public static String CompactNumber(Object Value)
    {
      // An exact type check, so a boxed subtype or a nullable Currency falls through to the plain
      // ToString. "G29" drops trailing zeros, e.g. 5.00m becomes "5".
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

      foreach (var _token in _date_tokens)
      {
        // A token is padded with its own first character: "d" becomes "dd", "M" becomes "MM", "y"
        // becomes "yyyy". Tokens already at full length are unchanged, and the 'a' case also pads
        // to 4.
        var _char = _token[0];
        var _count = _char == 'y' || _char == 'a' ? 4 : 2; 
        // String.Replace acts on every match in the whole pattern, so a token that also appears
        // inside another token is padded there too.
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

      // "HH" forces a 24-hour clock whatever the culture's own time pattern is. Only the separator
      // is taken from the culture.
      String _timeFormat = "HH" + _culture.TimeSeparator + "mm";
      if (ShowSeconds)
      {
        _timeFormat = _timeFormat + _culture.TimeSeparator + "ss";
      }

      return _timeFormat;
    }


    public static DateTime DBDatetimeToLocalDateTime(String Datetime)
    {

      // A stored "29/02" would not parse in a non-leap current year, so it is moved to 28
      // February. The parse uses es-ES day/month order with no year, so the current year applies.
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
        // Parsed with the current culture and written out with en-US, e.g. "1,5" under es-ES
        // becomes "1.5". Unparseable input is logged and yields "0".
        Double _numValue = Convert.ToDouble(LocalNumber);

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
        // The reverse direction: en-US text goes to current-culture text. Failure also yields "0",
        // which a caller cannot tell apart from a real zero.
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

      // A null format provider means the current culture. Unparseable text returns 0 instead of
      // throwing.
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

      // Only hours, minutes and seconds are kept, and days are prefixed separately, e.g. 1 day
      // 02:03:04 becomes "1d 02:03:04". Negative spans keep their sign on each component.
      _formatedTimeSpan = new TimeSpan(TimeSpan.Hours, TimeSpan.Minutes, TimeSpan.Seconds).ToString();
      if (TimeSpan.Days > 0)
      {
        _formatedTimeSpan = TimeSpan.Days + "d " + _formatedTimeSpan;
      }
      if (!ShowSeconds || TimeSpan.Days > 0)
      {
        // Cutting the last 3 characters drops ":ss". Once days are present seconds are always
        // removed, even when ShowSeconds is true.
        _formatedTimeSpan = _formatedTimeSpan.Substring(0, _formatedTimeSpan.Length - 3);
      }

      return _formatedTimeSpan;
    }

    public delegate int GetFormattedDecimalsDelegate(string IsoCode);

    public static int GetFormattedDecimals(String IsoCode)
    {
      // The default is zero decimals. Currency.ToString only shows cents when
      // FormatGetFormattedDecimalsDelegate has been assigned.
      return 0;
    }
  }

  public struct Number
  {
    Int64 m_value;

    public static implicit operator Number(Int64 rhs)
    {
      Number _number;

      _number.m_value = rhs;

      return _number;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Return a new instance of the Number class with a 
    //          value equal to Zero.
    //
    //    - INPUT:
    //
    //    - OUTPUT:
    //
    // RETURNS: A value equal to Zero.
    // 
    public static Number Zero()
    {
      return (Number) 0;
    }

    public Int32 Int32
    {
      get
      {
        // An unchecked cast, so values outside the Int32 range wrap silently.
        return (Int32)m_value;
      }
    }

    public static implicit operator Int64(Number rhs)
    {
      return rhs.m_value;
    }

    public override string ToString()
    {
      return m_value.ToString( "N0" );
    }
  } // Number


  public struct Currency: ICloneable
  {

    public const int DEFAULT_FORMATTED_DECIMALS = 2;

    #region Members

    Decimal m_value;
    String m_currency_iso_code;
    public static Format.GetFormattedDecimalsDelegate FormatGetFormattedDecimalsDelegate { get; set; }

    #endregion

    #region Properties

    public String CurrencyIsoCode
    {
      get
      {
        return m_currency_iso_code;
      }
      set
      {
        m_currency_iso_code = value;
      }
    }

    private Decimal RoundedValue
    {
      get
      {
        // Rouds the currency to its preferred amount of decimals
        return decimal.Round(this.m_value, (int)Math.Abs(DEFAULT_FORMATTED_DECIMALS));
      }
    }

    public SqlMoney SqlMoney
    {
      get
      {
        return (SqlMoney)m_value;
      }
    }

    public Decimal Decimal
    {
      get
      {
        return m_value;
      }
      set
      {
        m_value = value;
      }
    }

    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE: Return multiplication between the two given Currency objects
    //
    //    - INPUT:
    //      - c1 : the first currency object to multiply
    //      - c2 : the second currency object to multiply
    //
    //    - OUTPUT:
    //
    // RETURNS: multiplication of the two currency
    // 
    public static Currency operator *( Currency c1, Currency c2 )
    {
      // The ISO code is not carried into the result, so the product formats with a null code.
      return new Currency{m_value = c1.m_value*c2.m_value};
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Return multiplication of a Currency by an Integer
    //
    //    - INPUT:
    //      - cur : the currency object to multiply
    //      - integer : the integer object to multiply
    //
    //    - OUTPUT:
    //
    // RETURNS: multiplication of a currency and the integer
    // 
    public static Currency operator *(Currency cur, Int32 integer)
    {
      return new Currency { m_value = cur.m_value * (Decimal)integer };
    }

    public static implicit operator Currency(SqlMoney rhs)
    {
      Currency _currency = new Currency();

      _currency.m_value = (Decimal)rhs;

      return _currency;
    }

    public static implicit operator Currency(Decimal rhs)
    {
      Currency _currency = new Currency();

      _currency.m_value = rhs;

      return _currency;
    }

    public static implicit operator Decimal(Currency rhs)
    {
      return rhs.m_value;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Returns a string representation of the Currency in this instance.
    //    
    //    - INPUT:
    //    
    //    - OUTPUT:
    //    
    // RETURNS: Currency string representation
    // 
    public override String ToString()
    {
      bool _found;
      int _decimals = 0;

      // Format currency with proper decimals
      _decimals = FormatGetFormattedDecimalsDelegate != null 
                           ? FormatGetFormattedDecimalsDelegate(this.m_currency_iso_code) 
                           : WELVOLIA.Common.Format.GetFormattedDecimals(this.m_currency_iso_code);

      // In case decimals are found but does not take them into account anyway
      // This could happen if currency is configured for showing more decimals than necessary
      // e.g: A value such as: 5.00 with 2 decimals would be represented as 5.0 with one decimal
      if (_decimals < 0)
      {
        Decimal _value = RoundedValue;

        _found = false;
        _decimals = (int)Math.Abs(_decimals);

        while (!_found && _decimals >= 0)
        {
          _found = (_value * (decimal)Math.Pow(10, _decimals) % 10 != 0);
          _decimals--;
        }

        _decimals++;
      }

      // Formats m_value rather than the rounded value. The "C" specifier itself rounds to
      // _decimals digits.
      return m_value.ToString("C" + _decimals);
    }

    public String ToStringWithoutSymbols()
    {
      NumberFormatInfo _num_format = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat;

      String _ret_value = this.ToString(false);
      if (!String.IsNullOrEmpty(_num_format.CurrencyGroupSeparator))
      {
        _ret_value = _ret_value.Replace(_num_format.CurrencyGroupSeparator, "");
      }
      // Removes ",00" or ".00" when no further digit follows, so "5.00" becomes "5". Only a decimal part
      // of exactly "00" is dropped, e.g. "5.50" is kept as it is.
      _ret_value = Regex.Replace(_ret_value, Regex.Escape(_num_format.CurrencyDecimalSeparator + "00") + "(?!\\d)", "");

      return _ret_value;
    }

    // Avoid translation with currency symbol.
    public String ToString(Boolean ShowCurrencySymbol)
    {
      NumberFormatInfo _num_format = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat;

      String _ret_value = this.ToString();
      if (!ShowCurrencySymbol && !String.IsNullOrEmpty(_num_format.CurrencySymbol))
      {
        _ret_value = _ret_value.Replace(_num_format.CurrencySymbol, "").Trim();
      }

      return _ret_value;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Convert the numeric value of this instance to its equivalent string 
    //          representation using the specified format.
    //    
    //    - INPUT:
    //      - String that specifies the format specifier.
    //    
    //    - OUTPUT:
    //    
    // RETURNS: the string representation of the value of this instance consisting 
    //          of a sequence of characters, as specified by format  argument.
    //
    //  NOTES:
    //     - If we change this function, remember to modifiy too the function ToString().
    // 
    public String ToString(string s)
    {
      return m_value.ToString(s);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Return a new instance of the Currency class with a 
    //          value equal to Zero.
    //
    //    - INPUT:
    //
    //    - OUTPUT:
    //
    // RETURNS: A value equal to Zero.
    // 
    public static Currency Zero()
    {
      return (Currency) decimal.Zero;
    }

    public static String Format(Decimal Amount, String IsoCode)
    {
      NumberFormatInfo _num_format = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat;
      String _currency_value;
      _currency_value = ((Currency)Amount).ToString();
      if (!String.IsNullOrEmpty(_num_format.CurrencySymbol))
      {
        _currency_value = _currency_value.Replace(_num_format.CurrencySymbol, "");
      }

      return _currency_value + " " + IsoCode;
    }

    public static decimal Unformat(String Amount, String IsoCode)
    {
      decimal _currency_value;

      string _amount = Amount;
      if (!String.IsNullOrEmpty(IsoCode))
      {
        _amount = Amount.Replace(IsoCode, "");
      }
      // The TryParse result is ignored, so unparseable text returns 0.
      decimal.TryParse(_amount, out _currency_value);
      return _currency_value;
    }

    public object Clone()
    {
      return new Currency
      {
        CurrencyIsoCode = this.CurrencyIsoCode,
        m_value = this.m_value
      };
    }

    #region public

    public String ToStringDecimal()
    {
      return RoundedValue.ToString();
    }
    #endregion
  }


  public struct Percentage
  {
    Decimal m_value;

    public static implicit operator Percentage(Decimal rhs)
    {
      Percentage _percentage;

      _percentage.m_value = rhs;

      return _percentage;
    }

    public static implicit operator Decimal(Percentage rhs)
    {
      return rhs.m_value;
    }
    
    public override String ToString()
    {
      // The value is a fraction: 0.125 prints as about "12.50 %". The static ToString(Decimal)
      // below divides by 100 instead, for values already in percent.
      return m_value.ToString("P") ;
    }

    public String ToStringSmall()
    {
      return m_value.ToString("0.##%");
    }

    public static String ToString(Decimal Value)
    {
      return ((Percentage)(Value / 100)).ToStringSmall();
    }
  }


  public struct Points : ICloneable
  {
    Decimal m_value;

    public SqlMoney SqlMoney
    {
      get
      {
        return (SqlMoney)m_value;
      }
    }


    public static implicit operator Points(SqlMoney rhs)
    {
      Points _points;

      _points.m_value = (Decimal) rhs;
      
      return _points;
    }

    public static implicit operator Points(Decimal rhs)
    {
      Points _points;

      _points.m_value = rhs;

      return _points;
    }

    public static implicit operator Decimal(Points rhs)
    {
      return rhs.m_value;
    }

    public override String ToString()
    {
      // Points are shown without decimals, and "#,##0" rounds, e.g. 1234.6 prints as "1,235".
      return m_value.ToString("#,##0");
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Returns a string representation of the Points in this instance.
    //    
    //    - INPUT:
    //    
    //    - OUTPUT:
    //    
    // RETURNS: Points string representation
    // 
    public String ToString(string s)
    {
      return m_value.ToString(s);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Return a new instance of the Points class with a 
    //          value equal to Zero.
    //
    //    - INPUT:
    //
    //    - OUTPUT:
    //
    // RETURNS: A value equal to Zero.
    // 
    public static Points Zero()
    {
      return (Points)decimal.Zero;
    }

    public object Clone()
    {
      Points _points;
      _points.m_value = m_value;
      return (object) _points;
    }
  }

  public class AccountNextLevel
  {
    #region Members
    private int m_level_id;
    private string m_level_name;
    private int m_max_level_id;
    private string m_max_level_name;
    private int m_current_level_id;
    private string m_current_level_name;
    private Points m_points_to_reach;
    private Points m_points_generated;
    private Points m_points_disc;
    private string m_level_tier_color;
    private ILoyaltyProgramLevels m_loyalty_program_levels;
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the LevelId
    /// The level id means that the level of the customer is levelId => LevelId - 1
    /// </summary>
    public int LevelId
    {
      get
      {
        return this.m_level_id;
      }
      set
      {
        this.m_level_id = value;
      }
    }
    public String LevelName
    {
      get
      {
        return this.m_level_name;
      }
      set
      {
        this.m_level_name = value;
      }
    }
    public int CurrentLevelId
    {
      get
      {
        return this.m_current_level_id;
      }
      set
      {
        this.m_current_level_id = value;
      }
    }
    public string CurrentLevelName
    {
      get
      {
        return this.m_current_level_name;
      }
      set
      {
        this.m_current_level_name = value;
      }
    }
    public int MaxLevelId
    {
      get
      {
        return this.m_max_level_id;
      }
      set
      {
        this.m_max_level_id = value;
      }
    }
    public String MaxLevelName
    {
      get
      {
        return this.m_max_level_name;
      }
      set
      {
        this.m_max_level_name = value;
      }
    }
    public String LevelTierColor
    {
      get
      {
        return this.m_level_tier_color;
      }
      set
      {
        this.m_level_tier_color = value;
      }
    }
    public Points PointsToReach
    {
      get
      {
        return this.m_points_to_reach;
      }
      set
      {
        this.m_points_to_reach = value;
      }
    }
    public Points PointsGenerated
    {
      get
      {
        return this.m_points_generated;
      }
      set
      {
        this.m_points_generated = value;
      }
    }
    public Points PointsDiscretionaries
    {
      get
      {
        return this.m_points_disc;
      }
      set
      {
        this.m_points_disc = value;
      }
    }
    #endregion

    #region Constructors
    public AccountNextLevel()
    {
      this.m_level_id = -1;
      this.m_level_name = "";
      this.m_max_level_id = -1;
      this.m_max_level_name = "";
      // -1 marks these fields as not computed yet. SetLevel overwrites them.
      this.m_points_to_reach = -1;
      this.m_points_generated = -1;
      this.m_points_disc = -1;
      this.m_level_tier_color = "";
    }
    public AccountNextLevel(ILoyaltyProgramLevels LoyaltyProgramLevels)
      : this()
    {
      m_loyalty_program_levels = LoyaltyProgramLevels;
    }

    /// <summary>
    /// Sets the level according to the levels setup
    /// </summary>
    /// <param name="PointsGenerated">Total Points Generated by the account</param>
    /// <param name="PointsDiscretionaries">Total Points Exchanged by the account</param>
    /// <param name="CurrentLevelId">Current Level Id of the user</param>
    public void SetLevel(Points PointsGenerated, Points PointsDiscretionaries, int CurrentLevelId)
    {
      int _levels_decimal_rounding;
      // This is the value of Levels_DaysCountingPoints despite the local name. When it is zero, or
      // the current level is 0, no next-level data is computed.
      _levels_decimal_rounding = m_loyalty_program_levels.Levels_DaysCountingPoints;

      if (CurrentLevelId == 0 || _levels_decimal_rounding == 0)
      {
        this.LevelId = CurrentLevelId;
        this.LevelName = "";
        this.PointsToReach = 0;
        this.PointsGenerated = 0;
        this.PointsDiscretionaries = 0;
        this.LevelTierColor = "";
        // Assumes m_loyalty_program_levels was supplied by the constructor, since the
        // parameterless constructor leaves it null. Beyond this point CurrentLevelId is also
        // expected to be a valid index into TierLevels.
        this.LevelTierColor = "";

        return;
      }

      int _nextLevelId;
      
      // Clamped to [0, DefinedLevels], so at the top level the next level equals the current one.
      // That equality is how the last-level case is detected below.
      _nextLevelId = Math.Max(0, Math.Min(CurrentLevelId + 1, m_loyalty_program_levels.DefinedLevels));

      string _currentLevelName  = m_loyalty_program_levels.TierLevels[CurrentLevelId].Name;
      string _nextLevelName     = m_loyalty_program_levels.TierLevels[_nextLevelId].Name;
      string _maxLevelName      = m_loyalty_program_levels.TierLevels[m_loyalty_program_levels.DefinedLevels].Name;

      Points _pointsToEnter;
      Points _pointsToReach;
      String _levelTierColor;

      int _levelTierColorHex  = m_loyalty_program_levels.TierLevels[_nextLevelId].Color.ToArgb();
      // ToArgb includes alpha, so "X6" gives 8 hex digits for opaque colours, e.g. Red gives
      // "#FFFF0000".
      _levelTierColor         = "#" + _levelTierColorHex.ToString("X6");
      _pointsToEnter          = m_loyalty_program_levels.TierLevels[_nextLevelId].PointsToEnter;

      if (CurrentLevelId == _nextLevelId)
      {
        // Case for last level
        _pointsToReach = 0;
      }
      else
      {
        // Truncate PointsGenerated and PointsDisc because when winning 1.5 point it'll display really 1 point.
        _pointsToReach            = (Points) Math.Max(0, ((decimal) _pointsToEnter - Math.Truncate((decimal)PointsGenerated + (decimal)PointsDiscretionaries)));    // PointsRedeemables to points
      }

      this.CurrentLevelId = CurrentLevelId;
      this.CurrentLevelName = _currentLevelName;

      this.LevelId = _nextLevelId;
      this.LevelName = _nextLevelName;
      
      this.MaxLevelId = m_loyalty_program_levels.DefinedLevels;
      this.MaxLevelName = _maxLevelName;

      this.PointsToReach = _pointsToReach;
      this.PointsGenerated = PointsGenerated;
      this.PointsDiscretionaries = PointsDiscretionaries;
      this.LevelTierColor = _levelTierColor;
    }
    #endregion
  }
} // WELVOLIA.Common
