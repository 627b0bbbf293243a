/*
 * Builds the voucher-side currency exchange object for a currency type and ISO code. For the four
 * casino chip types the description comes from the chip-type description. For any other type it
 * comes from a currency exchange record read by type and ISO code. The national currency is filled
 * from a static lookup.
 */
using System;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common
{
  public sealed class CurrencyExchangeFactory
  {
    public Bralavia.Vouchers.Application.CurrencyExchange Create(CurrencyIsoType isoType)
    {
      // The ISO type object only supplies the three values the main overload needs.
      return Create(isoType.Type, isoType.IsoCode, isoType.IsCasinoChip);
    }

    public Bralavia.Vouchers.Application.CurrencyExchange Create(CurrencyExchangeType type, String isoCode, Boolean isCasinoChip)
    {
      String _description = null;

      switch (type)
      {
        case CurrencyExchangeType.CASINO_CHIP_RE:
        case CurrencyExchangeType.CASINO_CHIP_COLOR:
        case CurrencyExchangeType.CASINO_CHIP_NATIONAL_CURRENCY:
        case CurrencyExchangeType.CASINO_CHIP_SYSTEM:
          _description = FeatureChips.GetChipTypeDescription(type, isoCode);
          break;

        default:
          WELVOLIA.CommonA.CurrencyExchange _currency_exchange = new WELVOLIA.CommonA.CurrencyExchange();
          // ReadCurrencyExchange fills the out parameter, so the record read here is the one whose
          // Description is used.
          WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(type, isoCode, out _currency_exchange);
          _description = _currency_exchange.Description;

          break;
      }

      // The description is the only value that depends on the type branch; every other field is
      // copied or looked up directly.
      return new Bralavia.Vouchers.Application.CurrencyExchange
      {
        IsoCode = isoCode,
        Type = type,
        Description = _description,
        NationalCurrency = CurrencyExchange.GetNationalCurrency(),
        IsCasinoChip = isCasinoChip
      };
    }
  }
}
