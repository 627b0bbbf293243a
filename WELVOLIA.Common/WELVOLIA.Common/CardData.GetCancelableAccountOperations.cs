// CardData (cancellable operations of an account): the recharges made since the account's cancellable
// operation (AC_CANCELLABLE_OPERATION_ID, which a redeem, a transfer or a play clears), with their
// balance parts, as CashAmount cancels them on a redeem.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData
  {
    /// <summary>
    /// Adds to CardInfo.Cancellable one operation for each recharge of the account, not undone, from its
    /// cancellable operation on, with its amount, cash-in tax, redeemable, promotions' balance and
    /// custody, and sums them into the totals; the not played part is that redeemable, at most the
    /// account's current redeemable.
    /// </summary>
    private static Boolean GetCancelableAccountOperations(Int64 AccountId, CardData CardInfo, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      CancellableOperation _operation;

      // Only these two fields are reset. Operations and the other totals are added onto whatever
      // CardInfo.Cancellable already holds.
      CardInfo.Cancellable.TotalNotPlayedRecharge = 0;
      CardInfo.Cancellable.HaveTerminalDrawPromo = false;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   AO_OPERATION_ID ");
        _sb.AppendLine("       , ISNULL(AO_AMOUNT, 0) ");
        // Each correlated subquery sums one part of the operation: the cash-in tax (sub amounts),
        // the cash-in (add amounts), the REDEEMABLE promotion balance, the NR1 plus NR2 balance
        // and the tax custody. ISNULL gives 0 when an operation has no such rows.
        _sb.AppendLine("       , ISNULL((SELECT SUM(AM_SUB_AMOUNT) FROM ACCOUNT_MOVEMENTS WHERE AM_OPERATION_ID = AO_OPERATION_ID AND AM_TYPE = @pMovCashInTax), 0) ");
        _sb.AppendLine("       , ISNULL((SELECT SUM(AM_ADD_AMOUNT) FROM ACCOUNT_MOVEMENTS WHERE AM_OPERATION_ID = AO_OPERATION_ID AND AM_TYPE = @pMovCashIn), 0) ");
        _sb.AppendLine("       , ISNULL((SELECT SUM(ACP_BALANCE) FROM ACCOUNT_PROMOTIONS WHERE ACP_OPERATION_ID = AO_OPERATION_ID AND ACP_CREDIT_TYPE = @pRedeemable), 0) ");
        _sb.AppendLine("       , ISNULL((SELECT SUM(ACP_BALANCE) FROM ACCOUNT_PROMOTIONS WHERE ACP_OPERATION_ID = AO_OPERATION_ID AND ACP_CREDIT_TYPE IN (@pNR1, @pNR2)), 0) ");
        _sb.AppendLine("       , ISNULL((SELECT SUM(AM_ADD_AMOUNT) FROM ACCOUNT_MOVEMENTS WHERE AM_OPERATION_ID = AO_OPERATION_ID AND AM_TYPE = @pMovTaxCustody), 0) ");
        // This is 1 when the operation has at least one terminal draw recharge row, otherwise 0.
        _sb.AppendLine("       , CASE WHEN EXISTS (SELECT 1 FROM TERMINAL_DRAWS_RECHARGES WHERE TDR_OPERATION_ID = AO_OPERATION_ID) THEN 1 ELSE 0 END ");
        _sb.AppendLine("  FROM   ACCOUNT_OPERATIONS ");
        _sb.AppendLine(" INNER JOIN ACCOUNTS ON AC_ACCOUNT_ID = AO_ACCOUNT_ID ");
        _sb.AppendLine(" WHERE   AO_ACCOUNT_ID    = @pAccountId ");
        // Only operations at or after the account's cancellable operation id are taken. When
        // AC_CANCELLABLE_OPERATION_ID is NULL the comparison is unknown and no rows come back.
        _sb.AppendLine("   AND   AO_OPERATION_ID >= AC_CANCELLABLE_OPERATION_ID ");
        _sb.AppendLine("   AND   AO_CODE IN ( @pCashIn, @pPromo, @pMBCashIn, @pMBPromo, @pNACashIn, @pNAPromo, @pChipsSaleWithRecharge ) ");
        // A NULL undo status counts as None, so only operations whose undo status is None or NULL
        // are listed.
        _sb.AppendLine("   AND   ISNULL(AO_UNDO_STATUS, @pUndoNone) = @pUndoNone ");
        // Ordering by id puts the oldest recharge first in Operations.
        _sb.AppendLine(" ORDER BY AO_OPERATION_ID ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pMovCashIn", SqlDbType.Int).Value = (Int32)MovementType.CashIn;
          _cmd.Parameters.Add("@pMovCashInTax", SqlDbType.Int).Value = (Int32)MovementType.CashInTax;
          _cmd.Parameters.Add("@pMovTaxCustody", SqlDbType.Int).Value = (Int32)MovementType.TaxCustody;
          _cmd.Parameters.Add("@pRedeemable", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE;
          _cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _cmd.Parameters.Add("@pNR2", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _cmd.Parameters.Add("@pCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
          _cmd.Parameters.Add("@pPromo", SqlDbType.Int).Value = (Int32)OperationCode.PROMOTION;
          _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
          _cmd.Parameters.Add("@pMBPromo", SqlDbType.Int).Value = (Int32)OperationCode.MB_PROMOTION;
          _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
          _cmd.Parameters.Add("@pNAPromo", SqlDbType.Int).Value = (Int32)OperationCode.NA_PROMOTION;
          _cmd.Parameters.Add("@pChipsSaleWithRecharge", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_SALE_WITH_RECHARGE;
          _cmd.Parameters.Add("@pUndoNone", SqlDbType.Int).Value = (Int32)UndoStatus.None;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _operation = new CancellableOperation();
              _operation.OperationId = _reader.GetInt64(0);
              _operation.OperationAmount = _reader.GetDecimal(1);
              _operation.CashInTaxAmount = _reader.GetDecimal(2);
              // Columns 3 to 6 go to the AccountBalance constructor in the query's order: cash-in,
              // redeemable promotions, NR promotions, custody.
              _operation.Balance = new MultiPromos.AccountBalance(_reader.GetDecimal(3), _reader.GetDecimal(4), _reader.GetDecimal(5), _reader.GetDecimal(6));
              _operation.IsTerminalDraw = _reader.GetInt32(7) == 1;

              AddCancellableOperation(CardInfo.Cancellable, _operation);
            }
          }
        }

        // CardInfo.AccountBalance must already be loaded. If the recharges' redeemable totals 100
        // and the account's redeemable is 60, 40 has been played and 60 is not played; if the
        // account holds 150, the result is 100.
        CardInfo.Cancellable.TotalNotPlayedRecharge = Math.Min(CardInfo.Cancellable.TotalBalance.Redeemable, CardInfo.AccountBalance.Redeemable);

        return true;
      }
      catch (Exception _ex)
      {
        // Operations added before the failure stay in CardInfo.Cancellable when false is returned.
        Log.Exception(_ex);
      }

      return false;
    } // GetCancelableAccountOperations

    // One more cancellable operation, summed into the totals.
    private static void AddCancellableOperation(CancellableData Cancellable, CancellableOperation Operation)
    {
      // Each call appends the operation and adds its amounts, so the totals always match the list
      // built in this call.
      Cancellable.Operations.Add(Operation);
      Cancellable.TotalOperationAmount += Operation.OperationAmount;
      Cancellable.TotalCashInTaxAmount += Operation.CashInTaxAmount;
      Cancellable.TotalBalance = Cancellable.TotalBalance + Operation.Balance;
      // The flag only turns on: once any operation is a terminal draw, it stays true.
      Cancellable.HaveTerminalDrawPromo = Cancellable.HaveTerminalDrawPromo || Operation.IsTerminalDraw;
    } // AddCancellableOperation
  } // CardData
}
