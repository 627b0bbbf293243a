/*
 * Builds the terminal refill detail header voucher. The constructor loads the template, then sets
 * the terminal-ID and refill labels from the EGM-ID and added-ID resource strings.
 */
using System;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherTerminalsRefillDetailHeader : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsRefillDetailHeader()
    {
      LoadVoucher("VoucherTerminalsRefillDetailHeader");
      LoadVoucherResources();
    }

    private void LoadVoucherResources()
    {
      // Title
      this.AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_EGM_ID"));
      this.AddString("STR_LBL_REFILL", Resource.String("STR_VOUCHER_ADDED_ID"));
    }
  }
}
