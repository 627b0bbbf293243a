/*
 * Builds one refill detail line: the terminal label and name, the refill label, and the amount to
 * refill. The constructor loads the "VoucherTerminalsRefillDetail" template before writing into
 * it.
 */
using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Generate the VoucherTerminalsRefillDetail Voucher
  /// </summary>
  public partial class VoucherTerminalsRefillDetail : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsRefillDetail(String TerminalName, decimal TotalToRefill)
    {
      this.LoadVoucher("VoucherTerminalsRefillDetail");
      LoadVoucherResources(TerminalName, TotalToRefill);
    }

    private void LoadVoucherResources(String TerminalName, decimal TotalToRefill)
    {
      String _str;

      // Unlike the refill and collect vouchers, this label is added without a trailing colon.
      _str = Resource.String("STR_VOUCHER_TERMINAL_ID");
      AddString("STR_VOUCHER_TERMINAL_ID", _str);

      AddString("VOUCHER_TERMINAL_COLLECT_REFILL_NAME", TerminalName);

      _str = Resource.String("STR_LBL_REFILL");
      AddString("STR_LBL_REFILL", _str);

      // The decimal amount is written through AddCurrency.
      AddCurrency("VOUCHER_REFILL_AMOUNT", TotalToRefill);
    }
  }
}
