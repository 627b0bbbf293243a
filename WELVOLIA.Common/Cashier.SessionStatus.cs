// The status of a cashier session (CASHIER_SESSIONS.CS_STATUS) as the terminal collections read
// and set it, and the venue of a cashier terminal (its bank's venue).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Boolean IsSessionOpen(Int64 CashierSessionId, SqlTransaction Trx)
    {
      CASHIER_SESSION_STATUS _status;

      // This counts only OPEN as open: OPEN_PENDING and PENDING_CLOSING give false, as does a
      // session that can't be read.
      return ReadSessionStatus(CashierSessionId, Trx, out _status) && _status == CASHIER_SESSION_STATUS.OPEN;
    } // IsSessionOpen

    // Open, or open but waiting for its collection or its close.
    public static Boolean IsSessionOpenOrPending(Int64 CashierSessionId, SqlTransaction Trx)
    {
      CASHIER_SESSION_STATUS _status;

      // A missing or unreadable session is reported as not open or pending.
      if (!ReadSessionStatus(CashierSessionId, Trx, out _status))
      {
        return false;
      }

      // These are the three statuses that CashierSessionCloseById accepts, so a session that
      // passes this check can still be closed by it.
      return _status == CASHIER_SESSION_STATUS.OPEN
          || _status == CASHIER_SESSION_STATUS.OPEN_PENDING
          || _status == CASHIER_SESSION_STATUS.PENDING_CLOSING;
    } // IsSessionOpenOrPending

    // An open session waits for its close (PENDING_CLOSING); false when it was not open.
    public static Boolean SetCashierSessionToPending(Int64 CashierSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   CASHIER_SESSIONS            ");
      _sb.AppendLine("    SET   CS_STATUS     = @pPending   ");
      _sb.AppendLine("  WHERE   CS_SESSION_ID = @pSessionId ");
      // Because the update matches only an OPEN row, a session that is already pending, closed or
      // missing is left unchanged and false is returned; calling this twice gives true, then
      // false.
      _sb.AppendLine("    AND   CS_STATUS     = @pOpen      ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPending", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.PENDING_CLOSING;
          _cmd.Parameters.Add("@pOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          // The result is true only when exactly one row moved from OPEN to PENDING_CLOSING.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SetCashierSessionToPending

    public static Int32 GetVenueIdFromCashierTerminal(Int32 TerminalId)
    {
      // This overload opens its own transaction and never commits it, because it is used only to
      // read.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetVenueIdFromCashierTerminal(TerminalId, _db_trx.SqlTransaction);
      }
    } // GetVenueIdFromCashierTerminal

    // The venue of the terminal's bank; 0 when it has none.
    public static Int32 GetVenueIdFromCashierTerminal(Int32 TerminalId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _venue_id;

      _sb = new StringBuilder();
      // There is TOP 1 with no ORDER BY: if the join yields more than one venue row for the bank,
      // one of them is taken with no set order.
      _sb.AppendLine("     SELECT   TOP 1 VE_VENUE_ID                       ");
      _sb.AppendLine("       FROM   CASHIER_TERMINALS                       ");
      _sb.AppendLine(" INNER JOIN   DBO.FN_GETBANKAREAVENUEINFO(NULL)       ");
      _sb.AppendLine("         ON   BK_BANK_ID = CT_BANK_ID                 ");
      _sb.AppendLine("      WHERE   CT_CASHIER_ID = @pTerminalId            ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _venue_id = _cmd.ExecuteScalar();
        }

        // A terminal with no row or no bank venue gives 0, the same value an exception gives, so
        // callers cannot tell the two cases apart.
        return (_venue_id == null || _venue_id == DBNull.Value) ? 0 : Convert.ToInt32(_venue_id);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // GetVenueIdFromCashierTerminal

    private static Boolean ReadSessionStatus(Int64 CashierSessionId, SqlTransaction Trx, out CASHIER_SESSION_STATUS Status)
    {
      Object _status;

      // Status starts as CLOSED, so every false return leaves it CLOSED; callers test the returned
      // flag before trusting it.
      Status = CASHIER_SESSION_STATUS.CLOSED;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT CS_STATUS FROM CASHIER_SESSIONS WHERE CS_SESSION_ID = @pSessionId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _status = _cmd.ExecuteScalar();
        }

        // ExecuteScalar gives null when no session row exists and DBNull when CS_STATUS is null;
        // in both cases the status is unknown and false is returned.
        if (_status == null || _status == DBNull.Value)
        {
          return false;
        }

        // The stored integer is cast to the enum without checking that it names a defined status.
        Status = (CASHIER_SESSION_STATUS)Convert.ToInt32(_status);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadSessionStatus
  } // Cashier
}
