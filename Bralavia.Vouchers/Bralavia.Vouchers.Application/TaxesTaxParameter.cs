namespace Bralavia.Vouchers.Application
{
  // Voucher model: taxes tax parameter, as the voucher code fills and reads it.
  public class TaxesTaxParameter
  {
    public decimal TaxAmount { get; set; }
    public bool TaxEnabled { get; set; }
    public string TaxName { get; set; }
  } // TaxesTaxParameter
}
