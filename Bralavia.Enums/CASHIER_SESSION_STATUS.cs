// Status of a cashier session (CS_STATUS); numbered as in 005 WELVOLIA.Common.Enums.cs.
namespace Bralavia.Enums
{
  public enum CASHIER_SESSION_STATUS
  {
    OPEN = 0,
    CLOSED = 1,
    OPEN_PENDING = 2,
    PENDING_CLOSING = 3,
    CLOSING = 4,
    OPEN_PENDING_CLOSING = 5
  } // CASHIER_SESSION_STATUS
}
