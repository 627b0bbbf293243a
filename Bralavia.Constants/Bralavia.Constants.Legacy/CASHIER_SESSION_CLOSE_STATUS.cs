// Result of closing a cashier session; numbered as in 005 WELVOLIA.Common.Enums.cs.
namespace Bralavia.Constants.Legacy
{
  public enum CASHIER_SESSION_CLOSE_STATUS
  {
    OK = 0,
    ALREADY_CLOSED = 1,
    ERROR = 2,
    CLOSED = 3,
    SESSIONS_NOT_OPEN = 4
  } // CASHIER_SESSION_CLOSE_STATUS
}
