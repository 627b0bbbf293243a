// Cashier (part): the terminal side (WCP) of a stacker change: the terminal's system cashier session put in
// pending closing, so that the collection of the new stacker opens in a new session.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The last session of UserId (0: the terminals' system user, SYS_TITA) on the cashier terminal bound
    //          to the gaming terminal, OPEN or PENDING_CLOSING, made to wait for its close.
    //
    // RETURNS: OK: an OPEN session moved to PENDING_CLOSING, or one already pending closing whose stacker is still
    //              in (its collection still OPEN).
    //          PENDING_CLOSE: the session is pending closing and its stacker was already taken out.
    //          NOT_CLOSED: the OPEN session could not be moved. NO_SESSION_ASSIGNED: no such session.
    //          ErrorCloseSessionPendingClosing: database error.
    //
    public static MB_CASHIER_SESSION_CLOSE_STATUS WCPCashierSessionPendingClosing(Int32 TerminalId, SqlTransaction Trx, Int32 UserId = 0)
    {
      StringBuilder _sb;
      Int64 _session_id;
      CASHIER_SESSION_STATUS _status;
      Int32 _open_collections;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("     SELECT   TOP 1 CS.CS_SESSION_ID                                   ");
        _sb.AppendLine("            , CS.CS_STATUS                                             ");
        _sb.AppendLine("            , ( SELECT   COUNT(*)                                      ");
        _sb.AppendLine("                  FROM   MONEY_COLLECTIONS                             ");
        _sb.AppendLine("                 WHERE   MC_CASHIER_SESSION_ID = CS.CS_SESSION_ID      ");
        _sb.AppendLine("                   AND   MC_STATUS             = @pCollectionOpen )    ");
        _sb.AppendLine("       FROM   CASHIER_TERMINALS CT                                     ");
        _sb.AppendLine(" INNER JOIN   CASHIER_SESSIONS CS                                      ");
        _sb.AppendLine("         ON   CS.CS_CASHIER_ID = CT.CT_CASHIER_ID                      ");
        _sb.AppendLine("      WHERE   CT.CT_TERMINAL_ID = @pTerminalId                         ");
        if (UserId == 0)
        {
          _sb.AppendLine("        AND   CS.CS_USER_ID IN ( SELECT   GU_USER_ID                   ");
          _sb.AppendLine("                                   FROM   GUI_USERS                    ");
          _sb.AppendLine("                                  WHERE   GU_USER_TYPE = @pUserType )  ");
        }
        else
        {
          _sb.AppendLine("        AND   CS.CS_USER_ID     = @pUserId                             ");
        }
        _sb.AppendLine("        AND   CS.CS_STATUS     IN (@pOpen, @pPendingClosing)           ");
        _sb.AppendLine("   ORDER BY   CS.CS_SESSION_ID DESC                                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCollectionOpen", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _cmd.Parameters.Add("@pUserType", SqlDbType.Int).Value = (Int32)GU_USER_TYPE.SYS_TITA;
          _cmd.Parameters.Add("@pOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
          _cmd.Parameters.Add("@pPendingClosing", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.PENDING_CLOSING;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return MB_CASHIER_SESSION_CLOSE_STATUS.NO_SESSION_ASSIGNED;
            }

            _session_id = _reader.GetInt64(0);
            _status = (CASHIER_SESSION_STATUS)_reader.GetInt32(1);
            _open_collections = _reader.GetInt32(2);
          }
        }

        if (_status == CASHIER_SESSION_STATUS.PENDING_CLOSING)
        {
          return _open_collections > 0 ? MB_CASHIER_SESSION_CLOSE_STATUS.OK : MB_CASHIER_SESSION_CLOSE_STATUS.PENDING_CLOSE;
        }

        if (!SetCashierSessionToPending(_session_id, Trx))
        {
          Log.Error(String.Format("Cashier.WCPCashierSessionPendingClosing: session not moved to pending closing. Terminal={0}, Session={1}", TerminalId, _session_id));

          return MB_CASHIER_SESSION_CLOSE_STATUS.NOT_CLOSED;
        }

        return MB_CASHIER_SESSION_CLOSE_STATUS.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return MB_CASHIER_SESSION_CLOSE_STATUS.ErrorCloseSessionPendingClosing;
    } // WCPCashierSessionPendingClosing
  } // Cashier
}
