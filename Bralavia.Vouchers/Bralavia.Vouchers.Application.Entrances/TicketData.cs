using System;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.Entrances
{
  // Voucher model: ticket data, as the voucher code fills and reads it. The reception's entrance
  // (Entrance.RecordEntry) copies these into its CUSTOMER_ENTRANCES row (CUE_TICKET_ENTRY_*,
  // voucher, coupon, invoice number) and takes the expiration from the valid gaming days.
  public class TicketData
  {
    public Int64? EntryId { get; set; }
    public Decimal PriceReal { get; set; }
    public Decimal PricePaid { get; set; }
    public String priceDescription { get; set; }
    public Decimal? AccountingPrice { get; set; }
    public Int64? InvoiceNumber { get; set; }
    public CurrencyExchangeResult ExchangeResult { get; set; }
    public Int32 ValidGamingDays { get; set; }
    public Int64? VoucherId { get; set; }
    public String Coupon { get; set; }
    public Int64? Sequence { get; set; }
  } // TicketData
}
