namespace Bralavia.Vouchers.Application.Builders.Helpers
{
  // Close_session_rc values the voucher code names.
  public enum CLOSE_SESSION_RC
  {
    ERROR_CLOSING_SESSION = 0,
    DISABLED = 1,
    NO_SESSION = 2,
    PENDING_COLLECTION = 3,
    CAGE_METER_ERROR = 4,
    OK = 5
  } // CLOSE_SESSION_RC
}
