/*
 * Activation voucher input: base voucher data plus a Message string.
 */
using System;

namespace WELVOLIA.Common
{
  public class VoucherC2goActivation : VoucherC2goBase
  {
    public String Message { get; set; }
  }
}
