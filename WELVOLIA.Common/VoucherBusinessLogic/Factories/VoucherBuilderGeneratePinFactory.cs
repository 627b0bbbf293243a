/*
 * Builds the voucher data for a newly generated PIN. It starts from the inherited voucher, created
 * with an operation id but no operation code, and adds the account info, the account id and the
 * new PIN, each stored as given.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderGeneratePinFactory : VoucherInformationFactory<VoucherGeneratePINDto>
    {
        public VoucherGeneratePINDto Create(
            long operationId,
            PrintMode mode,
            string[] voucherAccountInfo,
            long accountId,
            string newPin,
            SqlTransaction sqlTransaction)
        {
            base.Create(
                operationId,
                mode,
                sqlTransaction
            );

            VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
            VoucherInformation.AccountId = accountId;
            VoucherInformation.NewPin = newPin;

            return VoucherInformation;
        }
    }
}
