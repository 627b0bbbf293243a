/*
 * Gives the number of decimals an amount in an ISO code is formatted with, taken from the allowed
 * currencies list. The list is loaded by the first call that finds either static field null once
 * the database is initialized, and is kept afterwards. Every case it can't answer (no database, a
 * failed load, an unknown code) returns CurrencyExchange.DEFAULT_FORMATTED_DECIMALS.
 */
using System;
using System.Collections.Generic;
using Bralavia.Database;
using WELVOLIA.Common;

namespace Bralavia.CommonExtended
{
  public partial class Format
  {
    static private CurrencyExchange m_national_currency;
    static private List<CurrencyExchange> m_currencies;

    static public Int32 GetFormattedDecimals(String IsoCode)
    {
      if (!WGDB.Initialized)
      {
        return CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
      }

      // Later calls reuse the cached national currency and list without reading again. Only
      // CURRENCY-type entries are matched below, so a code listed only with another exchange type
      // falls back to the default.
      if (m_currencies == null || m_national_currency == null)
      {
        if (!CurrencyExchange.GetAllowedCurrencies(true, null, false, false, false, true, out m_national_currency, out m_currencies))
        {
          return CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
        }
      }

      if (String.IsNullOrEmpty(IsoCode))
      {
        IsoCode = m_national_currency.CurrencyCode;
      }

      var _currencyExchange = m_currencies.Find(ce => ce.CurrencyCode == IsoCode && ce.Type == Bralavia.Enums.CurrencyExchangeType.CURRENCY);

      if (_currencyExchange == null)
      {
        return CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
      }

      return _currencyExchange.FormattedDecimals;
    }
  }
}
