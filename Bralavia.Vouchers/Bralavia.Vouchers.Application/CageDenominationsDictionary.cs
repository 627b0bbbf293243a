namespace Bralavia.Vouchers.Application
{
  // Voucher model: cage denominations dictionary, as the voucher code fills and reads it.
  public class CageDenominationsDictionary
  {
    public object ResetClosingStock { get; set; }
    public object Rows { get; set; }
    public object UpdateClosingStock { get; set; }
  } // CageDenominationsDictionary
}
