/*
 * Records one customer entrance: its date, visit, cashier session, user and terminal, block
 * reasons, ticket and its prices, identifying document, voucher and coupon, blacklist status with
 * the operator's acknowledgement, invoice and payment method. Nullable fields can stay unset,
 * while EntranceDate and ExpirationDate read DateTime.MinValue until assigned.
 */
using System;
using WELVOLIA.Common.Entrances.Enums;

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
    /// <summary>
    /// The real, paid and difference prices are stored independently; nothing here derives
    /// TicketPriceDiff from the other two.
    /// </summary>
    public Decimal? TicketPriceReal { get; set; }
    public Decimal? TicketPricePaid { get; set; }
    public Decimal? TicketPriceDiff { get; set; }
    public Int32? DocumentType { get; set; }
    public String DocumentNumber { get; set; }
    public Int64? VoucherId { get; set; }
    public String Coupon { get; set; }
    public Int64? VoucherSeq { get; set; }
    public DateTime ExpirationDate { get; set; }
    public Bralavia.Constants.Legacy.BlackListResult InBlackList { get; set; }
    public bool OpAcknowledgedBlackList { get; set; }
    public String PriceDescription { get; set; }
    public Decimal? AccountingPrice { get; set; }
    public Int64? InvoiceNumber { get; set; }

    public ENUM_RECEPTION_PAYMENT_METHOD PaymentMethod { get; set; }
  }
}
