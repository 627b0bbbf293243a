/*
 * Phase of an external validation call: sent, received or error.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationOperationPhase
  {
    PHASE_SENT     = 0,
    PHASE_RECEIVED = 1,
    PHASE_ERROR    = 2,
  }
}
