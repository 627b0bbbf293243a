/*
 * Builds the data object for a cash-in voucher in two variants, with or without a recharge's draw
 * input and output. Both public Create overloads first run InternalCreate. InternalCreate obtains
 * the inherited voucher from base.Create and fills the account, split, details, cash desk, junket
 * and promotion fields. Each overload then adds the four cash-desk-draw fields from its own source
 * and returns the object held in VoucherInformation. The three mappers are built once in the
 * constructor and reused on every call.
 */
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Database;
using Bralavia.Drawings.Application.CashDeskDrawSettings;
using Bralavia.Vouchers.Application.Common;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using System;
using System.Security.Cryptography;
using Bralavia.Logger;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderCashInFactory : VoucherInformationFactory<VoucherBuilderCashInDto>
    {
        /// <summary>
        /// Mappers created once per factory instance and reused by every Create call:
        /// TypeSplitsMapper converts the split DTO, JunketInformationMapper the junket logic and
        /// ResultMapper the draw result.
        /// </summary>
        private readonly TypeSplitsMapper _typeSplitsMapper;
        private readonly JunketInformationMapper _junketInformationMapper;
        private readonly ResultMapper _resultMapper;

        public VoucherBuilderCashInFactory()
        {
            _typeSplitsMapper = new TypeSplitsMapper();
            _junketInformationMapper = new JunketInformationMapper();
            _resultMapper = new ResultMapper();
        }

        /// <summary>
        /// Variant used when a recharge ran a cash desk draw. The draw value is read from
        /// rechargeInputParameters.CashDeskDraw and the result from rechargeOutputParameters, so
        /// both objects are dereferenced and neither may be null.
        /// </summary>
        public VoucherBuilderCashInDto Create(
            long operationId,
            OperationCode operationCode,
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            InputDetails details,
            ENUM_DRAW_CONFIGURATION cashDeskId,
            RechargeInputParameters rechargeInputParameters,
            RechargeOutputParameters rechargeOutputParameters,
            SqlTransaction sqlTransaction,
            JunketsBusinessLogic junketsBusinessLogic = null,
            long promoGameId = 0,
            bool showPromotionalCouponLine = false)
        {
            // Must run before the draw fields below, because InternalCreate replaces
            // VoucherInformation with the result of base.Create and would discard anything set
            // earlier.
            InternalCreate(
                operationId,
                operationCode,
                mode,
                voucherAccountInfo,
                accountId,
                typeSplits,
                details,
                cashDeskId,
                sqlTransaction,
                junketsBusinessLogic,
                promoGameId,
                showPromotionalCouponLine);

            VoucherInformation.SubstractParticipationAmount =  Accounts.SubtractParticipationInDraw(rechargeOutputParameters.CashDeskDrawResult,rechargeInputParameters.CashDeskDraw);
            // Convert.ToInt16 turns the draw value into a short for the lookup, so a value of 3
            // becomes (short)3; a value outside the short range throws OverflowException.
            VoucherInformation.PrizeMode = CashDeskDrawBusinessLogic.GetPrizeMode(Convert.ToInt16(rechargeInputParameters.CashDeskDraw));
            VoucherInformation.CashDeskDrawResult = _resultMapper.Map(rechargeOutputParameters.CashDeskDrawResult);
            VoucherInformation.ParticipationPrice = CashDeskDrawBusinessLogic.GetParticipationPrice(Convert.ToInt16(rechargeInputParameters.CashDeskDraw));

            return VoucherInformation;
        }

        /// <summary>
        /// Variant without recharge data: the draw settings are taken from cashDeskId itself and no
        /// draw result exists.
        /// </summary>
        public VoucherBuilderCashInDto Create(
            long operationId,
            OperationCode operationCode,
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            InputDetails details,
            ENUM_DRAW_CONFIGURATION cashDeskId,
            SqlTransaction sqlTransaction,
            JunketsBusinessLogic junketsBusinessLogic = null,
            long promoGameId = 0,
            bool showPromotionalCouponLine = false)
        {
            InternalCreate(
                operationId,
                operationCode,
                mode,
                voucherAccountInfo,
                accountId,
                typeSplits,
                details,
                cashDeskId,
                sqlTransaction,
                junketsBusinessLogic,
                promoGameId,
                showPromotionalCouponLine);

            // Passes null in place of a draw result, and cashDeskId in place of the recharge's
            // draw value.
            VoucherInformation.SubstractParticipationAmount =  Accounts.SubtractParticipationInDraw(null, cashDeskId);
            VoucherInformation.PrizeMode = CashDeskDrawBusinessLogic.GetPrizeMode(Convert.ToInt16(cashDeskId));
            // No draw was run on this path, so the result is explicitly left null.
            VoucherInformation.CashDeskDrawResult = null;
            // The price is looked up for cashDeskId, as on the line before.
            VoucherInformation.ParticipationPrice = CashDeskDrawBusinessLogic.GetParticipationPrice(Convert.ToInt16(cashDeskId));

            return VoucherInformation;
        }

        /// <summary>
        /// Fills the fields shared by both cash-in variants. The optional parameters repeat the
        /// public defaults: no junket logic, promo game 0 and no coupon line.
        /// </summary>
        private void InternalCreate(
            long operationId,
            OperationCode operationCode,
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            TypeSplitsDto typeSplits,
            InputDetails details,
            ENUM_DRAW_CONFIGURATION cashDeskId,
            SqlTransaction sqlTransaction,
            JunketsBusinessLogic junketsBusinessLogic = null,
            long promoGameId = 0,
            bool showPromotionalCouponLine = false)
        {
            VoucherInformation = base.Create(
                operationId,
                mode,
                operationCode,
                sqlTransaction
            );

            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.AccountId = accountId;
            VoucherInformation.SplitInformation = _typeSplitsMapper.Map(typeSplits);
            VoucherInformation.Details = details;
            VoucherInformation.CashDeskId = cashDeskId;
            // This line and the next store the methods themselves rather than calling them, so
            // whoever reads the voucher evaluates them later with the argument it needs.
            // PrizeMode, by contrast, is computed once by each public overload.
            VoucherInformation.EnabledCashDeskDraws = CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws;
            VoucherInformation.GetPrizeMode = CashDeskDrawBusinessLogic.GetPrizeMode;
            VoucherInformation.IsCashPrizeCashDeskDraw =CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw;
            // The junkets logic arrives as passed, which is null when the caller omits it.
            VoucherInformation.JunketInfo = _junketInformationMapper.Map(junketsBusinessLogic);
            VoucherInformation.PromoGameId = promoGameId;
            VoucherInformation.ShowPromotionalCouponLine = showPromotionalCouponLine;
        }
    }
}
