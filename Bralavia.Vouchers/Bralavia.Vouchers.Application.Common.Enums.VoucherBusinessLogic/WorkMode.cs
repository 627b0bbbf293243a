namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Work mode values the voucher code names.
  public enum WorkMode
  {
    LPS = 0
  } // WorkMode
}
