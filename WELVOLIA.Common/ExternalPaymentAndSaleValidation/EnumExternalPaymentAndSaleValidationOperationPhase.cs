namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Define the different phases off an exchange
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationOperationPhase
  {
    /// <summary>
    /// Request has been sent from BRALAVIA_Gui
    /// </summary>
    PHASE_SENT = 0,
    /// <summary>
    /// Response has been received at BRALAVIA_Gui
    /// </summary>
    PHASE_RECEIVED = 1,
    /// <summary>
    /// BRALAVIA_Gui was unable to generate the request (not valid data)
    /// </summary>
    PHASE_ERROR = 2
  }
}
