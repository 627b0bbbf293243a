namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Defines different results of the exchanges with the Exped
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationOperationResult
  {
    /// <summary>
    /// FAULT is a rejection answered by the service. ERROR means no usable answer, and the
    /// operation is retried later.
    /// </summary>
    OPERATION_RESULT_OK = 0,
    OPERATION_RESULT_FAULT = 1,
    OPERATION_RESULT_ERROR = 2
  }
}
