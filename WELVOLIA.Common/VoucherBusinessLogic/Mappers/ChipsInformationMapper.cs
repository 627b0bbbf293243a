/*
 * Builds the voucher-side ChipsInformation for a chips operation. It copies the operation's
 * amounts, codes and flags and derives sale and purchase flags from the operation type. Rounding,
 * ticket-expiry and national-currency settings are read from static calls made on every map. Chip
 * units go through ChipsItemDictionaryMapper, and table names are filled in only when a gaming
 * table is selected.
 */
using static Bralavia.CommonExtended.FeatureChips;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public sealed class ChipsInformationMapper : MapperBase<ChipsOperation, ChipsInformation>
  {
    private readonly ChipsItemDictionaryMapper _chipsItemDictionaryMapper;

    public ChipsInformationMapper()
    {
      _chipsItemDictionaryMapper = new ChipsItemDictionaryMapper();
    }

    protected override ChipsInformation OnMap(ChipsOperation chipsOperation)
    {
      // IsOperationSale and IsOperationPurchase are both false for any operation type other than
      // SALE or PURCHASE; ChipsItemsUnits is null when the operation's units dictionary is null.
      var chipsInformation = new ChipsInformation
      {
        IsEnableRoundingSaleChips = GamingTableBusinessLogic.IsEnableRoundingSaleChips(),
        HasRoundingSaleChips = chipsOperation.RoundingSaleChips != null,
        CurrencyExchangeType = chipsOperation.CurrencyExchangeType,
        IsChipsSaleRegister = chipsOperation.IsChipsSaleRegister,
        ChipsDifference = chipsOperation.ChipsDifference,
        DevolutionRoundingSaleChips = chipsOperation.DevolutionRoundingSaleChips,
        FillChipsAmount = chipsOperation.FillChipsAmount,
        IsOperationSale = chipsOperation.OperationType == ChipsOperation.Operation.SALE,
        IsoCode = chipsOperation.IsoCode,
        ChipsAmount = chipsOperation.ChipsAmount,
        GamingTableDealerCopyTicketsExpirationDays = GamingTableBusinessLogic.GetDealerCopyTicketsExpirationDays(),
        IsOperationPurchase = chipsOperation.OperationType == ChipsOperation.Operation.PURCHASE,
        IsoCodeNationalCurrency = CurrencyExchange.GetNationalCurrency(),
        ChipsItemsUnits = _chipsItemDictionaryMapper.Map(chipsOperation.ChipsItemsUnits)
      };

      // Without a selected table the two table-name properties keep their defaults.
      if (chipsOperation.SelectedGamingTable != null)
      {
        chipsInformation.GamingTableTableName = chipsOperation.SelectedGamingTable.TableName;
        chipsInformation.GamingTableTypeName = chipsOperation.SelectedGamingTable.TypeName;
      }

      return chipsInformation;
    }
  }
}
