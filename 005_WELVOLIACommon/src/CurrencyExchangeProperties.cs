/*
 * Holds a fixed table of currency display settings keyed by ISO code, built once by Create the
 * first time the class is used. The static lookups read that shared table: GetProperties,
 * GetCurrencySymbol and the national currency helpers. Each instance then formats and parses
 * amounts and picks flag or icon bitmaps from its own symbol, pattern and flag. For a code missing
 * from the table, GetProperties returns the UNKNOWN entry, whose symbol is empty. The X01 entry
 * copies the national currency's symbol and pattern while the table is still being filled, so its
 * row must stay after the currencies it may refer to.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common;
using System.Drawing;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Only Create calls the private constructor, and no member writes the fields afterwards, so
  /// every instance lives in the shared table and keeps its initial settings.
  /// </summary>
  public class CurrencyExchangeProperties
  {
     #region Constants

    string m_iso_code;
    string m_symbol;
    PatternType m_pattern;
    /// <summary>
    /// Selects the resource GetFlag loads; UNKNOWN has no case there and gets the generic money
    /// image.
    /// </summary>
    FlagImage m_flag;

    /// <summary>
    /// Key of the fallback entry that GetProperties returns for any code not in the table; that
    /// entry carries ISO code "---" and an empty symbol.
    /// </summary>
    const string m_default_currency_iso_code = "UNKNOWN";
    #endregion

    #region Enum
    /// <summary>
    /// Gives the symbol's position around the number; the Space variants add one space between
    /// them, which ParseCurrency counts as an extra character to strip.
    /// </summary>
    enum PatternType
    {
      Left = 0,
      Right = 1,
      LeftSpace = 2,
      SpaceRight = 3,
    }

    enum FlagImage
    {
      UNKNOWN  = -1,
      MXN  = 0,
      USD  = 1,
      EUR  = 2,
      PEN = 3,
      X01 = 4,
      PAB = 5,
      CRC = 6,
      BSD = 7,
      COP = 8,
      CLP = 9,
      DOP = 10,
      NOK = 11,
      UYU = 12,
      TTD = 13,
      GBP = 14,
      SEK = 15,
      CHF = 16,
      JPY = 17,
      DKK = 18,
      CAD = 19,
      PHP = 20,
      ARS = 21,
      NIO = 22

    }
    #endregion

    #region Properties
    public string Symbol
    {
      get { return m_symbol; }
    }
    #endregion

    #region PRIVATE METHODS
    private CurrencyExchangeProperties(String ISOCode, String Symbol, PatternType Pattern, FlagImage Flag)
    {
      m_iso_code = ISOCode;
      m_symbol = Symbol;
      m_pattern = Pattern;
      m_flag = Flag;

    }

    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// The UNKNOWN entry's empty symbol matches any text but yields an empty result, so that case
    /// still counts as no symbol.
    /// </summary>
    public static bool ExistCurrencySymbol(String Text){
       return (GetCurrencySymbol(Text) != String.Empty);
    }

    /// <summary>
    /// Returns the first symbol, in dictionary enumeration order, that occurs anywhere in the text,
    /// or empty when none does. Because MXN, USD, COP and others share "$", the result tells which
    /// symbol appears, not which currency. The text must not be null.
    /// </summary>
    public static String GetCurrencySymbol(String CurrencyValue)
    {
      String _currency_symbol = String.Empty;

      foreach (KeyValuePair<string, CurrencyExchangeProperties> _pair in m_properties)
      {
        CurrencyExchangeProperties _properties = _pair.Value;

        // String.Contains here is ordinal and case-sensitive, so "KR" does not match "kr".
        if (CurrencyValue.Contains(_properties.Symbol))
        {
          _currency_symbol = _properties.Symbol;
          break;
        }
      }


      return _currency_symbol;
    }

    /// <summary>
    /// The dictionary uses the default ordinal comparer, so a lowercase code such as "usd" also
    /// falls back to the UNKNOWN entry; a null code makes ContainsKey throw.
    /// </summary>
    public static CurrencyExchangeProperties GetProperties(String CurrencyIsoCode)
    {
      CurrencyExchangeProperties _prop = null;

      if (m_properties.ContainsKey(CurrencyIsoCode))
      {
        _prop = m_properties[CurrencyIsoCode];
      }
      else
      {
        _prop = m_properties[m_default_currency_iso_code];
      }

      return _prop;
    }

    /// <summary>
    /// Falls back to "$" when the code CurrencyExchange reports is not in the table at the time of
    /// the call. While Create is running, this includes "X01" itself, whose row is still being
    /// built.
    /// </summary>
    public static String GetNationalCurrencySymbol()
    {
      String _symbol = "$";
      String _iso_code = CurrencyExchange.GetNationalCurrency();

      if (m_properties.ContainsKey(_iso_code))
      {
        _symbol = m_properties[_iso_code].Symbol;
      }

      return _symbol;
    }

    public static Int32 GetNationalCurrencyPattern()
    {
      Int32 _pattern = (int)PatternType.Left;
      String _iso_code = CurrencyExchange.GetNationalCurrency();

      if (m_properties.ContainsKey(_iso_code))
      {
        _pattern = (int)m_properties[_iso_code].m_pattern;
      }

      return _pattern;
    }

    /// <summary>
    /// Strips the symbol by position rather than by matching it, then parses the rest with the
    /// current culture; unparsable text gives 0. Example: EUR is SpaceRight with "€", so the length
    /// becomes 2 and "12.50 €" loses its last two characters, leaving "12.50". Shorter text makes
    /// Remove throw, and an empty symbol leaves the text unchanged.
    /// </summary>
    public decimal ParseCurrency(string Number)
    {
      decimal _number;
      Int32 _symbol_length;
      String _aux_number;

      _symbol_length = m_symbol.Length;
      _aux_number = Number;

      if (_symbol_length > 0)
      {
        if ((m_pattern == PatternType.LeftSpace) || (m_pattern == PatternType.SpaceRight))
        {
          _symbol_length++;
        }

        switch (m_pattern)
        {
          case PatternType.Left:
          case PatternType.LeftSpace:
            _aux_number = Number.Remove(0, _symbol_length);
            break;
          case PatternType.Right:
          case PatternType.SpaceRight:
            _aux_number = Number.Remove(Number.Length - _symbol_length, _symbol_length);
            break;
        }
      }

      if (!decimal.TryParse(_aux_number, out _number))
      {
        _number = 0;
      }

      return _number;
    }

    /// <summary>
    /// Tags the Currency value with this entry's ISO code before rendering it, then places the
    /// symbol by pattern. Example: PEN uses LeftSpace, so it gives "S/." + " " + the number.
    /// </summary>
    public string FormatCurrency(decimal Number)
    {
      Currency _value = Number;
      _value.CurrencyIsoCode = m_iso_code;
      switch (m_pattern)
      {
        case PatternType.Left:
          return m_symbol + _value.ToString(false);
        case PatternType.Right:
          return _value.ToString(false) + m_symbol;
        case PatternType.LeftSpace:
          return m_symbol + " " + _value.ToString(false);
        case PatternType.SpaceRight:
          return _value.ToString(false) + " " + m_symbol;
      }
      return m_symbol + _value.ToString(false);
    }

    public Bitmap GetFlag32x32()
    {
      return GetFlag(32);
    }

    public Bitmap GetFlag(int Size)
    {
      return GetFlag(Size, Size);
    }

    /// <summary>
    /// Fits the flag inside Width by Height while keeping its aspect ratio, by scaling each target
    /// by the flag's side over its longer side. Example: a 64x48 flag at 32x32 gives max 64, width
    /// 32*64/64 = 32 and height 32*48/64 = 24. Returns null when no flag bitmap was loaded.
    /// </summary>
    public Bitmap GetFlag(int Width, int Height)
    {
      Bitmap _bmp_flag;
      _bmp_flag = this.GetFlag();

      if (_bmp_flag != null)
      {
        Decimal _max;

        _max = Math.Max(_bmp_flag.Height, _bmp_flag.Width);

        return (Bitmap)(_bmp_flag.GetThumbnailImage((int)(Width * _bmp_flag.Width / _max),
                                                 (int)(Height * _bmp_flag.Height / _max), null, new System.IntPtr(0)));
      }

      return null;
    }

    public Bitmap GetFlag()
    {
      return GetFlag(false);
    }
    
    /// <summary>
    /// NIO loads "flag_NIC", and X01 is the only flag with a separate white image. Flags without a
    /// case, including UNKNOWN, get the money image in the requested colour. Any exception while
    /// loading returns null instead of propagating.
    /// </summary>
    public Bitmap GetFlag(bool WhiteColor)
    {
      try
      {
        switch (m_flag)
        {
          case FlagImage.MXN:
            return Resource.Image("flag_MXN");
          case FlagImage.USD:
            return Resource.Image("flag_USD");
          case FlagImage.EUR:
            return Resource.Image("flag_EUR");
          case FlagImage.PEN:
            return Resource.Image("flag_PEN");
          case FlagImage.PAB:
            return Resource.Image("flag_PAB");
          case FlagImage.CRC:
            return Resource.Image("flag_CRC");
          case FlagImage.BSD:
            return Resource.Image("flag_BSD");
          case FlagImage.COP:
            return Resource.Image("flag_COP");
          case FlagImage.CLP:
            return Resource.Image("flag_CLP");
          case FlagImage.DOP:
            return Resource.Image("flag_DOP");
          case FlagImage.NOK:
            return Resource.Image("flag_NOK");
          case FlagImage.UYU:
            return Resource.Image("flag_UYU");
          case FlagImage.TTD:
            return Resource.Image("flag_TTD");
          case FlagImage.GBP:
            return Resource.Image("flag_GBP");
          case FlagImage.SEK:
            return Resource.Image("flag_SEK");
          case FlagImage.CHF:
            return Resource.Image("flag_CHF");
          case FlagImage.JPY:
            return Resource.Image("flag_JPY");
          case FlagImage.DKK:
            return Resource.Image("flag_DKK");
          case FlagImage.CAD:
            return Resource.Image("flag_CAD");
          case FlagImage.ARS:
            return Resource.Image("flag_ARS");
          case FlagImage.NIO:
            return Resource.Image("flag_NIC");
          case FlagImage.PHP:
            return Resource.Image("flag_PHP");
          case FlagImage.X01:
            {
              if (WhiteColor)
              {
                return Resource.Image("flag_X01_white");
              }

              return Resource.Image("flag_X01_RE");
            }
        }

        if (WhiteColor)
        {
          return Resource.Image("money_white");
        }

        return Resource.Image("money");
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Only CURRENCY depends on this entry's flag; every other type ignores the instance. Types
    /// without a case get the system application icon, and any exception returns null.
    /// </summary>
    public Bitmap GetIcon(CurrencyExchangeType Type, bool WhiteColor)
    {
      try
      {
        switch (Type)
        {
          case CurrencyExchangeType.CURRENCY:
            return GetFlag(WhiteColor);
          case CurrencyExchangeType.CARD:
            return Resource.Image((WhiteColor) ? "card_white" : "card_black");
          case CurrencyExchangeType.CHECK:
            return Resource.Image((WhiteColor) ? "check_white" : "check_black");
          case CurrencyExchangeType.BANK_CARD:
            return Resource.Image("no_money");
          case CurrencyExchangeType.CASINOCHIPS:
          case CurrencyExchangeType.FREE:
            return (WhiteColor) ? Resource.Image("flag_X01_white") : Resource.Image("flag_X01");
          case CurrencyExchangeType.CC_NR:
            return Resource.Image("Chips_NR");
          case CurrencyExchangeType.CC_COLORS:
            return Resource.Image("Chips_Color");
          case CurrencyExchangeType.CREDIT_LINE:
            return Resource.Image((WhiteColor) ? "credit_line_white" : "credit_line_black");
          case CurrencyExchangeType.CLIENT2CLIENT:
            return Resource.Image((WhiteColor) ? "c2go_white" : "c2go_black");
          default:
            return System.Drawing.SystemIcons.Application.ToBitmap();
        }
      }
      catch
      {
        return null;
      }
    }

    public Bitmap GetIcon(CurrencyExchangeType Type, int Width, int Height)
    {
      return GetIcon(Type, Width, Height, false);
    }

    /// <summary>
    /// IsSelected is passed on as the white-colour choice. The icon is then fitted to Width by
    /// Height with the same aspect-preserving scaling as GetFlag(Width, Height).
    /// </summary>
    public Bitmap GetIcon(CurrencyExchangeType Type, int Width, int Height, bool IsSelected)
    {
      Bitmap _bmp_icon;
      _bmp_icon = GetIcon(Type, IsSelected);

      if (_bmp_icon != null)
      {
        Decimal _max;

        _max = Math.Max(_bmp_icon.Height, _bmp_icon.Width);

        return (Bitmap)(_bmp_icon.GetThumbnailImage((int)(Width * _bmp_icon.Width / _max),
                                                 (int)(Height * _bmp_icon.Height / _max), null, new System.IntPtr(0)));
      }

      return null;
    }
    #endregion
    
    # region CACHE CURRENCY

    /// <summary>
    /// Assigns m_properties before filling it, because the X01 row calls GetNationalCurrencySymbol
    /// and GetNationalCurrencyPattern, which read m_properties before the field initializer has
    /// finished. Assigning first lets them see the rows added so far. Keys must be unique, or Add
    /// throws during type initialization.
    /// </summary>
    private static Dictionary<string, CurrencyExchangeProperties> Create()
    {
      CurrencyExchangeProperties.m_properties = new Dictionary<string, CurrencyExchangeProperties>();
      CurrencyExchangeProperties.m_properties.Add("MXN", new CurrencyExchangeProperties("MXN", "$", PatternType.Left, FlagImage.MXN));
      CurrencyExchangeProperties.m_properties.Add("USD", new CurrencyExchangeProperties("USD", "$", PatternType.Left, FlagImage.USD));
      CurrencyExchangeProperties.m_properties.Add("EUR", new CurrencyExchangeProperties("EUR", "€", PatternType.SpaceRight, FlagImage.EUR));
      CurrencyExchangeProperties.m_properties.Add("PEN", new CurrencyExchangeProperties("PEN", "S/.", PatternType.LeftSpace, FlagImage.PEN));
      CurrencyExchangeProperties.m_properties.Add("PAB", new CurrencyExchangeProperties("PAB", "B/.", PatternType.LeftSpace, FlagImage.PAB));
      CurrencyExchangeProperties.m_properties.Add("CRC", new CurrencyExchangeProperties("CRC", "¢", PatternType.Left, FlagImage.CRC));
      CurrencyExchangeProperties.m_properties.Add("BSD", new CurrencyExchangeProperties("BSD", "B$", PatternType.Left, FlagImage.BSD));
      CurrencyExchangeProperties.m_properties.Add("COP", new CurrencyExchangeProperties("COP", "$", PatternType.Left, FlagImage.COP));
      CurrencyExchangeProperties.m_properties.Add("CLP", new CurrencyExchangeProperties("CLP", "$", PatternType.LeftSpace, FlagImage.CLP));
      CurrencyExchangeProperties.m_properties.Add("DOP", new CurrencyExchangeProperties("DOP", "RD$", PatternType.Left, FlagImage.DOP));
      CurrencyExchangeProperties.m_properties.Add("NOK", new CurrencyExchangeProperties("NOK", "kr", PatternType.LeftSpace, FlagImage.NOK));
      CurrencyExchangeProperties.m_properties.Add("UYU", new CurrencyExchangeProperties("UYU", "$U", PatternType.LeftSpace, FlagImage.UYU));
      CurrencyExchangeProperties.m_properties.Add("TTD", new CurrencyExchangeProperties("TTD", "$", PatternType.Left, FlagImage.TTD));
      CurrencyExchangeProperties.m_properties.Add("PHP", new CurrencyExchangeProperties("PHP", "PhP", PatternType.Left, FlagImage.PHP));
      CurrencyExchangeProperties.m_properties.Add("GBP", new CurrencyExchangeProperties("GBP", "£", PatternType.Left, FlagImage.GBP));
      CurrencyExchangeProperties.m_properties.Add("SEK", new CurrencyExchangeProperties("SEK", "kr", PatternType.LeftSpace, FlagImage.SEK));
      CurrencyExchangeProperties.m_properties.Add("CHF", new CurrencyExchangeProperties("CHF", "Fr", PatternType.LeftSpace, FlagImage.CHF));
      CurrencyExchangeProperties.m_properties.Add("JPY", new CurrencyExchangeProperties("JPY", "¥", PatternType.Left, FlagImage.JPY));
      CurrencyExchangeProperties.m_properties.Add("DKK", new CurrencyExchangeProperties("DKK", "kr", PatternType.LeftSpace, FlagImage.DKK));
      CurrencyExchangeProperties.m_properties.Add("CAD", new CurrencyExchangeProperties("CAD", "C$", PatternType.Left, FlagImage.CAD));
      CurrencyExchangeProperties.m_properties.Add("ARS", new CurrencyExchangeProperties("ARS", "$", PatternType.Left, FlagImage.ARS));
      CurrencyExchangeProperties.m_properties.Add("NIO", new CurrencyExchangeProperties("NIO", "C$", PatternType.Left, FlagImage.NIO));
      // Takes the national currency's symbol and pattern as they stand at type initialization;
      // later changes to the national currency do not update this row.
      CurrencyExchangeProperties.m_properties.Add("X01", new CurrencyExchangeProperties("X01", CurrencyExchangeProperties.GetNationalCurrencySymbol(), (PatternType)CurrencyExchangeProperties.GetNationalCurrencyPattern(), FlagImage.X01));
      CurrencyExchangeProperties.m_properties.Add(CurrencyExchangeProperties.m_default_currency_iso_code, new CurrencyExchangeProperties("---", "", PatternType.Left, FlagImage.UNKNOWN));
      

      return CurrencyExchangeProperties.m_properties;
    }

    #endregion
    private static Dictionary<string, CurrencyExchangeProperties> m_properties = Create();
  }
}
