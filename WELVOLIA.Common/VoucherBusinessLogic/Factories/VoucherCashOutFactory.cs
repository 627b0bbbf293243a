/*
 * Builds the cash-out voucher. It runs the base Create with the entity's operation id and
 * operation code and copies the entity into the DTO through the mapper. It then looks up the
 * terminal name of the linked handpay and adds tax and payment-ticket settings. The tax summary
 * HTML comes from one of two GetTaxesHtml overloads, chosen by whether the entity's tax type
 * applies as a jackpot tax. A failed handpay lookup throws, so no partly built voucher is
 * returned.
 */
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Handpays.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Handpays.Application.Controllers.Interfaces;
using Bralavia.Logger;
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using System.Data;
using WELVOLIA.Common.IRS;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using static WELVOLIA.CommonA.PaymentTicket;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashOutFactory : VoucherInformationFactory<VoucherCashOutDto>
    {
        /// <summary>
        /// The mapper and the handpay controller are created once per factory and shared by every
        /// Create call.
        /// </summary>
        private readonly VoucherCashOutEntityMapper<VoucherCashOutDto> _voucherCashOutEntityMapper;
        private readonly IHandpaysController _handpaysController;

        public VoucherCashOutFactory()
        {
            _voucherCashOutEntityMapper = new VoucherCashOutEntityMapper<VoucherCashOutDto>();
            _handpaysController = new HandpaysController(Log.GetLogger());
        }

        public VoucherCashOutDto Create(PrintMode printMode,
                                        VoucherCashOutEntity voucherEntity,
                                        SqlTransaction sqlTransaction)
        {
            // The DTO returned by the base call is assigned back to VoucherInformation before the
            // mapper and the settings below write into it.
            VoucherInformation = 
                                 base.Create(voucherEntity.OperationId, 
                                             printMode, 
                                             voucherEntity.OperationCode, 
                                             sqlTransaction);
            // The entity mapping runs before the later properties are set.
            _voucherCashOutEntityMapper.Map(voucherEntity, VoucherInformation);
            // A new TaxController is created on each call; only EnableTitoTaxWaiver is read from
            // it.
            ITaxController taxController = new TaxController(Log.GetLogger());
            // The lookup uses the transaction carried on the entity (SQLTransaction), not the
            // sqlTransaction parameter, so the two can be different objects.
            VoucherInformation.TerminalName = 
                                              GetTerminalName(voucherEntity.HandpayId, 
                                                              voucherEntity.SQLTransaction);
            VoucherInformation.EnableTitoTaxWaiver = 
                                                     taxController.TaxBusinessLogic.EnableTitoTaxWaiver();
            VoucherInformation.TaxCustodyIsEnabled = 
                                            TaxCustody.IsEnabled();
            VoucherInformation.CashierTaxOnPrizeMode = 
                                            DevolutionPrizeParts.CashierTaxOnPrizeMode();
            // When JackpotTax.IsApply accepts the entity's TaxType, the overload taking TaxType
            // and Country is used. Otherwise the overload taking the CompanyA tax1 and tax2 values
            // is used. Both pass the CompanyA prize and two true flags.
            VoucherInformation.TaxesHtml = 
                                            JackpotTax.IsApply(voucherEntity.TaxType) ?
                                            DevolutionPrizeParts.GetTaxesHtml(voucherEntity.CompanyA.prize,
                                                                               true,
                                                                               true,
                                                                               voucherEntity.IsChipsPurchaseWithCashOut,
                                                                               voucherEntity.IsApplyTaxes,
                                                                               voucherEntity.OperationCode,
                                                                               voucherEntity.TaxType,
                                                                               voucherEntity.Country) :
                                            DevolutionPrizeParts.GetTaxesHtml(voucherEntity.CompanyA.prize,
                                                                               true,
                                                                               true,
                                                                               voucherEntity.IsChipsPurchaseWithCashOut,
                                                                               voucherEntity.IsApplyTaxes,
                                                                               voucherEntity.OperationCode,
                                                                               voucherEntity.CompanyA.tax1,
                                                                               voucherEntity.CompanyA.tax2);
            // True only when the configured payment ticket mode equals PrintOnlyVoucher; every
            // other mode gives false.
            VoucherInformation.IsPaymentTicketModePrintOnlyVoucher = 
                                            GetPaymentTicketMode() == PaymentTicketMode.PrintOnlyVoucher;
            VoucherInformation.PaymentTicketName = GetPaymentTicketName();

            return VoucherInformation;
        }
        /// <summary>
        /// Reads the handpay by id within the given transaction, cast to IDbTransaction as the
        /// controller expects, and returns its TeName.
        /// </summary>
        private string GetTerminalName(long handpayId, SqlTransaction trx)
        {
            ResponseDto<Bralavia.Handpays.Application.BusinessLayer.Handpays.Dtos.HandpayDto> resultHandpayId =
                                            _handpaysController.HandpaysBusinessLogic.GetHandpayFromHandpayId
                                                                                        (handpayId, (IDbTransaction)trx);
            // A failed lookup becomes a generic Exception, which aborts the whole Create call.
            if (!resultHandpayId.Success)
            {
                throw new Exception("VoucherBuilderCashOutFactory --> " +
                                    "GetTerminalName(): GetHandpayFromHandpayId operation" +
                                    " was not successful");
            }

            return resultHandpayId.DataOut.TeName;
        }
    }
}
