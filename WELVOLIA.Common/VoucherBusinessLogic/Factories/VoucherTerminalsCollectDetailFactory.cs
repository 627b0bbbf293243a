/*
 * Builds the terminals-collect detail DTO on the printer factory base, which takes no transaction
 * or operation data. base.Create() runs first. The collected, deposit and dispute totals, the
 * collected terminal count, the cash to collect from the cashier and the collector flag are then
 * written onto VoucherPrinter, which is returned.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalsCollectDetailFactory : VoucherPrinterFactory<VoucherTerminalsCollectDetailDto>
  {
    /// <summary>
    /// The three decimal totals are adjacent and positional, so their order at the call site must
    /// match this signature.
    /// </summary>
    public VoucherTerminalsCollectDetailDto Create(
      decimal terminalTotalCollected, 
      decimal terminalTotalDeposit, 
      decimal terminalTotalDispute,
      int totalTerminalCollected,
      Currency addCashToCollectFromCashier, 
      bool isCollector)
    {
      base.Create();
      VoucherPrinter.TerminalTotalCollected = terminalTotalCollected;
      VoucherPrinter.TerminalTotalDeposit = terminalTotalDeposit;
      VoucherPrinter.TerminalTotalDispute = terminalTotalDispute;
      VoucherPrinter.TotalTerminalCollected = totalTerminalCollected;
      VoucherPrinter.AddCashToCollectFromCashier = addCashToCollectFromCashier;
      VoucherPrinter.IsCollector = isCollector;
      return VoucherPrinter;
    }
  }
}
