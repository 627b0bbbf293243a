/*
 * Builds the chips control stock voucher. Three Create overloads funnel into the last one. The
 * first supplies operation id 0, and the second converts a list of
 * WELVOLIA.CommonA.CurrencyExchange into the CurrencyExchange type the others use. The last
 * overload runs the base Create and then stores the mapped chip dictionary and the currency list.
 * The chip mapper is created once per factory.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherChipsControlStockFactory : VoucherInformationFactory<VoucherChipsControlStockDto>
    {
        private readonly ChipsDictionaryCurrencyExchangeTypeMapper _chipsDictionaryCurrencyExchangeTypeMapper;

        public VoucherChipsControlStockFactory()
        {
            _chipsDictionaryCurrencyExchangeTypeMapper = new ChipsDictionaryCurrencyExchangeTypeMapper();
        }

        /// <summary>
        /// Supplies operation id 0; with a List&lt;CurrencyExchange&gt; argument the call binds to
        /// the last overload.
        /// </summary>
        public VoucherChipsControlStockDto Create(PrintMode mode, 
                                                  CashierVoucherType cashierVoucherType,
                                                  SortedDictionary<CurrencyExchangeType, 
                                                  SortedDictionary<long, FeatureChips.Chips.Chip>> chips, 
                                                  List<CurrencyExchange> currenciesStock, 
                                                  SqlTransaction sqlTransaction)
        {
            return Create(0, mode, cashierVoucherType, chips, currenciesStock, sqlTransaction);
        }

        /// <summary>
        /// Accepts the other currency type and converts it before delegating.
        /// </summary>
        public VoucherChipsControlStockDto Create(long operationId,
                                                  PrintMode mode,
                                                  CashierVoucherType CashierVoucherType,
                                                  SortedDictionary<CurrencyExchangeType, 
                                                  SortedDictionary<long, FeatureChips.Chips.Chip>> chips, 
                                                  List<WELVOLIA.CommonA.CurrencyExchange> currenciesStock, 
                                                  SqlTransaction sqlTransaction)
        {
            // A new list is built, so the caller's list is not modified. A null currenciesStock
            // throws when ForEach is called.
            List<CurrencyExchange> currenciesStockCommon = new List<CurrencyExchange>();
            // Each element goes through an explicit cast to CurrencyExchange, and the order of the
            // elements is kept.
            currenciesStock.ForEach(currency => currenciesStockCommon.Add((CurrencyExchange)currency));
            // The return value is ignored; VoucherInformation is the same DTO that the call fills,
            // so it is returned directly.
            Create(operationId, mode, CashierVoucherType, chips, currenciesStockCommon, sqlTransaction);
            return VoucherInformation;
        }


        public VoucherChipsControlStockDto Create(long operationId,
                                           PrintMode mode,
                                           CashierVoucherType CashierVoucherType,
                                           SortedDictionary<CurrencyExchangeType, 
                                           SortedDictionary<long, FeatureChips.Chips.Chip>> chips, 
                                           List<CurrencyExchange> currenciesStock, 
                                           SqlTransaction sqlTransaction)
        {
            // The four-argument base Create prepares the DTO before chips and stock are added.
            Create(operationId, mode, CashierVoucherType, sqlTransaction);
            // The nested dictionaries, keyed by currency exchange type and then by a long key, are
            // turned into the DTO's chip form by the mapper.
            VoucherInformation.Chips = _chipsDictionaryCurrencyExchangeTypeMapper.Map(chips);
            // The list reference itself is stored, so later changes to it by the caller show up in
            // the DTO.
            VoucherInformation.CurrenciesStock = currenciesStock;
            return VoucherInformation;
        }
    }
}
