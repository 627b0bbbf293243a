/*
 * Contract for validating payments and sales externally: one call asks for authorization inside
 * the caller's SQL transaction, and another works through pending transactions.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public interface IExternalPaymentAndSaleValidation
  {
    bool ExternalPaymentAndSaleValidation_GetAuthorization(ExternalValidationInputParameters InputParams,
                                                           ExternalValidationOutputParameters OutputParams,
                                                           SqlTransaction Trx);

    /// <summary>
    /// NumberOfRecordsToProcess caps how many pending records a single call handles.
    /// </summary>
    bool ExternalPaymentAndSaleValidation_ProcessPendingTransactions(Int32 NumberOfRecordsToProcess);
  }
}
