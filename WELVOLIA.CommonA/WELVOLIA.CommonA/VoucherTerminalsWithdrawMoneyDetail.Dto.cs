// VoucherTerminalsWithdrawMoneyDetail (part): the voucher built from the DTO that VoucherTerminalsWithdrawMoneyDetailFactory fills.
using System;

namespace WELVOLIA.CommonA
{
  public partial class VoucherTerminalsWithdrawMoneyDetail
  {
    /// <summary>
    /// From the data VoucherTerminalsWithdrawMoneyDetailFactory fills: terminal name and amount withdrawn.
    /// </summary>
    public VoucherTerminalsWithdrawMoneyDetail(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsWithdrawMoneyDetailDto VoucherInformation)
      : this(VoucherInformation.TerminalName, VoucherInformation.TotalToWithdrawMoney)
    {
    }
  } // VoucherTerminalsWithdrawMoneyDetail
}
