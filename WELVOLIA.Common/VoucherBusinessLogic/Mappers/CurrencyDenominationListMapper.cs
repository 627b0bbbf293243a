/*
 * Maps a list of currency denominations to voucher-side ones in the same order, making one
 * CurrencyDenominationMapper call per element; an empty list yields an empty list.
 */
using System.Collections.Generic;
using WELVOLIA.Common.Domain.DTO;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CurrencyDenominationListMapper : MapperBase<List<CurrencyDenomination>, List<Bralavia.Vouchers.Application.CurrencyDenomination>>
  {
    private readonly CurrencyDenominationMapper _currencyDenominationMapper;

    public CurrencyDenominationListMapper()
    {
      _currencyDenominationMapper = new CurrencyDenominationMapper();
    }

    protected override List<Bralavia.Vouchers.Application.CurrencyDenomination> OnMap(List<CurrencyDenomination> currencyDenominationsCommon)
    {
      var newItems = new List<Bralavia.Vouchers.Application.CurrencyDenomination>();
      foreach (var auxCurrencyDenomination in currencyDenominationsCommon)
      {
        // Going through Map means a null element is added as a null entry rather than throwing.
        newItems.Add(_currencyDenominationMapper.Map(auxCurrencyDenomination));
      }
      return newItems;
    }
  }
}
