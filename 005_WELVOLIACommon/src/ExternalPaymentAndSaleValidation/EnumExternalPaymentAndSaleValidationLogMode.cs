/*
 * Logging switch for external validation: 0 is disabled, 1 is enabled.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationLogMode
  {
    LOG_MODE_DISABLED  = 0,
    LOG_MODE_ENABLED   = 1,
  }
}
