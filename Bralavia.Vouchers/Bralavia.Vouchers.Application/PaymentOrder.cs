using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // How a redeem is paid, as its voucher prints it: cash, check and the check code (copied from the
  // cashier's PaymentOrder by VoucherCashOutEntityMapper).
  public class PaymentOrder
  {
    public Currency CashPayment { get; set; }
    public Currency CheckPayment { get; set; }
    public string CheckCode { get; set; }
  } // PaymentOrder
}
