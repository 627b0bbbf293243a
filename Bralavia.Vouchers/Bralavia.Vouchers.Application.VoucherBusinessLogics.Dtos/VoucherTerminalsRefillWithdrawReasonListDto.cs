using System.Collections.Generic;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common.GamingHall;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals refill withdraw reason list: what its factory fills in and its voucher reads.
  public class VoucherTerminalsRefillWithdrawReasonListDto : VoucherPrinter
  {
    public List<GamingHallTerminalReasons> Reasons { get; set; }
  } // VoucherTerminalsRefillWithdrawReasonListDto
}
