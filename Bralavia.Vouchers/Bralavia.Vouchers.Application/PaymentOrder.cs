namespace Bralavia.Vouchers.Application
{
  // Voucher model: payment order, as the voucher code fills and reads it.
  public class PaymentOrder
  {
  } // PaymentOrder
}
