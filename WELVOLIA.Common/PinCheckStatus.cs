namespace WELVOLIA.Common
{
  public enum PinCheckStatus
  {
    /// <summary>
    /// Zero is the default, so an unset result reads as OK.
    /// </summary>
    OK = 0,
    WRONG_PIN = 1,
    ACCOUNT_BLOCKED = 2,
    ERROR = 3,
    ACCOUNT_NO_PIN = 4,
    BLOCKED = ACCOUNT_BLOCKED,
    EMPTY = ACCOUNT_NO_PIN,
    GeneralError = ERROR,
    // The names the user card PIN check uses.
    EmptyPin = ACCOUNT_NO_PIN,
    Match = OK,
    NotMatch = WRONG_PIN,
    BlockedUser = ACCOUNT_BLOCKED,
    // A PIN not made of the digits asked for (WCP answers WCP_RC_INVALID_FORMAT_PIN).
    INVALID_FORMAT = 5
  }
}
