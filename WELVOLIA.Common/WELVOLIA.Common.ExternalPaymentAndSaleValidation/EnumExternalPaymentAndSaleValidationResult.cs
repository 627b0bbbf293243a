// Result of checking an operation against the external payment and sale validation.
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum EnumExternalPaymentAndSaleValidationResult
  {
    RESULT_AMOUNT_DOES_NOT_REACH_LIMIT = 0,
    RESULT_AUTHORIZED = 1,
    RESULT_CASINO_MODE_IS_NOT_CASHLESS = 2,
    RESULT_CASINO_MODE_OPERATION_CODE_NOT_TO_VALIDATE = 3,
    RESULT_DATABASE_ERROR = 4,
    RESULT_DATA_FORMAT_INCORRECT = 5,
    RESULT_ERROR_CONNECTION = 6,
    RESULT_ERROR_FROM_EXTERNAL_PROVIDER = 7,
    RESULT_NOT_AUTHORIZED = 8,
    RESULT_UNKNOWN = 9,
    RESULT_VALIDATION_DISABLED = 10
  } // EnumExternalPaymentAndSaleValidationResult
}
