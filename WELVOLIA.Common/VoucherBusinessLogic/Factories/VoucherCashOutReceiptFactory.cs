/*
 * Builds the cash-out receipt voucher. It runs the base Create with all identifying arguments. It
 * then stores the receipt data and the terminal report provider column name on the DTO exactly as
 * given.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashOutReceiptFactory : VoucherInformationFactory<VoucherCashOutReceiptDto>
    {
        public VoucherCashOutReceiptDto Create(long operationId,
                                               PrintMode mode,
                                               OperationCode operationCode,
                                               CashierVoucherType cashierVoucherType,
                                               eCashOutReceiptData cashOutReceipt,
                                               string terminalReportProviderColumnName,
                                               SqlTransaction sqlTransaction)
        {
            // Runs first, so the two values below are written to the DTO that the base call
            // prepared.
            base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);

            VoucherInformation.CashOutReceipt = cashOutReceipt;
            // The column name is stored as passed, with no validation.
            VoucherInformation.TerminalReportProviderColumnName = terminalReportProviderColumnName;

            return VoucherInformation;
        }
    }
}
