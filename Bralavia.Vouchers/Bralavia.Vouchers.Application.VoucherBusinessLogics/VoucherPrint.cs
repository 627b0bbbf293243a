namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Printing of one voucher, as the voucher library names it: hands on to the cashier's VoucherPrint.
  public static class VoucherPrint
  {
    public static void Print(WELVOLIA.Common.Voucher VoucherInstance)
    {
      WELVOLIA.Common.VoucherPrint.Print(VoucherInstance);
    } // Print
  } // VoucherPrint
}
