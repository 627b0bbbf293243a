// Voucher (part): the voucher's parameters as a property, which the gaming hall's collection vouchers set.
using System;

namespace WELVOLIA.Common
{
  public partial class Voucher
  {
    // The voucher's parameters (generate, print, reprint, category), as a caller sets them
    public OperationVoucherParams.VoucherParameters VoucherParams
    {
      get { return m_voucher_params; }
      set { m_voucher_params = value; }
    }
  } // Voucher
}
