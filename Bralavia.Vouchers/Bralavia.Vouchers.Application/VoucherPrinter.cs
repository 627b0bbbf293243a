namespace Bralavia.Vouchers.Application
{
  // Base of the voucher data: the receipt printer the voucher goes to.
  public class VoucherPrinter
  {
    public string PrinterName { get; set; }
  } // VoucherPrinter
}
