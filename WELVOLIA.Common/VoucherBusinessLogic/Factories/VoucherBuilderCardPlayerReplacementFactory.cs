/*
 * Builds card replacement vouchers. Three Create overloads chain into the fullest one: a missing
 * operation id becomes 0 and a missing promotional-coupon flag becomes false. The full overload
 * runs the base Create with the operation code. It then copies the cash desk draw setting, the
 * mapped replacement parameters, the paid flag and the coupon flag onto VoucherInformation and
 * marks it as a card replacement voucher.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderCardPlayerReplacementFactory : VoucherInformationFactory<VoucherBuilderCardPlayerReplacementDto>
    {
        /// <summary>
        /// Converts the TYPE_CARD_REPLACEMENT value into the replacement parameters stored on the
        /// voucher; built once in the constructor.
        /// </summary>
        public readonly TypeCardReplacementMapper _typeCardReplacementMapper;

        public VoucherBuilderCardPlayerReplacementFactory()
        {
            _typeCardReplacementMapper = new TypeCardReplacementMapper();
        }

        public VoucherBuilderCardPlayerReplacementDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, 
            TYPE_CARD_REPLACEMENT typeCardReplacement, bool cardPaid, SqlTransaction sqlTransaction)
        {
            // For example Create(mode, code, type, true, tx) becomes Create(0, mode, code, type,
            // true, false, tx).
            return Create(0, mode, operationCode, typeCardReplacement, cardPaid, sqlTransaction);
        }

        public VoucherBuilderCardPlayerReplacementDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, 
            TYPE_CARD_REPLACEMENT typeCardReplacement, bool cardPaid, SqlTransaction sqlTransaction)
        {
            return Create(operationId, mode, operationCode, typeCardReplacement, cardPaid, false, sqlTransaction);
        }

        public VoucherBuilderCardPlayerReplacementDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, 
            TYPE_CARD_REPLACEMENT typeCardReplacement, bool cardPaid, bool showPromotionalCouponLine, SqlTransaction sqlTransaction)
        {
            base.Create(operationId, mode, operationCode, sqlTransaction);

            // Read at build time from CashDeskDrawBusinessLogic rather than passed in by the
            // caller.
            VoucherInformation.EnabledCashDeskDraws = CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws;
            VoucherInformation.ParamsReplacement = _typeCardReplacementMapper.Map(typeCardReplacement);
            VoucherInformation.CardPaid = cardPaid;
            VoucherInformation.ShowPromotionalCouponLine = showPromotionalCouponLine;
            // The voucher type is fixed here whatever operation code was passed in.
            VoucherInformation.CashierVoucherType = CashierVoucherType.CardReplacement;

            return VoucherInformation;
        }
    }
}
