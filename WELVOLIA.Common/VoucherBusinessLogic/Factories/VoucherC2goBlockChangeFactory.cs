/*
 * Builds the voucher data for a C2go block change. It calls the inherited overload taking only the
 * print mode and transaction, stores the result in VoucherInformation, and attaches the block
 * record.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherC2goBlockChangeFactory : VoucherInformationFactory<VoucherC2goBlockChangeDto>
    {
        public VoucherC2goBlockChangeDto Create(PrintMode mode, VoucherC2goBlock blockVoucher, SqlTransaction sqlTransaction)
        {
            VoucherInformation = base.Create(
                mode,
                sqlTransaction
            );

            VoucherInformation.BlockVoucher = blockVoucher;

            return VoucherInformation;
        }
    }
}
