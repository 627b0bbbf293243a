/*
 * Fills a cash in receipt. The inherited builder first fills the shared fields for the operation
 * id, print mode and voucher type inside the given transaction. Then the caller's account info,
 * splits, input details, movement type, junket data and display flags are copied or mapped onto
 * that same VoucherInformation record, which is returned. Both mappers are created once per
 * factory and reused on every call.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Enums;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;


namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    /// <summary>
    /// Builds the cash in receipt with account, split, input detail and junket data.
    /// </summary>
    public sealed class VoucherCashInFactory : VoucherInformationFactory<VoucherCashInDto>
    {
        /// <summary>
        /// Converts the caller's TypeSplitsDto into the receipt's split form.
        /// </summary>
        private readonly TypeSplitsMapper _typeSplitsMapper;
        /// <summary>
        /// Turns a JunketsBusinessLogic object into the receipt's junket data.
        /// </summary>
        private readonly JunketInformationMapper _junketInformationMapper;

        public VoucherCashInFactory()
        {
            _typeSplitsMapper = new TypeSplitsMapper();
            _junketInformationMapper = new JunketInformationMapper();
        }

        /// <summary>
        /// The caller supplies split settings and the draw flag, so this builder reads no
        /// configuration of its own for them.
        /// </summary>
        public VoucherCashInDto Create(long operationId,
                                       PrintMode mode,
                                       CashierVoucherType cashierVoucherType,
                                       string[] voucherAccountInfo,
                                       long accountId,
                                       TypeSplitsDto typeSplits,
                                       InputDetails details,
                                       CASHIER_MOVEMENT movementType,
                                       JunketsBusinessLogic junketsBusinessLogic,
                                       bool showPromotionalCouponLine,
                                       bool isEnabledCashDeskDraws,
                                       SqlTransaction sqlTransaction)
        {
            // Runs before the assignments below so the shared fields are in place before the cash
            // in fields are added to the same record.
            base.Create(operationId, mode, cashierVoucherType, sqlTransaction);

            // The account info array is stored as given, not copied, so later changes by the
            // caller show on the receipt.
            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.AccountId = accountId;
            VoucherInformation.Splits = _typeSplitsMapper.Map(typeSplits);
            VoucherInformation.Details = details;
            // The movement type is stored unchanged; this builder adds no extra step for it.
            VoucherInformation.MovementType = movementType;
            // Junket data is mapped from the business logic object passed in.
            VoucherInformation.JuntketInformation = _junketInformationMapper.Map(junketsBusinessLogic);
            VoucherInformation.ShowPromotionalCouponLine = showPromotionalCouponLine;
            VoucherInformation.IsEnabledCashDeskDraws = isEnabledCashDeskDraws;

            // Returns the record the factory holds, the same object every step above filled.
            return VoucherInformation;
        }
    }
}
