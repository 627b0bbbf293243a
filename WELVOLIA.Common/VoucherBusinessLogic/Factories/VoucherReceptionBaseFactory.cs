/*
 * Shared base for reception vouchers. The protected Create runs the base setup with the cashier
 * voucher type, then copies the account lines, account id, currency amounts, exchange result,
 * ticket data and valid gaming days onto VoucherInformation. Subclasses such as the cancel factory
 * call it first and then add their own fields.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.Entrances;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Builders;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public abstract class VoucherReceptionBaseFactory<T> : VoucherInformationFactory<T> where T : VoucherReceptionBase, new()
    {
        #region Protected Methods

        protected virtual T Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, CashierVoucherType cashierVoucherType,
            string[] voucherAccountInfo, long accountId, Currency[] amount, CurrencyExchangeResult exchangeResult, Vouchers.Application.Entrances.TicketData ticketData, int validGamingDays, SqlTransaction sqlTransaction)
        {
            // The cashier voucher type is handed to the base call rather than stored here.
            base.Create(operationId, mode, cashierVoucherType, sqlTransaction);

            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.AccountId = accountId;
            VoucherInformation.Amount = amount;
            VoucherInformation.ExchangeResult = exchangeResult;
            VoucherInformation.TicketData = ticketData;
            VoucherInformation.ValidGamingDays = validGamingDays;

            return VoucherInformation;
        }

        #endregion
    }
}
