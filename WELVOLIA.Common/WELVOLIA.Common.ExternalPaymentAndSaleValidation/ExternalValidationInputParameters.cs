using System;

namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  // What an operation sends to the external payment and sale validation (and logs with its answer).
  public class ExternalValidationInputParameters
  {
    public Int64 AccountId { get; set; }
    public Int64 OperationId { get; set; }
    public OperationCode OperationCode { get; set; }
    public Decimal NetAmount { get; set; }
    public Decimal NetAmountSplitA { get; set; }
    public Decimal NetAmountSplitB { get; set; }
    public Decimal GrossAmount { get; set; }
    public Decimal BankCheckAmount { get; set; }
    public String BankCheckNumber { get; set; }
    public EnumExternalPaymentAndSaleValidationPaymentMethod PaymentMethod { get; set; }

    // Sale or payment, by the operation code.
    public TipoOperacion GetOperationType()
    {
      return ExternalPaymentAndSaleValidationCommon.GetOperationTypeFromOperationCode(OperationCode);
    } // GetOperationType

    // Terminals or tables, by the operation code.
    public TipoLineaNegocio GetBusinessLineType()
    {
      return ExternalPaymentAndSaleValidationCommon.GetBusinessLineTypeFromOperationCode(OperationCode);
    } // GetBusinessLineType
  } // ExternalValidationInputParameters
}
