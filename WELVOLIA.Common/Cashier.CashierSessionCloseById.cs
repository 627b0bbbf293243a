// Closing a cashier session by its id once the caller has written its closing movements: the
// session becomes CLOSED with its closing date; a cage close also updates the cage system meters.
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
    // False when the session was not open or pending, or a step fails.
    public static Boolean CashierSessionCloseById(Int64 CashierSessionId, Int32 TerminalId, String TerminalName, SqlTransaction Trx, Boolean UpdateCageMeters = false)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                                 ");
      _sb.AppendLine("    SET   CS_STATUS       = @pClosed                       ");
      _sb.AppendLine("        , CS_CLOSING_DATE = GETDATE()                      ");
      _sb.AppendLine("  WHERE   CS_SESSION_ID   = @pSessionId                    ");
      _sb.AppendLine("    AND   CS_STATUS      IN (@pOpen, @pOpenPending, @pPendingClosing) ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pClosed", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.CLOSED;
          _cmd.Parameters.Add("@pOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
          _cmd.Parameters.Add("@pOpenPending", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN_PENDING;
          _cmd.Parameters.Add("@pPendingClosing", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.PENDING_CLOSING;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Warning(String.Format("CashierSessionCloseById: session {0} not closed (terminal {1} - {2}).", CashierSessionId, TerminalId, TerminalName));

            return false;
          }
        }

        if (UpdateCageMeters && Misc_Database.IsCageEnabled())
        {
          return CageMeters.CashierSessionClose_UpdateCageSystemMeters(CashierSessionId, Trx);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CashierSessionCloseById
  } // Cashier
}
