/*
 * Stages the ids of an account operation's rows in buffer tables, each stamped with the database
 * server's current time. Both helpers run an INSERT ... SELECT on the connection and transaction
 * passed in, so the buffered rows commit or roll back with the caller's work. Any exception is
 * logged and reported as false instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class TaxRetention
  {
    #region Private Functions

    /// <summary>
    /// Copies the operation's tax-on-prize and cash-out movements into the buffer table. It
    /// succeeds only when exactly one or two rows are copied, so an operation with no such
    /// movements returns false.
    /// </summary>
    private static Boolean FillBufferCashierMovements(Int64 OperationId, SqlTransaction SqlTrx)
    {
      int _nr;

      String _movements_sql = @"
             INSERT INTO                                           
BUFFER_CASHIER_MOVEMENTS   ( BCM_MOVEMENT_ID                       
                           , BCM_TIMESTAMP)                        
                  SELECT     CM_MOVEMENT_ID                        
                          ,  GETDATE()                             
                    FROM     CASHIER_MOVEMENTS                     
                   WHERE     CM_OPERATION_ID = @pOperationId       
                     AND     CM_TYPE IN (@pTaxOnPrize1,@pCashOut)  ";

      try
      {

        // The command is enlisted in SqlTrx on its own connection; a command on a connection with
        // an open transaction must carry that transaction, or ADO.NET throws on execution.
        using (SqlCommand _cmd = new SqlCommand(_movements_sql, SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pTaxOnPrize1", SqlDbType.Int).Value = (Int32)Bralavia.Enums.CASHIER_MOVEMENT.TAX_ON_PRIZE;
          _cmd.Parameters.Add("@pCashOut", SqlDbType.Int).Value = (Int32)Bralavia.Enums.CASHIER_MOVEMENT.CASH_OUT;

          // ExecuteNonQuery returns the number of inserted rows, so a tax-on-prize plus a cash-out
          // movement gives 2 and three matching movements give 3, which returns false.
          _nr = _cmd.ExecuteNonQuery();

          if (_nr == 1 || _nr == 2)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // SQL and connection errors end here, so the caller only sees false.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Buffers the operation's canceled tickets that are not cash-in tickets. It succeeds whenever
    /// the insert runs, including when no rows match.
    /// </summary>
    private static Boolean FillBufferTicketsTITO(Int64 OperationId, SqlTransaction SqlTrx)
    {
      // NOLOCK lets the SELECT read ticket rows without taking shared locks, including rows other
      // transactions have not yet committed.
      String _tickets_sql = @"
             INSERT INTO                                             
          BUFFER_TICKETS   ( BT_TICKET_ID                            
                           , BT_TIMESTAMP)                           
                  SELECT     TI_TICKET_ID                            
                          ,  GETDATE()                               
                    FROM     TICKETS WITH (NOLOCK)                   
                   WHERE     TI_ACCOUNT_OPERATION_ID = @pOperationId 
                     AND	    TI_TYPE_ID NOT IN (@pTiTypeId)		      
                     AND	    TI_STATUS = @pTiStatus			";

      try
      {

        using (SqlCommand _cmd = new SqlCommand(_tickets_sql, SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          // The NOT IN list holds one parameter, so only the cash-in ticket type is excluded.
          _cmd.Parameters.Add("@pTiTypeId", SqlDbType.Int).Value = (Int32)TITO_TICKET_TYPE.CASHIN;
          _cmd.Parameters.Add("@pTiStatus", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.CANCELED;
          _cmd.ExecuteNonQuery();
          // The affected row count is ignored here, so zero matching tickets still counts as
          // success.
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

  }
}
