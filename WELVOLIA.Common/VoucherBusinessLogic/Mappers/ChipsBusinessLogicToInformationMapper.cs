/*
 * Converts chip collections into voucher-side ChipItem collections, keeping each collection's keys
 * and counts and turning every Chip into a ChipItem. ChipsItemMapper does the per-chip field copy.
 * The two dictionary mappers each own one instance of it and call it through Map, so a null chip
 * value becomes a null item. ChipsDictionaryCurrencyExchangeTypeMapper rebuilds a two-level sorted
 * dictionary grouped by exchange type, and ChipsItemDictionaryMapper rebuilds a chip-to-units
 * dictionary.
 */
using System.Collections.Generic;
using static Bralavia.CommonExtended.FeatureChips.Chips;
using Bralavia.Enums;
using static Bralavia.CommonExtended.FeatureChips;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public sealed class ChipsDictionaryCurrencyExchangeTypeMapper : MapperBase<SortedDictionary<CurrencyExchangeType, SortedDictionary<long, Chip>>, SortedDictionary<CurrencyExchangeType, SortedDictionary<long, ChipItem>>>
  {
    private readonly ChipsItemMapper _chipsItemMapper;

    public ChipsDictionaryCurrencyExchangeTypeMapper()
    {
      _chipsItemMapper = new ChipsItemMapper();
    }

    protected override SortedDictionary<CurrencyExchangeType, SortedDictionary<long, ChipItem>> OnMap(SortedDictionary<CurrencyExchangeType, SortedDictionary<long, Chip>> chipsSortedCommonByType)
    {
      var newChipSortedByType = new SortedDictionary<CurrencyExchangeType, SortedDictionary<long, ChipItem>>();
      foreach (var sorted in chipsSortedCommonByType)
      {
        // Each inner dictionary is given Chip.SortComparer explicitly, so its long keys are
        // ordered and matched by that comparer.
        var newChipSorted = new SortedDictionary<long, ChipItem>(new Chip.SortComparer());
        foreach (var chipCommon in sorted.Value)
        {
          newChipSorted.Add(chipCommon.Key, _chipsItemMapper.Map(chipCommon.Value));
        }
        newChipSortedByType.Add(sorted.Key, newChipSorted);
      }
      return newChipSortedByType;
    }
  }

  public sealed class ChipsItemDictionaryMapper : MapperBase<Dictionary<Chip, int>, Dictionary<ChipItem, int>>
  {
    private readonly ChipsItemMapper _chipsItemMapper;

    public ChipsItemDictionaryMapper()
    {
      _chipsItemMapper = new ChipsItemMapper();
    }

    protected override Dictionary<ChipItem, int> OnMap(Dictionary<Chip, int> chipsItemsUnitsCommon)
    {
      var newChipsInstructionForPrinting = new Dictionary<ChipItem, int>();
      foreach (var item in chipsItemsUnitsCommon)
      {
        // The new ChipItem becomes the key and the unit count is carried over unchanged; Add
        // throws if two mapped items compare as equal keys.
        newChipsInstructionForPrinting.Add(_chipsItemMapper.Map(item.Key), item.Value);
      }
      return newChipsInstructionForPrinting;
    }
  }

  public sealed class ChipsItemMapper : MapperBase<Chip, ChipItem>
  {
    protected override ChipItem OnMap(Chip chipCommon)
    {
      return new ChipItem
      {
        IsoCode = chipCommon.IsoCode,
        Denomination = chipCommon.Denomination,
        Name = chipCommon.Name,
        Stock = chipCommon.Stock,
        Type = chipCommon.Type
      };
    }
  }
}
