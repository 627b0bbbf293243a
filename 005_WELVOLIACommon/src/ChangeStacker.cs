/*
 * Decides whether to queue a RequestChangeStacker WCP command for a terminal after a SAS
 * exception. The public entry checks an enable flag, a window of hours and the exception code,
 * then passes a reason to the private overload. That overload skips the request if the terminal
 * has an open money collection, or a RepliedOk request command, within the configured minute
 * interval. Otherwise it inserts the command, and all queries share the caller's transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public class ChangeStacker
  {
    /// <summary>
    /// It returns true when the feature is off or the hour is outside the window, so "nothing to
    /// do" is not an error. Codes other than 27 and 28 give false.
    /// </summary>
    public static Boolean ConditionallyRequestChangeStacker(Int32 TerminalId, UInt32 SasException, SqlTransaction Trx)
    {
      String _reason;

      // No enabled.
      if (!GeneralParam.GetBoolean("StackerChange", "OnSasException.Enabled", false))
      {
        return true;
      }

      // No time range.
      if (GeneralParam.GetInt32("StackerChange", "OnSasException.From", 6, 0, 23) > DateTime.Now.Hour
        || DateTime.Now.Hour >= GeneralParam.GetInt32("StackerChange", "OnSasException.To", 9,
                                                        GeneralParam.GetInt32("StackerChange", "OnSasException.From", 6, 0, 23) + 1, 24))
      {
        return true;
      }

      // Only codes 27 and 28 lead to a request, and each has its own reason text for the log.
      switch (SasException)
      {

        case 27: _reason = "Cardbox removed";
          break;

        case 28: _reason = "Cardbox installed";
          break;

        default:
          return false;
      }

      return ConditionallyRequestChangeStacker(TerminalId, _reason, Trx);

    }

    // PURPOSE : Insert Wcp Command RequestChangeStacker.
    //
    //  PARAMS :
    //      - INPUT :
    //          - TerminalId
    //          - Reason
    //
    // RETURNS :
    //      - True: ok. False: on error.
    //

    ///<summary>
    ///A money collection is requested if there is no collection recently.
    ///Validations:
    ///  1 - Periodic validation: It avoids making two withdrawals in a short time period. General Parameter "StackerChange.MinIntervalMinutes" to indicate minutes.
    ///  2 - It avoids sending the same command again within the same period.
    /// </summary>
    private static Boolean ConditionallyRequestChangeStacker(Int32 TerminalId, String Reason, SqlTransaction Trx)
    {
      try
      {

        // Both checks use the interval from GeneralParamMinutes. A failed query gives false,
        // whereas a recent collection or command gives true, since skipping is an expected
        // outcome.
        if (!StackerChangedInTheLastMinutes(TerminalId, GeneralParamMinutes(), Trx, out bool _changedRecently))
        {
          Log.Error("Calling StackChangedInTheLastMinutes.");

          return false;
        }

        if (_changedRecently)
        {
          Log.Warning("Change Stacker Ignored. Recently done.");

          return true;
        }

        if (!CommandSendInTheLastMinutes(TerminalId, GeneralParamMinutes(), Trx, out bool _sendRecently))
        {
          Log.Error("Calling CommandSendInTheLastMinutes.");

          return false;
        }

        if (_sendRecently)
        {
          Log.Warning("Change Stacker Ignored. Recently send command.");

          return true;
        }

        // This point is reached only when neither check found anything recent. The command is
        // queued with an empty parameter string.
        if (!WcpCommands.InsertWcpCommand(TerminalId, WCP_CommandCode.RequestChangeStacker, "", Trx))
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
    }



    /// <summary>
    /// Returns if a terminal has an open money collection created in the last Min minutes.
    /// </summary>
    public static Boolean StackerChangedInTheLastMinutes(Int32 TerminalId, Int32 Min, SqlTransaction Trx, out Boolean ChangedRecently)
    {
      StringBuilder _sql_mc_str;

      // ChangedRecently is also false when the query fails, so callers must check the return value
      // before trusting it.
      ChangedRecently = false;

      try
      {
        _sql_mc_str = new StringBuilder();

        _sql_mc_str.AppendLine("  SELECT  MC_COLLECTION_ID");
        _sql_mc_str.AppendLine("    FROM  MONEY_COLLECTIONS");
        _sql_mc_str.AppendLine("   WHERE  MC_STATUS      = @pMCStatus");
        _sql_mc_str.AppendLine("     AND  MC_TERMINAL_ID = @pTID");
        // DATEDIFF(MINUTE) counts minute boundaries crossed. With Min 5, a collection at 10:00:00
        // or at 10:00:59 matches until 10:05:59. GETDATE uses the database server clock, whereas
        // the hour window above uses the application's clock.
        _sql_mc_str.AppendLine("     AND  DATEDIFF(MINUTE, MC_DATETIME, GETDATE()) <= @pMin");
        _sql_mc_str.AppendLine("ORDER BY  MC_TERMINAL_ID");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_mc_str.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMCStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
          _sql_cmd.Parameters.Add("@pTID", SqlDbType.BigInt).Value = TerminalId;


          _sql_cmd.Parameters.Add("@pMin", SqlDbType.Int).Value = Min;

          // Any returned row counts, because ExecuteScalar gives null only when the query yields
          // no rows.
          if (_sql_cmd.ExecuteScalar() != null)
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
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Checks if a stacker change command has been sent in the last Min minutes.
    /// </summary>
    public static Boolean CommandSendInTheLastMinutes(Int32 TerminalId, Int32 Min, SqlTransaction Trx, out Boolean SendRecently)
    {
      StringBuilder _sql_mc_str;

      SendRecently = false;

      try
      {
        _sql_mc_str = new StringBuilder();

        _sql_mc_str.AppendLine("  SELECT  CMD_ID");
        _sql_mc_str.AppendLine("    FROM  WCP_COMMANDS");
        _sql_mc_str.AppendLine("   WHERE  CMD_TERMINAL_ID = @pTID");
        // Minutes are counted the same way as in the collection check. Only RequestChangeStacker
        // commands with status RepliedOk count, so pending or failed commands do not block a new
        // request.
        _sql_mc_str.AppendLine("     AND  DATEDIFF(MINUTE, CMD_CREATED, GETDATE()) <= @pMin");
        _sql_mc_str.AppendLine("     AND  CMD_CODE = @pCode ");
        _sql_mc_str.AppendLine("     AND  CMD_STATUS = @pCmdStatus ");
        _sql_mc_str.AppendLine("ORDER BY  CMD_ID");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_mc_str.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTID", SqlDbType.BigInt).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pMin", SqlDbType.Int).Value = Min;

          _sql_cmd.Parameters.Add("@pCode", SqlDbType.Int).Value = WCP_CommandCode.RequestChangeStacker;

          _sql_cmd.Parameters.Add("@pCmdStatus", SqlDbType.Int).Value = WCP_CommandStatus.RepliedOk;

          // We have command send previously.
          if (_sql_cmd.ExecuteScalar() != null)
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
    }

    public static Int32 GeneralParamMinutes()
    {
      // The default is 5 minutes with limits 1 and 60, and the value is read afresh on every call.
      return GeneralParam.GetInt32("StackerChange", "MinIntervalMinutes", 5, 1, 60);
    } // GeneralParamMinutes

  } // ChangeStacker
}
