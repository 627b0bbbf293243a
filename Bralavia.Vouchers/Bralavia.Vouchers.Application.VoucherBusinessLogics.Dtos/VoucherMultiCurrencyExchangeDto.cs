using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for multi currency exchange: what its factory fills in and its voucher reads.
  public class VoucherMultiCurrencyExchangeDto : VoucherInformation
  {
    public CurrencyExchangeVoucher CurrencyExchange { get; set; }
  } // VoucherMultiCurrencyExchangeDto
}
