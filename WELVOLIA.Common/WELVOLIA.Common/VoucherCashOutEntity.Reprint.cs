// VoucherCashOutEntity, part: the voucher id and work mode (VoucherMode as an integer) that the local payment system's
// redeem sets on the cash-out DTO, handed on here by VoucherBuilder.CashOut(VoucherBuilderCashOutDto) to VoucherCashOut.
using System;

namespace WELVOLIA.Common
{
  public partial class VoucherCashOutEntity
  {
    public Int64 VoucherId { get; set; }
    public Int32 WorkMode { get; set; }
  } // VoucherCashOutEntity
}
