/*
 * Operation kinds for external validation: getting an authorization, and registering a recharge or
 * a refund transaction.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationOperationMethod
  {
    METHOD_GET_AUTHORIZATION                 = 0,
    METHOD_REGISTER_TRANSACTION_RECHARGE     = 1,
    METHOD_REGISTER_TRANSACTION_REFUND       = 2,
  }
}
