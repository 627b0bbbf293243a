/*
 * Data holders for an external payment and sale validation call: the input carries the account,
 * authorization code and request kind, and the output returns an error message or a response.
 */
using System;
using WELVOLIA.Common;

namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{

  public class ExpedClientWSDataInput
  {
    public Int64 AccountId;
    public String AuthorizationCode;
    public EnumExternalPaymentAndSaleValidationOperationMethod TypeOfRequest;
  }

  public class ExpedClientWSDataOutput
  {
    public String ErrorMessage;
    public ExpedClientResponse ExpedResponse;
  }
} // namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
