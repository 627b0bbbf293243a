/*
 * Carries one customer entrance. It holds the visit it belongs to and optional cashier session,
 * user and terminal IDs. It also holds up to two block reasons with a description, remarks, and
 * ticket prices (real, paid and difference). Document, voucher and coupon details, an expiration,
 * the blacklist check result and the operator's acknowledgement complete it.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerEntrance
  {
    public DateTime EntranceDate { get; set; }

    public Int64 VisitId { get; set; }

    public Int64? CashierSessionId { get; set; }

    public Int64? CashierUserId { get; set; }

    public Int64? TerminalId { get; set; }

    public Int32? EntranceBlockReason { get; set; }

    public Int32? EntranceBlockReason2 { get; set; }

    public String EntranceBlockDescription { get; set; }

    public String Remarks { get; set; }

    public Int64? TicketEntryId { get; set; }

    public Decimal? TicketPriceReal { get; set; }

    public Decimal? TicketPricePaid { get; set; }

    public Decimal? TicketPriceDiff { get; set; }

    public Int32? DocumentType { get; set; }

    public String DocumentNumber { get; set; }

    public Int64? VoucherId { get; set; }

    public String Coupon { get; set; }

    public Int64? VoucherSeq { get; set; }

    public DateTime ExpirationDate { get; set; }

    public BlackListResult InBlackList { get; set; }

    public Boolean OpAcknowledgedBlackList { get; set; }

    public String PriceDescription { get; set; }
  }
}
