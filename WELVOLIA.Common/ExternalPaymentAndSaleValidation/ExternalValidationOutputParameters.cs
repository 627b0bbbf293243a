/*
 * Carries the outcome of an external validation back to the caller: the result and message, the
 * authorization code, the generated log id, the transaction id and the status. Every constructor
 * routes through the two-argument one, which starts the codes empty, the log id null and Status at
 * STATUS_UNKNOWN; the parameterless constructor also starts at RESULT_UNKNOWN.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public class ExternalValidationOutputParameters
  {
    #region Members

    public EnumExternalPaymentAndSaleValidationResult ValidationResult;
    public string ValidationMessage;

    public string AuthorizationCode;
    /// <summary>
    /// This is a field rather than a property so InsertLog can pass it by ref; it holds the EVO_ID,
    /// or -1 after a failed insert.
    /// </summary>
    public long? ExternalValidationOperationId;
    public string TransactionId;
    public EnumExternalPaymentAndSaleValidationStatus Status;

    #endregion Members

    #region Public Methods
    public ExternalValidationOutputParameters(EnumExternalPaymentAndSaleValidationResult ValidationResult
                                              , string Message)
    {
      this.ValidationResult = ValidationResult;
      ValidationMessage = Message;
      AuthorizationCode = string.Empty;
      ExternalValidationOperationId = null;
      TransactionId = string.Empty;
      Status = EnumExternalPaymentAndSaleValidationStatus.STATUS_UNKNOWN;
    }

    public ExternalValidationOutputParameters(EnumExternalPaymentAndSaleValidationResult ValidationResult)
      : this(ValidationResult, string.Empty)
    { }

    public ExternalValidationOutputParameters()
      : this(EnumExternalPaymentAndSaleValidationResult.RESULT_UNKNOWN, string.Empty)
    { }

    #endregion Public Methods
  }
}
