namespace Bralavia.Vouchers.Application.Common.Enums.Voucher
{
  // Voucher type values the voucher code names.
  public enum VoucherType
  {
    CashOutReceipt = 0
  } // VoucherType
}
