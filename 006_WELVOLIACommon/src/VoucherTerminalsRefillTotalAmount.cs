using System;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Closing line of the refill list, showing the summed amount passed in by the caller.
  /// </summary>
  public class VoucherTerminalsRefillTotalAmount : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsRefillTotalAmount(decimal totalAmount)
    {
      LoadVoucher("VoucherTerminalsRefillTotalAmount");
      LoadVoucherResources(totalAmount);
    }

    /// <summary>
    /// From the data VoucherTerminalsRefillTotalAmountFactory fills: the total amount.
    /// </summary>
    public VoucherTerminalsRefillTotalAmount(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsRefillTotalAmountDto VoucherInformation)
      : this(VoucherInformation.TotalAmount)
    {
    }

    private void LoadVoucherResources(decimal totalAmount)
    {
      // Total amount 

      this.AddString("STR_LBL_TOTAL_REFILL", Resource.String("STR_LBL_TOTAL_REFILL")+":");
      this.AddCurrency("STR_VOUCHER_REFILL_TOTAL_AMOUNT", (Currency)totalAmount);
      
    }
  }
}
