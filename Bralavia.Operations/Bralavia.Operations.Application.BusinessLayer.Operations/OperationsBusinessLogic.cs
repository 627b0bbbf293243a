/*
 * Reads and writes ACCOUNT_OPERATIONS and CASHIER_VOUCHERS with parameterised SQL on the
 * connection of the transaction the caller passes, so nothing here commits or rolls back. Failures
 * come back as Success false with a message, or as false from the balance setters, after the
 * exception is given to Log.Exception. GetOperationCode and GetOperationTypeForFolio catch
 * nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Interfaces;
using WELVOLIA.Common;

namespace Bralavia.Operations.Application.BusinessLayer.Operations
{
  // Account operations on ACCOUNT_OPERATIONS, inside the caller's transaction.
  public class OperationsBusinessLogic : IOperationsBusinessLogic
  {
    private readonly ILogger m_logger;

    public OperationsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // OperationsBusinessLogic

    // Inserts the operation row and gives its AO_OPERATION_ID. The user is the request's, or else the one of
    // its cashier session; an account or session id of 0 is stored as NULL.
    public ResponseDto<Int64> InsertOperation(InsertOperationRequestDto Request, IDbTransaction Trx)
    {
      ResponseDto<Int64> _response;
      StringBuilder _sb;
      SqlTransaction _sql_trx;
      SqlParameter _param_operation_id;
      Int64 _user_id;

      _response = new ResponseDto<Int64>();

      try
      {
        // A Trx that is not a SqlTransaction throws InvalidCastException here, inside the try, so
        // it comes back as Success false with the exception's message.
        _sql_trx = (SqlTransaction)Trx;

        // Example: a Request.UserId of 0 with a CashierSessionInfo.UserId of 12 stores 12; a
        // UserId of 5 stores 5 whatever the session says; 0 with no session info, or with a
        // session UserId of 0, stores NULL.
        _user_id = Request.UserId;
        if (_user_id == 0 && Request.CashierSessionInfo != null)
        {
          _user_id = Request.CashierSessionInfo.UserId;
        }

        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   ACCOUNT_OPERATIONS      ");
        _sb.AppendLine("             ( AO_DATETIME             ");
        _sb.AppendLine("             , AO_CODE                 ");
        _sb.AppendLine("             , AO_ACCOUNT_ID           ");
        _sb.AppendLine("             , AO_CASHIER_SESSION_ID   ");
        _sb.AppendLine("             , AO_AMOUNT               ");
        _sb.AppendLine("             , AO_USER_ID )            ");
        // The row's time is the database server's clock from GETDATE(), not the caller's clock.
        _sb.AppendLine("      VALUES ( GETDATE()               ");
        _sb.AppendLine("             , @pCode                  ");
        _sb.AppendLine("             , @pAccountId             ");
        _sb.AppendLine("             , @pCashierSessionId      ");
        _sb.AppendLine("             , @pAmount                ");
        _sb.AppendLine("             , @pUserId )              ");
        // SCOPE_IDENTITY() gives the identity made in this batch's scope, so rows inserted by
        // triggers or by other sessions don't change the id read back.
        _sb.AppendLine(" SET @pOperationId = SCOPE_IDENTITY()  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _cmd.Parameters.Add("@pCode", SqlDbType.Int).Value = (Int32)Request.OperationCode;
          // An id of 0 means no account, so DBNull keeps the column NULL instead of pointing at
          // account 0; the cast to Object lets both branches of ?: share one type.
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Request.AccountId == 0 ? (Object)DBNull.Value : Request.AccountId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = Request.CashierSessionId == 0 ? (Object)DBNull.Value : Request.CashierSessionId;
          // Currency is converted to Decimal to match the SQL money type.
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = (Decimal)Request.Amount;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _user_id == 0 ? (Object)DBNull.Value : _user_id;
          _param_operation_id = _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt);
          // Filled by the SET that follows the INSERT, so it can be read only after
          // ExecuteNonQuery returns.
          _param_operation_id.Direction = ParameterDirection.Output;

          // ExecuteNonQuery counts the rows the INSERT affected; any count but 1, or a missing
          // identity, returns Success false with DataOut left at 0.
          if (_cmd.ExecuteNonQuery() != 1 || _param_operation_id.Value == DBNull.Value)
          {
            _response.Success = false;
            _response.Message = "InsertOperation: the operation was not inserted.";

            return _response;
          }

          _response.DataOut = Convert.ToInt64(_param_operation_id.Value);
          _response.Success = true;
        }
      }
      catch (Exception _ex)
      {
        // Any SQL or cast exception ends here: it is logged, then returned through Message with
        // Success false and DataOut 0.
        Log.Exception(_ex);
        _response.Success = false;
        _response.Message = _ex.Message;
      }

      return _response;
    } // InsertOperation

    // Keeps the redeemable balance the operation left in AO_REDEEMABLE.
    public Boolean SetOperationBalance(Int64 OperationId, WELVOLIA.Common.MultiPromos.AccountBalance Balance, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_OPERATIONS                  ");
        _sb.AppendLine("    SET   AO_REDEEMABLE   = @pRedeemable      ");
        _sb.AppendLine("  WHERE   AO_OPERATION_ID = @pOperationId     ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Only Balance.Redeemable is written; the other parts of the balance are not stored.
          _cmd.Parameters.Add("@pRedeemable", SqlDbType.Money).Value = (Decimal)Balance.Redeemable;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          // True only when exactly one row changed, so an OperationId with no row updates 0 rows
          // and gives false.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and turned into false, and the caller's transaction is left as it is.
        Log.Exception(_ex);
      }

      return false;
    } // SetOperationBalance

    // The balance a TITO operation leaves to the cashier (a gift credited as a ticket leaves none): kept
    // in AO_REDEEMABLE as SetOperationBalance keeps it.
    public Boolean SetOperationBalanceTito(Int64 OperationId, WELVOLIA.Common.MultiPromos.AccountBalance Balance, SqlTransaction Trx)
    {
      // Returns whatever SetOperationBalance returns, including its false on error.
      return SetOperationBalance(OperationId, Balance, Trx);
    } // SetOperationBalanceTito

    // The code of an operation (ACCOUNT_OPERATIONS.AO_CODE); Success is false when it can't be read.
    public ResponseDto<OperationCode> GetOperationCode(Int64 OperationId, SqlTransaction Trx)
    {
      ResponseDto<OperationCode> _response;
      OperationCode _operation_code;

      _response = new ResponseDto<OperationCode>();
      // DataOut gets the out value even when DB_GetOperationCode returns false, so it should be
      // read only when Success is true.
      _response.Success = WELVOLIA.Common.Operations.DB_GetOperationCode(OperationId, out _operation_code, Trx);
      _response.DataOut = _operation_code;

      if (!_response.Success)
      {
        _response.Message = String.Format("GetOperationCode: operation {0} not read", OperationId);
      }

      return _response;
    } // GetOperationCode

    // The operation part of a folio: the operation code, three digits.
    public String GetOperationTypeForFolio(OperationCode OpCode)
    {
      // The format "000" pads to at least three digits and never cuts: code 7 gives "007", code 45
      // gives "045" and code 1234 gives "1234".
      return ((Int32)OpCode).ToString("000");
    } // GetOperationTypeForFolio

    // The receipt number of a folio: the sequence of the last voucher printed for the operation.
    public ResponseDto<Int64> GetNumeroReciboForFolioFromOperation(Int64 OperationId, SqlTransaction Trx)
    {
      ResponseDto<Int64> _response;
      StringBuilder _sb;
      Object _obj;

      _response = new ResponseDto<Int64>();

      try
      {
        _sb = new StringBuilder();
        // MAX always returns one row: with vouchers of sequence 7 and 9 it gives 9, and with no
        // voucher it gives NULL, which is handled below.
        _sb.AppendLine(" SELECT   MAX(CV_SEQUENCE)               ");
        _sb.AppendLine("   FROM   CASHIER_VOUCHERS               ");
        _sb.AppendLine("  WHERE   CV_OPERATION_ID = @pOperationId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _obj = _cmd.ExecuteScalar();
        }

        // DBNull is the no-voucher result of MAX; null is checked too, because ExecuteScalar
        // returns null when there is no row at all.
        if (_obj == null || _obj == DBNull.Value)
        {
          _response.Success = false;
          _response.Message = "GetNumeroReciboForFolioFromOperation: the operation has no voucher.";

          return _response;
        }

        _response.DataOut = Convert.ToInt64(_obj);
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Success = false;
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetNumeroReciboForFolioFromOperation
  } // OperationsBusinessLogic
}
