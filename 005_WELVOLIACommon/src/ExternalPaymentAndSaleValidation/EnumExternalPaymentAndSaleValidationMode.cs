/*
 * Validation modes; MODE_UNKNOWN is -1, so the zero default is MODE_DISABLED.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationMode
  {
    MODE_UNKNOWN            = -1,
    MODE_DISABLED           = 0,
    MODE_EXPED              = 1,
  }
}
