/*
 * Decides whether to ask a gaming terminal to change its stacker after certain SAS exceptions, and
 * queues the request as a WCP command. The public entry checks a general-param switch and an hour
 * window, then maps the exception to a reason. The private overload skips the request when a money
 * collection was opened, or a matching command is still pending, within the configured minutes.
 * Both helper queries run in the caller's transaction and report query success separately from
 * what they found.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ChangeStacker
  {
    #region Public Methods

    public static Boolean ConditionallyRequestChangeStacker(Int32 TerminalId, UInt32 SasException, SqlTransaction Trx)
    {

      // When the feature is off, the method returns true without doing anything, so callers see
      // success.
      if (!GeneralParam.GetBoolean("StackerChange", "OnSasException.Enabled", false))
      {
        return true;
      }

      // From defaults to 6 and To to 9, and the bounds passed keep To above From. The request goes
      // ahead only when From <= current hour < To, so with 6 and 9, hours 6, 7 and 8 qualify and
      // 9:00 does not.
      int _from_time = GeneralParam.GetInt32("StackerChange", "OnSasException.From", 6, 0, 23);
      int _to_time   = GeneralParam.GetInt32("StackerChange", "OnSasException.To", 9, _from_time + 1, 24);

      // The hour comes from this process's local clock, while the recent-activity queries use the
      // database server's GETDATE().
      if (_from_time > DateTime.Now.Hour || DateTime.Now.Hour >= _to_time)
      {
        return true;
      }

      string _exception;

      // Only the cardbox removed and cardbox installed codes lead to a request; any other code
      // returns false.
      switch (SasException)
      {
        case (UInt32)TYPE_SAS_EXCEPTION.C_0x001B_CARDBOX_REMOVED:
          _exception = "Cardbox removed";
          break;
        case (UInt32)TYPE_SAS_EXCEPTION.C_0x001C_CARDBOX_INSTALLED:
          _exception = "Cardbox installed";
          break;
        default:
          return false;
      }

      return ConditionallyRequestChangeStacker(TerminalId, _exception, Trx);

    }  // ConditionallyRequestChangeStacker

    /// <summary>
    /// Request change to terminal if applicable.
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="Reason"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private static Boolean ConditionallyRequestChangeStacker(Int32 TerminalId, String Reason, SqlTransaction Trx)
    {
      try
      {
        Boolean _changed_recently;
        Boolean _command_send_recently;

        // A query error in either helper aborts with false, and a recent finding returns true
        // without sending. GeneralParamMinutes is read again for each check.
        if (!ChangeStacker.StackerChangedInTheLastMinutes(TerminalId, ChangeStacker.GeneralParamMinutes(), Trx, out _changed_recently))
        {
          Log.Error("Calling StackChangedInTheLastMinutes.");
          return false;
        }

        if (_changed_recently)
        {
          Log.Warning("Change Stacker Ignored. Recently done.");
          return true;
        }

        if (!ChangeStacker.CommandSendInTheLastMinutes(TerminalId, ChangeStacker.GeneralParamMinutes(), Trx, out _command_send_recently))
        {
          Log.Error("Calling CommandSendInTheLastMinutes.");
          return false;
        }

        if (_command_send_recently)
        {
          Log.Warning("Change Stacker Ignored. Recently send command.");
          return true;
        }

        // The command is queued with an empty parameter string. While it stays pending,
        // CommandSendInTheLastMinutes finds it and blocks repeats.
        if (!WcpCommands.InsertWcpCommand(TerminalId, WCP_CommandCode.ChangeStackerHandOperation, "", Trx))
        {
          Log.Error("Error Calling InsertWcpCommand.");
          return false;
        }
        Log.Message(String.Format("EGM Id:{0}, STACKER CHANGE REQUESTED, Reason: {1} ", TerminalId, Reason));

      }
      catch (Exception _ex)
      {
        Log.Message(String.Format("EGM Id:{0}, STACKER CHANGE FAILED, Reason: {1} ", TerminalId, Reason));
        Log.Exception(_ex);

        return false;
      }

      return true;

    } // ConditionallyRequestChangeStacker

    /// <summary>
    /// Sets ChangedRecently when an open money collection exists for the terminal within Min
    /// minutes. The out value starts as false, so it stays false if the query throws.
    /// </summary>
    public static Boolean StackerChangedInTheLastMinutes(Int32 TerminalId, Int32 Min, SqlTransaction Trx, out Boolean ChangedRecently)
    {
      StringBuilder _sb = new StringBuilder();
      ChangedRecently = false;

      try
      {
        _sb.AppendLine("  SELECT  MC_COLLECTION_ID");
        _sb.AppendLine("    FROM  MONEY_COLLECTIONS");
        _sb.AppendLine("   WHERE  MC_STATUS      = @pMCStatus");
        _sb.AppendLine("     AND  MC_TERMINAL_ID = @pTID");
        // DATEDIFF counts minute boundaries crossed. With Min 5, a collection at 10:00:00 still
        // matches at 10:05:59, almost six minutes later.
        _sb.AppendLine("     AND  DATEDIFF(MINUTE, MC_DATETIME, GETDATE()) <= @pMin");
        _sb.AppendLine("ORDER BY  MC_TERMINAL_ID");
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pMCStatus", SqlDbType.Int).Value    = TITO_MONEY_COLLECTION_STATUS.OPEN;
          _cmd.Parameters.Add("@pTID", SqlDbType.BigInt).Value      = TerminalId;
          _cmd.Parameters.Add("@pMin", SqlDbType.Int).Value         = Min;

          // ExecuteScalar gives null when no row matches, so any matching row sets the flag.
          if (_cmd.ExecuteScalar()!=null)
          {
            ChangedRecently = true;
          }
          else
          {
            ChangedRecently = false;
          }
        }

        return true;
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } // Stacker_Changed_In_The_Last_Minutes

    public static Boolean CommandSendInTheLastMinutes(Int32 TerminalId, Int32 Min, SqlTransaction Trx, out Boolean SendRecently)
    {
      StringBuilder _sb = new StringBuilder();
      SendRecently = false;

      try
      {
        _sb.AppendLine("  SELECT  CMD_ID");
        _sb.AppendLine("    FROM  WCP_COMMANDS");
        _sb.AppendLine("   WHERE  CMD_TERMINAL_ID = @pTID");
        // Only change-stacker commands still Pending count. A command that has left that status
        // within the window does not block a new request.
        _sb.AppendLine("     AND  DATEDIFF(MINUTE, CMD_CREATED, GETDATE()) <= @pMin");
        _sb.AppendLine("     AND  CMD_CODE = @pCode ");
        _sb.AppendLine("     AND  CMD_STATUS = @pCmdStatus ");
        _sb.AppendLine("ORDER BY  CMD_ID");
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTID",              SqlDbType.BigInt).Value  = TerminalId;
          _cmd.Parameters.Add("@pMin",              SqlDbType.Int).Value     = Min;
          _cmd.Parameters.Add("@pCode",             SqlDbType.Int).Value     = WCP_CommandCode.ChangeStackerHandOperation;
          _cmd.Parameters.Add("@pCmdStatus",        SqlDbType.Int).Value     = WCP_CommandStatus.Pending;
        
          if (_cmd.ExecuteScalar() != null)
          {
            SendRecently = true;
          }
          else
          {
            SendRecently = false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } // CommandSendInTheLastMinutes

    /// <summary>
    /// Sets the window in minutes for both recent-activity checks, with a default of 5 and with 1
    /// and 60 passed as bounds.
    /// </summary>
    public static Int32 GeneralParamMinutes()
    {
      return GeneralParam.GetInt32("StackerChange", "MinIntervalMinutes", 5, 1, 60);
    } // General_Param_Minutes

    #endregion

  } // ChangeStacker 

} // WELVOLIA.Common
