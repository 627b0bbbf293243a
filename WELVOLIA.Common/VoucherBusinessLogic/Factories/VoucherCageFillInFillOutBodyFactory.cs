/*
 * Fills a cage fill-in or fill-out voucher body from a movement type and a set of cage
 * denomination amounts. Amounts are mapped into the voucher's own denomination dictionary. The
 * same amounts are also reordered by the currency configuration and mapped again for display
 * order. A currency exchange builder is attached as a delegate rather than called here. The
 * overload without an operation id forwards with 0.
 */
using Bralavia.Common.Factories;
using Bralavia.Common.Factories.Common;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Methods.Values;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using static WELVOLIA.Common.CageDenominationsItems;
using System.Collections.Generic;
using System.Data.SqlClient;
using static Bralavia.Vouchers.Application.Structs.CommonDefinitions;
using CageDenominationKey = Bralavia.Vouchers.Application.Structs.CommonDefinitions.CageDenominationKey;
using CageDenominationsItem = Bralavia.Vouchers.Application.Structs.CommonDefinitions.CageDenominationsItem;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCageFillInFillOutBodyFactory : VoucherInformationFactory<VoucherCageFillInFillOutBodyDto>
  {
    private readonly CurrencyExchangeFactory _currencyExchangeFactory;
    private readonly CageDenominationsDictionaryMapper _cageDenominationsDictionaryMapper;

    public VoucherCageFillInFillOutBodyFactory()
    {
      _cageDenominationsDictionaryMapper = new CageDenominationsDictionaryMapper();
      _currencyExchangeFactory = new CurrencyExchangeFactory();
    }

    public VoucherCageFillInFillOutBodyDto Create(PrintMode mode, CASHIER_MOVEMENT movementType, CageDenominationsItems.CageDenominationsDictionary amountsForVoucherDenominations, SqlTransaction sqlTransaction)
    {
      // An operation id of 0 is used when the caller has no operation to link.
      return Create(0, mode, movementType, amountsForVoucherDenominations, sqlTransaction);
    }

    public VoucherCageFillInFillOutBodyDto Create(long operationId, PrintMode mode, CASHIER_MOVEMENT movementType, CageDenominationsItems.CageDenominationsDictionary amountsForVoucherDenominations, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, sqlTransaction);

      // The type pattern fails if the mapper returns null or some other dictionary type, and
      // CageAmounts is then left as the base step set it.
      if (_cageDenominationsDictionaryMapper.Map(amountsForVoucherDenominations) is Dictionary<CageDenominationKey, CageDenominationsItem> denominations)
      {
        // Entries are copied one by one because the target is a separate dictionary type from the
        // one the mapper returns; source keys are already unique, so Add does not meet duplicates.
        VoucherInformation.CageAmounts = new Bralavia.Vouchers.Application.CageDenominationsDictionary();
        foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> denomination in denominations)
        {
          VoucherInformation.CageAmounts.Add(denomination.Key, denomination.Value);
        }
      }

      VoucherInformation.MovementType = movementType;
      // Stores the method group, not a result, so exchanges are created later by whoever consumes
      // the DTO.
      VoucherInformation.CreateCurrencyExchange = _currencyExchangeFactory.Create;
      // Same source amounts as above, reordered first so ItemsSorted follows the configured
      // currency order.
      VoucherInformation.ItemsSorted = _cageDenominationsDictionaryMapper.Map(WELVOLIA.CommonA.CurrencyExchange.OrderCurrenciesFromCurrencyConfiguration(amountsForVoucherDenominations));

      return VoucherInformation;
    }
  }
}
