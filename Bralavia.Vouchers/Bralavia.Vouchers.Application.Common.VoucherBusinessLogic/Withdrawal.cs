namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: withdrawal, as the voucher code fills and reads it.
  public class Withdrawal
  {
    public decimal AmountTotal { get; set; }
    public int Count { get; set; }
    public object CountDelivered { get; set; }
    public object CountDeliveredCutOff { get; set; }
    public object CountNoDeliveredCutOff { get; set; }
    public object Dt { get; set; }
    public object DtPinpad { get; set; }
    public object Reconciliated { get; set; }
    public object ToRecon { get; set; }
    public object Type { get; set; }
  } // Withdrawal
}
