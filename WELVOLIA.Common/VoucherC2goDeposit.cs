/*
 * Deposit voucher input: base voucher data plus three decimal amount properties.
 */
using System;

namespace WELVOLIA.Common
{
  public class VoucherC2goDeposit : VoucherC2goBase
  {
    public Decimal InitialAmount { get; set; }
    public Decimal FinalAmount { get; set; }
    public Decimal Amount { get; set; }
  }
}
