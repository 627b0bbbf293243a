namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Whether a cash-out voucher is printed anew or an earlier one reprinted (AccountsRedeem, on the LPS
  // exploit data thread); numbered as VoucherWorkModes, whose Offline prints and Online reprints.
  public enum VoucherMode
  {
    PrintMode = 0,
    RePrintMode = 1
  } // VoucherMode
}
