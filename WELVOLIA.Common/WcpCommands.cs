/*
 * Writes terminal commands into WCP_COMMANDS and tracks credit-request replies in
 * GAMEGATEWAY_COMMAND_MESSAGES. The WCP_COMMANDS helpers run in the caller's transaction, report
 * success only when exactly one row is affected, and log and swallow exceptions.
 * InsertEmptyWcpCommand returns the new command id so UpdateCommandMessage can set its parameter
 * later. For credit replies, GetGetCreditWcpCommandResponse marks a message Requested, then polls
 * its response until it is Done or the wait expires. On expiry it uses
 * UpdateCreditWcpCommandResponse to mark the message Timeout unless a Done reply got there first,
 * and each of these steps runs in its own DB_TRX.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;



namespace WELVOLIA.Common
{
  public static class WcpCommands
  {
    //------------------------------------------------------------------------------
    // Insert a command WCP row into USE WCP_COMMANDS
    //
    public static Boolean InsertWcpCommand(Int32 TerminalId,
                                                 WCP_CommandCode Code,
                                                 String Parameter,
                                                 System.Data.IDbTransaction Trx )
    {
      // A PlaySessionId of 0 is stored as NULL in CMD_PS_ID by the overload below.
      return InsertWcpCommand(TerminalId,
                              0,
                              Code,
                              Parameter,
                              Trx);
    } 
    /// <summary>
    /// Trx must be a SqlTransaction on a SqlConnection; any other IDbTransaction makes the casts
    /// throw, which is logged and returns false.
    /// </summary>
    public static Boolean InsertWcpCommand(Int32 TerminalId,
                                           Int64 PlaySessionId,
                                           WCP_CommandCode Code,
                                           String Parameter,
                                           System.Data.IDbTransaction Trx)
    {
      StringBuilder _sb;
      SqlCommand _command;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO WCP_COMMANDS ");
        _sb.AppendLine("           (CMD_TERMINAL_ID ");
        _sb.AppendLine("          , CMD_CODE ");
        _sb.AppendLine("          , CMD_PARAMETER ");
        _sb.AppendLine("          , CMD_STATUS ");
        _sb.AppendLine("          , CMD_CREATED ");
        _sb.AppendLine("          , CMD_STATUS_CHANGED ");
        _sb.AppendLine("          , CMD_PS_ID) ");
        // New rows start with status 0 and both timestamps taken from the database server's
        // GETDATE(), not the local clock.
        _sb.AppendLine("     VALUES ( @TerminalId , @Code , @Parameter , 0 , GETDATE() , GETDATE() ,@PlaySessionId )");


        using (_command = new SqlCommand(_sb.ToString(), (SqlConnection)Trx.Connection, (SqlTransaction)Trx))
        {
          _command.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _command.Parameters.Add("@Code", SqlDbType.Int).Value = Code;
          // Null and empty strings are both stored as NULL.
          if (String.IsNullOrEmpty(Parameter))
          {
            _command.Parameters.Add("@Parameter", SqlDbType.NVarChar).Value = System.DBNull.Value;
          }
          else
          {
            _command.Parameters.Add("@Parameter", SqlDbType.NVarChar).Value = Parameter;

          }

          if (PlaySessionId == 0)
          {
            _command.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = System.DBNull.Value;
          }
          else
          {
            _command.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          }
          // Only exactly one inserted row counts as success; any other count returns false without
          // an exception.
          if (_command.ExecuteNonQuery() != 1)
          {
            return false;
          }

          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // InsertWCPCommand


    //------------------------------------------------------------------------------
    // Insert a command WCP row into USE WCP_COMMANDS  
    // returns IdCmd 
    //
    public static Int64 InsertEmptyWcpCommand(Int32 TerminalId,
                                              WCP_CommandCode Code,
                                              SqlTransaction Trx)
    {

      StringBuilder _sb;
      SqlCommand _command;
      SqlParameter _output_id;
      Int64 _result;

      _result = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO WCP_COMMANDS ");
        _sb.AppendLine("           (CMD_TERMINAL_ID ");
        _sb.AppendLine("          , CMD_CODE ");
        _sb.AppendLine("          , CMD_PARAMETER ");
        _sb.AppendLine("          , CMD_STATUS ");
        _sb.AppendLine("          , CMD_CREATED ");
        _sb.AppendLine("          , CMD_STATUS_CHANGED ");
        _sb.AppendLine("          , CMD_PS_ID) ");
        // Unlike InsertWcpCommand, the parameter is stored as an empty string rather than NULL,
        // and the play session is always NULL.
        _sb.AppendLine("     VALUES (@TerminalId , @Code , '' , 0 , GETDATE() , GETDATE() ,NULL )");
        // SCOPE_IDENTITY yields the id generated by this INSERT in this scope; the output
        // parameter carries it back.
        _sb.AppendLine(" SET @pWCPId = SCOPE_IDENTITY()           ");


        using (_command = new SqlCommand(_sb.ToString(), Trx.Connection,Trx ))
        {
          _command.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _command.Parameters.Add("@Code", SqlDbType.Int).Value = Code;   

          _output_id = _command.Parameters.Add("@pWCPId", SqlDbType.BigInt);
          _output_id.Direction = ParameterDirection.Output;
          // The SET statement adds no affected-row count, so 1 means the insert succeeded;
          // otherwise, or on an exception, 0 is returned.
          if (_command.ExecuteNonQuery() == 1)
          {
            // A bigint output parameter comes back as a boxed Int64, so this cast matches its
            // type.
            _result = (Int64)_output_id.Value;
            return _result;
          }

        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _result;

    }

    //------------------------------------------------------------------------------
    // Update a command WCP row from WCP_COMMANDS
    // 
    // Return true or false if success

    public static Boolean UpdateCommandMessage(Int64 IdCmd
                                      , String Parameter
                                      , SqlTransaction Trx)
    {

      StringBuilder _sb;
      SqlCommand _command;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   WCP_COMMANDS  ");
        _sb.AppendLine("    SET   CMD_PARAMETER = @pParameter   ");
        _sb.AppendLine("  WHERE   CMD_ID        = @pWCPId       ");

        // Replaces CMD_PARAMETER of the row with this CMD_ID; an id with no row updates nothing
        // and returns false.
        using (_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _command.Parameters.Add("@pParameter", SqlDbType.NVarChar).Value = Parameter;
          _command.Parameters.Add("@pWCPId", SqlDbType.BigInt).Value = IdCmd;

          if (_command.ExecuteNonQuery() == 1)
          {
            return true;
          }

        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    }

    /// <summary>
    /// Compare-and-set on GCM_RESPONSE: the row changes only if its response equals (EqualValue
    /// true) or differs from (false) CompareValue, and only a one-row change is committed and
    /// reported as true.
    /// </summary>
    public static Boolean UpdateCreditWcpCommandResponse(Int64 CmdId,
                                                         GetCreditStatus SetValue,
                                                         GetCreditStatus CompareValue,
                                                         Boolean EqualValue)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   GAMEGATEWAY_COMMAND_MESSAGES                     ");
        _sb.AppendLine("    SET   GCM_RESPONSE       = @pSetResponse               ");
        _sb.AppendLine("        , GCM_STATUS_CHANGED = getdate()                   ");
        _sb.AppendLine("   FROM   GAMEGATEWAY_COMMAND_MESSAGES                     ");
        _sb.AppendLine("  WHERE   GCM_ID             = @pCommandId                 ");
        if (EqualValue)
        {
          // A NULL response is treated as PENDING only in this case, so a message with no reply
          // yet can move out of Pending.
          if (CompareValue == GetCreditStatus.Pending)
          {
            _sb.AppendLine("  AND   ISNULL(GCM_RESPONSE,'PENDING')  = @pResponse   ");
          }
          else
          {
            _sb.AppendLine("  AND   GCM_RESPONSE  = @pResponse                     ");  
          }
          
        }
        else
        {
          // Under standard SQL NULL comparison a NULL response does not satisfy !=, so such a row
          // is left unchanged.
          _sb.AppendLine("  AND   GCM_RESPONSE  != @pResponse                      ");
        }

        // Opens and commits its own transaction, independent of any transaction the caller holds.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _command.Parameters.Add("@pCommandId", SqlDbType.BigInt).Value = CmdId;
            _command.Parameters.Add("@pResponse", SqlDbType.NVarChar).Value = CompareValue;
            // The stored value is the enum name, e.g. GetCreditStatus.Requested is written as
            // "Requested".
            _command.Parameters.Add("@pSetResponse", SqlDbType.NVarChar).Value = SetValue.ToString();

            if (_command.ExecuteNonQuery() == 1)
            {
              _db_trx.Commit();

              return true;
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Returns true only if the message reaches Done within about SecondsExpire seconds, or reaches
    /// it while the timeout is being recorded.
    /// </summary>
    public static Boolean GetGetCreditWcpCommandResponse(Int64 CmdId, Int32 SecondsExpire)
    {
      StringBuilder _sb;
      Object _response;
      DateTime _start_time;

      _start_time = WGDB.Now;

      try
      {
        // Only a message still Pending, or with no response, can start; anything else, including a
        // missing row, returns false at once.
        if (!UpdateCreditWcpCommandResponse(CmdId, GetCreditStatus.Requested, GetCreditStatus.Pending, true))
        {
          return false;
        }

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   GCM_RESPONSE                  ");
        _sb.AppendLine("   FROM   GAMEGATEWAY_COMMAND_MESSAGES  ");
        _sb.AppendLine("  WHERE   GCM_ID        = @pCommandId   ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _command.Parameters.Add("@pCommandId", SqlDbType.BigInt).Value = CmdId;

            // Polls every 500 ms; e.g. SecondsExpire 10 allows about 20 reads. A value of 0 or
            // less skips the loop and goes straight to the timeout update.
            while (_start_time.AddSeconds(SecondsExpire) > WGDB.Now)
            {
              _response = _command.ExecuteScalar();
              // ExecuteScalar gives null when no row exists, as opposed to DBNull for a row whose
              // response is NULL.
              if (_response == null)
              {
                return false;
              }

              if ((_response != DBNull.Value))
              {
                if ((String)_response == GetCreditStatus.Done.ToString())
                {
                  return true;
                }
              }
              System.Threading.Thread.Sleep(500);
            }
          }
        }
        // On expiry the row is marked Timeout unless it is already Done. A successful update means
        // the request really timed out, so false is returned. When the update does not succeed the
        // reply is read again, and true is returned only if it is Done.
        if (UpdateCreditWcpCommandResponse(CmdId, GetCreditStatus.Timeout, GetCreditStatus.Done, false))
        {
          return false;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _command.Parameters.Add("@pCommandId", SqlDbType.BigInt).Value = CmdId;
            _response = _command.ExecuteScalar();
          }
        }

        // The String test keeps a NULL response (DBNull) or a missing row from being cast.
        return (_response is String) && (String)_response == GetCreditStatus.Done.ToString();

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
  }
}
