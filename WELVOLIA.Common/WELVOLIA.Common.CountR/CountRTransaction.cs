// CountRTransaction: one ticket payment or ticket creation at a redemption kiosk
// (COUNTR_TRANSACTIONS); a payment stays PENDING between StartPayment and EndPayment.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy.CountR;
using Bralavia.Logger;

namespace WELVOLIA.Common.CountR
{
  public class CountRTransaction
  {
    #region Properties

    public Int64 Id { get; set; }
    public Int32 CountrId { get; set; }
    public Int64 CashierSessionId { get; set; }
    public Int64 OperationId { get; set; }
    public TRANSACTION_STATUS Status { get; set; }
    public Int64 PaidTicketId { get; set; }
    public Decimal PaidAmount { get; set; }
    public Decimal CashPaidAmount { get; set; }
    public Int64 NewTicketId { get; set; }
    public Decimal NewTicketAmount { get; set; }

    #endregion

    #region Constructor

    public CountRTransaction()
    {
      Status = TRANSACTION_STATUS.PENDING;
    } // CountRTransaction

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The last transaction paying a ticket (by its validation number) in a status.
    //
    public static Boolean DB_GetByTicketAndStatus(String ValidationNumber, TRANSACTION_STATUS Status, out CountRTransaction Transaction, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      Transaction = null;

      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT   TOP 1 CRT_TRANSACTION_ID                       ");
      _sb.AppendLine("          , CRT_COUNTR_ID                                  ");
      _sb.AppendLine("          , CRT_CASHIER_SESSION_ID                         ");
      _sb.AppendLine("          , ISNULL(CRT_OPERATION_ID, 0)                    ");
      _sb.AppendLine("          , CRT_STATUS                                     ");
      _sb.AppendLine("          , ISNULL(CRT_PAID_TICKET_ID, 0)                  ");
      _sb.AppendLine("          , ISNULL(CRT_PAID_AMOUNT, 0)                     ");
      _sb.AppendLine("          , ISNULL(CRT_CASH_PAID_AMOUNT, 0)                ");
      _sb.AppendLine("          , ISNULL(CRT_NEW_TICKET_ID, 0)                   ");
      _sb.AppendLine("          , ISNULL(CRT_NEW_TICKET_AMOUNT, 0)               ");
      _sb.AppendLine("     FROM   COUNTR_TRANSACTIONS                            ");
      _sb.AppendLine("    INNER   JOIN TICKETS ON TI_TICKET_ID = CRT_PAID_TICKET_ID ");
      _sb.AppendLine("    WHERE   TI_VALIDATION_NUMBER = @pValidationNumber      ");
      _sb.AppendLine("      AND   CRT_STATUS           = @pStatus                ");
      _sb.AppendLine(" ORDER BY   CRT_TRANSACTION_ID DESC                        ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pValidationNumber", SqlDbType.BigInt).Value = Int64.Parse(ValidationNumber);
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            Transaction = new CountRTransaction();
            Transaction.Id = _reader.GetInt64(0);
            Transaction.CountrId = Convert.ToInt32(_reader[1]);
            Transaction.CashierSessionId = Convert.ToInt64(_reader[2]);
            Transaction.OperationId = Convert.ToInt64(_reader[3]);
            Transaction.Status = (TRANSACTION_STATUS)Convert.ToInt32(_reader[4]);
            Transaction.PaidTicketId = Convert.ToInt64(_reader[5]);
            Transaction.PaidAmount = Convert.ToDecimal(_reader[6]);
            Transaction.CashPaidAmount = Convert.ToDecimal(_reader[7]);
            Transaction.NewTicketId = Convert.ToInt64(_reader[8]);
            Transaction.NewTicketAmount = Convert.ToDecimal(_reader[9]);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetByTicketAndStatus

    public Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   COUNTR_TRANSACTIONS                                              ");
      _sb.AppendLine("             ( CRT_COUNTR_ID, CRT_CASHIER_SESSION_ID, CRT_OPERATION_ID          ");
      _sb.AppendLine("             , CRT_STATUS, CRT_DATETIME, CRT_PAID_TICKET_ID, CRT_PAID_AMOUNT    ");
      _sb.AppendLine("             , CRT_CASH_PAID_AMOUNT, CRT_NEW_TICKET_ID, CRT_NEW_TICKET_AMOUNT ) ");
      _sb.AppendLine("      VALUES ( @pCountRId, @pSessionId, @pOperationId                           ");
      _sb.AppendLine("             , @pStatus, GETDATE(), @pPaidTicketId, @pPaidAmount                ");
      _sb.AppendLine("             , @pCashPaidAmount, @pNewTicketId, @pNewTicketAmount )             ");
      _sb.AppendLine("         SET   @pId = SCOPE_IDENTITY()                                          ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCountRId", SqlDbType.Int).Value = CountrId;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId == 0 ? (Object)DBNull.Value : OperationId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          _cmd.Parameters.Add("@pPaidTicketId", SqlDbType.BigInt).Value = PaidTicketId == 0 ? (Object)DBNull.Value : PaidTicketId;
          _cmd.Parameters.Add("@pPaidAmount", SqlDbType.Money).Value = PaidAmount;
          _cmd.Parameters.Add("@pCashPaidAmount", SqlDbType.Money).Value = CashPaidAmount;
          _cmd.Parameters.Add("@pNewTicketId", SqlDbType.BigInt).Value = NewTicketId == 0 ? (Object)DBNull.Value : NewTicketId;
          _cmd.Parameters.Add("@pNewTicketAmount", SqlDbType.Money).Value = NewTicketAmount;
          _param_id = _cmd.Parameters.Add("@pId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }

          Id = Convert.ToInt64(_param_id.Value);

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Insert

    //------------------------------------------------------------------------------
    // PURPOSE: Completes a pending transaction (EndPayment).
    //
    public Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   COUNTR_TRANSACTIONS                     ");
      _sb.AppendLine("    SET   CRT_STATUS             = @pCompleted    ");
      _sb.AppendLine("        , CRT_CASH_PAID_AMOUNT   = @pCashPaidAmount ");
      _sb.AppendLine("  WHERE   CRT_TRANSACTION_ID     = @pId           ");
      _sb.AppendLine("    AND   CRT_STATUS             = @pPending      ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCompleted", SqlDbType.Int).Value = (Int32)TRANSACTION_STATUS.COMPLETED;
          _cmd.Parameters.Add("@pPending", SqlDbType.Int).Value = (Int32)TRANSACTION_STATUS.PENDING;
          _cmd.Parameters.Add("@pCashPaidAmount", SqlDbType.Money).Value = CashPaidAmount;
          _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = Id;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }

          Status = TRANSACTION_STATUS.COMPLETED;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Update

    #endregion
  } // CountRTransaction
}
