namespace Bralavia.Vouchers.Application
{
  // Voucher model: voucher information base, as the voucher code fills and reads it.
  public class VoucherInformationBase
  {
  } // VoucherInformationBase
}
