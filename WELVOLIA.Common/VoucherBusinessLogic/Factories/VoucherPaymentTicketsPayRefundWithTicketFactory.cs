/*
 * Builds the voucher for paying or refunding with a payment ticket. Create runs the base setup for
 * the operation, then stores the title, ticket id, item amount, gross and tax amounts, ISO code
 * and input parameters. It reads the item name and print-only mode from PaymentTicket. The class
 * is not sealed and Create is virtual, so a subclass can replace this step.
 */
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Builders;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public class VoucherPaymentTicketsPayRefundWithTicketFactory : VoucherInformationFactory<VoucherPaymentTicketsPayRefundWithTicketDto>
    {
        #region Public Methods

        public virtual VoucherPaymentTicketsPayRefundWithTicketDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, string voucherTitle, CurrencyExchangeType currencyExchangeType, long ticketId, decimal amount, VoucherPaymentByTicketInputParams voucherPaymentByTicketInputParams,
            decimal gross_amount, decimal tax_amount, string iso_code, SqlTransaction sqlTransaction)
        {
            base.Create(operationId, printMode, sqlTransaction);

            VoucherInformation.VoucherTitle = voucherTitle;
            // The print mode is forced to PrintHtml here, so the printMode argument only reaches
            // the base Create call.
            VoucherInformation.Mode = Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.PrintHtml;
            // True only when the configured payment ticket mode is PrintOnlyVoucher; any other
            // mode gives false.
            VoucherInformation.PrintOnlyVoucher = PaymentTicket.GetPaymentTicketMode() == PaymentTicket.PaymentTicketMode.PrintOnlyVoucher;
            VoucherInformation.TicketId = ticketId;
            VoucherInformation.ItemName = PaymentTicket.GetPaymentTicketName();
            VoucherInformation.ItemAmount = amount;
            VoucherInformation.InputParams = voucherPaymentByTicketInputParams;
            VoucherInformation.GrossAmount = gross_amount;
            VoucherInformation.TaxAmount = tax_amount;
            VoucherInformation.IsoCode = iso_code;

            return VoucherInformation;
        }

        #endregion
    }
}
