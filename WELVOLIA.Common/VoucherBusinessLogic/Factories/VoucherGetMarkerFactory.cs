/*
 * Builds the data object for a marker voucher that records credit given against a credit line.
 * Three Create overloads chain together: the first uses operation id 0, and the first two both add
 * a footer and hide the terminal name. The full overload obtains the inherited voucher and fills
 * the account info, the credit amount, the display flags and the mapped credit line details.
 */
using System.Data.SqlClient;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.CreditLines;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Database;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherGetMarkerFactory : VoucherInformationFactory<VoucherGetMarkerDto>
    {
        /// <summary>
        /// Created once per factory and reused to convert the credit line on each call.
        /// </summary>
        private readonly CreditLineInformationMapper _creditLineInformationMapper;
        
        public VoucherGetMarkerFactory()
        {
            _creditLineInformationMapper = new CreditLineInformationMapper();
        }

        public VoucherGetMarkerDto Create(
            PrintMode printMode,
            string[] voucherAccountInfo,
            Currency creditGiven,
            CreditLine creditLine,
            SqlTransaction sqlTransaction)
        {
            // Same defaults as the next overload, with operation id 0 added.
            return Create(
                operationId : 0,
                printMode,
                voucherAccountInfo,
                creditGiven,
                creditLine,
                addFooter: true,
                showTerminalName: false,
                sqlTransaction
            );
        }
        
        public VoucherGetMarkerDto Create(
            long operationId,
            PrintMode printMode,
            string[] voucherAccountInfo,
            Currency creditGiven,
            CreditLine creditLine,
            SqlTransaction sqlTransaction)
        {
            return Create(
                operationId,
                printMode,
                voucherAccountInfo,
                creditGiven,
                creditLine,
                addFooter: true,
                showTerminalName: false,
                sqlTransaction
            );
        }
        
        public VoucherGetMarkerDto Create(
            long operationId,
            PrintMode printMode,
            string[] voucherAccountInfo,
            Currency creditGiven,
            CreditLine creditLine,
            bool addFooter,
            bool showTerminalName,
            SqlTransaction sqlTransaction)
        {
            // The inherited voucher is created without an operation code.
            base.Create(
                operationId,
                printMode,
                sqlTransaction
            );

            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.CreditGiven = creditGiven;
            VoucherInformation.AddFooter = addFooter;
            VoucherInformation.ShowTerminalName = showTerminalName;
            // The credit line is converted by the mapper, while creditGiven is stored as given.
            VoucherInformation.CreditLineDetails = _creditLineInformationMapper.Map(creditLine);
            
            return VoucherInformation;
        }
    }
}
