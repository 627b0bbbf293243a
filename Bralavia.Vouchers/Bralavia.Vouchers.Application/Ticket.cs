/*
 * Ticket data as vouchers read it, held in plain properties with no logic, checks or defaults.
 * Each value stays at its type default (0, false, null or DateTime.MinValue) until set.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: ticket, as the voucher code fills and reads it.
  public class Ticket
  {
    public long AccountOperationId { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public decimal Amount { get; set; }
    public decimal Amt_0 { get; set; }
    public decimal Amt_1 { get; set; }
    public long CollectedMoneyCollection { get; set; }
    public long CreatedAccountID { get; set; }
    public DateTime CreatedDateTime { get; set; }
    public long CreatedPlaySessionId { get; set; }
    public int CreatedTerminalId { get; set; }
    public string CreatedTerminalName { get; set; }
    public int CreatedTerminalType { get; set; }
    public string Cur_0 { get; set; }
    public string Cur_1 { get; set; }
    /// <summary>
    /// Typed object, so any value can be stored and readers must cast it back themselves.
    /// </summary>
    public object ENUM_PAYMENT_TYPE { get; set; }
    public DateTime ExpirationDateTime { get; set; }
    public string FormattedTicketNumber { get; set; }
    public bool IsGrossAmount { get; set; }
    public bool IsRedeemable { get; set; }
    public long LastActionAccountID { get; set; }
    public DateTime LastActionDateTime { get; set; }
    public int LastActionTerminalID { get; set; }
    public string LastActionTerminalName { get; set; }
    public int LastActionTerminalType { get; set; }
    public int LastActionUserId { get; set; }
    public int MachineTicketNumber { get; set; }
    public long MoneyCollectionID { get; set; }
    public long PromotionID { get; set; }
    /// <summary>
    /// An enum left unset holds the value 0, whether or not the enum names it.
    /// </summary>
    public TITO_TICKET_STATUS Status { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TaxPct { get; set; }
    /// <summary>
    /// Null until a list is assigned, so readers must handle a missing tax list.
    /// </summary>
    public List<WELVOLIA.Common.CountR.CountRTaxes> Taxes { get; set; }
    public string TerminalNameHandpay { get; set; }
    public long TicketID { get; set; }
    public TITO_TICKET_TYPE TicketType { get; set; }
    public long TransactionId { get; set; }
    /// <summary>
    /// A plain long with no range check, so 0 or negative values are stored as given.
    /// </summary>
    public long ValidationNumber { get; set; }
    public TITO_VALIDATION_TYPE ValidationType { get; set; }
    public int VenueId { get; set; }
  } // Ticket
}
