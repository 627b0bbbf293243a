namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Define the different kinds of requests
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationOperationMethod
  {
    /// <summary>
    /// Exchange is to request for authorization
    /// </summary>
    METHOD_GET_AUTHORIZATION = 00,
    /// <summary>
    /// Exchange is to register a Recharge transaction
    /// </summary>
    METHOD_REGISTER_TRANSACTION_RECHARGE = 01,
    /// <summary>
    /// Exchange is to register a Refund transaction
    /// </summary>
    METHOD_REGISTER_TRANSACTION_REFUND = 02
  }
}
