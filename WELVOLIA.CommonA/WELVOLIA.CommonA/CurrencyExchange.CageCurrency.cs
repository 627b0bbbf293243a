// CurrencyExchange (part): the currency the cashier's cage works in now, in which the cashier's TITO tickets
// are printed: the cashier's current currency with floor dual currency, else the national currency.
using System;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public partial class CurrencyExchange
  {
    public static CurrencyExchange GetCurrentCageCurrency()
    {
      String _iso_code;
      CurrencyExchange _currency;

      _iso_code = CurrencyExchange.GetNationalCurrency();
      if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && !String.IsNullOrEmpty(CommonCashierInformation.CurrentIsoCode))
      {
        _iso_code = CommonCashierInformation.CurrentIsoCode;
      }

      // A currency without configuration is still returned, with its code (ReadCurrencyExchange)
      ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, _iso_code, out _currency);

      return _currency;
    } // GetCurrentCageCurrency
  } // CurrencyExchange
}
