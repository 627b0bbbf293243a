/*
 * Reads and changes the status of one row in CASHIER_SESSIONS. Both methods run their SQL on the
 * connection and transaction the caller passes in and never commit, so the caller decides when a
 * change becomes durable. Failures are logged and turned into a false result instead of being
 * rethrown. The read method sets its out status to CLOSED before doing anything, so a caller must
 * test the Boolean before trusting the status.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Logger.PerformanceLog;

namespace WELVOLIA.Common.GamingHall
{
  public class CashierSession
  {
    public CashierSession()
    {
    }//CashierSession

    /// <summary>
    /// Gets the status of the cashier session
    /// </summary>
    /// <param name="CashierSessionId"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="CashierSessionStatus"></param>
    /// <returns></returns>
    public Boolean GetCashierSessionStatusById(Int64 CashierSessionId, SqlTransaction SqlTrx, out CASHIER_SESSION_STATUS CashierSessionStatus)
    {
      using (PerformanceMeter _p = new PerformanceMeter("getCashierSessionStatusById", false, true))
      {
        StringBuilder _sb;
        // Set before anything can fail so the out value is assigned on every path; an unknown
        // session id, a timeout or any error all return false with CLOSED here.
        CashierSessionStatus = CASHIER_SESSION_STATUS.CLOSED;

        try
        {
          _sb = new StringBuilder();
          _sb.AppendLine("   SELECT    CS_STATUS                    ");
          _sb.AppendLine("      FROM   CASHIER_SESSIONS             ");
          _sb.AppendLine("     WHERE   CS_SESSION_ID = @pSessionId  ");

          // A null SqlTrx throws here, inside the try, so it ends in the general catch with a
          // logged exception and a false result.
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_command.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
            {
              if (_sql_reader.Read())
              {
                // This is an unboxing cast, so it succeeds only when the column's CLR type equals
                // the enum's underlying type; otherwise the InvalidCastException reaches the
                // general catch and false is returned.
                CashierSessionStatus = (CASHIER_SESSION_STATUS)_sql_reader[0];

                return true;
              }
            }
          }
        }
        catch (SqlException _sql_ex)
        {
          // Number -2 is the SqlClient timeout code: timeouts return false without a log entry,
          // while other SQL errors are logged as warnings.
          if (_sql_ex.Number != -2)
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return false;
      }
    } // getCashierSessionStatusById

    /// <summary>
    /// Update cashier session status to collected 
    /// </summary>
    /// <param name="CashierSessionId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean UpdateCashierSessionToCollect(Int64 CashierSessionId, SqlTransaction SqlTrx)
    {
      using (PerformanceMeter _p = new PerformanceMeter("updateCashierSessionToCollect", false, true))
      {
        StringBuilder _sb;

        try
        {
          _sb = new StringBuilder();
          _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                            ");
          _sb.AppendLine("    SET   CS_STATUS           = @pStatus              ");
          _sb.AppendLine("  WHERE   CS_SESSION_ID       = @pCashierSessionId    ");

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
            _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.PENDING_CLOSING;
            // The affected row count is not checked, so an id that matches no row still returns
            // true.
            _sql_command.ExecuteNonQuery();
          }
          return true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return false;
      }
    } // UpdateCashierSessionToCollect
  }
}
