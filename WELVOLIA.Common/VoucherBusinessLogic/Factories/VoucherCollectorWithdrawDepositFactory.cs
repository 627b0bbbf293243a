/*
 * Builds the collector withdraw or deposit voucher information. The base Create fills the shared
 * data for the operation, voucher type and transaction, then the cashier movement is stored and
 * the same DTO is returned.
 */
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using Bralavia.Enums;
  using System.Data.SqlClient;
  using _Application = Bralavia.Vouchers.Application;

  public sealed class VoucherCollectorWithdrawDepositFactory : VoucherInformationFactory<_Application.VoucherBusinessLogics.Dtos.VoucherCollectorWithdrawDepositDto>
  {
    public VoucherCollectorWithdrawDepositDto Create(CASHIER_MOVEMENT cashierMovement, 
                                                     _Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, 
                                                     SqlTransaction sqlTransaction)
    {
      // For callers with no operation: passes operation id 0 and CashierVoucherType.None, so only
      // the print mode, the movement and the transaction come from the caller.
      return Create(0, printMode, CashierVoucherType.None, cashierMovement, sqlTransaction);
    }

    /// <summary>
    /// The full overload: cashierVoucherType goes to the base Create, while the movement is kept on
    /// the DTO itself.
    /// </summary>
    public VoucherCollectorWithdrawDepositDto Create(long operationId,
                                                     _Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode,
                                                     CashierVoucherType cashierVoucherType,
                                                     CASHIER_MOVEMENT cashierMovement,
                                                     SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, cashierVoucherType, sqlTransaction);

      VoucherInformation.CashierMovement = cashierMovement;

      return VoucherInformation;
    }
  }
}
