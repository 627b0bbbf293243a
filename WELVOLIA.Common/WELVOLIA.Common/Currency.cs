using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // WELVOLIA.Common.Currency: a money amount with its ISO code and culture formatting.
  public struct Currency: ICloneable
  {

    public const int DEFAULT_FORMATTED_DECIMALS = 2;

    #region Members

    Decimal m_value;
    String m_currency_iso_code;
    public static Bralavia.CommonExtended.Format.GetFormattedDecimalsDelegate FormatGetFormattedDecimalsDelegate { get; set; }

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

    // new Currency(Amount): ProbabilityDraws, CardData, Promotion build amounts this way.
    public Currency(Decimal Value)
    {
      m_value = Value;
      m_currency_iso_code = null;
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
  } // Currency
}
