/*
 * Copies the tax-on-prize cashier movement of one operation, and the tickets linked to that
 * operation, into two buffer tables inside the caller's transaction. The public entry point looks
 * for a movement of type CASH_OUT_TAX_ON_PRIZE_1 in the supplied table and takes its operation id.
 * It then runs the cashier-movement insert and, only if that succeeds, the ticket insert, both on
 * SqlTrx. Committing or rolling back is left to the caller. Disabled billing, or no tax movement
 * in the table, counts as success with nothing written. Every failure path and every caught
 * exception returns false.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public static class TaxRetention
  {
    #region Public Functions


    /// <summary>
    /// SqlTrx must be an open transaction, because both helpers build their commands on
    /// SqlTrx.Connection. If the ticket step fails, the movement rows already inserted stay pending
    /// in the transaction.
    /// </summary>
    public static Boolean FillBuffersTicketsAndCashierMovManagement(System.Data.DataTable DtCashierMov, SqlTransaction SqlTrx)
    {

      try
      {
        if (DtCashierMov == null)
        {
          return false;
        }
        // With billing off, nothing is buffered and the call reports success.
        if (!Misc.IsBillingEnabled())
        {
          return true;
        }

        //TYPE 6->CASH_OUT_TAX_ON_PRIZE_1 
        DataRow[] Dr = DtCashierMov.Select("CM_TYPE = " + (Int32)CASH_MOVEMENT.CASH_OUT_TAX_ON_PRIZE_1);

        // Only the first matching row is used. The filter is a DataTable.Select expression built
        // from the enum's integer value.
        if (Dr.Length == 0) // Cash_Out_Tax_On_Prize_1 not found.
        {
          return true;
        }

        // A DBNull id cannot be unboxed to Int64, so the method stops here before the cast.
        if (Dr[0]["CM_OPERATION_ID"] == DBNull.Value)
        {
          return false;
        }

        //------------------------------------
        // OperationId
        //------------------------------------
        Int64 _op_id = (Int64)Dr[0]["CM_OPERATION_ID"];

        // This step reports success only when exactly one movement row was inserted.
        if (!FillBufferCashierMovements(_op_id, SqlTrx)) // No entries found to insert in BUFFER_CASHIER_MOVEMENTS.
        {
          Log.Error(String.Format("Error in FillBufferCashierMov. OperationId{0}", _op_id.ToString()));
          return false;
        }

        // This step reports success whatever number of tickets it copies, including none.
        if (!FillBufferTicketsTITO(_op_id, SqlTrx))
        {
          Log.Error(String.Format("Error in FillBufferTickets. OperationId{0}", _op_id.ToString()));
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      // Reached only when an exception was caught and logged.
      return false;

    }

    //------------------------------------------------------------------------------
    // PURPOSE: Fill BUFFER_CASHIER_MOVEMENTS
    //
    //  PARAMS:
    //      - INPUT:
    //          - OperationId: Operation Id ->CM_OPERATION_ID in CashierMovements Table
    //          - SqlTrx
    //            
    //      - OUTPUT:
    //
    // RETURNS: 
    //      - True: 
    //      - False: 
    private static Boolean FillBufferCashierMovements(Int64 OperationId, SqlTransaction SqlTrx)
    {

      StringBuilder _sql_str = null;

      try
      {
        _sql_str = new StringBuilder();

        // An insert-select that copies the ids of this operation's tax-on-prize movements and
        // stamps each copy with the database server's current time.
        _sql_str.AppendLine("             INSERT INTO                                       ");
        _sql_str.AppendLine("BUFFER_CASHIER_MOVEMENTS   ( BCM_MOVEMENT_ID                   ");
        _sql_str.AppendLine("                           , BCM_TIMESTAMP)                    ");
        _sql_str.AppendLine("                  SELECT     CM_MOVEMENT_ID                    ");
        _sql_str.AppendLine("                          ,  GETDATE()                         ");
        _sql_str.AppendLine("                    FROM     CASHIER_MOVEMENTS                 ");
        _sql_str.AppendLine("                   WHERE     CM_OPERATION_ID = @pOperationId   ");
        _sql_str.AppendLine("                     AND     CM_TYPE         = @pTaxOnPrize1   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pTaxOnPrize1", SqlDbType.Int).Value = CASH_MOVEMENT.CASH_OUT_TAX_ON_PRIZE_1;

          // Exactly one affected row counts as success. Zero rows, or two or more matching
          // movements, return false, and any rows already inserted stay in the transaction.
          return _sql_cmd.ExecuteNonQuery() == 1;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;

    } // FillBufferCashierMovements


    //------------------------------------------------------------------------------
    // PURPOSE: Fill Buffer Ticket TITO
    //
    //  PARAMS:
    //      - INPUT:
    //          - OperationId: Operation Id ->TI_ACCOUNT_OPERATION_ID in Tickets Table
    //          - SqlTrx
    //            
    //      - OUTPUT:
    //
    // RETURNS: 
    //      - True: 
    //      - False: 
    private static Boolean FillBufferTicketsTITO(Int64 OperationId, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_str;

      try
      {
        _sql_str = new StringBuilder();

        // Copies the ids of tickets tied to the operation, leaving out one ticket type and keeping
        // only one status.
        _sql_str.AppendLine("   INSERT INTO                                             ");
        _sql_str.AppendLine("BUFFER_TICKETS   ( BT_TICKET_ID                            ");
        _sql_str.AppendLine("                 , BT_TIMESTAMP)                           ");
        _sql_str.AppendLine("        SELECT     TI_TICKET_ID                            ");
        _sql_str.AppendLine("                ,  GETDATE()                               ");
        _sql_str.AppendLine("          FROM     TICKETS                                 ");
        _sql_str.AppendLine("         WHERE     TI_ACCOUNT_OPERATION_ID = @pOperationId ");
        _sql_str.AppendLine("           AND	    TI_TYPE_ID NOT IN (@pTiTypeId)		      ");
        _sql_str.AppendLine("           AND	    TI_STATUS = @pTiStatus					      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          // Both filter values are the literal 2, and the NOT IN list holds that single value.
          _sql_cmd.Parameters.Add("@pTiTypeId", SqlDbType.Int).Value = 2;
          _sql_cmd.Parameters.Add("@pTiStatus", SqlDbType.Int).Value = 2;
          
          // The affected-row count is ignored, so an operation with no qualifying tickets still
          // returns true.
          _sql_cmd.ExecuteNonQuery();
                   
          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }// FillBufferTicketsTITO

    #endregion  // Public Functions

  } //class TaxRetention
}
