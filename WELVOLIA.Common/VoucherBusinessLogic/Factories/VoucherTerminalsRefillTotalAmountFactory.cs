/*
 * Builds the refill total-amount DTO. After base.Create() prepares VoucherPrinter, the given total
 * is written onto it unchanged and the same object is returned.
 */
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsRefillTotalAmountFactory : VoucherPrinterFactory<VoucherTerminalsRefillTotalAmountDto>
  {
    public VoucherTerminalsRefillTotalAmountDto Create(decimal totalAmount)
    {
      base.Create();
      VoucherPrinter.TotalAmount = totalAmount;
      return VoucherPrinter;
    }
  }
}
