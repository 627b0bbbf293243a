namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Define the different kinds of external validation
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationMode
  {
    /// <summary>
    /// Value used when the configured mode cannot be determined.
    /// </summary>
    MODE_UNKNOWN = -1,
    
    /// <summary>
    /// External Payment and Sale validation is not defined on the site
    /// </summary>
    MODE_DISABLED = 0,
    /// <summary>
    /// All PaySale transactions have to be validated by the Exped
    /// </summary>
    MODE_EXPED = 1,
    /// <summary>
    /// The name AccountsRedeem tests for the enabled validation (EXPED is the only enabled mode).
    /// </summary>
    InEnabled = MODE_EXPED
  } 
}
