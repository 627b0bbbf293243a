/*
 * Validates payment and sale operations against the Exped web service and records them in the
 * EXTERNAL_VALIDATION_OPERATION log. At operation time,
 * ExternalPaymentAndSaleValidation_GetAuthorization asks Exped for an authorization (cash-outs
 * skip the request) and, when it is granted, inserts a log row inside the caller's transaction.
 * Later, ExternalPaymentAndSaleValidation_ProcessPendingTransactions reads the rows still in
 * STATUS_AUTHORIZED, registers each one with Exped and moves it to STATUS_CONFIRMED or
 * STATUS_ERROR_AUTHORIZED. Each pending row commits in its own database transaction, and a row
 * left authorized is picked up again on a later run.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Logger;
  using Bralavia.Database;

  public class ExternalPaymentAndSaleValidation_Exped: IExternalPaymentAndSaleValidation
  {
    #region Public Methods

    /// <summary>
    /// Maps the Exped answer onto OutputParams. Success gives RESULT_AUTHORIZED and
    /// STATUS_AUTHORIZED. A reply of EXPEDIENTE INCOMPLETO or CUENTA WIN NO EXISTE gives
    /// RESULT_NOT_AUTHORIZED. Any other reply, or an exception, gives RESULT_UNKNOWN, and no reply
    /// gives RESULT_ERROR_CONNECTION. Status is set only on success; otherwise it keeps the value
    /// the caller passed in.
    /// </summary>
    public bool RequestAuthorization(ExternalValidationInputParameters InputParams
                                   , ExternalValidationOutputParameters OutputParams)
    {
      long _account_id;
      string _authorization_code;
      string _message;
      bool _ws_answered;
      EnumExternalPaymentAndSaleValidationResult _response;

      _authorization_code = string.Empty;
      _message = string.Empty;

      try
      {
        _account_id = InputParams.AccountId;

        ExpedClientWS _exped_web_service = new ExpedClientWS();
        // _ws_answered separates a refusal by the service from a call that got no answer at all;
        // the message text is checked only in the first case.
        if (!_exped_web_service.GetAuthorization(_account_id, out _authorization_code, out _message, out _ws_answered))
        {
          if (_ws_answered)
          {
            if (_message == "EXPEDIENTE INCOMPLETO" || _message == "CUENTA WIN NO EXISTE")
            {
              _response = EnumExternalPaymentAndSaleValidationResult.RESULT_NOT_AUTHORIZED;
            }
            else
            {
              _response = EnumExternalPaymentAndSaleValidationResult.RESULT_UNKNOWN;
            }
          }
          else
          {
            // This fixed text replaces any message the failed call returned.
            _message = "The Exped Web service has not responded";
            _response = EnumExternalPaymentAndSaleValidationResult.RESULT_ERROR_CONNECTION;
          }
        }
        else
        {
          _response = EnumExternalPaymentAndSaleValidationResult.RESULT_AUTHORIZED;
          OutputParams.Status = EnumExternalPaymentAndSaleValidationStatus.STATUS_AUTHORIZED;
        }
      }
      catch (System.Exception _ex)
      {
        _message = _ex.Message;
        _response = EnumExternalPaymentAndSaleValidationResult.RESULT_UNKNOWN;

        Bralavia.Logger.Log.Exception(_ex);
      }

      // These assignments run on every path, including after an exception, so the output always
      // reflects the local results computed above.
      OutputParams.AuthorizationCode = _authorization_code;
      OutputParams.ValidationMessage = _message;
      OutputParams.ValidationResult = _response;

      // Both parameter objects are also stored through WELVOLIA.CommonA.Misc.ExternalWS, which is
      // reached by type name rather than through an instance, so each call overwrites what the
      // previous call left there.
      WELVOLIA.CommonA.Misc.ExternalWS.InputParams = InputParams;
      WELVOLIA.CommonA.Misc.ExternalWS.OutputParams = OutputParams;

      return OutputParams.ValidationResult == EnumExternalPaymentAndSaleValidationResult.RESULT_AUTHORIZED;
    }

    /// <summary>
    /// Entry point at operation time. For CASH_OUT no Exped request is made and the answer counts
    /// as granted, so the logged row takes OutputParams.Status and AuthorizationCode as the caller
    /// set them. A log row is written in Trx only when the answer is granted. If that insert fails,
    /// the method returns false even though Exped granted the authorization.
    /// </summary>
    public bool ExternalPaymentAndSaleValidation_GetAuthorization(ExternalValidationInputParameters InputParams
                                                                  , ExternalValidationOutputParameters OutputParams
                                                                  , System.Data.SqlClient.SqlTransaction Trx
                                                                  , Bralavia.Enums.CurrencyExchangeType Type = default(Bralavia.Enums.CurrencyExchangeType)
                                                                  , string BankDocumentNumber = null)
    {
      bool _authorization_answer;

      if (InputParams.OperationCode != OperationCode.CASH_OUT)
      {
        _authorization_answer = RequestAuthorization(InputParams, OutputParams);
      }
      else
      {
        _authorization_answer = true;
      }

      
      if (_authorization_answer)
      {
        // The insert writes the generated EVO_ID into OutputParams.ExternalValidationOperationId.
        if (!(new ExternalValidationOperationLog()).InsertLog(InputParams, OutputParams, Trx))
        {
          return false;
        }
      }

      return _authorization_answer;
    }

    /// <summary>
    /// Returns false both when nothing is pending and when an error occurs, so false alone does not
    /// mean failure. Failures on individual rows are logged inside ProcessExpedRegistration and do
    /// not change the result.
    /// </summary>
    public bool ExternalPaymentAndSaleValidation_ProcessPendingTransactions(int NumberOfRecordsToProcess)
    {
      DataTable _dt_operations;

      try
      {
        if (!GetPendingOperations(NumberOfRecordsToProcess, out _dt_operations))
        {
          return false;
        }
        ProcessPendingOperations(_dt_operations);
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("ExternalPaymentAndSaleValidation_Exped.ExternalPaymentAndSaleValidation_ProcessPendingTransactions: error {0}"
                                , _ex.Message));
      }
      return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Relies only on the row count: after a read error ReadOperationsToConfirm hands back an empty
    /// table, which also yields false.
    /// </summary>
    private bool GetPendingOperations(int NumberOfRecordsToProcess, out DataTable DtPendingOperations)
    {
      DtPendingOperations = new DataTable();

      try
      {
        ExternalValidationOperationLog _operation_log = new ExternalValidationOperationLog();
        _operation_log.ReadOperationsToConfirm(NumberOfRecordsToProcess, out DtPendingOperations);

        return (DtPendingOperations.Rows.Count != 0);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Rows are handled in the order they were read (ascending EVO_ID). Each row is processed
    /// independently, so a failing row does not stop the loop.
    /// </summary>
    private void ProcessPendingOperations(DataTable DtPendingOperations)
    {
      foreach (DataRow _row in DtPendingOperations.Rows)
      {
        ProcessExpedRegistration(_row);
      }
    }

    /// <summary>
    /// Registers one pending row with Exped and updates its status in one transaction, committing
    /// only when both steps succeed. An OPERATION_RESULT_ERROR leaves the row in STATUS_AUTHORIZED,
    /// so a later run retries it. A FAULT is not retried; it is stored as STATUS_ERROR_AUTHORIZED
    /// together with the error code and description.
    /// </summary>
    private bool ProcessExpedRegistration(DataRow RowPendingOperation)
    {
      try
      {
        Int64 _evo_id;
        String _transaction_id;
        String _error_code;
        string _error_description;
        EnumExternalPaymentAndSaleValidationOperationResult _operation_result;
        EnumExternalPaymentAndSaleValidationStatus _new_status;

        // The value is unboxed straight to Int64, so the EVO_ID column must come back as a 64-bit
        // integer; otherwise this throws, is caught below, and the method returns false.
        _evo_id = (Int64)RowPendingOperation[ExternalValidationOperationLog.GetEvoIdColumnName()];

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // 1. Registrar la operacion en EXPED
          _operation_result = RegisterOperation(_evo_id
                                                , out _transaction_id
                                                , out _error_code
                                                , out _error_description
                                                , _db_trx.SqlTransaction);

          // This check has to come before GetOperationResultNewStatus, which throws for this
          // value.
          if (_operation_result == EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR)
          {
            return false;
          }

          // 2. Obtener el nuevo estado de la operacion
          _new_status = GetOperationResultNewStatus(_operation_result);

          // 3. Actualizar el estado de la operacion
          if (!UpdateStatusOperation(_evo_id
                                     , _transaction_id
                                     , _new_status
                                     , _error_code
                                     , _error_description
                                     , _db_trx.SqlTransaction))
          {
            // If SetOperationStatus matched no row, for example because the row had already left
            // STATUS_AUTHORIZED, Commit is skipped.
            return false;
          }

          _db_trx.Commit();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// OK maps to STATUS_CONFIRMED and FAULT maps to STATUS_ERROR_AUTHORIZED. ERROR and any
    /// unlisted value throw ArgumentOutOfRangeException.
    /// </summary>
    private EnumExternalPaymentAndSaleValidationStatus GetOperationResultNewStatus(EnumExternalPaymentAndSaleValidationOperationResult OperationResult)
    {
      EnumExternalPaymentAndSaleValidationStatus _new_status;

      switch (OperationResult)
      {
        case EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_OK:
          _new_status = EnumExternalPaymentAndSaleValidationStatus.STATUS_CONFIRMED;
          break;

        case EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_FAULT:
          _new_status = EnumExternalPaymentAndSaleValidationStatus.STATUS_ERROR_AUTHORIZED;
          break;

        case EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR:
        default:
          throw new ArgumentOutOfRangeException();
      }

      return _new_status;
    }

    /// <summary>
    /// Loads the operation by EvoId within Trx, sends it to Exped and returns Exped's own
    /// OperationResult. OPERATION_RESULT_ERROR is returned when the data cannot be loaded, when the
    /// web call reports failure, or when an exception occurs. TransactionId, ErrorCode and
    /// ErrorDescription are filled from the response before the call result is checked, so they can
    /// hold values even when ERROR is returned.
    /// </summary>
    private EnumExternalPaymentAndSaleValidationOperationResult RegisterOperation(long EvoId
                                                                                  , out string TransactionId
                                                                                  , out string ErrorCode
                                                                                  , out string ErrorDescription
                                                                                  , SqlTransaction Trx)
    {
      String _error_message;
      bool _ws_result;
      ExternalValidationOperationData _operation_data;
      ExpedClientWSDataOutput _ws_output;

      TransactionId = string.Empty;
      ErrorCode = string.Empty;
      ErrorDescription = string.Empty;
      _error_message = string.Empty;

      try
      {
        _operation_data = new ExternalValidationOperationData();
        if (!_operation_data.LoadFromDB(EvoId, Trx))
        {
          Log.Error(String.Format("ExternalPaymentAndSaleValidation_Exped.RegisterOperation: Could not load data from DB for EvoId {0}", EvoId));

          return EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR;
        }

        ExpedClientWS _exped_web_service = new ExpedClientWS();

        _ws_output = new ExpedClientWSDataOutput();

        _ws_result = _exped_web_service.RegisterTransaction(_operation_data, ref _ws_output);

        TransactionId = _ws_output.ExpedResponse.TransactionId;

        ErrorCode = _ws_output.ExpedResponse.ErrorCode;
        // Translates Exped's numeric error code into the stored description, e.g. "007" gives
        // "Cuenta Win no valida". An unknown, empty or null code gives an empty description.
        switch (ErrorCode)
        {
          case "001":
            ErrorDescription = "Código de autorización no valido";
            break;
          case "002":
            ErrorDescription = "Importe de operación no valido";
            break;
          case "003":
            ErrorDescription = "Importe de cheque no valido";
            break;
          case "004":
            ErrorDescription = "No existe una autorización registrada con el codigo: " + ErrorCode;
            break;
          case "005":
            ErrorDescription = "Ya existe una transacción registrada con el código: " + ErrorCode;
            break;
          case "006":
            ErrorDescription = "Código no tiene autorización";
            break;
          case "007":
            ErrorDescription = "Cuenta Win no valida";
            break;
          case "008":
            ErrorDescription = "Cuente Win no existe";
            break;
          case "009":
            ErrorDescription = "Invalida data";
            break;
          case "010":
            ErrorDescription = "Unhandled exception";
            break;
          default:
            ErrorDescription = "";
            break;
        }
        _error_message = _ws_output.ErrorMessage;

        if (!_ws_result)
        {
          return EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR;
        }

        if (_ws_output.ExpedResponse.OperationResult != EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_OK)
        {
          // The service's ErrorMessage is preferred for the log; the mapped description is used
          // only when that message is empty.
          if (String.IsNullOrEmpty(_error_message))
          {
            _error_message = ErrorDescription;
          }

          Log.Error(String.Format("ExternalPaymentAndSaleValidation_Exped.RegisterOperation: Could not register EvoId {0} - {1}"
                                , EvoId, _error_message));
        }

        return _ws_output.ExpedResponse.OperationResult;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR;
    }

    /// <summary>
    /// Moves the row to NewStatus only if it is still STATUS_AUTHORIZED. A row that another run has
    /// already confirmed is left untouched, and false is returned.
    /// </summary>
    private bool UpdateStatusOperation(long EvoId
                                       , string TransactionId
                                       , EnumExternalPaymentAndSaleValidationStatus NewStatus
                                       , string ErrorCode
                                       , string ErrorDescription
                                       , SqlTransaction Trx)
    {
      ExternalValidationOperationLog _operation_log;

      _operation_log = new ExternalValidationOperationLog();

      return _operation_log.SetOperationStatus(EvoId
                                               , NewStatus
                                               , EnumExternalPaymentAndSaleValidationStatus.STATUS_AUTHORIZED
                                               , TransactionId
                                               , ErrorCode
                                               , ErrorDescription
                                               , Trx);
    }

    #endregion Private methods
  }
}
