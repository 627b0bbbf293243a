namespace Bralavia.Constants.Legacy
{
  public enum MB_CASHIER_SESSION_CLOSE_STATUS
  {
    /// <summary>
    /// Zero is the default, so an unset result reads as OK.
    /// </summary>
    OK = 0,
    NO_SESSION_ASSIGNED = 1,
    ERROR = 2
  }     
}
