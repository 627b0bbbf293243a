/*
 * Outcome of an external operation; OK is zero, while FAULT and ERROR are separate failure values.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationOperationResult
  {
    OPERATION_RESULT_OK            = 0,
    OPERATION_RESULT_FAULT         = 1,
    OPERATION_RESULT_ERROR         = 2,
  }
}
