namespace WELVOLIA.Common
{
  /// <summary>
  /// Values are stored in the DB, so existing numbers must not change.
  /// </summary>
  public static class HolderEmailValidationClass
  {
    /// <summary>
    /// Holder Email Validation Values used in DB
    /// </summary>
    public enum HoderEmailValidationValues
    {

      /// <summary>
      /// Not Validate
      /// </summary>
      MailUnknown = 0,

      /// <summary>
      /// Is Empty
      /// </summary>
      MailEmpty = 10,

      /// <summary>
      /// is No Mail
      /// </summary>
      MailNoMail = 11,

      /// <summary>
      /// Wrong Format
      /// </summary>
      MailWrongFormat = 12,

      /// <summary>
      /// Is Error
      /// </summary>
      MailError = 13,

      /// <summary>
      /// Validation Pending to Send
      /// </summary>
      MailValidationPendingSend = 20,

      /// <summary>
      /// Validation Pending
      /// </summary>
      MailValidationPending = 21,

      /// <summary>
      /// Validation Received
      /// </summary>
      MailValidationReceived = 22,

      /// <summary>
      /// Validated
      /// </summary>
      MailValidated = 23,

      /// <summary>
      /// Validation Expired
      /// </summary>
      MailValidationExpired = 24
    }
  }
}
