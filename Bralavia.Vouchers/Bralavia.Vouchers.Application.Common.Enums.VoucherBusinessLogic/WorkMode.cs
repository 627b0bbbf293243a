namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Work mode values the voucher code names (the undo names them VoucherWorkMode: EXPLOIT_DATA_THREAD when the
  // local payment system's data thread prints, LKC_OPERATION for a prefix update); numbered in order.
  public enum WorkMode
  {
    LPS = 0,
    EXPLOIT_DATA_THREAD = 1,
    LKC_OPERATION = 2
  } // WorkMode
}
