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
    GeneralError = ERROR
  }
}
