namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  using System;
  using Bralavia.Enums;
  using System.Data.SqlClient;

  /// <summary>
  /// Enumerator for ExternalPaymentAndSaleValidationManager.
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationStatus
  {
    /// <summary> Unknown</summary>
    STATUS_UNKNOWN            = 0,
    /// <summary> Authorized</summary>
    STATUS_AUTHORIZED         = 1,
    /// <summary> Confirmed</summary>
    STATUS_CONFIRMED          = 2,
    /// <summary> Error</summary>
    STATUS_ERROR_AUTHORIZED   = -1
  } // EnumExternalPaymentAndSaleValidationStatus

  /// <summary>
  /// implemented Interface
  /// </summary>
  public interface IExternalPaymentAndSaleValidation
  {
    /// <summary>
    /// Request for authorization
    /// </summary>
    bool ExternalPaymentAndSaleValidation_GetAuthorization(ExternalValidationInputParameters InputParams, ExternalValidationOutputParameters OutputParams, SqlTransaction Trx, CurrencyExchangeType Type = CurrencyExchangeType.CURRENCY, String BankDocumentNumber = null);

    /// <summary>
    /// Process Pending Transactions
    /// </summary>
    bool ExternalPaymentAndSaleValidation_ProcessPendingTransactions(Int32 NumberOfRecordsToProcess);

  } // IExternalPaymentAndSaleValidation

}
