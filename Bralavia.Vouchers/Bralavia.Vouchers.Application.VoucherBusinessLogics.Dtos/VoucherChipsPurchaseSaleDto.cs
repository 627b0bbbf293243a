namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips purchase sale: what its factory fills in and its voucher reads.
  public class VoucherChipsPurchaseSaleDto : VoucherChipsDto
  {
    public object CreateCurrencyExchange { get; set; }
  } // VoucherChipsPurchaseSaleDto
}
