/*
 * Builds a terminal refill detail line. base.Create() prepares VoucherPrinter, then the terminal
 * name and amount to refill are written onto it and it is returned.
 */
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsRefillDetailFactory : VoucherPrinterFactory<VoucherTerminalsRefillDetailDto>
  {
    public VoucherTerminalsRefillDetailDto Create(string terminalName, decimal totalToRefill)
    {
      base.Create();
      VoucherPrinter.TerminalName = terminalName;
      VoucherPrinter.TotalToRefill = totalToRefill;
      return VoucherPrinter;
    }
  }
}
