// CountRTransaction: one ticket operation of a redemption kiosk (CountR), a countr_transaction row: a ticket
// it created (ChargeAccount) or a ticket it pays, PENDING from StartPayment until EndPayment.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using TRANSACTION_STATUS = Bralavia.Constants.Legacy.CountR.TRANSACTION_STATUS;

namespace WELVOLIA.Common.CountR
{
  /// <summary>
  /// Holds one countr_transaction row in memory. The static lookup builds instances from the table,
  /// and DB_Insert and DB_Update write an instance back. All three run their command on the
  /// caller's SqlTransaction and borrow its connection.
  /// </summary>
  public class CountRTransaction
  {
    #region Properties

    /// <summary>
    /// Set by DB_Insert from the new identity and read from the row by the lookup. It is 0 until
    /// then, and DB_Update matches the row on it.
    /// </summary>
    public Int64 TransactionId { get; set; }
    public Int32 CountrId { get; set; }
    /// <summary>
    /// Kept as the enum in memory and stored as its Int32 value in CRT_STATUS.
    /// </summary>
    public TRANSACTION_STATUS Status { get; set; }
    public Int64 OperationId { get; set; }
    public Int64 CashierSessionId { get; set; }
    /// <summary>
    /// 0 stands for no ticket: DB_Insert stores 0 or less as NULL, and the lookup reads NULL back
    /// as 0.
    /// </summary>
    public Int64 NewTicketId { get; set; }
    public Decimal NewTicketAmount { get; set; }
    /// <summary>
    /// Follows the same 0-for-no-ticket rule as NewTicketId. The lookup joins TICKETS on this
    /// column, so only transactions that have a paid ticket can be found.
    /// </summary>
    public Int64 PaidTicketId { get; set; }
    public Decimal PaidAmount { get; set; }
    public Decimal CashPaidAmount { get; set; }

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The latest transaction of that status paying the ticket of a validation number;
    //          false when there is none.
    //
    public static Boolean DB_GetByTicketAndStatus(String ValidationNumber, TRANSACTION_STATUS Status, out CountRTransaction Transaction, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // Cleared first so that every false return before a row is read leaves null. A failure while
      // the columns are being read can leave it partly filled, so callers must go by the return
      // value.
      Transaction = null;

      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT   TOP 1 CRT_TRANSACTION_ID                                 ");
      _sb.AppendLine("          , CRT_COUNTR_ID                                            ");
      _sb.AppendLine("          , CRT_STATUS                                               ");
      _sb.AppendLine("          , CRT_OPERATION_ID                                         ");
      _sb.AppendLine("          , CRT_CASHIER_SESSION_ID                                   ");
      // ISNULL turns missing tickets and amounts into 0 so the typed getters below do not throw on
      // NULL. The id, countr, status, operation and session columns get no such default.
      _sb.AppendLine("          , ISNULL(CRT_NEW_TICKET_ID, 0)                             ");
      _sb.AppendLine("          , ISNULL(CRT_NEW_TICKET_AMOUNT, 0)                         ");
      _sb.AppendLine("          , ISNULL(CRT_PAID_TICKET_ID, 0)                            ");
      _sb.AppendLine("          , ISNULL(CRT_PAID_AMOUNT, 0)                               ");
      _sb.AppendLine("          , ISNULL(CRT_CASH_PAID_AMOUNT, 0)                          ");
      _sb.AppendLine("     FROM   COUNTR_TRANSACTION                                       ");
      _sb.AppendLine("    INNER   JOIN TICKETS ON TI_TICKET_ID = CRT_PAID_TICKET_ID        ");
      // The plain number goes through DBO.ENCRYPT so it can be compared with the stored
      // TI_VALIDATION_NUMBER. The ticket is reached only through the paid ticket id.
      _sb.AppendLine("    WHERE   TI_VALIDATION_NUMBER = DBO.ENCRYPT(@pValidationNumber)   ");
      _sb.AppendLine("      AND   CRT_STATUS           = @pStatus                          ");
      // With TOP 1, the descending id order picks the most recent matching transaction when a
      // ticket has several with that status.
      _sb.AppendLine(" ORDER BY   CRT_TRANSACTION_ID DESC                                  ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Int64.Parse throws on empty, non-numeric or out-of-range text such as "12A", and the
          // catch below turns that into a logged false.
          _cmd.Parameters.Add("@pValidationNumber", SqlDbType.BigInt).Value = Int64.Parse(ValidationNumber);
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            Transaction = new CountRTransaction();
            Transaction.TransactionId = _reader.GetInt64(0);
            // Convert.ToInt32 takes the column's value whatever integer type the database returns,
            // where GetInt32 would demand exactly int.
            Transaction.CountrId = Convert.ToInt32(_reader[1]);
            Transaction.Status = (TRANSACTION_STATUS)Convert.ToInt32(_reader[2]);
            Transaction.OperationId = _reader.GetInt64(3);
            Transaction.CashierSessionId = _reader.GetInt64(4);
            Transaction.NewTicketId = _reader.GetInt64(5);
            Transaction.NewTicketAmount = _reader.GetDecimal(6);
            Transaction.PaidTicketId = _reader.GetInt64(7);
            Transaction.PaidAmount = _reader.GetDecimal(8);
            Transaction.CashPaidAmount = _reader.GetDecimal(9);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Database and parse errors are logged and not rethrown, so the caller sees only false.
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetByTicketAndStatus

    //------------------------------------------------------------------------------
    // PURPOSE: Writes the transaction as a new row (a ticket of 0 is no ticket) and keeps its id.
    //
    public Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Object _obj;

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   COUNTR_TRANSACTION         ");
      _sb.AppendLine("             ( CRT_COUNTR_ID              ");
      _sb.AppendLine("             , CRT_STATUS                 ");
      _sb.AppendLine("             , CRT_OPERATION_ID           ");
      _sb.AppendLine("             , CRT_CASHIER_SESSION_ID     ");
      _sb.AppendLine("             , CRT_NEW_TICKET_ID          ");
      _sb.AppendLine("             , CRT_NEW_TICKET_AMOUNT      ");
      _sb.AppendLine("             , CRT_PAID_TICKET_ID         ");
      _sb.AppendLine("             , CRT_PAID_AMOUNT            ");
      _sb.AppendLine("             , CRT_CASH_PAID_AMOUNT )     ");
      _sb.AppendLine("      VALUES ( @pCountRId                 ");
      _sb.AppendLine("             , @pStatus                   ");
      _sb.AppendLine("             , @pOperationId              ");
      _sb.AppendLine("             , @pCashierSessionId         ");
      _sb.AppendLine("             , @pNewTicketId              ");
      _sb.AppendLine("             , @pNewTicketAmount          ");
      _sb.AppendLine("             , @pPaidTicketId             ");
      _sb.AppendLine("             , @pPaidAmount               ");
      _sb.AppendLine("             , @pCashPaidAmount )         ");
      // SCOPE_IDENTITY returns the id generated by this INSERT in this scope, not one made by a
      // trigger or another session.
      _sb.AppendLine(" SELECT SCOPE_IDENTITY()                  ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCountRId", SqlDbType.Int).Value = this.CountrId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)this.Status;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = this.OperationId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = this.CashierSessionId;
          // Ticket ids of 0 or below go in as NULL, the reverse of the lookup's ISNULL. Amounts
          // are written as given, so 0 stays 0.
          _cmd.Parameters.Add("@pNewTicketId", SqlDbType.BigInt).Value = this.NewTicketId > 0 ? (Object)this.NewTicketId : DBNull.Value;
          _cmd.Parameters.Add("@pNewTicketAmount", SqlDbType.Money).Value = this.NewTicketAmount;
          _cmd.Parameters.Add("@pPaidTicketId", SqlDbType.BigInt).Value = this.PaidTicketId > 0 ? (Object)this.PaidTicketId : DBNull.Value;
          _cmd.Parameters.Add("@pPaidAmount", SqlDbType.Money).Value = this.PaidAmount;
          _cmd.Parameters.Add("@pCashPaidAmount", SqlDbType.Money).Value = this.CashPaidAmount;

          // ExecuteScalar returns the first column of the first row, here the new identity as a
          // numeric value, hence the Convert.ToInt64 below.
          _obj = _cmd.ExecuteScalar();

          if (_obj == null || _obj == DBNull.Value)
          {
            return false;
          }

          // This instance gets its row id only after a successful insert, and DB_Update needs that
          // id to find the row.
          this.TransactionId = Convert.ToInt64(_obj);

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
    // PURPOSE: Ends the pending payment: the transaction is written back as PAID.
    //
    public Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   COUNTR_TRANSACTION                       ");
      // The WHERE on the pending status makes this a one-way step from PENDING to PAID. A row
      // already paid, or in another status, matches nothing and the call returns false, so a
      // pending payment can be ended only once.
      _sb.AppendLine("    SET   CRT_STATUS           = @pStatusPaid      ");
      _sb.AppendLine("  WHERE   CRT_TRANSACTION_ID   = @pTransactionId   ");
      _sb.AppendLine("    AND   CRT_STATUS           = @pStatusPending   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = this.TransactionId;
          _cmd.Parameters.Add("@pStatusPaid", SqlDbType.Int).Value = (Int32)TRANSACTION_STATUS.PAID;
          _cmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = (Int32)TRANSACTION_STATUS.PENDING;

          // Exactly one row must change. A count of 0 means the id is wrong or the row is no
          // longer pending.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        // The in-memory status follows the row only once the update has succeeded; on false it
        // keeps its previous value.
        this.Status = TRANSACTION_STATUS.PAID;

        return true;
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
