/*
 * Builds the withdraw-money total-amount DTO. base.Create() prepares VoucherPrinter, the given
 * total is stored on it unchanged, and the object is returned.
 */
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsWithdrawMoneyTotalAmountFactory : VoucherPrinterFactory<VoucherTerminalsWithdrawMoneyTotalAmountDto>
  {
    public VoucherTerminalsWithdrawMoneyTotalAmountDto Create(decimal totalAmount)
    {
      base.Create();
      VoucherPrinter.TotalAmount = totalAmount;
      return VoucherPrinter;
    }
  }
}
