/*
 * Builds the cash desk withdrawal voucher. The short overload fills in an operation id of 0 and
 * the default voucher type, and the full overload runs the base Create and then stores the cashier
 * movement on the DTO.
 */
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashDeskWithdrawFactory : VoucherInformationFactory<VoucherCashDeskWithdrawDto>
    {
        /// <summary>
        /// Note the argument order: the movement comes first here but fourth in the full overload.
        /// </summary>
        public VoucherCashDeskWithdrawDto Create(CASHIER_MOVEMENT cashierMovement,
                                                 PrintMode printMode,
                                                 SqlTransaction sqlTransaction)
        {
            // Operation id 0 and default(CashierVoucherType), which is the enum's zero value,
            // stand in for the missing arguments.
            return Create(0,
                          printMode,
                          default(CashierVoucherType),
                          cashierMovement,
                          sqlTransaction);
        }

        public VoucherCashDeskWithdrawDto Create(long operationId,
                                                 PrintMode printMode,
                                                 CashierVoucherType cashierVoucherType,
                                                 CASHIER_MOVEMENT cashierMovement,
                                                 SqlTransaction sqlTransaction)
        {
            base.Create(operationId, printMode, cashierVoucherType, sqlTransaction);

            // The movement is set after base.Create, so the base call runs before it is written.
            VoucherInformation.CashierMovement = cashierMovement;

            return VoucherInformation;
        }
    }
}
