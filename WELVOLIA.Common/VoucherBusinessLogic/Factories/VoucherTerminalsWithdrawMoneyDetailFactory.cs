/*
 * Builds a terminal withdraw-money detail line. base.Create() prepares VoucherPrinter, then the
 * terminal name and amount to withdraw are written onto it unchanged and it is returned.
 */
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsWithdrawMoneyDetailFactory : VoucherPrinterFactory<VoucherTerminalsWithdrawMoneyDetailDto>
  {
    public VoucherTerminalsWithdrawMoneyDetailDto Create(string terminalName, decimal totalToWithdrawMoney)
    {
      base.Create();
      VoucherPrinter.TerminalName = terminalName;
      VoucherPrinter.TotalToWithdrawMoney = totalToWithdrawMoney;
      return VoucherPrinter;
    }
  }
}
