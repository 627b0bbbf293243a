/*
 * Builds a map from each currency in a cashier session's collected differences to its description
 * read from the currency exchange configuration. The entry with ISO code X01 is skipped.
 */
using Bralavia.CommonExtended;
using System.Collections.Generic;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public class VoucherCashDeskInformationFactory
  {
    public Dictionary<CurrencyIsoType, string> Create(Cashier.TYPE_CASHIER_SESSION_STATS typeCashierSessionStats)
    {
      Dictionary<CurrencyIsoType, string> _dic_currency_description;

      _dic_currency_description = new Dictionary<CurrencyIsoType, string>();

      CurrencyExchange _exchange;
      string _currency_iso_code;

      // One entry is added per key in collected_diff, so if a key appeared twice, Dictionary.Add
      // would throw.
      foreach (var _key_value in typeCashierSessionStats.collected_diff)
      {
        _currency_iso_code = _key_value.Key.IsoCode;
        if (_key_value.Key.IsoCode != "X01")
        {
          // Only the out value is used: the description is taken from the exchange read for that
          // type and ISO code, and the call's return value is ignored.
          CurrencyExchange.ReadCurrencyExchange(_key_value.Key.Type, _currency_iso_code, out _exchange);
          _dic_currency_description.Add(_key_value.Key, _exchange.Description);
        }
      }

      return _dic_currency_description;
    }
  }
}
