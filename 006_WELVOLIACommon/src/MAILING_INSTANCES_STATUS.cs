namespace WELVOLIA.Common
{
  public enum MAILING_INSTANCES_STATUS
  {
    /// <summary>
    /// Zero is the default, so new instances start as pending.
    /// </summary>
    PENDING            = 0,
    READY              = 1,
    SENT               = 2,
    ERROR_SENDING      = 3,
    ERROR_PROCESSING   = 4,
    ERROR_CONVERSION   = 5,
    PROCESSED          = 6
  }
}
