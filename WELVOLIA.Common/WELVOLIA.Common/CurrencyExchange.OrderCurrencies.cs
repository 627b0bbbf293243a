// CurrencyExchange (part): the per-currency amounts of a cashier session (CurrencyIsoType keys) in the order
// of the currency configuration, as FillCashierSessionDataFromDt keeps the session balance.
using System;
using System.Collections.Generic;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public partial class CurrencyExchange
  {
    /// <summary>
    /// The amounts ordered as the cage amounts are (national currency first, then the configured currencies, then the
    /// rest): the ISO codes are ranked by the CageDenominationsDictionary overload; within one ISO code, and among codes
    /// it doesn't rank, CurrencyIsoType.SortComparer decides.
    /// </summary>
    public static SortedDictionary<CurrencyIsoType, Decimal> OrderCurrenciesFromCurrencyConfiguration(SortedDictionary<CurrencyIsoType, Decimal> Amounts)
    {
      CageDenominationsItems.CageDenominationsDictionary _by_iso_code;
      Dictionary<String, Int32> _iso_code_rank;
      CurrencyIsoType.SortComparer _sort_comparer;
      SortedDictionary<CurrencyIsoType, Decimal> _ordered;

      _sort_comparer = new CurrencyIsoType.SortComparer();
      _iso_code_rank = new Dictionary<String, Int32>();

      if (Amounts != null)
      {
        // One entry per ISO code, so the configuration order of the codes can be read back from the other overload.
        _by_iso_code = new CageDenominationsItems.CageDenominationsDictionary();
        foreach (CurrencyIsoType _currency in Amounts.Keys)
        {
          if (_currency.IsoCode != null && !_by_iso_code.ContainsKey(_currency.IsoCode, CageCurrencyType.Bill))
          {
            _by_iso_code.Add(_currency.IsoCode, CageCurrencyType.Bill, new CageDenominationsItems.CageDenominationsItem());
          }
        }

        foreach (CageDenominationsItems.CageDenominationKey _key in OrderCurrenciesFromCurrencyConfiguration(_by_iso_code).Keys)
        {
          _iso_code_rank[_key.ISOCode] = _iso_code_rank.Count;
        }
      }

      _ordered = new SortedDictionary<CurrencyIsoType, Decimal>(Comparer<CurrencyIsoType>.Create((X, Y) =>
      {
        Int32 _rank_x;
        Int32 _rank_y;

        if (X.IsoCode == null || !_iso_code_rank.TryGetValue(X.IsoCode, out _rank_x))
        {
          _rank_x = Int32.MaxValue;
        }
        if (Y.IsoCode == null || !_iso_code_rank.TryGetValue(Y.IsoCode, out _rank_y))
        {
          _rank_y = Int32.MaxValue;
        }
        if (_rank_x != _rank_y)
        {
          return _rank_x.CompareTo(_rank_y);
        }

        return _sort_comparer.Compare(X, Y);
      }));

      if (Amounts != null)
      {
        foreach (KeyValuePair<CurrencyIsoType, Decimal> _amount in Amounts)
        {
          _ordered.Add(_amount.Key, _amount.Value);
        }
      }

      return _ordered;
    } // OrderCurrenciesFromCurrencyConfiguration
  } // CurrencyExchange
}
