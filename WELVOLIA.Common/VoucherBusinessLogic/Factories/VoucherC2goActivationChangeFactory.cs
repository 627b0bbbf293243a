/*
 * Builds the voucher data for a C2go activation change. It calls the inherited overload that takes
 * only the print mode and transaction, with no operation id or code, stores the result in
 * VoucherInformation, and attaches the activation record.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherC2goActivationChangeFactory : VoucherInformationFactory<VoucherC2goActivationChangeDto>
    {
        public VoucherC2goActivationChangeDto Create(PrintMode mode, VoucherC2goActivation activateVoucher, SqlTransaction sqlTransaction)
        {
            VoucherInformation = base.Create(
                mode,
                sqlTransaction
            );

            VoucherInformation.ActivateVoucher = activateVoucher;

            return VoucherInformation;
        }
    }
}
