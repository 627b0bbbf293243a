/*
 * Spells a decimal amount out in words for a currency, using number words looked up by resource
 * key and currency and cent names taken from the national currency's language resources. The two
 * public entry points choose whether cents are written as words or as a numeric "NN/100 M.N."
 * suffix, then call the private CurrencyString. CurrencyString rounds the amount, handles the
 * sign, splits it into whole units and cents, and joins the parts. The whole-unit words come from
 * a chain of mutually recursive helpers, from UnitToString up to MillionToString. Each helper
 * handles its own range and passes any value outside that range to its neighbour, so any of them
 * can be called with any non-negative value.
 */
using System;

namespace WELVOLIA.Common
{
  public static class NumberToLetter
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent up to 999.999.999,99.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount
    //

    public static String CurrencyString(Decimal Amount)
    {
      // Cents use the short numeric "/100 M.N." form only when the country's two-letter ISO code
      // is MX. Every other country gets the cents spelled out in words.
      return CurrencyString(Amount, Resource.CountryISOCode2 == "MX");
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent up to 999.999.999,99.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount

    public static String PaymentOrderCurrencyString(Decimal Amount)
    {
      // Always uses the short cents form and upper-cases the whole result, not only its first
      // letter.
      return CurrencyString(Amount, true).ToUpper();
    }

    private static String CurrencyString(Decimal Amount, Boolean ShortForDecimals)
    {
      String _decimal_part;
      String _int_extension;
      String _decimal_extension;
      String _cents_name;
      String _result;
      Int64 _unitary_numbers;
      Int64 _decimal_numbers;

      // Set before the try block, so the method returns an empty string if any step below throws.
      _result = "";

      String _moneda_plural;
      String _moneda_singular;
      CurrencyExchange _national_currency;

      // Each null-conditional chain falls back to an empty name. A missing national currency or
      // language resource therefore gives words without a currency name instead of a
      // NullReferenceException.
      _national_currency = LanguageResource.NationalCurrencyData;
      _moneda_plural = String.IsNullOrEmpty(_national_currency?.LanguageResource?.PluralCurrency)
                         ? "" : _national_currency.LanguageResource.PluralCurrency;
      _moneda_singular = String.IsNullOrEmpty(_national_currency?.LanguageResource?.SingularCurrency)
                         ? "" : _national_currency.LanguageResource.SingularCurrency;

      try
      {
        _int_extension = String.Empty;

        // Rounds to two decimals away from zero before splitting, for example 10.005 becomes
        // 10.01. This keeps the cents value below 100.
        Amount = Math.Round(Amount, 2, MidpointRounding.AwayFromZero);
        if (Amount < 0)
        {
          _int_extension = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_MINUS");
          // Decimal.MinValue is the negation of Decimal.MaxValue, so either branch gives the same
          // positive magnitude. The minus word has already been stored as the prefix.
          if (Amount == Decimal.MinValue)
          {
            Amount = Decimal.MaxValue;
          }
          else
          {
            Amount = -Amount;
          }
        }

        // Works in whole cents. For 1234.56 this gives 123456, the cents are 56, subtracting
        // leaves 123400, and dividing gives 1234 whole units. Amounts whose cent count does not
        // fit in Int64 throw here, and the empty catch then returns the empty string.
        _unitary_numbers = Decimal.ToInt64(Amount * 100);
        _decimal_numbers = _unitary_numbers % 100;
        _unitary_numbers -= _decimal_numbers;
        _unitary_numbers = _unitary_numbers / 100;

        // The currency name is plural by default, including for zero units. It is singular only
        // when the whole part is exactly 1.
        _decimal_extension = " " + _moneda_plural;

        if (_unitary_numbers == 1)
        {
          _decimal_extension = " " + _moneda_singular;
        }

        // Exact multiples of a million, such as 2,000,000, replace the plain currency name with
        // the "OF" resource string followed by the plural name. No space is added by the code
        // before the "OF" string.
        if (_unitary_numbers >= 1000000
          && _unitary_numbers % 1000000 == 0)
        {
          _decimal_extension = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_OF") + _moneda_plural;
        }

        _cents_name = " " + (String.IsNullOrEmpty(_national_currency?.LanguageResource?.PluralCents)
                                ? "" : _national_currency.LanguageResource.PluralCents);
        // The singular cent name is used only for exactly one cent.
        if (_decimal_numbers == 1)
        {
          _cents_name = " " + (String.IsNullOrEmpty(_national_currency?.LanguageResource?.SingularCents)
                                ? "" : _national_currency.LanguageResource.SingularCents);
        }

        _decimal_part = "";

        // With zero cents the word form adds nothing. Otherwise the cents from 1 to 99 are spelled
        // by the same number chain as the whole part.
        if (_decimal_numbers > 0)
        {
          _decimal_part = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_AND")
            + MillionToString(_decimal_numbers) + _cents_name ?? "";
        }

        // The short form replaces any cents words and is always written, even for zero cents. For
        // example, 1234.00 ends with " 00/100 M.N." and no cent name is used.
        if (ShortForDecimals)
        {
          _decimal_part = " " + _decimal_numbers.ToString("00") + "/100 M.N.";
        }

        // The minus prefix, the number words, the currency name and the cents part are joined in
        // that order. A whole part of 0 still produces the zero word, through MillionToString,
        // HundredToString, TenToString and UnitToString.
        _result = _int_extension
                  + MillionToString(_unitary_numbers) + _decimal_extension
                  + _decimal_part;
        // Upper-cases only the first character and leaves the rest in the case of the resource
        // strings. A one-character result is left unchanged.
        if (_result.Length > 1)
        {
          _result = _result.Substring(0, 1).ToUpper()
                    + _result.Substring(1, _result.Length - 1);
        }
      }
      catch
      {
      }

      return _result;
    } // CurrencyString

    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent an amount less than ten.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount
    //
    private static String UnitToString(Int64 Value)
    {
      String _result = String.Empty;

      // Values 0 to 9 each map to their own resource key. Any other value is passed to
      // TenToString, which routes it to the helper for its range.
      switch (Value)
      {
        case 0:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_ZERO");
          break;
        case 1:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_ONE");
          break;
        case 2:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWO");
          break;
        case 3:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_THREE");
          break;
        case 4:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FOUR");
          break;
        case 5:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FIVE");
          break;
        case 6:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SIX");
          break;
        case 7:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SEVEN");
          break;
        case 8:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_EIGHT");
          break;
        case 9:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_NINE");
          break;
        default:
          _result = TenToString(Value);
          break;
      }

      return _result;
    } // UnitToString

    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent an amount less than 100.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount
    //
    private static String TenToString(Int64 Value)
    {
      String _result;
      Int64 _unit;

      // These two guards let any helper in the chain accept any non-negative value. Values below
      // 10 go down to UnitToString and values from 100 up go to HundredToString.
      if (Value < 10)
      {
        return UnitToString(Value);
      }

      if (Value > 99)
      {
        return HundredToString(Value);
      }

      _result = String.Empty;

      if (Value <= 60)
      {
        // Switches on Value minus 10, so case 20 is 30, case 30 is 40 and case 40 is 50. The
        // values 10 to 30 each have their own key, including 21 to 29. The values 31 to 39, 41 to
        // 49 and 51 to 59 fall to the default branch.
        switch (Value - 10)
        {
          case 0:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TEN");
            break;
          case 1:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_ELEVEN");
            break;
          case 2:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWELVE");
            break;
          case 3:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_THIRTEEN");
            break;
          case 4:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FOURTEEN");
            break;
          case 5:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FIFTEEN");
            break;
          case 6:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SIXTEEN");
            break;
          case 7:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SEVENTEEN");
            break;
          case 8:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_EIGHTEEN");
            break;
          case 9:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_NINETEEN");
            break;
          case 10:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY");
            break;
          case 11:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-ONE");
            break;
          case 12:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-TWO");
            break;
          case 13:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-THREE");
            break;
          case 14:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-FOUR");
            break;
          case 15:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-FIVE");
            break;
          case 16:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-SIX");
            break;
          case 17:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-SEVEN");
            break;
          case 18:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-EIGHT");
            break;
          case 19:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-NINE");
            break;
          case 20:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_THIRTY");
            break;
          case 30:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FORTY");
            break;
          case 40:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FIFTY");
            break;
          default:
            if (Value == 60)
            {
              _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SIXTY");
            }
            else
            {
              // Composed as the tens word, then the CON word, then the unit. For example, 47
              // becomes TenToString(40), which is the FORTY key, plus CON plus the NINE-to-ONE key
              // for 7. The recursion always stops at once, because every multiple of ten has its
              // own key.
              _unit = Value % 10;
              _result = TenToString(Value - _unit)
                        + Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_CON")
                        + UnitToString(_unit);
            }
            break;
        }
      }
      else
      {
        // For 61 to 99, only 70, 80 and 90 have keys. 60 is handled above, so 61 becomes SIXTY
        // plus CON plus ONE.
        switch (Value)
        {
          case 70:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SEVENTY");
            break;
          case 80:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_EIGHTY");
            break;
          case 90:
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_NINETY");
            break;
          default:
            _unit = Value % 10;
            _result = TenToString(Value - _unit)
                      + Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_CON")
                      + UnitToString(_unit);
            break;
        }
      }

      return _result;
    } // TenToString

    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent an amount less than 1.000.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount
    //
    private static String HundredToString(Int64 Value)
    {
      String _result;
      Int64 _thousand_part;
      Int64 _ten_part;

      if (Value < 100)
      {
        return TenToString(Value);
      }

      if (Value > 999)
      {
        return ThousandToString(Value);
      }

      _ten_part = 0;
      // Despite its name, _thousand_part holds the hundreds digit from 1 to 9 here, and _ten_part
      // holds the remainder from 0 to 99. For example, 250 splits into 2 and 50.
      _thousand_part = Math.DivRem(Value, 100, out _ten_part);
      _result = String.Empty;

      switch (_thousand_part)
      {
        case 1:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_HUNDRED");
          // Exactly 100 uses the separate HUNDRED_2 key. Values from 101 to 199 use the HUNDRED
          // key followed by their remainder.
          if (_ten_part == 0)
          {
            _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_HUNDRED_2");
          }
          break;
        case 2:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWO_HUNDRED");
          break;
        case 3:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_THREE_HUNDRED");
          break;
        case 4:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FOUR_HUNDRED");
          break;
        case 5:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_FIVE_HUNDRED");
          break;
        case 6:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SIX_HUNDRED");
          break;
        case 7:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_SEVEN_HUNDRED");
          break;
        case 8:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_EIGHT_HUNDRED");
          break;
        case 9:
          _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_NINE_HUNDRED");
          break;
      }

      if (_ten_part == 0)
      {
        return _result;
      }
      else
      {
        // For example, 105 becomes the HUNDRED key, a space, and FIVE. The remainder goes through
        // TenToString, which also covers values below 10.
        return _result + " " + TenToString(_ten_part);
      }
    } // HundredToString

    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent an amount less than 1.000.000.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount
    //
    private static String ThousandToString(Int64 Value)
    {
      String _result;
      Int64 _thousand_part;
      Int64 _head_part;

      if (Value < 1000)
      {
        return HundredToString(Value);
      }

      if (Value > 999999)
      {
        return MillionToString(Value);
      }

      _head_part = 0;
      // Splits into whole thousands and the remainder below 1000. For example, 21500 gives 21 and
      // 500.
      _thousand_part = Math.DivRem(Value, 1000, out _head_part);

      _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_ONE_THOUSAND");
      // One thousand uses its own ONE_THOUSAND key. Larger counts spell the count first, so 21500
      // becomes TWENTY-ONE plus the THOUSAND key, then a space, then FIVE_HUNDRED. The code adds
      // no space before the THOUSAND key.
      if (_thousand_part > 1)
      {
        _result = HundredToString(_thousand_part) + Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_THOUSAND");
      }

      if (_head_part == 0)
      {
        return _result;
      }
      else
      {
        return _result + " " + HundredToString(_head_part);
      }
    } // ThousandToString

    //------------------------------------------------------------------------------
    // PURPOSE: Generate a string to represent an amount less than 1.000.000.000.
    //
    //  PARAMS:
    //     - INPUT:
    //        - VALUE: Amount
    //
    //     - OUTPUT: ---
    //
    // RETURNS:
    //      - String to represent the amount
    //
    private static String MillionToString(Int64 Value)
    {
      String _result;
      Int64 _million_part;
      Int64 _thousand_part;

      // Values below a million go to HundredToString, which passes values of 1000 and over on to
      // ThousandToString.
      if (Value < 1000000)
      {
        return HundredToString(Value);
      }

      _thousand_part = 0;
      // Splits into millions and the remainder below 1,000,000. For example, 2000345 gives 2 and
      // 345.
      _million_part = Math.DivRem(Value, 1000000, out _thousand_part);

      _result = Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_ONE_MILLION");

      // A count of one uses ONE_MILLION. Larger counts are spelled by ThousandToString, which
      // sends counts of a million or more back here, so values of 10^12 and above produce nested
      // million words.
      if (_million_part > 1)
      {
        _result = ThousandToString(_million_part) + Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_MILLION");
      }

      // A zero remainder adds nothing. Otherwise, for 2000345 the remainder 345 becomes
      // THREE_HUNDRED, a space, then FORTY plus CON plus FIVE, because ThousandToString passes
      // values below 1000 to HundredToString.
      if (_thousand_part > 0)
      {
        _result = _result + " " + ThousandToString(_thousand_part);
      }

      return _result;
    } // MillionToString
  }
}
