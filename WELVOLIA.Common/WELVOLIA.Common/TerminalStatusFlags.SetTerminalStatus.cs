// TerminalStatusFlags (part): an event of the terminal, as the terminal service (WCP) reports it, recorded in
// the terminal's event history (EVENT_HISTORY, read back by Cashier.EvOpGetDescription).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static partial class TerminalStatusFlags
  {
    // The terminal events recorded by SetTerminalStatus
    public enum WCP_TerminalEvent
    {
      ChangeStacker = 0
    } // WCP_TerminalEvent

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the event into the terminal's event history, as an operation event with its operation
    //          code (a stacker change: STACKER_CHANGED, no play session, no operation data).
    //
    // RETURNS: True: inserted. False: database error.
    //
    public static Boolean SetTerminalStatus(Int32 TerminalId, WCP_TerminalEvent TerminalEvent, SqlTransaction Trx)
    {
      StringBuilder _sb;
      EnumOperationCode _operation_code;

      switch (TerminalEvent)
      {
        case WCP_TerminalEvent.ChangeStacker:
          _operation_code = EnumOperationCode.STACKER_CHANGED;
          break;

        default:
          Log.Error(String.Format("TerminalStatusFlags.SetTerminalStatus: unknown event {0}. Terminal={1}", TerminalEvent, TerminalId));

          return false;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO EVENT_HISTORY ( EH_TERMINAL_ID     ");
        _sb.AppendLine("                           , EH_SESSION_ID      ");
        _sb.AppendLine("                           , EH_DATETIME        ");
        _sb.AppendLine("                           , EH_EVENT_TYPE      ");
        _sb.AppendLine("                           , EH_OPERATION_CODE  ");
        _sb.AppendLine("                           , EH_OPERATION_DATA) ");
        _sb.AppendLine("                    VALUES ( @pTerminalId       ");
        _sb.AppendLine("                           , 0                  ");
        _sb.AppendLine("                           , GETDATE()          ");
        _sb.AppendLine("                           , @pEventType        ");
        _sb.AppendLine("                           , @pOperationCode    ");
        _sb.AppendLine("                           , 0 )                ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pEventType", SqlDbType.Int).Value = (Int32)EnumEventType.Operation;
          _cmd.Parameters.Add("@pOperationCode", SqlDbType.Int).Value = (Int32)_operation_code;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("TerminalStatusFlags.SetTerminalStatus. TerminalId: " + TerminalId + ", Event: " + TerminalEvent);
        Log.Exception(_ex);
      }

      return false;
    } // SetTerminalStatus
  } // TerminalStatusFlags
}
