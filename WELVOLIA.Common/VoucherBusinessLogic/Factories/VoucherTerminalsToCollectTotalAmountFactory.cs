/*
 * Builds the to-collect total-amount DTO by writing three decimal totals onto VoucherPrinter after
 * base.Create().
 */
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsToCollectTotalAmountFactory : VoucherPrinterFactory<VoucherTerminalsToCollectTotalAmountDto>
  {
    /// <summary>
    /// The second argument is the expected total and the third is the deposit total, even though
    /// the assignments below run in the other order.
    /// </summary>
    public VoucherTerminalsToCollectTotalAmountDto Create(decimal totalAmount, decimal totalToExpectedAmount, decimal totalToDepositAmount)
    {
      base.Create();
      VoucherPrinter.TotalAmount = totalAmount;
      VoucherPrinter.TotalToDepositAmount = totalToDepositAmount;
      VoucherPrinter.TotalToExpectedAmount = totalToExpectedAmount;
      return VoucherPrinter;
    }
  }
}
