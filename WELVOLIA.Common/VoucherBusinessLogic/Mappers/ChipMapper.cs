/*
 * Copies a chip's denomination, ISO code, name, stock and type field for field into a new
 * voucher-side ChipItem.
 */
using static Bralavia.CommonExtended.FeatureChips.Chips;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class ChipMapper : MapperBase<Chip, ChipItem>
  {
    protected override ChipItem OnMap(Chip chip)
    {
      return new ChipItem
      {
        Denomination = chip.Denomination,
        IsoCode = chip.IsoCode,
        Name = chip.Name,
        Stock = chip.Stock,
        Type = chip.Type
      };
    }
  }
}
