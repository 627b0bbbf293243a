using Bralavia.Enums;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: currency exchange, as the voucher code fills and reads it.
  public class CurrencyExchange
  {
    public string CurrencyCode { get; set; }
    public string Description { get; set; }
    public bool IsCasinoChip { get; set; }
    public string IsoCode { get; set; }
    public string NationalCurrency { get; set; }
    public CurrencyExchangeType Type { get; set; }
  } // CurrencyExchange
}
