/*
 * Builds the voucher data for a C2go withdrawal. It calls the inherited overload taking only the
 * print mode and transaction, without assigning its return value, and then attaches the balance
 * record to VoucherInformation.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherC2goWithdrawalChangeFactory : VoucherInformationFactory<VoucherC2goWithdrawalChangeDto>
    {
        public VoucherC2goWithdrawalChangeDto Create(PrintMode mode, VoucherC2goBalance voucherC2goWithdrawal, SqlTransaction sqlTransaction)
        {
            base.Create(
                mode,
                sqlTransaction
            );

            VoucherInformation.VoucherC2goWithdrawal = voucherC2goWithdrawal;

            return VoucherInformation;
        }
    }
}
