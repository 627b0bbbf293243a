namespace Bralavia.Vouchers.Application
{
  // Voucher model: voucher cash out entity, as the voucher code fills and reads it.
  public class VoucherCashOutEntity
  {
  } // VoucherCashOutEntity
}
