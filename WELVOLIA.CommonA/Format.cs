/*
 * Looks up how many decimals to show for a currency amount, using the currency list and national
 * currency that are loaded lazily from the database on first need. Both fields are filled together
 * by one call and then reused by later callers, falling back to the currency class's default
 * decimals whenever data is missing.
 */
namespace WELVOLIA.CommonA
{
  using System;
  using System.Collections.Generic;
  using Bralavia.Database;
  using WELVOLIA.Common;
  using Bralavia.Enums;

  public partial class Format
  {
    /// <summary>
    /// Filled on first use by NationalCurrency or GetFormattedDecimals, always in the same call
    /// that fills m_currencies.
    /// </summary>
    private static CurrencyExchange m_national_currency;
    private static List<CurrencyExchange> m_currencies;

    public static CurrencyExchange NationalCurrency
    {
      get
      {
        // Loads once and caches; a failed load leaves the field null, so the next access tries
        // again.
        if (m_national_currency == null)
        {
          CurrencyExchange.GetAllowedCurrencies(true, out m_national_currency, out m_currencies);
        }

        return m_national_currency;
      }
    }

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the presentation decimals in a currency representation.
    //
    //  PARAMS:
    //      - INPUT:
    //          - String IsoCode
    //      - OUT:
    //
    // RETURNS: Integer
    //
    //   NOTES:
    //
    public static Int32 GetFormattedDecimals(String IsoCode)
    {

      // Before the database layer is ready no lookup is attempted, so callers get the default
      // decimals instead of an error.
      if (!WGDB.Initialized)
      {
        return CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
      }

      // Reloads if either cache is missing; if the load reports failure, the default is returned
      // and the fields stay whatever the call left in them.
      if (m_currencies == null || m_national_currency == null)
      {
        if (!CurrencyExchange.GetAllowedCurrencies(true, out m_national_currency, out m_currencies))
        {
          return CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
        }
      }

      // A null or empty code means the national currency, so callers can pass nothing for local
      // amounts.
      if (String.IsNullOrEmpty(IsoCode))
      {
        IsoCode = m_national_currency.CurrencyCode;
      }

      // Only entries of type CURRENCY match; an entry with the same code but another type is
      // ignored, and an unknown code falls through to the default below.
      CurrencyExchange _currency_exchange = m_currencies.Find(delegate(CurrencyExchange ce) { return (ce.CurrencyCode == IsoCode && ce.Type == CurrencyExchangeType.CURRENCY); });

      if (_currency_exchange == null)
      {
        return CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
      }

      return _currency_exchange.FormattedDecimals;
    }

    #endregion Public Methods
  }
}
