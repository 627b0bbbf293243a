namespace Bralavia.Vouchers.Application
{
  // Voucher model: cashier transfer information, as the voucher code fills and reads it.
  public class CashierTransferInformation
  {
    public bool IsEnabled { get; set; }
    public object ReceiveConcept { get; set; }
    public object SendConcept { get; set; }
  } // CashierTransferInformation
}
