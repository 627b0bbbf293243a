namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips purchase sale: what its factory fills in and its voucher reads.
  public class VoucherChipsPurchaseSaleDto : VoucherChipsDto
  {
    public System.Func<Bralavia.Enums.CurrencyExchangeType, System.String, System.Boolean, Bralavia.Vouchers.Application.CurrencyExchange> CreateCurrencyExchange { get; set; }
  } // VoucherChipsPurchaseSaleDto
}
