// Cashier (part): the cashier session of a gaming terminal, through the cashier terminal bound to
// it (CASHIER_TERMINALS.CT_TERMINAL_ID), as the rest of Cashier finds it.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The cashier session in Status of the gaming terminal's cashier terminal for the
    //          system user of UserType; false when the user or the session can't be found.
    //
    public static Boolean GetCashierSessionFromTerminal(Int32 TerminalId, GU_USER_TYPE UserType, CASHIER_SESSION_STATUS Status, out CashierSessionInfo CashierSession, SqlTransaction SqlTrx)
    {
      Int32 _user_id;
      String _user_name;

      CashierSession = null;

      if (!GetSystemUser(UserType, SqlTrx, out _user_id, out _user_name))
      {
        return false;
      }

      return GetCashierSessionFromTerminal(TerminalId, _user_id, Status, out CashierSession, SqlTrx);
    } // GetCashierSessionFromTerminal

    //------------------------------------------------------------------------------
    // PURPOSE: The last cashier session in Status of UserId on the cashier terminal bound to the
    //          gaming terminal; false when there is none.
    //
    public static Boolean GetCashierSessionFromTerminal(Int32 TerminalId, Int32 UserId, CASHIER_SESSION_STATUS Status, out CashierSessionInfo CashierSession, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Object _session_id;

      CashierSession = null;

      _sb = new StringBuilder();
      _sb.AppendLine("     SELECT   TOP 1 CS.CS_SESSION_ID                  ");
      _sb.AppendLine("       FROM   CASHIER_TERMINALS CT                    ");
      _sb.AppendLine(" INNER JOIN   CASHIER_SESSIONS CS                     ");
      _sb.AppendLine("         ON   CS.CS_CASHIER_ID = CT.CT_CASHIER_ID     ");
      _sb.AppendLine("      WHERE   CT.CT_TERMINAL_ID = @pTerminalId        ");
      _sb.AppendLine("        AND   CS.CS_USER_ID     = @pUserId            ");
      _sb.AppendLine("        AND   CS.CS_STATUS      = @pStatus            ");
      _sb.AppendLine("   ORDER BY   CS.CS_SESSION_ID DESC                   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          _session_id = _cmd.ExecuteScalar();
        }

        if (_session_id == null || _session_id == DBNull.Value)
        {
          return false;
        }

        return GetCashierSessionById(Convert.ToInt64(_session_id), out CashierSession, SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCashierSessionFromTerminal

    #endregion
  } // Cashier
}
