/*
 * Builds the data object for a currency exchange voucher through a chain of three Create
 * overloads, each shorter one filling a default and forwarding to the next. The shortest uses
 * operation id 0. The middle one uses OperationCode.CUSTOMER_CHIPS_SALE. The full overload obtains
 * the inherited voucher and adds the account, split and exchange data.
 */
using System.Data.SqlClient;
using Bralavia.Operations.Application.Interfaces;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Database;
using Bralavia.Enums;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderCurrencyExchangeFactory : VoucherInformationFactory<VoucherBuilderCurrencyExchangeDto>
    {
        /// <summary>
        /// Created once per factory and reused to convert the split DTO on each call.
        /// </summary>
        private readonly TypeSplitsMapper _typeSplitsMapper;

        public VoucherBuilderCurrencyExchangeFactory()
        {
            _typeSplitsMapper = new TypeSplitsMapper();
        }

        public VoucherBuilderCurrencyExchangeDto Create(
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            CurrencyExchangeResult exchangeResult,
            CurrencyExchangeType exchangeType,
            SqlTransaction sqlTransaction)
        {
            // Operation id 0 is passed for callers that have no operation id; the other arguments
            // pass through unchanged.
            return Create(mode, 
                operationId: 0, 
                voucherAccountInfo, 
                accountId, 
                typeSplits, 
                exchangeResult, 
                exchangeType, 
                sqlTransaction);
        }
        
        public VoucherBuilderCurrencyExchangeDto Create(
            PrintMode mode,
            long operationId,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            CurrencyExchangeResult exchangeResult,
            CurrencyExchangeType exchangeType,
            SqlTransaction sqlTransaction)
        {
            // Callers that give no operation code get CUSTOMER_CHIPS_SALE.
            return Create(mode, operationId, OperationCode.CUSTOMER_CHIPS_SALE, voucherAccountInfo, accountId, typeSplits, exchangeResult, exchangeType, sqlTransaction);
        }
        
        public VoucherBuilderCurrencyExchangeDto Create(
            PrintMode mode,
            long operationId,
            OperationCode operationCode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            CurrencyExchangeResult exchangeResult,
            CurrencyExchangeType exchangeType,
            SqlTransaction sqlTransaction)
        {
            // The return value is not used here. The lines below write onto VoucherInformation, so
            // they must come after this call.
            base.Create(
                operationId,
                mode,
                operationCode,
                sqlTransaction
            );

            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.AccountId = accountId;
            VoucherInformation.SplitInformation = _typeSplitsMapper.Map(typeSplits);
            // The exchange result and type are stored as given, without the mapping applied to the
            // splits.
            VoucherInformation.ExchangeResult = exchangeResult;
            VoucherInformation.ExchangeType = exchangeType;

            return VoucherInformation;
        }
    }
}
