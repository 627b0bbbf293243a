using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card add currency exchange: what its factory fills in and its voucher reads.
  public class VoucherCardAddCurrencyExchangeDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public CurrencyExchangeResult ExchangeResult { get; set; }
    public CurrencyExchangeType ExchangeType { get; set; }
    public bool ShowOnlyComission { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherCardAddCurrencyExchangeDto
}
