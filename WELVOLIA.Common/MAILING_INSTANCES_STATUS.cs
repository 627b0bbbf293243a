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
    PROCESSED          = 6,
    // Names Mailing.cs and MailingInstance.cs use: a sent (notified) instance, a final send failure,
    // a failed report build, and an SMTP failure that is retried for a day.
    NOTIFIED           = SENT,
    FAIL_NOT_SENT      = ERROR_SENDING,
    READY_ERROR        = ERROR_PROCESSING,
    FAIL_UNABLE_TO_SEND_EMAIL = 7
  }
}
