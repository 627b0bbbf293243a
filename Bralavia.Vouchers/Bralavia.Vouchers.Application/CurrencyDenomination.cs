namespace Bralavia.Vouchers.Application
{
  // Voucher model: currency denomination, as the voucher code fills and reads it.
  public class CurrencyDenomination
  {
    public WELVOLIA.Common.CurrencyIsoType Currency { get; set; }
    public Bralavia.Vouchers.Application.DenominationItem Denomination { get; set; }
  } // CurrencyDenomination
}
