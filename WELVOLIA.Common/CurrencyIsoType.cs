/*
 * Identifies a currency or chip kind by the pair of an ISO code and an exchange type, with value
 * equality over both fields so it can serve as a dictionary key. A null code hashes to zero. The
 * nested SortComparer puts the national currency code first, orders other entries by code, and
 * orders entries with equal codes by type.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using Bralavia.Enums;

  [Serializable()]
  public partial class CurrencyIsoType
  {
    public String IsoCode;
    public CurrencyExchangeType Type;

    public CurrencyIsoType()
    {
    } // CurrencyIsoType

    public CurrencyIsoType(String IsoCode, CurrencyExchangeType Type)
    {
      this.IsoCode = IsoCode;
      this.Type = Type;
    } // CurrencyIsoType

    public override int GetHashCode()
    {
      int _isocode_hash;
      int _type_hash;
      
      if (IsoCode == null)
        return 0;

      _isocode_hash = IsoCode.GetHashCode();
      _type_hash = Type.GetHashCode();

      return _isocode_hash ^ _type_hash;
    } // GetHashCode

    /// <summary>
    /// Casts without a type check, so a null argument or another type throws instead of returning
    /// false.
    /// </summary>
    public override bool Equals(object obj)
    {
      return (IsoCode == ((CurrencyIsoType)obj).IsoCode)
           && (Type == ((CurrencyIsoType)obj).Type);
    } // Equals

    public Boolean IsNationalCurrency(String NationalCurrency)
    {
      // A null or empty code also counts as national, but only for plain CURRENCY entries.
      return Type == CurrencyExchangeType.CURRENCY && (IsoCode == NationalCurrency || String.IsNullOrEmpty(IsoCode));
    } // IsNationalCurrency

    public Boolean IsCasinoChip
    {
      get
      {
        // A null IsoCode does not match the string check; the type checks still apply.
        return IsoCode == "X02" || Type == CurrencyExchangeType.CASINO_CHIP ||
          Type == CurrencyExchangeType.CASINO_CHIP_COLOR || Type == CurrencyExchangeType.CASINO_CHIP_RE ||
          Type == CurrencyExchangeType.CASINO_CHIP_NR;
      }
    }

    public class SortComparer : IComparer<CurrencyIsoType>
    {
      public Int32 Compare(CurrencyIsoType x, CurrencyIsoType y)
      {
        Int32 _result;
        String _national_currency = CurrencyExchange.GetNationalCurrency();
        // x.IsoCode is dereferenced here, so a null code throws; equal codes fall back to the enum
        // order of Type.
        _result = x.IsoCode.CompareTo(y.IsoCode);
        if (_result == 0)
        {
          return x.Type.CompareTo(y.Type);
        }
        // Runs after the equal-code test so national entries still sort among themselves by type;
        // with national "USD", comparing "USD" to "EUR" returns -1 although "EUR" sorts first
        // alphabetically.
        if (x.IsoCode == _national_currency)
        {
          return -1;
        }
        if (y.IsoCode == _national_currency)
        {
          return 1;
        }
        return _result;
      }
    }
  } // CurrencyIsoType
}
