namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Voucher work modes values the voucher code names.
  public enum VoucherWorkModes
  {
    Offline = 0,
    Online = 1
  } // VoucherWorkModes
}
