using System;

namespace WELVOLIA.Common
{
  // VoucherModes: the voucher modes (general param Cashier.Voucher Mode, read by Misc.GetVoucherMode) that the
  // vouchers test by name. MODE_B is 8: the older VoucherCashDeskClose makes the same TITO special case
  // on "Misc.GetVoucherMode() == 8".
  public static class VoucherModes
  {
    public const Int32 MODE_B = 8;
  } // VoucherModes
}
