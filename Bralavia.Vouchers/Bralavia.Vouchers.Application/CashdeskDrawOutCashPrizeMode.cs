namespace Bralavia.Vouchers.Application
{
  // Voucher model: cashdesk draw out cash prize mode, as the voucher code fills and reads it.
  public class CashdeskDrawOutCashPrizeMode
  {
    public decimal NetPrize { get; set; }
    public Bralavia.Vouchers.Application.TaxesTaxParameter Tax1 { get; set; }
    public Bralavia.Vouchers.Application.TaxesTaxParameter Tax2 { get; set; }
    public Bralavia.Vouchers.Application.TaxesTaxParameter Tax3 { get; set; }
  } // CashdeskDrawOutCashPrizeMode
}
