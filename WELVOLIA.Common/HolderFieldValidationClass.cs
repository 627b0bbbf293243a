namespace WELVOLIA.Common
{
  /// <summary>
  /// Values are stored in the DB, so existing numbers must not change.
  /// </summary>
  public static class HolderFieldValidationClass
  {
    /// <summary>
    /// Holder Field Validation Values used in DB
    /// </summary>
    public enum HolderFieldValidationValues
    {

      /// <summary>
      /// Not Validate
      /// </summary>
      Unknown = 0,

      Other = 1,

      /// <summary>
      /// Is Error
      /// </summary>
      Error = 9,

      /// <summary>
      /// Validation Pending to Send
      /// </summary>
      PendingSend = 20,

      /// <summary>
      /// Validation Pending
      /// </summary>
      Sent = 21,

      /// <summary>
      /// Validation Received
      /// </summary>
      Received = 22,

      /// <summary>
      /// Validated
      /// </summary>
      Validated = 23,

      /// <summary>
      /// Validation Expired
      /// </summary>
      Expired = 24
    }

    /// <summary>
    /// Whether the validated field belongs to accounts or to customers.
    /// </summary>
    public enum TypeFieldValidatorOrigin
    {
      Accounts = 0,
      Customers = 1
    }
  }
}
