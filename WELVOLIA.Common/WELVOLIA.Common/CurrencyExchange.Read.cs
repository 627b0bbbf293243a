// CurrencyExchange: a currency of the exchange configuration as the cashier and the vouchers in WELVOLIA.Common name
// it: read from CURRENCY_EXCHANGE (through WELVOLIA.CommonA.CurrencyExchange), the exchange of an amount into the
// national currency with its commission and NR2, and the change rate as the vouchers print it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CurrencyExchange
  {
    /// <summary>
    /// Reads the configuration of one currency and type in its own transaction. When there is none, the result is
    /// an empty currency of that code and type and false is returned.
    /// </summary>
    public static Boolean ReadCurrencyExchange(CurrencyExchangeType Type, String IsoCode, out CurrencyExchange CurrencyExchange)
    {
      WELVOLIA.CommonA.CurrencyExchange _currency_exchange;
      Boolean _read;

      _read = WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(Type, IsoCode, out _currency_exchange);
      CurrencyExchange = _currency_exchange;

      return _read;
    } // ReadCurrencyExchange

    /// <summary>
    /// As above, inside the caller's transaction.
    /// </summary>
    public static Boolean ReadCurrencyExchange(CurrencyExchangeType Type, String IsoCode, out CurrencyExchange CurrencyExchange, SqlTransaction Trx)
    {
      WELVOLIA.CommonA.CurrencyExchange _currency_exchange;
      Boolean _read;

      _read = WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(Type, IsoCode, out _currency_exchange, Trx);
      CurrencyExchange = _currency_exchange;

      return _read;
    } // ReadCurrencyExchange

    // Exchanges Amount (in this currency) into the national currency: the gross amount is Amount at the change
    // rate, rounded to the currency's decimals; the commission and the NR2 are a percentage of the gross amount
    // plus a fixed part, each taken only when the amount is not zero. The net amount is the gross amount less
    // the commission, all of it in the first split.
    public Boolean ApplyExchange(Decimal Amount, out CurrencyExchangeResult ExchangeResult)
    {
      Decimal _change_rate;
      Int32 _decimals;
      Decimal _gross;
      Decimal _comission;
      Decimal _nr2;

      ExchangeResult = new CurrencyExchangeResult();

      try
      {
        _change_rate = ChangeRate ?? 1m;
        _decimals = Decimals ?? DEFAULT_FORMATTED_DECIMALS;

        _gross = Math.Round(Amount * _change_rate, _decimals, MidpointRounding.AwayFromZero);
        _comission = 0;
        _nr2 = 0;

        if (Amount != 0)
        {
          _comission = Math.Round(_gross * (VariableComission ?? 0) / 100m + (FixedComission ?? 0), _decimals, MidpointRounding.AwayFromZero);
          _nr2 = Math.Round(_gross * (VariableNR2 ?? 0) / 100m + (FixedNR2 ?? 0), _decimals, MidpointRounding.AwayFromZero);
        }

        ExchangeResult.InType = Type;
        ExchangeResult.SubType = SubType;
        ExchangeResult.InCurrencyCode = CurrencyCode;
        ExchangeResult.InAmount = Amount;
        ExchangeResult.ChangeRate = _change_rate;
        ExchangeResult.Decimals = _decimals;
        ExchangeResult.GrossAmount = _gross;
        ExchangeResult.Comission = _comission;
        ExchangeResult.NetAmountSplit1 = _gross - _comission;
        ExchangeResult.NetAmountSplit2 = 0;
        ExchangeResult.NR2Amount = _nr2;
        ExchangeResult.WasForeingCurrency = !String.Equals(CurrencyCode, GetNationalCurrency(), StringComparison.OrdinalIgnoreCase);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ApplyExchange

    // The change rate as the vouchers print it: up to eight decimals, without trailing zeros.
    public static String ChangeRateFormat(Decimal ChangeRate)
    {
      return ChangeRate.ToString("0.########", CultureInfo.CurrentCulture);
    } // ChangeRateFormat
    /// <summary>
    /// The description of a currency or payment type (its resource name for the known codes); empty when none.
    /// </summary>
    public static String GetDescription(CurrencyExchangeType Type, String IsoCode)
    {
      return GetDescription(Type, IsoCode, String.Empty);
    } // GetDescription

    /// <summary>
    /// As above, falling back to the stored Description.
    /// </summary>
    public static String GetDescription(CurrencyExchangeType Type, String IsoCode, String Description)
    {
      return Bralavia.CommonExtended.CurrencyExchange.GetDescription(Type, IsoCode, Description);
    } // GetDescription

    /// <summary>
    /// The cage amounts in the order of the currency configuration (CE_CURRENCY_ORDER, then ISO code, the national
    /// currency first), as the cage vouchers print them; currencies the configuration doesn't hold (or when it
    /// can't be read) follow in their own order.
    /// </summary>
    public static CageDenominationsItems.CageDenominationsDictionary OrderCurrenciesFromCurrencyConfiguration(CageDenominationsItems.CageDenominationsDictionary CageAmounts)
    {
      CageDenominationsItems.CageDenominationsDictionary _ordered;
      List<String> _iso_codes;
      Bralavia.CommonExtended.CurrencyExchange _national_currency;
      List<Bralavia.CommonExtended.CurrencyExchange> _allowed_currencies;
      String _national_iso_code;

      _ordered = new CageDenominationsItems.CageDenominationsDictionary();
      if (CageAmounts == null)
      {
        return _ordered;
      }

      _iso_codes = new List<String>();
      _national_iso_code = GetNationalCurrency();
      if (!String.IsNullOrEmpty(_national_iso_code))
      {
        _iso_codes.Add(_national_iso_code);
      }

      try
      {
        if (Bralavia.CommonExtended.CurrencyExchange.GetAllowedCurrencies(false, null, false, false, false, false, out _national_currency, out _allowed_currencies)
            && _allowed_currencies != null)
        {
          foreach (Bralavia.CommonExtended.CurrencyExchange _currency in _allowed_currencies)
          {
            if (_currency.CurrencyCode != null && !_iso_codes.Contains(_currency.CurrencyCode))
            {
              _iso_codes.Add(_currency.CurrencyCode);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      foreach (String _iso_code in _iso_codes)
      {
        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _amount in CageAmounts)
        {
          if (_amount.Key.ISOCode == _iso_code)
          {
            _ordered.Add(_amount.Key, _amount.Value);
          }
        }
      }

      foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _amount in CageAmounts)
      {
        if (!_ordered.ContainsKey(_amount.Key))
        {
          _ordered.Add(_amount.Key, _amount.Value);
        }
      }

      return _ordered;
    } // OrderCurrenciesFromCurrencyConfiguration
  } // CurrencyExchange
}
