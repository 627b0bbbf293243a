/*
 * Builds the voucher for a payment with points. It uses the same DTO type as the cancellation
 * factory but also records the card track data and the number of product units.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherPaymentWithPointsFactory : VoucherInformationFactory<VoucherPaymentWithPointsDto>
    {
        #region Public Methods

        public VoucherPaymentWithPointsDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode,
            string[] voucherAccountInfo, OperationCode operationCode, Points initialPoints, Points spentPoints, string trackData, string productDescription, int productUnits,
            SqlTransaction sqlTransaction)
        {
            // Unlike the cancellation factory, this passes the operation code to the base call as
            // well as assigning it below.
            base.Create(operationId, printMode, operationCode, sqlTransaction);

            VoucherInformation.AddFooter = true;
            VoucherInformation.InitialPoints = initialPoints;
            VoucherInformation.SpentPoints = spentPoints;
            VoucherInformation.TrackData = trackData;
            VoucherInformation.ProductDescription = productDescription;
            // productUnits is stored as given with no range check, so zero or negative counts pass
            // through.
            VoucherInformation.ProductUnits = productUnits;
            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.OperationCode = operationCode;
            VoucherInformation.OperationId = operationId;

            return VoucherInformation;
        }

        #endregion
    }
}
