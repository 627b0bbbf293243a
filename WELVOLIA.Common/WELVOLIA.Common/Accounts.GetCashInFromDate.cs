// Accounts.GetCashInFromDate: the cash-in operations of an account from a date on that are not
// undone (UndoStatus.None), which the draws code reads.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Get AllCashIn from a date
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="LowerLimitDateTime"></param>
    /// <param name="AllCashIn"></param>
    public static void GetCashInFromDate(Int64 AccountId, DateTime LowerLimitDateTime, out DataTable AllCashIn, SqlTransaction SqlTrx)
    {
      // The table is created before the query runs, so the out value is never null. Exceptions are
      // not caught here and reach the caller; SumTodayCashIn catches them and returns 0.
      AllCashIn = new DataTable("CASH_IN");

      StringBuilder _sql;

      _sql = new StringBuilder();

      _sql.AppendLine("SELECT   AO_DATETIME DATETIME ");
      _sql.AppendLine("       , AO_AMOUNT   AMOUNT ");
      _sql.AppendLine("       , 1.0         OFFER ");
      _sql.AppendLine("  FROM   ACCOUNT_OPERATIONS ");

      // In TITO mode, the join drops any account that is the virtual account of a terminal or a
      // cashier terminal. Such an account gets an empty table.
      if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
      {
        _sql.AppendLine(" INNER JOIN ACCOUNTS ON AC_ACCOUNT_ID = AO_ACCOUNT_ID AND AC_ACCOUNT_ID NOT IN ");
        _sql.AppendLine("         ( SELECT TE_VIRTUAL_ACCOUNT_ID FROM TERMINALS  WHERE TE_VIRTUAL_ACCOUNT_ID IS NOT NULL ");
        _sql.AppendLine("           UNION SELECT CT_VIRTUAL_ACCOUNT_ID FROM CASHIER_TERMINALS WHERE CT_VIRTUAL_ACCOUNT_ID IS NOT NULL )");
      }

      _sql.AppendLine(" WHERE   AO_DATETIME  >= @pLowerLimitDatetime ");
      _sql.AppendLine("   AND   AO_ACCOUNT_ID = @pAccountId ");
      // The six codes are the plain, MB and NA cash-ins and their promotions. An operation with
      // any other code is left out, even if it added credit.
      _sql.AppendLine("   AND   AO_CODE      IN ( @pOpCashIn, @pOpCashInPromo, @pMBCashIn, @pMBCashInPromo, @pNACashIn, @pNACashInPromo ) ");
      // ISNULL treats a missing undo status as None, so operations never marked are kept.
      // Operations with any other status, such as undone ones, are dropped.
      _sql.AppendLine("   AND   ISNULL(AO_UNDO_STATUS, @pOperationUndoNone) = @pOperationUndoNone ");
      // Rows come oldest first from the lower limit on, so the last row is the latest cash-in.
      _sql.AppendLine("ORDER BY AO_DATETIME ASC ");

      using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
        _cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = LowerLimitDateTime;
        _cmd.Parameters.Add("@pOpCashIn", SqlDbType.Int).Value = OperationCode.CASH_IN;
        _cmd.Parameters.Add("@pOpCashInPromo", SqlDbType.Int).Value = OperationCode.PROMOTION;
        _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = OperationCode.MB_CASH_IN;
        _cmd.Parameters.Add("@pMBCashInPromo", SqlDbType.Int).Value = OperationCode.MB_PROMOTION;
        _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = OperationCode.NA_CASH_IN;
        _cmd.Parameters.Add("@pNACashInPromo", SqlDbType.Int).Value = OperationCode.NA_PROMOTION;
        _cmd.Parameters.Add("@pOperationUndoNone", SqlDbType.Int).Value = (Int32)UndoStatus.None;

        using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
        {
          // Fill adds the DATETIME, AMOUNT and OFFER columns. When nothing matches, the table has
          // those columns but no rows, and SumTodayCashIn then sums to 0.
          _sql_da.Fill(AllCashIn);
        }
      }
    } // GetCashInFromDate
  } // Accounts
}
