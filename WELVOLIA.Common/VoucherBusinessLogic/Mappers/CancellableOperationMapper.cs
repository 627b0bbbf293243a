/*
 * Copies a cancellable operation's id, amounts, cash-in tax, balance, commission and terminal-draw
 * flag into a new CommonDefinitions.CancellableOperation.
 */
using Bralavia.Vouchers.Application.Structs;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CancellableOperationMapper : MapperBase<CancellableOperation, CommonDefinitions.CancellableOperation>
  {
    protected override CommonDefinitions.CancellableOperation OnMap(CancellableOperation cancellableOperation)
    {
      // Every value is taken unchanged, and no amount is recalculated here.
      return new CommonDefinitions.CancellableOperation()
      {
        OperationId = cancellableOperation.OperationId,
        OperationAmount = cancellableOperation.OperationAmount,
        CashInTaxAmount = cancellableOperation.CashInTaxAmount,
        Balance = cancellableOperation.Balance,
        CommissionToBAmount = cancellableOperation.CommissionToBAmount,
        IsTerminalDraw = cancellableOperation.IsTerminalDraw
      };
    }
  }
}
