// VoucherTerminalsWithdrawMoneyTotalAmount (part): the voucher built from the DTO that VoucherTerminalsWithdrawMoneyTotalAmountFactory fills.
using System;

namespace WELVOLIA.CommonA
{
  public partial class VoucherTerminalsWithdrawMoneyTotalAmount
  {
    /// <summary>
    /// From the data VoucherTerminalsWithdrawMoneyTotalAmountFactory fills: the total amount.
    /// </summary>
    public VoucherTerminalsWithdrawMoneyTotalAmount(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsWithdrawMoneyTotalAmountDto VoucherInformation)
      : this(VoucherInformation.TotalAmount)
    {
    }
  } // VoucherTerminalsWithdrawMoneyTotalAmount
}
