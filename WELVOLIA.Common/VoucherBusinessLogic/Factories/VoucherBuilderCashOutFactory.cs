/*
 * Builds the data object for a cash-out payment voucher from a cash-out entity. Create starts from
 * the inherited voucher and copies the entity into the voucher's own cash-out entity through the
 * mapper. It then derives the pay-order barcode, the terminal name from the handpay record, the
 * tax settings and tax HTML, and the payment ticket settings. GetTerminalName queries the handpay
 * controller created in the constructor and turns a failed response into an exception, so one
 * failed lookup aborts the whole build.
 */
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Handpays.Application.Controllers;
using Bralavia.Handpays.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Operations.Application.Interfaces;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using System;
using WELVOLIA.CommonA;
using Bralavia.Vouchers.Application.AutoPrint.Entities;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderCashOutFactory : VoucherInformationFactory<VoucherBuilderCashOutDto>
    {
        /// <summary>
        /// The mapper's type argument is the fully qualified Bralavia.Vouchers.Application entity,
        /// which is a different type from the unqualified VoucherCashOutEntity that Create takes.
        /// The handpay controller is created once, with the shared logger.
        /// </summary>
        private readonly VoucherCashOutEntityMapper<Bralavia.Vouchers.Application.VoucherCashOutEntity> _voucherCashOutEntityMapper;
        private readonly IHandpaysController _handpaysController;
        
        public VoucherBuilderCashOutFactory()
        {
            _voucherCashOutEntityMapper = new VoucherCashOutEntityMapper<Bralavia.Vouchers.Application.VoucherCashOutEntity>();
            _handpaysController = new HandpaysController(Log.GetLogger());
        }

        public VoucherBuilderCashOutDto Create(
            PrintMode mode,
            VoucherCashOutEntity voucherCashOutEntity,
            SqlTransaction sqlTransaction)
        {
            Create(voucherCashOutEntity.OperationId, mode, voucherCashOutEntity.OperationCode, sqlTransaction);

            // Creates the target only when the inherited voucher has none, so the mapper below
            // always has an object to copy into.
            if (VoucherInformation.VoucherCashoutEntity == null)
            {
                VoucherInformation.VoucherCashoutEntity = new Bralavia.Vouchers.Application.VoucherCashOutEntity();
            }

            _voucherCashOutEntityMapper.Map(voucherCashOutEntity, VoucherInformation.VoucherCashoutEntity);
            // Keeps the caller's entity alongside the mapped copy.
            VoucherInformation.CashOutEntity = voucherCashOutEntity;
            ITaxController taxController = new TaxController(Log.GetLogger());


            // Must follow the mapping, because the barcode is built from the OperationId on the
            // mapped copy, not on the argument.
            VoucherInformation.BarCodeExternal = Barcode.Create(BarcodeType.PayOrder, VoucherInformation.VoucherCashoutEntity.OperationId).ExternalCode;
            // The handpay lookup uses the transaction carried on the entity, not the
            // sqlTransaction argument.
            VoucherInformation.TerminalName = GetTerminalName(voucherCashOutEntity.HandpayId, voucherCashOutEntity.SQLTransaction);

            //Taxes
            VoucherInformation.IsTitoTaxWaiverEnable = taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true);
            VoucherInformation.IsTaxCustodyEnabled = TaxCustody.IsEnabled();

            VoucherInformation.CashierTaxOnPrizeMode = DevolutionPrizeParts.CashierTaxOnPrizeMode();
            
            // With jackpot tax, the HTML is built from the tax type and country; otherwise it is
            // built from the three tax amounts on CompanyA. Both branches pass the same prize cast
            // to decimal and the same leading flags.
            if(IRS.JackpotTax.IsApply(voucherCashOutEntity.TaxType)) 
            {
                VoucherInformation.TaxesHtml = DevolutionPrizeParts.GetTaxesHtml(
                (decimal) voucherCashOutEntity.CompanyA.prize,
                    true, //Print Mode
                    true,
                    voucherCashOutEntity.IsChipsPurchaseWithCashOut,
                    voucherCashOutEntity.IsApplyTaxes,
                    voucherCashOutEntity.OperationCode,
                    voucherCashOutEntity.TaxType,
                    voucherCashOutEntity.Country
                );
            } 
            else 
            {
                VoucherInformation.TaxesHtml = DevolutionPrizeParts.GetTaxesHtml(
                (decimal) voucherCashOutEntity.CompanyA.prize,
                    true, //Print Mode
                    true,
                    voucherCashOutEntity.IsChipsPurchaseWithCashOut,
                    voucherCashOutEntity.IsApplyTaxes,
                    voucherCashOutEntity.OperationCode,
                    voucherCashOutEntity.CompanyA.tax1,
                    voucherCashOutEntity.CompanyA.tax2,
                    voucherCashOutEntity.CompanyA.tax3
                    );
            }
           
            // True only when the configured payment ticket mode equals PrintOnlyVoucher.
            VoucherInformation.IsPaymentTicketModePrintOnlyVoucher = PaymentTicket.GetPaymentTicketMode() ==
                                                                     PaymentTicket.PaymentTicketMode.PrintOnlyVoucher;
            VoucherInformation.PaymentTicketName = PaymentTicket.GetPaymentTicketName();
            // The value from TaxCustody.Type is cast straight to the enum, and C# keeps an
            // undefined value as is without raising an error.
            VoucherInformation.TaxCustodyType = (TaxCustodyType) TaxCustody.Type();

            // Cash-out vouchers always have the promotional coupon line turned off.
            VoucherInformation.ShowPromotionalCouponLine = false;
            // Evaluated once here with the parameter type's default value, whereas the cash-in
            // factory stores the method itself.
            VoucherInformation.IsEnabledCashDeskDraws =
               CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(default);
           
            return VoucherInformation;
        }

        /// <summary>
        /// Returns the terminal name of the handpay with this id. It throws an Exception carrying
        /// the response message when the query fails, returns an empty string when no handpay is
        /// found, and otherwise returns its TeName.
        /// </summary>
        private string GetTerminalName(long handpayId, SqlTransaction trx)
        {
            var response1 = _handpaysController.HandpaysBusinessLogic.GetHandpayFromHandpayId(handpayId, trx);

            if (!response1.Success)
            {
                throw new Exception(response1.Message);
            }

            if (response1.DataOut == null)
            {
                return string.Empty;
            }

            return response1.DataOut.TeName;
        }
    }
}
