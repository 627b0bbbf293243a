using System;

namespace Bralavia.Vouchers.Application
{
  // Voucher settings the voucher library asks: hands on to the cashier's WELVOLIA.CommonA.Misc.
  public static class Misc
  {
    // True when the vouchers print in the "TV" layout.
    public static Boolean IsVoucherModeTV()
    {
      return WELVOLIA.CommonA.Misc.IsVoucherModeTV();
    } // IsVoucherModeTV
  } // Misc
}
