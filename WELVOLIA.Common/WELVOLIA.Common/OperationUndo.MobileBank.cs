// OperationUndo (part): the mobile bank movements of an operation (MB_MOVEMENTS) and the mobile bank card's
// running totals (MOBILE_BANKS: MB_SALES_LIMIT, MB_DEPOSIT_CASH, MB_CASH_IN, MB_PENDING_CASH of its cashier
// session MB_CASHIER_SESSION_ID) that its undo gives back.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Every mobile bank movement of the operation, in order (the undo reverses each one).
    //
    private static Boolean GetLastBankMovementByOperation(Int64 OperationId, out DataTable Movements, SqlTransaction Trx)
    {
      Movements = new DataTable();

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT * FROM MB_MOVEMENTS WHERE MBM_OPERATION_ID = @pOperationId ORDER BY MBM_MOVEMENT_ID", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(Movements);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetLastBankMovementByOperation

    //------------------------------------------------------------------------------
    // PURPOSE: The reversed movement of a cash out moves the card's limit back (its AddAmount raises it,
    //          its SubAmount lowers it, as the movement's balances do).
    //
    private static Boolean DB_UpdateMobileBankTransaction(MBMovementData Movement, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   MOBILE_BANKS                                                                ");
      _sb.AppendLine("    SET   MB_SALES_LIMIT = ISNULL(MB_SALES_LIMIT, 0) + @pAddAmount - @pSubAmount      ");
      _sb.AppendLine("  WHERE   MB_ACCOUNT_ID  = @pCardId                                                   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCardId", SqlDbType.BigInt).Value = Movement.CardId;
          _cmd.Parameters.Add("@pAddAmount", SqlDbType.Money).Value = (Decimal)Movement.AddAmount;
          _cmd.Parameters.Add("@pSubAmount", SqlDbType.Money).Value = (Decimal)Movement.SubAmount;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateMobileBankTransaction

    //------------------------------------------------------------------------------
    // PURPOSE: The sums of the reversed cash-in movements (already of the opposite sign) added to the card's
    //          totals in the cashier session they were made in (over cash and shortfall: DB_MBUndoDeposit, once).
    //
    private static Boolean DB_UpdateMobileBankTransaction(MBInputParams Refund, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   MOBILE_BANKS                                                          ");
      _sb.AppendLine("    SET   MB_DEPOSIT_CASH       = ISNULL(MB_DEPOSIT_CASH, 0)   + @pDeposit      ");
      _sb.AppendLine("        , MB_CASH_IN            = ISNULL(MB_CASH_IN, 0)        + @pCashIn       ");
      _sb.AppendLine("        , MB_PENDING_CASH       = ISNULL(MB_PENDING_CASH, 0)   + @pPendingCash  ");
      _sb.AppendLine("  WHERE   MB_ACCOUNT_ID         = @pCardId                                      ");
      _sb.AppendLine("    AND   MB_CASHIER_SESSION_ID = @pCashierSessionId                            ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCardId", SqlDbType.BigInt).Value = Refund.MB_CardId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = Refund.MB_CashierSessionId;
          _cmd.Parameters.Add("@pDeposit", SqlDbType.Money).Value = (Decimal)Refund.MB_Deposit;
          _cmd.Parameters.Add("@pCashIn", SqlDbType.Money).Value = (Decimal)Refund.MB_CashIn;
          _cmd.Parameters.Add("@pPendingCash", SqlDbType.Money).Value = (Decimal)Refund.MB_PendingCash;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateMobileBankTransaction
  } // OperationUndo
}
