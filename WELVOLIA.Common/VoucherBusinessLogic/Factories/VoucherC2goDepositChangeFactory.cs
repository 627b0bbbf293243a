/*
 * Builds the voucher data for a C2go deposit. It calls the inherited overload taking only the
 * print mode and transaction, stores the result in VoucherInformation, and attaches the balance
 * record passed as the deposit.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherC2goDepositChangeFactory : VoucherInformationFactory<VoucherC2goDepositChangeDto>
    {
        public VoucherC2goDepositChangeDto Create(PrintMode mode, VoucherC2goBalance depositVoucher, SqlTransaction sqlTransaction)
        {
            VoucherInformation = base.Create(
                mode,
                sqlTransaction
            );

            VoucherInformation.DepositVoucher = depositVoucher;

            return VoucherInformation;
        }
    }
}
