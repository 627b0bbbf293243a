// VoucherTerminalsRefillTotalAmount (part): the voucher built from the DTO that VoucherTerminalsRefillTotalAmountFactory fills.
using System;

namespace WELVOLIA.Common
{
  public partial class VoucherTerminalsRefillTotalAmount
  {
    /// <summary>
    /// From the data VoucherTerminalsRefillTotalAmountFactory fills: the total amount.
    /// </summary>
    public VoucherTerminalsRefillTotalAmount(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsRefillTotalAmountDto VoucherInformation)
      : this(VoucherInformation.TotalAmount)
    {
    }
  } // VoucherTerminalsRefillTotalAmount
}
