namespace Bralavia.Vouchers.Application
{
  // Voucher model: chip item, as the voucher code fills and reads it.
  public class ChipItem
  {
    public decimal Denomination { get; set; }
    public string IsoCode { get; set; }
    public string Name { get; set; }
    public int Stock { get; set; }
    public object Type { get; set; }
  } // ChipItem
}
