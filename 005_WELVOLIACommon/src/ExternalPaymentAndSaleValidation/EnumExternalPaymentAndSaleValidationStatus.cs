/*
 * Validation status; STATUS_ERROR_AUTHORIZED is negative, so the zero default is STATUS_UNKNOWN
 * and not an error.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationStatus
  {
    STATUS_UNKNOWN                 = 0,
    STATUS_AUTHORIZED              = 1,
    STATUS_CONFIRMED               = 2,
    STATUS_ERROR_AUTHORIZED        = -1,
  }
}
