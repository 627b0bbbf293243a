/*
 * Selects the play sessions that qualify for a hot-seat award and provides the database lookups
 * those filters rely on. GetValidPlaySessions loads every candidate session and passes one list by
 * ref through the HotSeatConfiguration checks in a fixed order: levels, terminals, gender,
 * birthday, age, VIP, then flags. Each check narrows the list, and the first check that returns
 * false stops the chain. The terminal and flag checks call back into the filter methods here,
 * which turn query results into ID lists and keep or drop sessions by TerminalId or AccountId.
 */
using System; 
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Jackpot;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeatBusinessLogic : PrizeAwards
  {
    public static Boolean GetValidPlaySessions(HotSeat HotSeat, out List<InfoPlaySession> ListInfoPlaySessions)
    {  
      try
      {
        // The same transaction serves the session read and the database-backed terminal and flag
        // checks.
        using (DB_TRX _trx = new DB_TRX())
        {
          if (!PrizeAwards.GetInfoPlaySessions(_trx.SqlTransaction, out ListInfoPlaySessions))
          {
            ListInfoPlaySessions = null;
            return false;
          }

          // When a check fails, the method returns false and leaves ListInfoPlaySessions as far as
          // the earlier checks filtered it. On an exception the list is set to null instead.
          if (!HotSeatConfiguration.CheckLevels(HotSeat, ref ListInfoPlaySessions))            {  return false;  }
          if (!HotSeatConfiguration.CheckTerminals(HotSeat, ref ListInfoPlaySessions, _trx.SqlTransaction)) {  return false; }
          if (!HotSeatConfiguration.CheckGender(HotSeat, ref ListInfoPlaySessions))            {  return false;  }
          if (!HotSeatConfiguration.CheckBirthDay(HotSeat, ref ListInfoPlaySessions))          {  return false; }
          if (!HotSeatConfiguration.CheckAge(HotSeat, ref ListInfoPlaySessions))               {  return false;  }
          if (!HotSeatConfiguration.CheckVip(HotSeat, ref ListInfoPlaySessions))               {  return false;  }
          if (!HotSeatConfiguration.CheckFlags(HotSeat, ref ListInfoPlaySessions, _trx.SqlTransaction)) { return false; }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotBusinessLogic.ActivePlaySession.HotSeat" + _ex.Message);
        Log.Exception(_ex);
        ListInfoPlaySessions = null;
      }

      return false;
    } // GetValidPlaySessions

    /// <summary>
    /// When the list type is All, the list is left unchanged. Otherwise the hot seat's terminal
    /// list is serialised to XML and resolved into rows that have an ID column. Listed keeps only
    /// sessions on those terminals, and any other list type removes them.
    /// </summary>
    public static Boolean FilterPlaySessionsByTerminalsAwardHotSeat(HotSeat HotSeat, ref List<InfoPlaySession> ListPlaySessionsForCheck, SqlTransaction SqlTrx)
    {
      List<Int64> _terminals_id;

      if (HotSeat.Terminals.ListType == TerminalList.TerminalListType.All)
      {
        return true;
      }

      try
      {
        DataTable  _terminals_filter;

        if (!GroupsService.GetTerminalListFromXml(HotSeat.Terminals.ToXml(), out _terminals_filter, EXPLOIT_ELEMENT_TYPE.JACKPOT))
        {
          return false;
        }

        _terminals_id = new List<Int64>();

        // When the resolved table is empty, the list is left untouched and the method returns
        // true, whatever the list type.
        if (_terminals_filter.Rows.Count == 0)
        {
          return true;
        }

        foreach (DataRow Row in _terminals_filter.Rows)
        {
          // The cast expects the ID column to hold a boxed Int64. Any other type throws, and the
          // handler below turns that into a false result.
          _terminals_id.Add((Int64)Row["ID"]);
        }

        if (HotSeat.Terminals.ListType == TerminalList.TerminalListType.Listed)
        {
          ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition => _terminals_id.Contains(_condition.TerminalId));
        }
        else
        {
          ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition => !_terminals_id.Contains(_condition.TerminalId));
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatBusinessLogic.FilterPlaySessionsByTerminalsAwardHotSeat");
        Log.Exception(_ex);
      }

      return false;
    } // FilterPlaySessionsByTerminalsAwardHotSeat

    /// <summary>
    /// Keeps only the sessions whose account appears in GetAccountsByFlags for this hot seat. An
    /// empty query result therefore empties the list. The list is replaced only after all rows are
    /// read, so an exception leaves it unchanged, and the method still returns true.
    /// </summary>
    public static Boolean FilterPlaySessionsByFlags(Int64 HotSeatId, ref List<InfoPlaySession> ListPlaySessionsForCheck, SqlTransaction SqlTrx)
    {
      DataTable _dt_account_by_flags;
      List<Int64> _account_id;

      try
      {
        _account_id = new List<Int64>();

        if (!GetAccountsByFlags(HotSeatId, out _dt_account_by_flags, SqlTrx))
        {
          return false;
        }

        foreach (DataRow Row in _dt_account_by_flags.Rows)
        {
          _account_id.Add((Int64)Row["AF_ACCOUNT_ID"]);
        }

        ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition => _account_id.Contains(_condition.AccountId));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatBusinessLogic.FilterPlaySessionsByFlags");
        Log.Exception(_ex);
      }

      return true;
    } // FilterPlaySessionsByFlags

    /// <summary>
    /// TerminalId selects the query shape. A value of 0 or more filters by that terminal. Exactly
    /// -1 filters by HotSeatId as the element ID. Values below -1 add neither condition, so only
    /// the element type restricts the rows. The parameters are added under the same conditions as
    /// the SQL text, so each placeholder in the text has a matching parameter.
    /// </summary>
    public static Boolean GetTerminalsByElementType(Int64 TerminalId, Int64 HotSeatId, EXPLOIT_ELEMENT_TYPE ExploitElementType, out DataTable DtContributions, SqlTransaction SqlTrx)
    {
      DtContributions = new DataTable();

      try
      {
        StringBuilder _str_bld_sql = new StringBuilder();

        _str_bld_sql.AppendLine(" SELECT   TG_TERMINAL_ID              ");
        _str_bld_sql.AppendLine("        , TG_ELEMENT_ID               ");
        _str_bld_sql.AppendLine("        , TG_ELEMENT_TYPE             ");
        _str_bld_sql.AppendLine("   FROM   TERMINAL_GROUPS             ");
        // "1=1" lets each later condition start with AND whichever optional branches are appended.
        _str_bld_sql.AppendLine("  WHERE   1=1                         ");
        if (TerminalId > -1)
          _str_bld_sql.AppendLine("  AND   TG_TERMINAL_ID = @pTerminalId ");
        _str_bld_sql.AppendLine("    AND   TG_ELEMENT_TYPE = @pType      ");
        if (TerminalId == -1)
          _str_bld_sql.AppendLine("    AND   TG_ELEMENT_ID = @pJackpotId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          if (TerminalId > -1)
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = ExploitElementType;
          if (TerminalId == -1)
            _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = HotSeatId;
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(DtContributions);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    } // GetTerminalsByElementType

    /// <summary>
    /// The query runs in two steps. The first counts each account's ACCOUNT_FLAGS rows per flag,
    /// limited to flags the hot seat lists, into a temporary table. The second keeps the accounts
    /// whose count reaches the hot seat's HSF_FLAG_COUNT for that flag. For example, a required
    /// count of 2 and three rows of that flag give FLAG_COUNT 3 &gt;= 2, so the account is
    /// returned. An account comes back once for each flag it satisfies.
    /// </summary>
    public static Boolean GetAccountsByFlags(Int64 HotSeatId, out DataTable AccountList, SqlTransaction SqlTrx)
    {
      AccountList = new DataTable();
      try
      {
        StringBuilder _str_bld_sql = new StringBuilder();

        _str_bld_sql.AppendLine("SELECT       AF_ACCOUNT_ID                 ");
        _str_bld_sql.AppendLine("            ,AF_FLAG_ID                    ");
        _str_bld_sql.AppendLine("            ,COUNT(1) AS FLAG_COUNT        ");
        _str_bld_sql.AppendLine("      INTO  #MATCHFLAGS                    ");
        _str_bld_sql.AppendLine("      FROM  ACCOUNT_FLAGS                  ");
        _str_bld_sql.AppendLine("INNER JOIN  HOT_SEATS_FLAGS                ");
        _str_bld_sql.AppendLine("        ON  AF_FLAG_ID = HSF_FLAG_ID       ");
        _str_bld_sql.AppendLine("WHERE       HSF_HOT_SEAT_ID = @pHotSeatID      ");
        _str_bld_sql.AppendLine("GROUP BY    AF_ACCOUNT_ID                  ");
        _str_bld_sql.AppendLine("            , AF_FLAG_ID                   ");
        _str_bld_sql.AppendLine("                                           ");
        _str_bld_sql.AppendLine("SELECT      AF_ACCOUNT_ID from #MATCHFLAGS ");
        _str_bld_sql.AppendLine("INNER JOIN  HOT_SEATS_FLAGS                ");
        _str_bld_sql.AppendLine("        ON  AF_FLAG_ID = HSF_FLAG_ID  AND  ");
        _str_bld_sql.AppendLine("            HSF_HOT_SEAT_ID = @pHotSeatID      ");
        _str_bld_sql.AppendLine("WHERE       FLAG_COUNT >= HSF_FLAG_COUNT   ");
        _str_bld_sql.AppendLine("                                           ");
        // The temporary table lives on the transaction's connection, so it is dropped in the same
        // batch to leave nothing behind for later commands on that connection.
        _str_bld_sql.AppendLine("DROP TABLE  #MATCHFLAGS                    ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatID", SqlDbType.BigInt).Value = HotSeatId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(AccountList);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }
  }
}
