/*
 * Builds the voucher for cancelling a reception. After the shared reception fields are set, it
 * draws the next reception barcode sequence number inside the given transaction and turns it into
 * the barcode's external code. It formats the exchange rate when an exchange result is present and
 * derives the expiration date from the valid gaming days.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.Entrances;
using WELVOLIA.CommonA;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Builders;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherReceptionCancelFactory : VoucherReceptionBaseFactory<VoucherReceptionCancelDto>
    {
        #region Public Methods

        public VoucherReceptionCancelDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, CashierVoucherType cashierVoucherType,
            string[] voucherAccountInfo, long accountId, Currency[] amount, CurrencyExchangeResult exchangeResult, Vouchers.Application.Entrances.TicketData ticketData, int validGamingDays, SqlTransaction sqlTransaction)
        {
            base.Create(operationId, mode, cashierVoucherType, voucherAccountInfo, accountId, amount, exchangeResult, ticketData, validGamingDays, sqlTransaction);

            long secuenceId = 0;
            // The sequence number is read through sqlTransaction, so it is drawn on the same
            // transaction as the rest of the operation.
            VoucherInformation.GetSecuenceId(sqlTransaction, SequenceId.ReceptionBNABarcode, out secuenceId);

            Barcode barCode = Barcode.Create(BarcodeType.Reception, secuenceId);

            VoucherInformation.BarCodeExternalCode = barCode.ExternalCode;

            if (exchangeResult != null)
            {
                VoucherInformation.ChangeRateFormat = CurrencyExchange.ChangeRateFormat(exchangeResult.ChangeRate);
            }

            VoucherInformation.ExpirationDateValidationGamingDays = Entrance.GetExpirationDate(validGamingDays);
            // For example, with 3 valid gaming days the date is what GetExpirationDate(3) returns,
            // moved back one day; with 0 or fewer it is kept as returned.
            if (validGamingDays > 0)
            {
                VoucherInformation.ExpirationDateValidationGamingDays = VoucherInformation.ExpirationDateValidationGamingDays.AddDays(-1);
            }

            return VoucherInformation;
        }

        #endregion
    }
}
