/*
 * Builds the to-collect detail header DTO. base.Create() prepares VoucherPrinter, the terminal
 * count is stored as passed, and the object is returned.
 */
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsToCollectDetailHeaderFactory : VoucherPrinterFactory<VoucherTerminalsToCollectDetailHeaderDto>
  {
    public VoucherTerminalsToCollectDetailHeaderDto Create(int terminalCount)
    {
      base.Create();
      VoucherPrinter.TerminalCount = terminalCount;
      return VoucherPrinter;
    }
  }
}
