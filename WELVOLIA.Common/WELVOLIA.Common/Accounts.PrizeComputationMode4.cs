// Accounts.PrizeComputationMode4_CalculateInitialCashInWithoutPartialRedeem: the initial cash-in of the
// account-level prize computation (mode 4), beside the PrizeComputationMode4_ members of AccountsRedeem
// that record the redeems in account_movements_by_time and disable them on a total redeem.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using System.Text;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// The cash-ins of the last hours made since the last total redeem, less the partial redeems
    /// recorded since then in the same hours; the caller clamps a negative result to zero.
    /// </summary>
    private static Decimal PrizeComputationMode4_CalculateInitialCashInWithoutPartialRedeem(long accountId, int lastHours, SqlTransaction sqlTrx)
    {
      StringBuilder _sb = new StringBuilder();

      // A total redeem disables every row of the account, its own last: the highest disabled operation
      // marks it. Partial redeems also write a CASH_OUT operation, so only this mark resets the cash-ins.
      _sb.AppendLine(" DECLARE @LastTotalRedeem AS BIGINT                                         ");
      _sb.AppendLine(" SELECT   @LastTotalRedeem = ISNULL(MAX(ambt_operation_id), 0)               ");
      _sb.AppendLine("   FROM   account_movements_by_time                                         ");
      _sb.AppendLine("  WHERE   ambt_account_id = @pAccountId                                     ");
      _sb.AppendLine("    AND   ambt_enabled    = 0                                               ");
      _sb.AppendLine(" SELECT   (SELECT   ISNULL(SUM(AM_ADD_AMOUNT), 0)                           ");
      _sb.AppendLine("             FROM   ACCOUNT_MOVEMENTS                                       ");
      _sb.AppendLine("       INNER JOIN   ACCOUNT_OPERATIONS ON AM_OPERATION_ID = AO_OPERATION_ID ");
      _sb.AppendLine("              AND   AO_CODE IN ( @pOpCodeCashIn, @pOpCodePromo, @pOpCodeMBCashIn, @pOpCodeMBPromo, @pOpCodeNACashIn, @pOpCodeNAPromo, @pOpCodeGiftRedeeAsCashIn ) ");
      _sb.AppendLine("            WHERE   AM_ACCOUNT_ID    = @pAccountId                          ");
      _sb.AppendLine("              AND   AM_DATETIME     >= @pDateLimit                          ");
      _sb.AppendLine("              AND   AM_TYPE          = @pMovementTypeCashIn                 ");
      _sb.AppendLine("              AND   AM_OPERATION_ID  > @LastTotalRedeem)                    ");
      _sb.AppendLine("        - (SELECT   ISNULL(SUM(ambt_amount), 0)                             ");
      _sb.AppendLine("             FROM   account_movements_by_time                               ");
      _sb.AppendLine("            WHERE   ambt_account_id  = @pAccountId                          ");
      _sb.AppendLine("              AND   ambt_enabled     = 1                                    ");
      _sb.AppendLine("              AND   ambt_datetime   >= @pLocalDateLimit)                    ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), sqlTrx.Connection, sqlTrx))
      {
        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
        _cmd.Parameters.Add("@pDateLimit", SqlDbType.DateTime).Value = WGDB.Now.AddHours(-lastHours);
        // The redeem rows are stamped with the local clock (PrizeComputationMode4_InsertRedeemMovement).
        _cmd.Parameters.Add("@pLocalDateLimit", SqlDbType.DateTime).Value = DateTime.Now.AddHours(-lastHours);
        _cmd.Parameters.Add("@pMovementTypeCashIn", SqlDbType.Int).Value = (Int32)MovementType.CashIn;
        _cmd.Parameters.Add("@pOpCodeCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
        _cmd.Parameters.Add("@pOpCodePromo", SqlDbType.Int).Value = (Int32)OperationCode.PROMOTION;
        _cmd.Parameters.Add("@pOpCodeMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
        _cmd.Parameters.Add("@pOpCodeMBPromo", SqlDbType.Int).Value = (Int32)OperationCode.MB_PROMOTION;
        _cmd.Parameters.Add("@pOpCodeNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
        _cmd.Parameters.Add("@pOpCodeNAPromo", SqlDbType.Int).Value = (Int32)OperationCode.NA_PROMOTION;
        _cmd.Parameters.Add("@pOpCodeGiftRedeeAsCashIn", SqlDbType.Int).Value = (Int32)OperationCode.GIFT_REDEEM_AS_CASHIN;

        return (Decimal)_cmd.ExecuteScalar();
      }
    } // PrizeComputationMode4_CalculateInitialCashInWithoutPartialRedeem
  } // Accounts
}
