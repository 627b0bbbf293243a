/*
 * Copies a currency denomination's currency and maps its nested denomination item through
 * CurrencyDenominationItemMapper; a null item comes out as null, since Map skips OnMap for null
 * input.
 */
using WELVOLIA.Common.Domain.DTO;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CurrencyDenominationMapper : MapperBase<CurrencyDenomination, Bralavia.Vouchers.Application.CurrencyDenomination>
  {
    private readonly CurrencyDenominationItemMapper _currencyDenominationItemMapper;

    public CurrencyDenominationMapper()
    {
      _currencyDenominationItemMapper = new CurrencyDenominationItemMapper();
    }

    protected override Bralavia.Vouchers.Application.CurrencyDenomination OnMap(CurrencyDenomination currencyDenominationCommon)
    {
      return new Bralavia.Vouchers.Application.CurrencyDenomination
      {
        Currency = currencyDenominationCommon.Currency,
        Denomination = _currencyDenominationItemMapper.Map(currencyDenominationCommon.Denomination)
      };
    }
  }
}
