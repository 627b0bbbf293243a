/*
 * Builds the chips purchase or sale voucher. The shared VoucherChipsFactory fills in the
 * operation, account, split and chip data. The DTO then receives a delegate that it can call to
 * produce currency exchange data.
 */
using System.Data.SqlClient;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.CommonExtended.VouchersFactories.Identity.Currency;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherChipsPurchaseSaleFactory : VoucherChipsFactory<VoucherChipsPurchaseSaleDto>
    {
        /// <summary>
        /// One CurrencyExchangeFactory per factory instance, captured by the delegate handed to
        /// each DTO.
        /// </summary>
        private readonly CurrencyExchangeFactory currencyExchangeFactory;
        public VoucherChipsPurchaseSaleFactory() : 
                    base(new VoucherChipsPurchaseSaleDto())
        {
            currencyExchangeFactory = new CurrencyExchangeFactory();
        }

        public VoucherChipsPurchaseSaleDto Create(long operationId, 
                                                  PrintMode mode, 
                                                  string[] voucherAccountInfo, 
                                                  TypeSplitsDto splits, 
                                                  FeatureChips.ChipsOperation chipsInformation, 
                                                  SqlTransaction sqlTransaction)
        {
            // Fills the chip operation data before the delegate is attached.
            base.Create(operationId, mode, voucherAccountInfo, splits, chipsInformation, sqlTransaction);
            // This assigns the method group, not a result. Currency exchange data is produced only
            // when the DTO invokes the delegate, and that runs against this factory's
            // CurrencyExchangeFactory instance.
            VoucherInformation.CreateCurrencyExchange = currencyExchangeFactory.Create;
            return VoucherInformation;
        }
    }
}
