namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Define the different kinds of requests
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationLogMode
  {
    /// <summary>
    /// External Payment and Sale validation is not defined on the site
    /// </summary>
    LOG_MODE_DISABLED = 0,
    /// <summary>
    /// The exchanges with the Exped will be logged. 
    /// </summary>
    LOG_MODE_ENABLED = 1
  }
}
