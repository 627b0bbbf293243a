/*
 * Copies a denomination row's type, ISO code, denomination, quantity and total field for field
 * into the voucher-side DenominationItem; Total is copied as given, not recomputed from quantity
 * and denomination.
 */
using WELVOLIA.Common.Domain.General;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CurrencyDenominationItemMapper : MapperBase<DenominationItem, Bralavia.Vouchers.Application.DenominationItem>
  {
    protected override Bralavia.Vouchers.Application.DenominationItem OnMap(DenominationItem denominationItemCommon)
    {
      return new Bralavia.Vouchers.Application.DenominationItem
      {
        Type = denominationItemCommon.Type,
        ISOCode = denominationItemCommon.ISOCode,
        Denominacion = denominationItemCommon.Denominacion,
        Quantity = denominationItemCommon.Quantity,
        Total = denominationItemCommon.Total
      };
    }
  }
}
