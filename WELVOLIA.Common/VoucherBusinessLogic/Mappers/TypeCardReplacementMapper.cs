/*
 * Converts TYPE_CARD_REPLACEMENT to the application's TypeCardReplacement. It renames the track
 * data and price fields, copies the split-2 tax totals, the exchange result and the account info,
 * and maps Splits through TypeSplitsMapper.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application.Structs.CommonDefinitions;

  public class TypeCardReplacementMapper
  {
    private readonly TypeSplitsMapper _typeSplitsMapper;

    public TypeCardReplacementMapper()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
    }

    /// <summary>
    /// A plain mapper, not derived from MapperBase. Splits is mapped without a check, and
    /// TypeSplitsMapper dereferences it, so a null Splits throws.
    /// </summary>
    public _Application.TypeCardReplacement Map(TYPE_CARD_REPLACEMENT TypeCardReplacement)
    {
      return new _Application.TypeCardReplacement
      {
        OldTrackData = TypeCardReplacement.old_track_data,
        NewTrackData = TypeCardReplacement.new_track_data,
        CardReplacementPrice = TypeCardReplacement.card_replacement_price,
        TotalBaseTaxSplit2 = TypeCardReplacement.TotalBaseTaxSplit2,
        TotalTaxSplit2 = TypeCardReplacement.TotalTaxSplit2,
        ExchangeResult = TypeCardReplacement.ExchangeResult,
        AccountInfo = TypeCardReplacement.AccountInfo,
        Splits = _typeSplitsMapper.Map(TypeCardReplacement.Splits)
      };
    }
  }
}
