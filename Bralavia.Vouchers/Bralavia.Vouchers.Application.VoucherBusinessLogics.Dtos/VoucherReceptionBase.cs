using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for reception base: what its factory fills in and its voucher reads.
  public class VoucherReceptionBase : VoucherInformation
  {
    public long AccountId { get; set; }
    public Currency[] Amount { get; set; }
    public CurrencyExchangeResult ExchangeResult { get; set; }
    public Vouchers.Application.Entrances.TicketData TicketData { get; set; }
    public int ValidGamingDays { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherReceptionBase
}
