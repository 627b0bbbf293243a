using System;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;

namespace WELVOLIA.Common.BusinessLogic.CommonMB
{
  // The external validation provider's answer to a registered transaction.
  public class ExpedClientResponse
  {
    public String TransactionId { get; set; }
    public String ErrorCode { get; set; }
    public EnumExternalPaymentAndSaleValidationOperationResult OperationResult { get; set; }
  } // ExpedClientResponse
}
