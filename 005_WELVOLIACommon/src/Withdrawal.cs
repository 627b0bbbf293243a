/*
 * Reads and records the pinpad withdrawal transactions of a cashier session, keeping results in
 * static fields shared by all callers. Approved pinpad_transactions fall into three groups:
 * delivered (a reconciliation row with ptc_reconciliate = 1), not delivered (a row with 0) and new
 * (no reconciliation row). GetPinpanMovements loads the new ones into DtPinpad.
 * InsertReconciliationMovements must follow it; it writes one reconciliation row per loaded
 * transaction, tagged with an operation id that DeleteReconciliationMovements later deletes by.
 * The other methods only count or sum, and failures are logged rather than rethrown.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using WELVOLIA.Common.PinPad;
using WELVOLIA.Common;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  public static class Withdrawal
  {
    public static CurrencyExchangeType Type;

    /// <summary>
    /// Count and AmountTotal hold the row count and amount sum of the last loaded unreconciled set.
    /// Both are reset by GetPinpanMovements and again by InsertReconciliationMovements.
    /// </summary>
    public static int Count = 0;
    /// <summary>
    /// Reset to 0 by GetPinpanMovements; no method here assigns it any other value.
    /// </summary>
    public static int CountDelivered = 0;
    public static decimal AmountTotal = 0;

    /// <summary>
    /// Transactions loaded by GetPinpanMovements that had no reconciliation row;
    /// InsertReconciliationMovements uses them as its source rows. Stays null when the last load
    /// found nothing or failed.
    /// </summary>
    public static DataTable DtPinpad;
    public static System.Data.DataTable _dt;
    /// <summary>
    /// Written into both PTC_RECONCILIATE and PTC_DRAWAL_STATUS of every row that
    /// InsertReconciliationMovements inserts, so callers set it before that call.
    /// </summary>
    public static Boolean Reconciliated;
    /// <summary>
    /// Set by GetPinpadMovementsNoReconciliated: reconciliation rows of a session with both flags
    /// at 0, and 0 when the query fails.
    /// </summary>
    public static Int32 ToRecon = 0;
    /// <summary>
    /// Delivered and not-delivered counts for a session, set by GetPinpanMovementsCutOff.
    /// </summary>
    public static Int32 CountDeliveredCutOff = 0;
    public static Int32 CountNoDeliveredCutOff = 0;

    /// <summary>
    /// Fills the voucher counts and amounts of CashierSessionData from one query with four columns.
    /// Each column comes from subqueries over approved transactions joined to their user and
    /// operation. The filter is the cashier session when its id is above zero, otherwise the
    /// half-open range DateFrom &lt;= pt_created &lt; DateTo. Not-delivered figures add the rows
    /// whose reconciliation flag is 0 to the rows with no reconciliation row at all.
    /// </summary>
    public static void GetPinpanMovementsSummaryCashDesk(Int64 CashierSesssionId,
                                                         DateTime DateFrom,
                                                         DateTime DateTo,
                                                         ref Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      StringBuilder _string_builder;
      int _vouchers_delivered;
      int _vouchers_no_delivered;
      decimal _vouchers_delivered_amount;
      decimal _vouchers_no_delivered_amount;

      _vouchers_delivered = 0;
      _vouchers_no_delivered = 0;
      _vouchers_delivered_amount = 0;
      _vouchers_no_delivered_amount = 0;

      _string_builder = new StringBuilder();
      _string_builder.AppendLine("SELECT  (");
      _string_builder.AppendLine("          SELECT  COUNT(*)                                                      ");
      _string_builder.AppendLine("          FROM    pinpad_transactions                                           ");
      _string_builder.AppendLine("          INNER JOIN gui_users ON gu_user_id = pt_user_id                       ");
      _string_builder.AppendLine("          INNER JOIN account_operations ON ao_operation_id = pt_operation_id    ");
      _string_builder.AppendLine("          INNER JOIN pinpad_transactions_reconciliation ON ptc_id = pt_id       ");
      _string_builder.AppendLine("          WHERE pt_status = @pPinPadTransactionsStatus                          ");
      _string_builder.AppendLine("            AND ptc_reconciliate = 1                                            ");
      // The same filter choice is repeated in every subquery, and the parameter block below adds
      // exactly the parameters this branch uses.
      if (CashierSesssionId > 0)
      {
        _string_builder.AppendLine("          AND ao_cashier_session_id = @pCashierSesssionId                     ");
        }
      else
      {
        _string_builder.AppendLine("          AND pt_created >= @pDateFrom                                        ");
        _string_builder.AppendLine("          AND pt_created < @pDateTo                                           ");
        }
      _string_builder.AppendLine("        ) delivered,                                                            ");
      _string_builder.AppendLine("        (                                                                       ");
      _string_builder.AppendLine("          SELECT SUM(pt_total_amount)                                           ");
      _string_builder.AppendLine("          FROM pinpad_transactions                                              ");
      _string_builder.AppendLine("          INNER JOIN gui_users ON gu_user_id = pt_user_id                       ");
      _string_builder.AppendLine("          INNER JOIN account_operations ON ao_operation_id = pt_operation_id    ");
      _string_builder.AppendLine("          INNER JOIN pinpad_transactions_reconciliation ON ptc_id = pt_id       ");
      _string_builder.AppendLine("          WHERE pt_status = @pPinPadTransactionsStatus                          ");
      _string_builder.AppendLine("            AND ptc_reconciliate = 1                                            ");
      if (CashierSesssionId > 0)
      {
        _string_builder.AppendLine("          AND ao_cashier_session_id = @pCashierSesssionId                     ");
      }
      else
      {
        _string_builder.AppendLine("          AND pt_created >= @pDateFrom                                        ");
        _string_builder.AppendLine("          AND pt_created < @pDateTo                                           ");
      }
      _string_builder.AppendLine("        ) delivered_amount,                                                     ");
      _string_builder.AppendLine("        (                                                                       ");
      _string_builder.AppendLine("          SELECT COUNT(*)                                                       ");
      _string_builder.AppendLine("          FROM pinpad_transactions                                              ");
      _string_builder.AppendLine("          INNER JOIN gui_users ON gu_user_id = pt_user_id                       ");
      _string_builder.AppendLine("          INNER JOIN account_operations ON ao_operation_id = pt_operation_id    ");
      _string_builder.AppendLine("          INNER JOIN pinpad_transactions_reconciliation ON ptc_id = pt_id       ");
      _string_builder.AppendLine("          WHERE pt_status = @pPinPadTransactionsStatus                          ");
      _string_builder.AppendLine("            AND ptc_reconciliate = 0                                            ");
      if (CashierSesssionId > 0)
      {
        _string_builder.AppendLine("          AND ao_cashier_session_id = @pCashierSesssionId                     ");
      }
      else
      {
        _string_builder.AppendLine("          AND pt_created >= @pDateFrom                                        ");
        _string_builder.AppendLine("          AND pt_created < @pDateTo                                           ");
      }
      // Not-delivered count = rows flagged 0 plus rows never reconciled; e.g. 3 flagged rows and 2
      // new rows give 5.
      _string_builder.AppendLine("        ) +                                                                     ");
      _string_builder.AppendLine("        (                                                                       ");
      _string_builder.AppendLine("          SELECT COUNT(*)                                                       ");
      _string_builder.AppendLine("          FROM pinpad_transactions                                              ");
      _string_builder.AppendLine("          INNER JOIN gui_users ON gu_user_id = pt_user_id                       ");
      _string_builder.AppendLine("          INNER JOIN account_operations ON ao_operation_id = pt_operation_id    ");
      _string_builder.AppendLine("          WHERE pt_status = @pPinPadTransactionsStatus                          ");
      _string_builder.AppendLine("            AND NOT EXISTS(SELECT 1                                             ");
      _string_builder.AppendLine("                          FROM pinpad_transactions_reconciliation               ");
      _string_builder.AppendLine("                          WHERE ptc_id = pt_id)                                 ");

      if (CashierSesssionId > 0)
      {
        _string_builder.AppendLine("          AND ao_cashier_session_id = @pCashierSesssionId                     ");
      }
      else
      {
        _string_builder.AppendLine("          AND pt_created >= @pDateFrom                                        ");
        _string_builder.AppendLine("          AND pt_created < @pDateTo                                           ");
      }
      _string_builder.AppendLine("        ) no_delivered,                                                         ");
      _string_builder.AppendLine("        (                                                                       ");
      // ISNULL turns an empty sum into 0 so that the addition with the next subquery does not
      // become NULL. The delivered amount has no ISNULL and is read as DBNull instead.
      _string_builder.AppendLine("          SELECT ISNULL(SUM(pt_total_amount),0)                                 ");
      _string_builder.AppendLine("          FROM pinpad_transactions                                              ");
      _string_builder.AppendLine("          INNER JOIN gui_users ON gu_user_id = pt_user_id                       ");
      _string_builder.AppendLine("          INNER JOIN account_operations ON ao_operation_id = pt_operation_id    ");
      _string_builder.AppendLine("          INNER JOIN pinpad_transactions_reconciliation ON ptc_id = pt_id       ");
      _string_builder.AppendLine("          WHERE pt_status = @pPinPadTransactionsStatus                          ");
      _string_builder.AppendLine("            AND ptc_reconciliate = 0                                            ");
      if (CashierSesssionId > 0)
      {
        _string_builder.AppendLine("          AND ao_cashier_session_id = @pCashierSesssionId                     ");
        }
      else
      {
        _string_builder.AppendLine("          AND pt_created >= @pDateFrom                                        ");
        _string_builder.AppendLine("          AND pt_created < @pDateTo                                           ");
        }
      _string_builder.AppendLine("        ) +                                                                     ");
      _string_builder.AppendLine("        (                                                                       ");
      _string_builder.AppendLine("          SELECT ISNULL(SUM(pt_total_amount),0)                                 ");
      _string_builder.AppendLine("          FROM pinpad_transactions                                              ");
      _string_builder.AppendLine("          INNER JOIN gui_users ON gu_user_id = pt_user_id                       ");
      _string_builder.AppendLine("          INNER JOIN account_operations ON ao_operation_id = pt_operation_id    ");
      _string_builder.AppendLine("          WHERE pt_status = @pPinPadTransactionsStatus                          ");
      _string_builder.AppendLine("            AND NOT EXISTS(SELECT 1                                             ");
      _string_builder.AppendLine("                          FROM pinpad_transactions_reconciliation               ");
      _string_builder.AppendLine("                          WHERE ptc_id = pt_id)                                 ");
      if (CashierSesssionId > 0)
      {
        _string_builder.AppendLine("          AND ao_cashier_session_id = @pCashierSesssionId                     ");
      }
      else
      {
        _string_builder.AppendLine("          AND pt_created >= @pDateFrom                                        ");
        _string_builder.AppendLine("          AND pt_created < @pDateTo                                           ");
        }
      _string_builder.AppendLine("        ) no_delivered_amount                                                   ");

      try
      {
        // DB_TRX supplies the connection and transaction; this query only reads, and nothing is
        // committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_string_builder.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Every subquery compares against this one approved-status parameter.
            _sql_cmd.Parameters.Add("@pPinPadTransactionsStatus", SqlDbType.Int).Value = MetaTransaction.STATUS.APPROVED;

            if (CashierSesssionId > 0)
            {
              _sql_cmd.Parameters.Add("@pCashierSesssionId", SqlDbType.BigInt).Value = CashierSesssionId;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
              _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
            }

            using (SqlDataReader _db_reader = _sql_cmd.ExecuteReader())
            {
              if (_db_reader.Read())
              {

                // Columns are read by position: 0 delivered, 1 delivered_amount, 2 no_delivered, 3
                // no_delivered_amount. COUNT yields int, so the counts take a direct cast, and
                // DBNull becomes 0.
                _vouchers_delivered = _db_reader[0] == DBNull.Value ? 0 : (int)_db_reader[0];
                _vouchers_no_delivered = _db_reader[2] == DBNull.Value ? 0 : (int)_db_reader[2];

                // When the session already has pinpad operations, the amounts stay 0 and the stats
                // fields below are overwritten with 0.
                if (!CashierSessionData.m_cashier_session_has_pinpad_operations)
                {
                  _vouchers_delivered_amount = _db_reader[1] == DBNull.Value ? 0 : Convert.ToDecimal(_db_reader[1]);
                  _vouchers_no_delivered_amount = _db_reader[3] == DBNull.Value ? 0 : Convert.ToDecimal(_db_reader[3]);
                }

                CashierSessionData.vouchers_delivered = _vouchers_delivered;
                CashierSessionData.vouchers_no_delivered = _vouchers_no_delivered;
                CashierSessionData.vouchers_delivered_amount = _vouchers_delivered_amount;
                CashierSessionData.vouchers_no_delivered_amount = _vouchers_no_delivered_amount;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // On failure CashierSessionData keeps its earlier values, because the assignments happen
        // only after a successful read.
        Log.Exception(ex);

      }
    }
    /// <summary>
    /// Loads the session's approved transactions whose pt_id has no reconciliation row, the
    /// movements not yet handled. The results are published through DtPinpad, Count and
    /// AmountTotal.
    /// </summary>
    public static void GetPinpanMovements(Int64 CashierSesssionId)
    {
      // Shared results are cleared first, so a failed or empty load leaves DtPinpad null and the
      // totals at 0 for InsertReconciliationMovements.
      Count = 0;
      AmountTotal = 0;
      DtPinpad = null;
      CountDelivered = 0;

      try
      {
        DataTable _dt = new DataTable();
        StringBuilder _string_builder;

        _string_builder = new StringBuilder();

        _string_builder.AppendLine("     SELECT                                                                     ");
        _string_builder.AppendLine("          T.pt_created,                                                         ");
        _string_builder.AppendLine("          T.pt_id,                                                              ");
        _string_builder.AppendLine("          T.pt_operation_id,                                                    ");
        _string_builder.AppendLine("          T.pt_total_amount,                                                    ");
        _string_builder.AppendLine("          T.pt_card_number,                                                     ");
        _string_builder.AppendLine("          U.gu_full_name,                                                       ");
        _string_builder.AppendLine("          U.gu_user_id                                                          ");
        _string_builder.AppendLine("     FROM pinpad_transactions T                                                 ");
        _string_builder.AppendLine("     INNER JOIN gui_users U                                                     ");
        _string_builder.AppendLine("          ON U.gu_user_id = T.pt_user_id                                        ");
        _string_builder.AppendLine("     INNER JOIN account_operations A                                            ");
        _string_builder.AppendLine("          ON A.ao_operation_id = T.pt_operation_id                              ");
        // The approved status goes into the SQL text as a number rather than as a parameter.
        _string_builder.AppendLine("     WHERE T.pt_status = " + MetaTransaction.STATUS.APPROVED.GetHashCode());
        _string_builder.AppendLine("     AND A.ao_cashier_session_id = @pCashierSessionId                           ");
        _string_builder.AppendLine("     AND NOT EXISTS(                                                            ");
        _string_builder.AppendLine("        SELECT 1 FROM pinpad_transactions_reconciliation WHERE ptc_id = T.pt_id ");
        _string_builder.AppendLine("     )                                                                          ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_string_builder.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Only the session id is a parameter; the selected columns include GU_USER_ID and
            // PT_ID, which the insert later maps from.
            _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSesssionId;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(_dt);
            }
          }
        }

        // SUM over an empty table, or over only null amounts, gives DBNull, so the reset values
        // stay. E.g. two rows of 100 and 50 give Count 2 and AmountTotal 150.
        if (_dt != null && _dt.Compute("SUM(pt_total_amount)", "") != DBNull.Value)
        {
          Count = _dt.Rows.Count;
          AmountTotal = Convert.ToDecimal(_dt.Compute("SUM(pt_total_amount)", ""));
          DtPinpad = _dt;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Counts the session's approved transactions whose reconciliation row has both
    /// ptc_reconciliate and ptc_drawal_status at 0, and stores the count in ToRecon.
    /// </summary>
    public static void GetPinpadMovementsNoReconciliated(Int64 CashierSesssionId)
    {
      // Cleared first so that a failed query leaves 0.
      ToRecon = 0;

      try
      {
        StringBuilder _string_builder;

        _string_builder = new StringBuilder();

        _string_builder.AppendLine("     SELECT                                                                     ");
        _string_builder.AppendLine("          COUNT(*)                                                              ");
        _string_builder.AppendLine("     FROM pinpad_transactions T                                                 ");
        _string_builder.AppendLine("     INNER JOIN gui_users U                                                     ");
        _string_builder.AppendLine("          ON U.gu_user_id = T.pt_user_id                                        ");
        _string_builder.AppendLine("     INNER JOIN account_operations A                                            ");
        _string_builder.AppendLine("          ON A.ao_operation_id = T.pt_operation_id                              ");
        _string_builder.AppendLine("     INNER JOIN pinpad_transactions_reconciliation R                            ");
        _string_builder.AppendLine("          ON R.ptc_id = T.pt_id                                                 ");
        _string_builder.AppendLine("     WHERE T.pt_status = " + MetaTransaction.STATUS.APPROVED.GetHashCode());
        _string_builder.AppendLine("     AND R.ptc_reconciliate = 0                                                 ");
        _string_builder.AppendLine("     AND R.ptc_drawal_status = 0                                                ");
        _string_builder.AppendLine("     AND A.ao_cashier_session_id = @pCashierSessionId                           ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_string_builder.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSesssionId;

            // COUNT(*) returns one int row even with no matches, so the cast sees 0 rather than
            // null.
            ToRecon = (int)_sql_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }
    /// <summary>
    /// Writes one PINPAD_TRANSACTIONS_RECONCILIATION row per DtPinpad row, so GetPinpanMovements
    /// must have run for the same session first. Returns true when there is nothing to insert, or
    /// when every insert succeeds and the transaction is committed; otherwise false.
    /// </summary>
    public static Boolean InsertReconciliationMovements(Int64 OperationId)
    {

      // The totals are cleared even if the insert later fails; DtPinpad itself is kept.
      Count = 0;
      AmountTotal = 0;

      try
      {
        StringBuilder _string_builder;

        _string_builder = new StringBuilder();

        // Nothing loaded means no work, and the call counts as a success.
        if (DtPinpad == null || DtPinpad.Rows.Count == 0)
        {
          return true;
        }
        // Rows filled by a data adapter are Unchanged; marking them Added makes Update run the
        // insert command for each of them.
        foreach (DataRow _dr in DtPinpad.Rows)
        {
          _dr.SetAdded();
        }
        using (DB_TRX _db_trx = new DB_TRX())
        {

          _string_builder.AppendLine(" INSERT INTO   PINPAD_TRANSACTIONS_RECONCILIATION ");
          _string_builder.AppendLine("             ( PTC_DRAWAL                         ");
          _string_builder.AppendLine("             , PTC_USER_ID                        ");
          _string_builder.AppendLine("             , PTC_ID                             ");
          _string_builder.AppendLine("             , PTC_RECONCILIATE                   ");
          _string_builder.AppendLine("             , PTC_DRAWAL_STATUS                  ");
          _string_builder.AppendLine("             , PTC_CODE                           ");
          _string_builder.AppendLine("             )                                    ");
          _string_builder.AppendLine("      VALUES                                      ");
          _string_builder.AppendLine("             (    @pDate                          ");
          _string_builder.AppendLine("             ,    @pUserID                        ");
          _string_builder.AppendLine("             ,    @pTransactionId                 ");
          _string_builder.AppendLine("             ,    @pReconciliate                  ");
          _string_builder.AppendLine("             ,    @pDrawalStatus                  ");
          _string_builder.AppendLine("             ,    @pOperationID                   ");
          _string_builder.AppendLine("             )                                    ");

          using (SqlCommand _command = new SqlCommand(_string_builder.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // User and transaction ids come from each row's GU_USER_ID and PT_ID columns. The
            // other values are the same for the whole batch, and OperationId lands in PTC_CODE,
            // the key DeleteReconciliationMovements deletes by.
            _command.Parameters.Add("@pUserID", SqlDbType.Int).SourceColumn = "GU_USER_ID";
            _command.Parameters.Add("@pTransactionId", SqlDbType.BigInt).SourceColumn = "PT_ID";
            _command.Parameters.Add("@pDate", SqlDbType.DateTime).Value = WGDB.Now;
            _command.Parameters.Add("@pReconciliate", SqlDbType.Bit).Value = Withdrawal.Reconciliated;
            _command.Parameters.Add("@pDrawalStatus", SqlDbType.Bit).Value = Withdrawal.Reconciliated;
            _command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

            using (SqlDataAdapter _adapter = new SqlDataAdapter())
            {
              _adapter.InsertCommand = _command;
              // Batching with an UpdateBatchSize above 1 needs UpdatedRowSource None or
              // OutputParameters; nothing is read back into the rows.
              _adapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
              _adapter.UpdateBatchSize = 500;
              // With ContinueUpdateOnError a failed row is flagged and skipped instead of
              // throwing, so the count check below decides the outcome.
              _adapter.ContinueUpdateOnError = true;

              // Update returns the number of rows that succeeded, and only a full match commits.
              // E.g. 499 of 500 rows gives false and the DB_TRX is disposed without Commit.
              if (_adapter.Update(DtPinpad) == DtPinpad.Rows.Count)
              {
                _db_trx.Commit();

                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }
    /// <summary>
    /// Deletes every reconciliation row whose ptc_code equals OperationCode, inside the caller's
    /// transaction; the caller commits or rolls back. Returns false without touching the database
    /// when TrxOk is false, false on an exception, and true otherwise, even when no row matched.
    /// </summary>
    public static Boolean DeleteReconciliationMovements(Int64 OperationCode, Boolean TrxOk, SqlTransaction SqlTrx)
    {
      if (!TrxOk)
      {
        return false;
      }
      try
      {
        StringBuilder _string_builder;
        _string_builder = new StringBuilder();
        _string_builder.AppendLine("  DELETE pinpad_transactions_reconciliation ");
        _string_builder.AppendLine("  WHERE ptc_code = @pOperationCode          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_string_builder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationCode", SqlDbType.BigInt).Value = OperationCode;
          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Sets CountDeliveredCutOff to the session's approved transactions with reconciliation flag 1.
    /// Sets CountNoDeliveredCutOff to those flagged 0 plus those with no reconciliation row yet.
    /// </summary>
    public static void GetPinpanMovementsCutOff(Int64 CashierSesssionId)
    {
      // Reset first so that a failed query leaves both counts at 0.
      CountDeliveredCutOff = 0;
      CountNoDeliveredCutOff = 0;

      try
      {
        DataTable _dt = new DataTable();
        StringBuilder _string_builder;
        _string_builder = new StringBuilder();
                              
        // Given counts only rows flagged 1. NoGiven adds two subqueries; e.g. 4 rows flagged 0 and
        // 1 new row give 5. COUNT over an empty set yields 0, so neither column is null.
        string _sql = @"SELECT (  
                     --// ENTREGADOS CORTE
                     SELECT                                                                     
                          COUNT(*)
                     FROM pinpad_transactions T                                                 
                      INNER JOIN gui_users U                                                     
                        ON U.gu_user_id = T.pt_user_id                                        
                      INNER JOIN account_operations A                                            
                        ON A.ao_operation_id = T.pt_operation_id                              
                      INNER JOIN pinpad_transactions_reconciliation R                            
                        ON R.ptc_id = T.pt_id                                                 
                     WHERE T.pt_status = " + MetaTransaction.STATUS.APPROVED.GetHashCode() + @"
                       AND R.ptc_reconciliate = 1 
                       AND A.ao_cashier_session_id = @pCashierSessionId
                  )Given, 
                  (
                     --// NO ENTREGADOS CORTE
                     SELECT                                                                     
                          COUNT(*) AS A
                     FROM pinpad_transactions T                                                 
                      INNER JOIN gui_users U                                                     
                        ON U.gu_user_id = T.pt_user_id                                        
                      INNER JOIN account_operations A                                            
                        ON A.ao_operation_id = T.pt_operation_id                              
                      INNER JOIN pinpad_transactions_reconciliation R                            
                        ON R.ptc_id = T.pt_id                                                 
                     WHERE T.pt_status = " + MetaTransaction.STATUS.APPROVED.GetHashCode() + @"
                       AND R.ptc_reconciliate = 0 
                       AND A.ao_cashier_session_id = @pCashierSessionId
                  ) +
                  (
                     --// NUEVOS MOVIMIENTOS
                     SELECT                                                                     
                          COUNT(*) AS B
                     FROM pinpad_transactions T                                                 
                      INNER JOIN gui_users U                                                     
                        ON U.gu_user_id = T.pt_user_id                                        
                      INNER JOIN account_operations A                                            
                        ON A.ao_operation_id = T.pt_operation_id                                                                    
                     WHERE T.pt_status = " + MetaTransaction.STATUS.APPROVED.GetHashCode() + @"
                       AND A.ao_cashier_session_id = @pCashierSessionId
                       AND NOT EXISTS(                                                           
                        SELECT 1 FROM pinpad_transactions_reconciliation WHERE ptc_id = T.pt_id
                      )   
                  )NoGiven ";
        
        _string_builder.Append(_sql);

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_string_builder.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSesssionId;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(_dt);
            }
          }
        }
        // The outer SELECT has no FROM, so a successful query returns exactly one row and Rows[0]
        // exists. The values pass through text into Convert.ToInt32.
        if (_dt != null)
        {
          CountDeliveredCutOff = Convert.ToInt32(_dt.Rows[0]["Given"].ToString().Trim());
          CountNoDeliveredCutOff = Convert.ToInt32(_dt.Rows[0]["NoGiven"].ToString().Trim());
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }
  }
}
