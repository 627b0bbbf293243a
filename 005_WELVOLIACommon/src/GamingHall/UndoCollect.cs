/*
 * Finds the three cashier movements tied to one money collection, and the cashier sessions that
 * own them, inside the caller's transaction. One query reads the CASHIER_MOVEMENTS rows whose
 * related id is the collection id and whose type is one of three movement kinds. Each row's
 * session id is kept in a local and its operation id goes into the result, by kind. The three
 * session ids are then resolved through Cashier.GetCashierSessionById on the same transaction.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GamingHall
{
  public class UndoCollect
  {

    /// <summary>
    /// Returns true only when exactly three rows matched and all three session lookups succeeded.
    /// On false the out object is still non-null, but its operation ids may be partly set and its
    /// sessions left empty. Errors are logged, not thrown.
    /// </summary>
    public Boolean GetSessionAndOperationsCollected(Int64 MoneyCollectionId, out SessionOperationCollectInfo SessionOperationCollectInfo, SqlTransaction Trx)
    {
      Int32 _num_operations_collected = 0;
      CashierSessionInfo _cashier_session_cashier;
      CashierSessionInfo _cashier_session_terminal_refill;
      CashierSessionInfo _cashier_session_terminal_collect;

      Int64 _session_cashier_collect=0;
      Int64 _session_terminal_collect=0;
      Int64 _session_terminal_refill = 0 ;

      SessionOperationCollectInfo = new SessionOperationCollectInfo();

      try
      {
        StringBuilder _sqlBuilder = new StringBuilder();

        _sqlBuilder.AppendLine("SELECT    CM_SESSION_ID                           ");
        _sqlBuilder.AppendLine("          , CM_OPERATION_ID                         ");
        _sqlBuilder.AppendLine("          , CM_TYPE                                 ");
        _sqlBuilder.AppendLine("  FROM    CASHIER_MOVEMENTS                       ");
        _sqlBuilder.AppendLine(" WHERE    CM_RELATED_ID = @pMoneyCollectionId     ");
        _sqlBuilder.AppendLine("   AND    CM_TYPE IN (@p1, @p2, @p3)              "); /* CASHIER_COLLECT_DROPBOX_TERMINAL_CAGE, TERMINAL_REFILL_HOPPER and CASHIER_MB_CASH_IN*/
        using (SqlCommand _sql_cmd = new SqlCommand(_sqlBuilder.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _sql_cmd.Parameters.Add("@p1", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.CASHIER_COLLECT_DROPBOX_TERMINAL_CAGE;
          _sql_cmd.Parameters.Add("@p2", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.TERMINAL_REFILL_HOPPER;
          _sql_cmd.Parameters.Add("@p3", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.MB_CASH_IN;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Each row is routed by its CM_TYPE. A repeated kind overwrites the earlier ids and
            // still adds to the counter, so the counter counts rows, not distinct kinds.
            while (_reader.Read())
            {
              //if is cashier
              if ((CASHIER_MOVEMENT)_reader[2] == CASHIER_MOVEMENT.CASHIER_COLLECT_DROPBOX_TERMINAL_CAGE)
              {
                _session_cashier_collect = (Int64)_reader[0];
                SessionOperationCollectInfo.OperationIdCashier = (Int64)_reader[1];
                _num_operations_collected++;

              }
              else // is TITO
              {
                if ((CASHIER_MOVEMENT)_reader[2] == CASHIER_MOVEMENT.TERMINAL_REFILL_HOPPER)
                {
                  _session_terminal_refill = (Int64)_reader[0];
                  SessionOperationCollectInfo.OperationIdTerminalRefill = (Int64)_reader[1];
                  _num_operations_collected++;


                }
                else
                {
                  // Any row that is not one of the two kinds tested above lands here, which with
                  // this query means MB_CASH_IN. It fills the terminal-collect slot.
                  _session_terminal_collect = (Int64)_reader[0];
                  SessionOperationCollectInfo.OperationIdTerminalCollect = (Int64)_reader[1];
                  _num_operations_collected++;
                }
              }
            }
          }
        }

        // The || operator short-circuits, so one failed lookup skips the remaining ones. The row
        // count is tested only after all three lookups have run. A session id that no row supplied
        // stays 0 and is still passed to its lookup.
        if (!Cashier.GetCashierSessionById(_session_cashier_collect, out _cashier_session_cashier, Trx) ||
          !Cashier.GetCashierSessionById(_session_terminal_refill, out _cashier_session_terminal_refill, Trx) ||
          !Cashier.GetCashierSessionById(_session_terminal_collect, out _cashier_session_terminal_collect, Trx) ||
          _num_operations_collected != 3)
        {
          return false;
        }

        SessionOperationCollectInfo.CashierSessionCashier = _cashier_session_cashier;
        SessionOperationCollectInfo.CashierSessionTerminalRefill = _cashier_session_terminal_refill;
        SessionOperationCollectInfo.CashierSessionTerminalCollect = _cashier_session_terminal_collect;
        return true;

      }
      catch (SqlException _ex)
      {
        // A SqlException numbered -2 ends in false without any log entry. Any other number is
        // logged as a warning together with its stack trace.
        if (_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number.ToString() + ". " + _ex.Message.ToString() + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        // Non-SQL failures, such as a column whose value does not match its cast, are logged and
        // end in false.
        Log.Exception(_ex);
      }

      return false;
    }

  }
}
