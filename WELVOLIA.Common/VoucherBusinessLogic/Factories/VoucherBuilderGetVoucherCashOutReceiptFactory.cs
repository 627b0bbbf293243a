/*
 * Builds the cash-out receipt voucher DTO. The base factory prepares the shared voucher for the
 * operation, and then the terminal report provider caption and the caller's receipt data are
 * attached to it.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderGetVoucherCashOutReceiptFactory : VoucherInformationFactory<VoucherCashOutReceiptDto>
    {
        /// <summary>
        /// Cash-out receipt voucher; the provider column caption is read from the terminal report
        /// settings at build time.
        /// </summary>
        public VoucherCashOutReceiptDto Create(
            long operationId,
            PrintMode mode,
            eCashOutReceiptData cashOutReceipt,
            SqlTransaction sqlTransaction)
        {
            // This must run before the assignments below, because they write into the
            // VoucherInformation that this base call prepares.
            Create(operationId, mode, sqlTransaction);

            VoucherInformation.TerminalReportProviderColumnName = TerminalReport.GetReportColumnName(ReportColumn.Provider);
            // The receipt object passed in is stored as is, with no mapping.
            VoucherInformation.CashOutReceipt = cashOutReceipt;
            return VoucherInformation;
        }
    }
}
