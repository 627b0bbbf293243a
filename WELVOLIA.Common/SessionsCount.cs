/*
 * Counts cashier sessions in a given status through the caller's transaction. CheckSessionOpen
 * counts by session id. Count picks its filter from the bank mode, either passed in or read
 * through CashierMode when NONE: by user in PerUser mode and by cashier terminal in PerTable mode.
 * Both methods put the count in the out parameter, which stays 0 when they return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class SessionsCount
  {
    public static bool CheckSessionOpen(CashierSessionInfo SessionInfo,
                                        CASHIER_SESSION_STATUS Status,
                                        SqlTransaction Trx,
                                        out Int32 num_sessions_opened)
    {
      num_sessions_opened = 0;
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   COUNT(*)                       ");
        _sb.AppendLine("   FROM   CASHIER_SESSIONS               ");
        _sb.AppendLine("  WHERE   CS_SESSION_ID = @pSessionId    ");
        _sb.AppendLine("    AND   CS_STATUS  = @pStatusOpen      ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;
          // Status is sent as its integer value. The result is the number of matching rows, so 0
          // means this session is not in that status; any exception gives false.
          _sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = Status;

          num_sessions_opened = (Int32)_sql_command.ExecuteScalar();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
      return true;
    }

    public static bool Count(Int32 TerminalId,
                             CASHIER_SESSION_STATUS Status,
                             Int32 CashierUserId,
                             SqlTransaction Trx,
                             out Int32 Num,
                             BankMode BankMode = BankMode.NONE)
    {
      StringBuilder _sb;
      BankMode _cashier_mode;

      if (BankMode != BankMode.NONE)
      {
        _cashier_mode = BankMode;
      }
      else
      {
        _cashier_mode = CashierMode.ReadBankMode();
      }

      Num = 0;
      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   COUNT(*)                  ");
        _sb.AppendLine("   FROM   CASHIER_SESSIONS          ");

        // The WHERE text built here and the parameters added in the second switch must stay
        // matched. A NONE mode, for example from an unrecognised setting, returns false with Num 0
        // before any query runs.
        switch (_cashier_mode)
        {
          case BankMode.PerUser:
            _sb.AppendLine("  WHERE   CS_USER_ID = @pUserId     ");
            break;

          case BankMode.PerTable:
            _sb.AppendLine("  WHERE   CS_CASHIER_ID = @pTerminalId   ");
            // In PerTable mode with gaming-hall mode, the count is narrowed to sessions whose user
            // id equals the SYS_SYSTEM user type value, which is bound below as BigInt.
            if (Misc.IsGamingHallMode())
            {
              _sb.AppendLine("   AND CS_USER_ID = @pUserId             ");
            }
            break;

          default:
            Log.Message("Error CashierMode");
            return false;
        }
        // This check calls IsGamingHallModeEnabled, not the IsGamingHallMode used above. In
        // PerTable mode it keeps only rows whose collector flag is null.
        if (Misc.IsGamingHallModeEnabled() && _cashier_mode == BankMode.PerTable)
        {
          _sb.AppendLine("    AND   CS_IS_SESSION_COLLECTOR IS NULL ");
        }
        _sb.AppendLine("    AND   CS_STATUS  = @pStatusOpen ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          switch (_cashier_mode)
          {
            case BankMode.PerUser:
              _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = CashierUserId;
              break;

            case BankMode.PerTable:
              _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
              if (Misc.IsGamingHallMode())
              {
                _sql_command.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = GU_USER_TYPE.SYS_SYSTEM;
              }
              break;

            default:
              Log.Message("Error CashierMode");
              return false;
          }

          _sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = Status;

          // COUNT(*) always yields one row, so the cast gets an Int32, which is 0 when nothing
          // matches.
          Num = (Int32)_sql_command.ExecuteScalar();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }
  }
}
