namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Which copy label a pin pad receipt prints (same members as VoucherCardAddPinPadTransaction's).
  public enum VoucherPinPadCopyType
  {
    COMPANY = 0,
    COSTUMER = 1
  } // VoucherPinPadCopyType
}
