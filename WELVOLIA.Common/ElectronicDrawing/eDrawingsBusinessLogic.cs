/*
 * Database helpers for electronic draws on the patron side. They list the draws an account can
 * currently enter with its entry count, find a winning entry not yet notified, send the win notice
 * to the terminal of the account's open play session, and mark the entry as notified. Each
 * operation has an overload that takes an SqlTransaction and one that opens its own DB_TRX and
 * delegates to it. Private methods build the SQL text. Failures are logged and reported as null or
 * false rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.Draws;

namespace WELVOLIA.Common.ElectronicDrawing
{
  public class eDrawingsBusinessLogic
  {
    /// <summary>
    /// The transaction is used only for reading; nothing is committed.
    /// </summary>
    public static DataTable GeteDrawings(Int64 AccountId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return GeteDrawings(AccountId, _trx.SqlTransaction);
      }
    }

    public static DataTable GeteDrawings(Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(GetQueryeDrawings(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatus"   , SqlDbType.Int   ).Value = DrawStatus.NotLaunched;
          _cmd.Parameters.Add("@pEntryType", SqlDbType.Int   ).Value = DrawEntryType.Electronic;

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_cmd))
          {
            using (DataSet _data_set = new DataSet())
            {
              _sql_adap.Fill(_data_set);

              // Returns the first result table, with one row per matching draw; when the query
              // throws, null is returned after logging, so callers must handle null.
              return _data_set.Tables[0];
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    }

    public static Boolean NotifyWinnerResponse(Int32 WinnerEntryId)
    {
      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          // Commits only when the update touched exactly one row, and returns the commit's result;
          // otherwise nothing is committed and false is returned.
          if (NotifyWinnerResponse(WinnerEntryId, _trx.SqlTransaction))
          {
            return _trx.Commit();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    public static Boolean NotifyWinnerResponse(Int32 WinnerEntryId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(NotifyWinnerResponseQuery(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pEntryId", SqlDbType.Int).Value = WinnerEntryId;

          // Success means exactly one row updated; zero or any other count gives false.
          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    public static Boolean HasPendingWinnerNotification(Int64 AccountId, out Int64 EntryId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return HasPendingWinnerNotification(AccountId, _trx.SqlTransaction, out EntryId);
      }
    }

    public static Boolean HasPendingWinnerNotification(Int64 AccountId, SqlTransaction SqlTrx, out Int64 EntryId)
    {
      // EntryId is set to 0 up front, so every false path, including exceptions and an empty
      // result, reports 0.
      EntryId = 0;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(NotifyWinnerPendingQuery(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.Int).Value = AccountId;

          using (SqlDataReader _readed = _cmd.ExecuteReader())
          {
            // Only the first returned row is read; a positive DEE_ID means a notice is pending.
            if (_readed.Read())
            {
              EntryId = _readed.GetInt64(0);

              return (EntryId > 0);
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

    public static Boolean NotifyWinner(Int64 AccountId)
    {
      try
      {
        // With drawings disabled there is nothing to notify, so true is returned without touching
        // the database.
        if (!WELVOLIA.CommonA.Misc.IsDrawingsEnabled())
        {
          return true;
        }

        Int64 _winner_entry_id;
        // The steps run in order: find a pending winning entry, then the account's terminal, then
        // send. If either lookup fails the method returns false and nothing is sent.
        if (!HasPendingWinnerNotification(AccountId, out _winner_entry_id))
        {
          return false;
        }

        Int32 _terminal_id;
        if (!GetCurrentAccountTerminalId(AccountId, out _terminal_id))
        {
          return false;
        }

        // The terminal receives the entry ID as text with the NOTIFY_WINNER request type, and the
        // result of Send becomes this method's result.
        return GenericExecuteCommand.Send(_terminal_id, TYPE_GENERIC_REQUEST.NOTIFY_WINNER, _winner_entry_id.ToString());
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Opens its own DB_TRX, separate from any caller transaction; the parameterless overload of
    /// the same name only returns the SQL text.
    /// </summary>
    private static Boolean GetCurrentAccountTerminalId(Int64 AccountId, out Int32 TerminalId)
    {
      TerminalId = 0;

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(GetCurrentAccountTerminalId(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _readed = _cmd.ExecuteReader())
            {
              if (_readed.Read())
              {
                TerminalId = _readed.GetInt32(0);

                // A terminal ID of 0 or less counts as not found.
                return (TerminalId > 0);
              }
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

    private static String GetQueryeDrawings()
    {
      StringBuilder _sb = new StringBuilder();

      // The CTE adds up the account's tickets per draw, with each range counting both ends:
      // tickets 10 to 14 and 20 to 20 give 5 + 1 = 6 entries.
      _sb.AppendLine("     WITH SUBQUERY_DEE AS                                                  ");
      _sb.AppendLine("     (                                                                     ");
      _sb.AppendLine("           SELECT   dt_account_id    AS ACCOUNT_ID                         ");
      _sb.AppendLine("                  , dt_draw_id       AS DRAW_ID                            ");
      _sb.AppendLine("                  , SUM((DT_LAST_NUMBER - DT_FIRST_NUMBER)+1) AS ENTRIES   ");
      _sb.AppendLine("             FROM   DRAW_TICKETS                                           ");
      _sb.AppendLine("            WHERE   DT_ACCOUNT_ID = @pAccountId                            ");
      _sb.AppendLine("         GROUP BY   DT_ACCOUNT_ID, DT_DRAW_ID                              ");
      _sb.AppendLine("     )                                                                     ");
      _sb.AppendLine("     SELECT   DR_ID                 AS ID                                  ");
      _sb.AppendLine("            , DR_NAME               AS NAME                                ");
      _sb.AppendLine("            , ISNULL(ENTRIES,0)     AS NUMENTRIES                          ");
      _sb.AppendLine("            , DR_LARGE_RESOURCE_ID  AS LARGERESOURCEID                     ");
      _sb.AppendLine("            , DR_SMALL_RESOURCE_ID  AS SMALLRESOURCEID                     ");
      _sb.AppendLine("       FROM   DRAWS                                                        ");
      // The LEFT JOIN keeps draws where the account has no tickets, and ISNULL turns their missing
      // sum into 0.
      _sb.AppendLine("  LEFT JOIN   SUBQUERY_DEE ON DRAW_ID = DR_ID                              ");
      // Keeps only draws in the given status and entry type whose start is no later than
      // dbo.TodayOpening(0) and whose end has not passed.
      _sb.AppendLine("      WHERE   DR_STATUS         = @pStatus                                 ");
      _sb.AppendLine("\t      AND\t  DR_AUTO_PRINT     = @pEntryType                              ");
      _sb.AppendLine("\t      AND   DR_STARTING_DATE <= dbo.TodayOpening(0)                      ");
      _sb.AppendLine("\t      AND\t  DR_ENDING_DATE   >= GetDate()                                ");

      return _sb.ToString();
    }

    private static String NotifyWinnerResponseQuery()
    {
      StringBuilder _sb = new StringBuilder();

      // Marks one execution entry as notified by its DEE_ID, the same ID that
      // HasPendingWinnerNotification returns.
      _sb.AppendLine(" UPDATE  DRAWS_EXECUTIONS_ENTRIES  ");
      _sb.AppendLine("    SET  DEE_IS_NOTIFIED = 1       ");
      _sb.AppendLine("  WHERE  DEE_ID = @pEntryId        ");

      return _sb.ToString();
    }

    private static String NotifyWinnerPendingQuery()
    {
      StringBuilder _sb = new StringBuilder();

      // Selects the account's winning entries whose notice flag is still 0;
      // NotifyWinnerResponseQuery sets that flag to 1, which drops the entry from this result.
      _sb.AppendLine(" SELECT  DEE_ID                         ");
      _sb.AppendLine("   FROM  DRAWS_EXECUTIONS_ENTRIES       ");
      _sb.AppendLine("  WHERE  DEE_IS_WINNER = 1              ");
      _sb.AppendLine("    AND  DEE_IS_NOTIFIED = 0            ");
      _sb.AppendLine("    AND  DEE_ACCOUNT_ID = @pAccountId   ");

      return _sb.ToString();
    }

    private static String GetCurrentAccountTerminalId()
    {
      StringBuilder _sb = new StringBuilder();

      // Finds the newest open play session of the account (status 0, latest start first), giving
      // the terminal to notify.
      _sb.AppendLine("   SELECT   TOP(1) PS_TERMINAL_ID       ");
      _sb.AppendLine("     FROM   PLAY_SESSIONS               ");
      _sb.AppendLine("    WHERE   PS_STATUS = 0 -- OPENED     ");
      _sb.AppendLine("      AND   PS_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine(" ORDER BY   PS_STARTED DESC             ");

      return _sb.ToString();
    }
  }
}
