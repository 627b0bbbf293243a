/*
 * Gathers, for one money collection, the cashier movements linked to it through CM_RELATED_ID:
 * cash in, terminal refill and terminal collection. It also gathers the cashier sessions those
 * movements belong to. GetSessionAndOperationsCollected reads the movements on the caller's
 * transaction and keeps the operation id and session id for each type. It then loads each session
 * through Cashier.GetCashierSessionById. It returns true only when three matching rows were read
 * and all three session lookups succeed, and the results come back in SessionOperationCollectInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingHall
{
  public class UndoCollect
  {
    /// <summary>
    /// SqlClient reports a client timeout as number -2, and timeouts are not logged.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    public bool GetSessionAndOperationsCollected(Int64 MoneyCollectionId, out SessionOperationCollectInfo SessionOperationCollectInfo, SqlTransaction Trx)
    {
      // Counts matching rows, not distinct types. A repeated type overwrites the ids stored
      // earlier and still adds to the count.
      Int32 _iOperations = 0;
      CashierSessionInfo _info_cashier;
      CashierSessionInfo _info_terminal_collect;
      CashierSessionInfo _info_terminal_refill;
      Int64 _session_id_cashier = 0;
      Int64 _session_id_terminal_collect = 0;
      Int64 _session_id_terminal_refill = 0;
      // Created up front so the out value is never null. On failure it may still hold the
      // operation ids read so far.
      SessionOperationCollectInfo = new SessionOperationCollectInfo();
      
      try
      {
        StringBuilder _sql_sb_operations;
        
        _sql_sb_operations = new StringBuilder();
        _sql_sb_operations.AppendLine("SELECT    CM_SESSION_ID                           ");
        _sql_sb_operations.AppendLine("\t\t    , CM_OPERATION_ID                         ");
        _sql_sb_operations.AppendLine("\t\t    , CM_TYPE                                 ");
        _sql_sb_operations.AppendLine("  FROM    CASHIER_MOVEMENTS                       ");
        _sql_sb_operations.AppendLine(" WHERE    CM_RELATED_ID = @pMoneyCollectionId     ");
        _sql_sb_operations.AppendLine("   AND    CM_TYPE IN (@p1, @p2, @p3)              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb_operations.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _sql_cmd.Parameters.Add("@p1", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_IN;
          _sql_cmd.Parameters.Add("@p2", SqlDbType.Int).Value = CASHIER_MOVEMENT.TERMINAL_REFILL;
          _sql_cmd.Parameters.Add("@p3", SqlDbType.Int).Value = CASHIER_MOVEMENT.TERMINAL_COLLECTION;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // Columns are read by position: 0 is the session id, 1 the operation id and 2 the
              // movement type.
              if ((CASHIER_MOVEMENT)_sql_reader[2] == CASHIER_MOVEMENT.CASH_IN)
              {
                _session_id_cashier = (Int64)_sql_reader[0];
                SessionOperationCollectInfo.OperationIdCashier = (Int64)_sql_reader[1];
                _iOperations++;
              }

              if ((CASHIER_MOVEMENT)_sql_reader[2] == CASHIER_MOVEMENT.TERMINAL_REFILL)
              {
                _session_id_terminal_refill = (Int64)_sql_reader[0];
                SessionOperationCollectInfo.OperationIdTerminalRefill = (Int64)_sql_reader[1];
                _iOperations++;
              }

              if ((CASHIER_MOVEMENT)_sql_reader[2] == CASHIER_MOVEMENT.TERMINAL_COLLECTION)
              {
                _session_id_terminal_collect = (Int64)_sql_reader[0];
                SessionOperationCollectInfo.OperationIdTerminalCollect = (Int64)_sql_reader[1];
                _iOperations++;
              }
            }
          }
        }

        // The conditions short-circuit in order, so the session lookups run before the count check
        // and the first failure stops the rest. A type that never appeared keeps session id 0.
        if (!Cashier.GetCashierSessionById(_session_id_cashier, out _info_cashier, Trx)
          || !Cashier.GetCashierSessionById(_session_id_terminal_refill, out _info_terminal_refill, Trx)
          || !Cashier.GetCashierSessionById(_session_id_terminal_collect, out _info_terminal_collect, Trx)
          || _iOperations != 3)
        {
          return false;
        }

        // The sessions are attached only when every check has passed.
        SessionOperationCollectInfo.CashierSessionCashier = _info_cashier;
        SessionOperationCollectInfo.CashierSessionTerminalRefill = _info_terminal_refill;
        SessionOperationCollectInfo.CashierSessionTerminalCollect = _info_terminal_collect;

        return true;
      }
      catch (SqlException _ex)
      {
        // TIMEOUT
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          // The log includes the error number, the message and the stack trace.
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
    }

      return false;
} // GetSessionAndOperationsCollected
  }

  /// <summary>
  /// Result holder that pairs each of the three movement types with its operation id and cashier
  /// session.
  /// </summary>
  public class SessionOperationCollectInfo
  {
    #region "Properties"

    public CashierSessionInfo CashierSessionTerminalCollect { get; set; }
    public CashierSessionInfo CashierSessionTerminalRefill { get; set; }
    public CashierSessionInfo CashierSessionCashier { get; set; }
    public Int64 OperationIdTerminalCollect { get; set; }
    public Int64 OperationIdTerminalRefill { get; set; }
    public Int64 OperationIdCashier { get; set; }

    #endregion

  }
}
