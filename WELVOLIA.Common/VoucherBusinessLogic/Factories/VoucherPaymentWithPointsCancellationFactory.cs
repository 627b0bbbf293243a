/*
 * Builds the voucher for cancelling a payment made with points. It fills the shared points DTO
 * with the footer flag, the initial and spent points, the product description, the account lines,
 * the operation code and the operation id.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherPaymentWithPointsCancellationFactory : VoucherInformationFactory<VoucherPaymentWithPointsDto>
    {
        #region Public Methods

        public VoucherPaymentWithPointsDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode,
            string[] voucherAccountInfo, OperationCode operationCode, Points initialPoints, Points spentPoints, string productDescription, SqlTransaction sqlTransaction)
        {
            // Unlike the payment factory, the operation code is not passed to the base call; it is
            // only assigned to VoucherInformation afterwards.
            base.Create(operationId, printMode, sqlTransaction);

            // The footer is always requested for this voucher.
            VoucherInformation.AddFooter = true;
            VoucherInformation.InitialPoints = initialPoints;
            VoucherInformation.SpentPoints = spentPoints;
            VoucherInformation.ProductDescription = productDescription;
            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.OperationCode = operationCode;
            VoucherInformation.OperationId = operationId;

            return VoucherInformation;
        }

        #endregion
    }
}
