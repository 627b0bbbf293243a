// using FeatureChips.Chips; (nested class Bralavia.CommonExtended.FeatureChips.Chips, not a namespace)
using Chip = Bralavia.CommonExtended.FeatureChips.Chips.Chip;
using Bralavia.Vouchers.Application;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  /// <summary>
  /// Field-for-field copy of a chip into a ChipItem. It produces the same result as
  /// ChipsItemMapper, so a change to one should be made in the other too.
  /// </summary>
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
