namespace Bralavia.Vouchers.Application
{
  // The voucher id and how it is produced (printed now, reprinted, in a thread), as an integer mode.
  public class VoucherInformationBase : VoucherPrinter
  {
    public long VoucherId { get; set; }
    public int WorkMode { get; set; }
  } // VoucherInformationBase
}
