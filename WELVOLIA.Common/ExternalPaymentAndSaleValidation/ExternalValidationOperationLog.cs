/*
 * Reads and writes the EXTERNAL_VALIDATION_OPERATION table, which tracks each externally validated
 * payment or sale. InsertLog adds a row when an operation is authorized and returns its identity
 * as EVO_ID. ReadOperationsToConfirm lists rows still in STATUS_AUTHORIZED. SetOperationStatus
 * moves a row to its next status only if it still has the expected old one. Insert and update run
 * in a transaction supplied by the caller, while the read opens its own.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  using System;
  using System.Data.SqlClient;
  using System.Data;
  using System.Text;
  using Bralavia.Logger;
  using Bralavia.Database;

  public class ExternalValidationOperationLog
  {
    /// <summary>
    /// The Exped processor uses this same name to read the id out of rows from
    /// ReadOperationsToConfirm, which keeps the select list and the reader in step.
    /// </summary>
    private const String EVO_ID_COLUMN = "EVO_ID";

    public static String GetEvoIdColumnName()
    {
      return EVO_ID_COLUMN;
    }

    /// <summary>
    /// Returns true only when exactly one row is inserted. For a payment (TipoOperacion.Pago) the
    /// net amount and bank-check amount are stored and the split amounts are NULL. For any other
    /// type the net amount is stored as 0, the splits are stored and the bank-check amount is NULL.
    /// GrossAmount, status and payment method are stored in every case.
    /// </summary>
    public Boolean InsertLog(Int64 AccountId            // 1. Account Id
                                , Int64 OperationId      // 2. Operation Id
                                , Decimal NetAmount      // 3. Bets Net Amount
                                , Decimal GrossAmount    // 4. Bets Gross Amount
                                , String AuthorizationCode // 5. Authorization Code
                                , EnumExternalPaymentAndSaleValidationStatus Status // 6. Operation status
                                , TipoOperacion OperationType // 7. Operation Type
                                , TipoLineaNegocio BusinessLineType   // 8. Business Line Type
                                , Int32 SiteId           // 9. Site Id
                                , ref Int64? EvoId       // 10. Generated EvoId
                                , SqlTransaction Trx      // 11. Sql Transaction
                                , Decimal NetAmountSplitA     // 12. Net Amount SplitA; if it is a payment, it is set to DBNull
                                , Decimal NetAmountSplitB     // 13. Net Amount SplitB; if it is a payment, it is set to DBNull
                                , Decimal BankCheckAmount // 14. BankCheck value
                                , String BankCheckNumber
                                , EnumExternalPaymentAndSaleValidationPaymentMethod PaymentMethod)
    {
      SqlParameter _param;

      // EvoId is passed by reference, so the identity read back below reaches the caller.
      EvoId = -1;

      // EvoId stays -1, not null, when the insert throws or affects no row, and also when the
      // identity output comes back NULL.
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" INSERT INTO   EXTERNAL_VALIDATION_OPERATION  ");
        _sb.AppendLine("             (                                ");
        _sb.AppendLine("               EVO_OPERATION_ID               ");
        _sb.AppendLine("             , EVO_ACCOUNT_ID                 ");
        _sb.AppendLine("             , EVO_NET_AMOUNT                 ");
        _sb.AppendLine("             , EVO_GROSS_AMOUNT               ");
        _sb.AppendLine("             , EVO_OPERATION_TYPE             ");
        _sb.AppendLine("             , EVO_BUSINESS_LINE_TYPE         ");
        _sb.AppendLine("             , EVO_SITE_ID                    ");
        _sb.AppendLine("             , EVO_AUTHORIZATION_CODE         ");
        _sb.AppendLine("             , EVO_STATUS                     ");
        _sb.AppendLine("             , EVO_CREATED_DATE               ");
        _sb.AppendLine("             , EVO_NET_AMOUNT_SPLIT_A         ");
        _sb.AppendLine("             , EVO_NET_AMOUNT_SPLIT_B         ");
        _sb.AppendLine("             , EVO_BANKCHECK_AMOUNT           ");
        _sb.AppendLine("             , EVO_BANKCHECK_NUMBER           ");
        _sb.AppendLine("             , EVO_PAYMENT_METHOD             ");
        _sb.AppendLine("             )                                ");
        _sb.AppendLine("      VALUES                                  ");
        _sb.AppendLine("             (                                ");
        _sb.AppendLine("               @pOperationId                  ");
        _sb.AppendLine("             , @pAccountId                    ");
        _sb.AppendLine("             , @pNetAmount                    ");
        _sb.AppendLine("             , @pGrossAmount                  ");
        _sb.AppendLine("             , @pOperationType                ");
        _sb.AppendLine("             , @pBusinessLineType             ");
        _sb.AppendLine("             , @pSiteId                       ");
        _sb.AppendLine("             , @pAuthorizationCode            ");
        _sb.AppendLine("             , @pStatus                       ");
        // The creation date comes from the database server clock, not the application's.
        _sb.AppendLine("             , GETDATE()                      ");
        _sb.AppendLine("             , @pNetAmountSplitA              ");
        _sb.AppendLine("             , @pNetAmountSplitB              ");
        _sb.AppendLine("             , @pBankCheckAmount              ");
        _sb.AppendLine("             , @pBankCheckNumber              ");
        _sb.AppendLine("             , @pPaymentMethod                ");
        _sb.AppendLine("             )                                ");
        _sb.AppendLine("                                              ");
        // SCOPE_IDENTITY returns the identity generated by this INSERT in the current scope and is
        // not affected by triggers on other tables; it is read back through the output parameter
        // @pEVOId.
        _sb.AppendLine(" SET @pEVOId = SCOPE_IDENTITY()               ");
        

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // Example: a payment with net 100 and a check of 20 stores NetAmount 100,
          // BankCheckAmount 20 and NULL splits. A sale with splits 60/40 stores NetAmount 0,
          // SplitA 60, SplitB 40 and a NULL check amount.
          if (OperationType == TipoOperacion.Pago)
          {
            _sql_command.Parameters.Add("@pNetAmount", SqlDbType.Decimal).Value = NetAmount;
            _sql_command.Parameters.Add("@pNetAmountSplitA", SqlDbType.Decimal).Value = DBNull.Value;
            _sql_command.Parameters.Add("@pNetAmountSplitB", SqlDbType.Decimal).Value = DBNull.Value;
            _sql_command.Parameters.Add("@pBankCheckAmount", SqlDbType.Money).Value = BankCheckAmount;
          }
          else
          {
            _sql_command.Parameters.Add("@pNetAmount", SqlDbType.Decimal).Value = 0;
            _sql_command.Parameters.Add("@pNetAmountSplitA", SqlDbType.Decimal).Value = NetAmountSplitA;
            _sql_command.Parameters.Add("@pNetAmountSplitB", SqlDbType.Decimal).Value = NetAmountSplitB;
            _sql_command.Parameters.Add("@pBankCheckAmount", SqlDbType.Money).Value = DBNull.Value;
          }
          // A null or empty check number is stored as an empty string, never as NULL.
          if (String.IsNullOrEmpty(BankCheckNumber))
          {
            _sql_command.Parameters.Add("@pBankCheckNumber", SqlDbType.NVarChar).Value = String.Empty;
          }
          else
          {
            _sql_command.Parameters.Add("@pBankCheckNumber", SqlDbType.NVarChar).Value = BankCheckNumber;
          }
          _sql_command.Parameters.Add("@pGrossAmount", SqlDbType.Decimal).Value = GrossAmount;
          _sql_command.Parameters.Add("@pOperationType", SqlDbType.Int).Value = OperationType;
          _sql_command.Parameters.Add("@pBusinessLineType", SqlDbType.Int).Value = BusinessLineType;
          _sql_command.Parameters.Add("@pSiteId", SqlDbType.Int).Value = SiteId;
          _sql_command.Parameters.Add("@pAuthorizationCode", SqlDbType.NVarChar).Value = AuthorizationCode;
          // This is the status the caller set on OutputParams, e.g. STATUS_AUTHORIZED after a
          // successful Exped request.
          _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
          _sql_command.Parameters.Add("@pPaymentMethod", SqlDbType.Int).Value = (Int32)PaymentMethod;

          _param = _sql_command.Parameters.Add("@pEVOId", SqlDbType.BigInt);
          _param.Direction = ParameterDirection.Output;

          // ExecuteNonQuery counts the inserted row, and the trailing SET adds none, so any count
          // other than 1 is reported as failure.
          if (_sql_command.ExecuteNonQuery() == 1)
          {
            if (_param.Value != DBNull.Value)
            {
              EvoId = (Int64)_param.Value;
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Only the identifiers and the net amount are logged alongside the exception.
        Log.Error(String.Format("ExternalValidationOperationLog.InsertLog: AccountId: {0} - OperationId: {1} - NetAmount: {2}", AccountId, OperationId, NetAmount));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Overload that unpacks the input and output parameter objects. The site id comes from the
    /// Site/Identifier general parameter; if it does not parse as an integer, TryParse leaves it at
    /// 0 and 0 is stored. The generated id is written by reference straight into
    /// OutputParams.ExternalValidationOperationId, which ends up as -1 when the insert fails.
    /// </summary>
    public Boolean InsertLog(ExternalValidationInputParameters InputParams
                               , ExternalValidationOutputParameters OutputParams
                               , SqlTransaction Trx)
    {
      Int64 _account_id;
      Int64 _operation_id;
      Int32 _site_id;
      Decimal _net_amount;
      Decimal _net_amount_split_a;
      Decimal _net_amount_split_b;
      Decimal _gross_amount;
      Decimal _bankcheck_amount;
      String _bankcheck_number;
      TipoOperacion _operation_type;
      TipoLineaNegocio _business_line_type;
      EnumExternalPaymentAndSaleValidationPaymentMethod _payment_method;

      _account_id = InputParams.AccountId;
      _operation_id = InputParams.OperationId;
      Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier"), out _site_id);

      _net_amount = InputParams.NetAmount;
      _net_amount_split_a = InputParams.NetAmountSplitA;
      _net_amount_split_b = InputParams.NetAmountSplitB;
      _gross_amount = InputParams.GrossAmount;
      _bankcheck_amount = InputParams.BankCheckAmount;
      _bankcheck_number = InputParams.BankCheckNumber;
      _operation_type = InputParams.GetOperationType();
      _business_line_type = InputParams.GetBusinessLineType();
      _payment_method = InputParams.PaymentMethod;

      return InsertLog(_account_id
                       , _operation_id
                       , _net_amount
                       , _gross_amount
                       , OutputParams.AuthorizationCode
                       , OutputParams.Status
                       , _operation_type
                       , _business_line_type
                       , _site_id
                       , ref OutputParams.ExternalValidationOperationId
                       , Trx
                       , _net_amount_split_a
                       , _net_amount_split_b
                       , _bankcheck_amount
                       , _bankcheck_number
                       , _payment_method);
    }

    /// <summary>
    /// Updates the status, transaction id, error code and description of one row, and stamps the
    /// update time with GETDATE(). The guard EVO_STATUS = OldStatus means a row that has already
    /// moved on is not overwritten. Returns true only when exactly one row matched.
    /// </summary>
    public Boolean SetOperationStatus(Int64 EvoId
                                      , EnumExternalPaymentAndSaleValidationStatus NewStatus
                                      , EnumExternalPaymentAndSaleValidationStatus OldStatus
                                      , String TransactionId
                                      , String ErrorCode
                                      , String ErrorDescription
                                      , SqlTransaction Trx)
    {
      Boolean _transaction_is_null;
      StringBuilder _sb;

      try
      {
        // True only when TransactionId contains non-whitespace text. Example: null or "  " gives
        // false, so EVO_TRANSACTION_ID is set to NULL; "T123" gives true, and the value is bound
        // to @pTransactionId.
        _transaction_is_null = !String.IsNullOrEmpty((TransactionId ?? String.Empty).Trim());

        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE  EXTERNAL_VALIDATION_OPERATION                                  ");
        _sb.AppendLine("    SET  EVO_STATUS = @pNewStatus                                       ");
        if (_transaction_is_null)
        {
          _sb.AppendLine("       , EVO_TRANSACTION_ID = @pTransactionId                           ");
        }
        else
        {
          _sb.AppendLine("       , EVO_TRANSACTION_ID = NULL                                      ");
        }
        _sb.AppendLine("       , EVO_REGISTER_ERROR_CODE = @pRegisterErrorCode                  ");
        _sb.AppendLine("       , EVO_REGISTER_ERROR_DESCRIPTION = @pRegisterErrorDescription    ");
        _sb.AppendLine("       , EVO_UPDATED_DATE = GETDATE()                                   ");
        _sb.AppendLine("  WHERE  EVO_ID = @pEVOId                                               ");
        _sb.AppendLine("    AND  EVO_STATUS = @pOldStatus                                       ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pEVOId", SqlDbType.BigInt).Value = EvoId;
          _sql_command.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = OldStatus;
          _sql_command.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = NewStatus;
          // The @pTransactionId parameter is added only when the SQL text references it, matching
          // the branch above.
          if (_transaction_is_null)
          {
            _sql_command.Parameters.Add("@pTransactionId", SqlDbType.NVarChar).Value = TransactionId;
          }
          _sql_command.Parameters.Add("@pRegisterErrorCode", SqlDbType.NVarChar).Value = ErrorCode;
          _sql_command.Parameters.Add("@pRegisterErrorDescription", SqlDbType.NVarChar).Value = ErrorDescription;

          if (_sql_command.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("ExternalValidationOperation.SetOperationStatus -> EvoId: {0} - TransactionId: {1}", EvoId, TransactionId));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns at most NumberOfRecordsToProcess EVO_ID values from rows in STATUS_AUTHORIZED,
    /// lowest id first, in a one-column table. It runs in its own DB_TRX and only reads. On an
    /// exception it returns false, and the out table is the empty one created at the start.
    /// </summary>
    public Boolean ReadOperationsToConfirm(Int32 NumberOfRecordsToProcess, out DataTable DtOperationsToConfirms)
    {
      DtOperationsToConfirms = new DataTable();

      try
      {
        StringBuilder _sb = new StringBuilder();

        // Example: 50 produces SELECT TOP 50 EVO_ID. A value of 0 gives an empty table, which
        // GetPendingOperations treats as nothing to do.
        _sb.AppendLine("   SELECT   TOP  " + NumberOfRecordsToProcess.ToString());
        _sb.AppendLine("            " + GetEvoIdColumnName());
        _sb.AppendLine("     FROM   EXTERNAL_VALIDATION_OPERATION");
        _sb.AppendLine("    WHERE   EVO_STATUS = @pStatusAuthorized");
        // Ordering by ascending EVO_ID makes each batch take the earliest inserted pending rows
        // first.
        _sb.AppendLine(" ORDER BY   " + GetEvoIdColumnName() + " ASC ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pStatusAuthorized", SqlDbType.Int).Value = EnumExternalPaymentAndSaleValidationStatus.STATUS_AUTHORIZED;
            using (SqlDataAdapter _sql_data_adapter = new SqlDataAdapter(_sql_command))
            {
              _sql_data_adapter.Fill(DtOperationsToConfirms);

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
  }
}
