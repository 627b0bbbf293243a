/*
 * Builds a voucher that shows one total refill amount. The constructor loads the template, then
 * sets the total label with a trailing colon and the given decimal amount converted to Currency.
 */
using System;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public partial class VoucherTerminalsRefillTotalAmount : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsRefillTotalAmount(decimal totalAmount)
    {
      LoadVoucher("VoucherTerminalsRefillTotalAmount");
      LoadVoucherResources(totalAmount);
    }

    private void LoadVoucherResources(decimal totalAmount)
    {
      // Total amount 

      this.AddString("STR_LBL_TOTAL_REFILL", Resource.String("STR_LBL_TOTAL_REFILL")+":");
      this.AddCurrency("STR_VOUCHER_REFILL_TOTAL_AMOUNT", (Currency)totalAmount);
      
    }
  }
}
