/*
 * Reads and updates electronic draw data for one player account through inline SQL, and sends a
 * winner notification to the terminal the account is playing on. Most public operations have two
 * overloads: one opens its own DB_TRX, and one runs on a SqlTransaction the caller supplies.
 * NotifyWinner chains four steps: the feature check, the pending-winner lookup, the lookup of the
 * current terminal, then GenericExecuteCommand.Send. Exceptions are logged and turned into null or
 * false, so a caller cannot tell a failure from an empty lookup.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common.ElectronicDrawing
{
  public class eDrawingsBusinessLogic
  {
    #region PUBLIC

    /// <summary>
    /// Opens a transaction only to read and never commits it.
    /// </summary>
    public static DataTable GeteDrawings(Int64 AccountId)
    {
      using (DB_TRX _db = new DB_TRX())
      {
        return GeteDrawings(AccountId, _db.SqlTransaction);
      }
    }

    public static DataTable GeteDrawings(Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        var _sb = new StringBuilder(GetQueryeDrawings());

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          using (DataSet _ds = new DataSet())
          {
            _da.Fill(_ds);
            // Only the first table is returned, with columns ID, NAME, NUMENTRIES, LARGERESOURCEID
            // and SMALLRESOURCEID; any exception gives null.
            return _ds.Tables[0];
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    }

    /// <summary>
    /// Commits only when the inner update reports exactly one changed row; otherwise the DB_TRX is
    /// disposed with no commit, and the method returns false.
    /// </summary>
    public static Boolean NotifyWinnerResponse(Int32 WinnerEntryId)
    {
      try
      {
        using (DB_TRX _db = new DB_TRX())
        {
          if (NotifyWinnerResponse(WinnerEntryId, _db.SqlTransaction))
          {
            return _db.Commit();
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

          // Succeeds only when exactly one row changed, so an unknown entry ID (0 rows) or several
          // matching rows give false.
          return _cmd.ExecuteNonQuery() == 1;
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
      using (DB_TRX _db = new DB_TRX())
      {
        return HasPendingWinnerNotification(AccountId, _db.SqlTransaction, out EntryId);
      }
    }

    /// <summary>
    /// EntryId is set to 0 first, so it has a value on every path, including exceptions.
    /// </summary>
    public static Boolean HasPendingWinnerNotification(Int64 AccountId, SqlTransaction SqlTrx, out Int64 EntryId)
    {
      EntryId = 0;
      try
      {
        using (SqlCommand _cmd = new SqlCommand(NotifyWinnerPendingQuery(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.Int).Value = AccountId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read, and the query has no ORDER BY, so if an account has
            // several pending wins, which one is returned is left to the database.
            if (_reader.Read())
            {
              EntryId = _reader.GetInt64(0);

              // A first row whose ID is 0 or less counts as not pending.
              return EntryId > 0;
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
    /// Returns true when drawings are disabled, and false when no pending win or no open terminal
    /// is found. The entry is not marked notified here; that happens through NotifyWinnerResponse.
    /// </summary>
    public static Boolean NotifyWinner(Int64 AccountId)
    {
      try
      {
        if (!Misc.IsDrawingsEnabled())
        {
          return true;
        }

        Int64 _winnerEntryId;
        if (!HasPendingWinnerNotification(AccountId, out _winnerEntryId))
        {
          return false;
        }

        Int32 _terminalId;
        if (!GetCurrentAccountTerminalId(AccountId, out _terminalId))
        {
          return false;
        }

        // The winning entry ID travels to the terminal as its decimal string, for example 42 as
        // "42".
        return GenericExecuteCommand.Send(_terminalId, TYPE_GENERIC_REQUEST.EDRAWING_NOTIFICATION_WINNER, _winnerEntryId.ToString());
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion PUBLIC

    #region PRIVATE

    /// <summary>
    /// Always opens its own DB_TRX and cannot join a caller's transaction; a first row whose
    /// terminal ID is 0 or less gives false.
    /// </summary>
    private static Boolean GetCurrentAccountTerminalId(Int64 AccountId, out Int32 TerminalId)
    {
      TerminalId = 0;
      try
      {
        using (DB_TRX _db = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(GetCurrentAccountTerminalId(), _db.SqlTransaction.Connection, _db.SqlTransaction))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                TerminalId = _reader.GetInt32(0);

                return TerminalId > 0;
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

    /// <summary>
    /// The CTE counts the account's numbers per draw as LAST - FIRST + 1 for each ticket. For
    /// example, tickets 101-110 and 200-204 give 10 + 5 = 15. The LEFT JOIN keeps open draws in
    /// which the account has no tickets, and ISNULL reports them as 0. A draw is listed only once
    /// it starts on or before dbo.TodayOpening(0) and only until its ending date passes.
    /// </summary>
    private static String GetQueryeDrawings()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("     WITH SUBQUERY_DEE AS                                                  ");
      _sb.AppendLine("     (                                                                     ");
      _sb.AppendLine("           SELECT   dt_account_id    AS ACCOUNT_ID                         ");
      _sb.AppendLine("                  , dt_draw_id       AS DRAW_ID                            ");
      _sb.AppendLine("                  , SUM((DT_LAST_NUMBER - DT_FIRST_NUMBER)+1) AS ENTRIES   ");
      _sb.AppendLine("             FROM   DRAW_TICKETS                                           ");
      _sb.AppendLine("            WHERE   DT_ACCOUNT_ID = @pAccountId                            ");
      _sb.AppendLine("         GROUP BY   DT_ACCOUNT_ID, DT_DRAW_ID                              ");
      _sb.AppendLine("     )                                                                     ");
      _sb.AppendLine("     SELECT   DR_ID                       AS ID                            ");
      _sb.AppendLine("            , DR_NAME                     AS NAME                          ");
      _sb.AppendLine("            , ISNULL(ENTRIES,0)           AS NUMENTRIES                    ");
      _sb.AppendLine("            , DR_LARGE_RESOURCE_ID  AS LARGERESOURCEID                     ");
      _sb.AppendLine("            , DR_SMALL_RESOURCE_ID  AS SMALLRESOURCEID                     ");
      _sb.AppendLine("       FROM   DRAWS                                                        ");
      _sb.AppendLine("  LEFT JOIN   SUBQUERY_DEE ON DRAW_ID = DR_ID                              ");
      _sb.AppendLine("      WHERE   DR_STATUS         = 0\t -- DRAW OPENED                        ");
      _sb.AppendLine("\t      AND\t  DR_CREDIT_TYPE    = 7  -- ELECTRONIC                         ");
      _sb.AppendLine("\t      AND   DR_STARTING_DATE <= dbo.TodayOpening(0)                      ");
      _sb.AppendLine("\t      AND\t  DR_ENDING_DATE   >= GetDate()                                ");

      return _sb.ToString();
    }

    private static String NotifyWinnerResponseQuery()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" UPDATE  DRAWS_EXECUTIONS_ENTRIES  ");
      _sb.AppendLine("    SET  DEE_IS_NOTIFIED = 1       ");
      _sb.AppendLine("  WHERE  DEE_ID = @pEntryId        ");

      return _sb.ToString();
    }

    /// <summary>
    /// Selects the account's winning entries that are still unnotified; these are what NotifyWinner
    /// sends and what NotifyWinnerResponse clears.
    /// </summary>
    private static String NotifyWinnerPendingQuery()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" SELECT  DEE_ID                         ");
      _sb.AppendLine("   FROM  DRAWS_EXECUTIONS_ENTRIES       ");
      _sb.AppendLine("  WHERE  DEE_IS_WINNER = 1              ");
      _sb.AppendLine("    AND  DEE_IS_NOTIFIED = 0            ");
      _sb.AppendLine("    AND  DEE_ACCOUNT_ID = @pAccountId   ");

      return _sb.ToString();
    }

    /// <summary>
    /// TOP(1) with ORDER BY PS_STARTED DESC picks the open session that started most recently.
    /// </summary>
    private static String GetCurrentAccountTerminalId()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("   SELECT   TOP(1) PS_TERMINAL_ID       ");
      _sb.AppendLine("     FROM   PLAY_SESSIONS               ");
      _sb.AppendLine("    WHERE   PS_STATUS = 0 -- OPENED     ");
      _sb.AppendLine("      AND   PS_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine(" ORDER BY   PS_STARTED DESC             ");

      return _sb.ToString();
    }

    #endregion
  }
}
