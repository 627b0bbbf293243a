/*
 * Builds the data object for a lost-promotion voucher through three chained Create overloads. The
 * shortest sets singleTicket to true. The middle one sets the operation code to NOT_SET and
 * promotionalTitoTicket to null. The full overload obtains the inherited voucher and fills the
 * account, splits, promotions and flags.
 */
using System.Data;
using System.Data.SqlClient;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderPromoLostFactory : VoucherInformationFactory<
        VoucherBuilderPromoLostDto>
    {
        /// <summary>
        /// Created once per factory and reused to convert the split DTO.
        /// </summary>
        private readonly TypeSplitsMapper _typeSplitsMapper;
        
        public VoucherBuilderPromoLostFactory()
        {
            _typeSplitsMapper = new TypeSplitsMapper();
        }

        public VoucherBuilderPromoLostDto Create(
            long operationId,
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            DataTable promotions,
            bool isReward,
            SqlTransaction sqlTransaction)
        {
            // Defaults to a single ticket.
            return Create(
                operationId,
                mode,
                voucherAccountInfo, 
                accountId,
                typeSplits,
                singleTicket: true,
                promotions,
                isReward,
                sqlTransaction
            );
        }
        
        public VoucherBuilderPromoLostDto Create(
            long operationId,
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            bool singleTicket,
            DataTable promotions,
            bool isReward,
            SqlTransaction sqlTransaction)
        {
            // Uses OperationCode.NOT_SET and passes promotionalTitoTicket as null.
            return Create(
                operationId,
                mode,
                OperationCode.NOT_SET,
                voucherAccountInfo,
                accountId,
                typeSplits,
                singleTicket,
                promotions,
                isReward,
                promotionalTitoTicket: null,
                sqlTransaction
            );
        }
        
        public VoucherBuilderPromoLostDto Create(
            long operationId,
            PrintMode mode,
            OperationCode operationCode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            bool singleTicket,
            DataTable promotions,
            bool isReward,
            string promotionalTitoTicket,
            SqlTransaction sqlTransaction)
        {
            base.Create(
                operationId,
                mode,
                operationCode,
                sqlTransaction
            );

            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.AccountId = accountId;
            // The mapped splits go to TypeSplits here, whereas the cash-in and exchange factories
            // use SplitInformation.
            VoucherInformation.TypeSplits = _typeSplitsMapper.Map(typeSplits);
            VoucherInformation.SingleTicket = singleTicket;
            // The DataTable reference is stored rather than copied, so rows the caller changes
            // afterwards also show in the voucher.
            VoucherInformation.Promotions = promotions;
            VoucherInformation.IsReward = isReward;
            VoucherInformation.PromotionalTitoTicket = promotionalTitoTicket;

            return VoucherInformation;
        }
    }
}
