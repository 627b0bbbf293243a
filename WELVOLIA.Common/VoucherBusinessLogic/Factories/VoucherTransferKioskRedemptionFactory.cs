/*
 * Builds the DTO for a kiosk redemption transfer between two cashier sessions. Unlike the
 * cashier-to-cashier factories, every Create here carries a kiosk OperationCode. It forwards that
 * code, with the other arguments unchanged, to the matching protected overload of
 * VoucherTransferFactory. That overload runs the base step with the code and then fills the source
 * and target sessions.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;


namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTransferKioskRedemptionFactory : VoucherTransferFactory<VoucherTransferKioskRedemptionDto>
  {
    public VoucherTransferKioskRedemptionFactory():base(new VoucherTransferKioskRedemptionDto())
    {
    }

    /// <summary>
    /// The new modifier hides the protected virtual overload with this signature and makes it
    /// public. base.Create below still reaches the hidden method, so the call does not recurse.
    /// </summary>
    public new VoucherTransferKioskRedemptionDto Create(PrintMode printMode, OperationCode kioskOperationCode, long sourceCashierSessionId,
      long targetCashierSessionId, SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, kioskOperationCode, sourceCashierSessionId, targetCashierSessionId, sqlTransaction);
    }

    /// <summary>
    /// Pick this or the next overload when one side's CashierSessionInfo is already in hand. Only
    /// the other side is fetched by id through sqlTransaction.
    /// </summary>
    public new VoucherTransferKioskRedemptionDto Create(PrintMode printMode, OperationCode kioskOperationCode, CashierSessionInfo sourceCashierSessionInfo,
      long targetCashierSessionId, SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, kioskOperationCode, sourceCashierSessionInfo, targetCashierSessionId, sqlTransaction);
    }

    public new VoucherTransferKioskRedemptionDto Create(PrintMode printMode, OperationCode kioskOperationCode, long sourceCashierSessionId,
      CashierSessionInfo targetCashierSessionInfo, SqlTransaction sqlTransaction)
    {
      return base.Create(printMode, kioskOperationCode, sourceCashierSessionId, targetCashierSessionInfo, sqlTransaction);
    }

  }
}
