namespace WELVOLIA.Common
{
  // TITO_TICKET_STATUS: state of a TITO ticket, stored in TICKETS.TI_STATUS.
  // CANCELLED is the other spelling of CANCELED.
  public enum TITO_TICKET_STATUS
  {
    VALID = 0,
    CANCELED = 1,
    REDEEMED = 2,
    EXPIRED = 3,
    DISCARDED = 4,
    PENDING_CANCEL = 5,
    PENDING_PRINT = 6,
    PENDING_PAYMENT = 7,
    PENDING_PAYMENT_AFTER_EXPIRATION = 8,
    CANCELLED_REDEEMED = 9,
    PAID = 10,
    RE_PRINTED = 11,
    ADDED = 12,
    NEW = 13,
    ISSUED = 14,

    CANCELLED = CANCELED
  } // TITO_TICKET_STATUS
}
