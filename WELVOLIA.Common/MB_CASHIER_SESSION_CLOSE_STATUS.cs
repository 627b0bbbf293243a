namespace Bralavia.Constants.Legacy
{
  public enum MB_CASHIER_SESSION_CLOSE_STATUS
  {
    /// <summary>
    /// Zero is the default, so an unset result reads as OK.
    /// </summary>
    OK = 0,
    NO_SESSION_ASSIGNED = 1,
    ERROR = 2,
    // The outcomes of putting a terminal's cashier session in pending closing (Cashier.WCPCashierSessionPendingClosing)
    PENDING_CLOSE = 3,
    NOT_CLOSED = 4,
    ErrorCloseSessionPendingClosing = 5
  }     
}
