/*
 * Builds SQL text for sales, net win, connected-terminal counts, idle terminals and gaming-table
 * lookups, runs it, and returns DataTables, a DataSet or out values. Most query methods turn
 * optional date bounds into " AND ..." fragments, with DateTime.MinValue or MaxValue meaning
 * unbounded and dates embedded by GUI_FormatDateDB. They then pass the text to
 * GetDataTableFromQuery, which fills a keyed table on the caller's SqlTransaction. Day buckets are
 * counted in SQL from a fixed reference date at the opening hour. For sales by date,
 * GetQuerySalesByDateAndProviderCategories builds the text, and GetSalesByDateAndProvider runs it,
 * pads gaps with InsertEmptyRows, rolls rows up through GroupData and links the tables with
 * DataRelations.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;
  using System.Collections.Generic;

  /// <summary>
  /// Every field is a compile-time constant, so the class keeps no state between calls. Methods
  /// that run SQL bind their commands to SqlTrx.Connection and SqlTrx, so the transaction must be
  /// live. The two gaming-table lookups are the exception: they open their own connection.
  /// </summary>
  public static class SqlStatistics
  {

    public const int GAME_ID_FOR_GROUPS = -1;

    #region CONSTANTS
    public const Int32 SQL_COLUMN_0000_DROP = 9;
    public const Int32 SQL_COLUMN_2300_OCCUPATION = 104;
    public const Int32 COLUMN_STEP = 4;
    /// <summary>
    /// SqlCommand.CommandTimeout is measured in seconds, so ad hoc report queries run by
    /// GetDataTableFromQuery may take up to five minutes. Stored procedures run through
    /// GetDataTableFromStored use their own 60-second limit instead.
    /// </summary>
    public const Int32 SQL_COMMAND_TIMEOUT = 300;

    #endregion

    #region PUBLIC

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the received query using the filters received as parameters
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - HasTerminal: has terminal
    //          - OnlyOneTerminal: only one terminal
    //          - TerminalList: terminals list
    //          - HasGame: has game
    //          - GameId: game id
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  SQL query text
    //
    public static String GetQuerySalesByProvider(DateTime DateFrom,
                                                  DateTime DateTo,
                                                  Boolean HasTerminal,
                                                  Boolean OnlyOneTerminal,
                                                  String TerminalList,
                                                  Boolean HasGame,
                                                  String GameId)
    {
      // Only assembles text and touches no database. TerminalList and GameId are pasted into the
      // SQL exactly as given, so they must already be valid SQL. TerminalList must be a single id
      // when OnlyOneTerminal is set, and otherwise a parenthesised list or subquery that can
      // follow IN.
      String _sql_where;

      _sql_where = "";
      // DateTime.MinValue means no lower bound. The lower bound is inclusive and the upper bound
      // below is exclusive, so adjacent ranges such as 08:00 to 09:00 and 09:00 to 10:00 never
      // count the same hourly SPH_BASE_HOUR row twice.
      if (DateFrom > DateTime.MinValue)
      {
        _sql_where += " AND (SPH_BASE_HOUR >= " + GUI_FormatDateDB (DateFrom) + ") ";
      }

      if (DateTo < DateTime.MaxValue)
      {
        _sql_where += " AND (SPH_BASE_HOUR <  " + GUI_FormatDateDB (DateTo) + ") ";
      }

      if (HasTerminal)
      {
        if (OnlyOneTerminal)
        {
          // Placed right after "=", so TerminalList must be one terminal id here, for example 12,
          // giving " AND SPH_TERMINAL_ID = 12".
          _sql_where += " AND SPH_TERMINAL_ID = " + TerminalList;
        }
        else
        {
          // Placed right after "IN", so TerminalList must carry its own parentheses, such as "(3,
          // 4)" or a parenthesised subquery, as GetSalesByProvider passes.
          _sql_where += " AND SPH_TERMINAL_ID IN " + TerminalList;
        }
      }

      if (HasGame)
      {
        // GameId follows "=" directly, so only one game can be selected. When HasGame is false
        // GameId is never read, which is why GetSalesByProvider can pass an empty string.
        _sql_where += " AND SPH_GAME_ID = " + GameId;
      }

      // Every fragment starts with " AND " (five characters), so Substring(5) removes the first
      // one and WHERE takes its place. Example: " AND (SPH_BASE_HOUR >= x)  AND SPH_GAME_ID = 7"
      // becomes " WHERE (SPH_BASE_HOUR >= x)  AND SPH_GAME_ID = 7". With no filters the string
      // stays empty and the inner query reads the whole table.
      if (!String.IsNullOrEmpty (_sql_where))
      {
        _sql_where = _sql_where.Substring (5);
        _sql_where = " WHERE " + _sql_where;
      }

      // The inner query sums SALES_PER_HOUR_V2 per terminal and finds each terminal's provider
      // with a correlated subquery. The outer query re-sums those rows, giving one row per
      // provider. PlayedCount takes the larger of the won and played sums. Percentages return 0
      // when played is 0. Example: played 1000, won 900, provision 10 and
      // ProgressiveJackpotAmount0 of 0 give AmountPerCent 91, Netwin 90 and NetwinPc 9.
      // CountPerCent multiplies by 100.0 so the integer counts divide as decimals: 30 won of 120
      // gives 25.0.
      return "SELECT   Provider"
                + "        , SUM(PlayedAmount) AS PAmount"
                + "        , SUM(WonAmount) AS WAmount"
                + "        , CASE SUM(x.PlayedAmount) WHEN 0 THEN 0 ELSE ((SUM(WonAmount) +  SUM(ProgressiveProvisionAmount) - SUM(ProgressiveJackpotAmount0))*100/SUM(x.PlayedAmount)) END as AmountPerCent"
                + "        , SUM(PlayedAmount) - (SUM(WonAmount) +  SUM(ProgressiveProvisionAmount) - SUM(ProgressiveJackpotAmount0)) as Netwin"
                + "        , CASE SUM(x.PlayedAmount) WHEN 0 THEN 0 ELSE ((SUM(PlayedAmount) - (SUM(WonAmount) +  SUM(ProgressiveProvisionAmount) - SUM(ProgressiveJackpotAmount0)))*100/SUM(x.PlayedAmount)) END as NetwinPc"
                + "        , SUM(PlayedCount) AS PCount "
                + "        , SUM(WonCount) AS WCount"
                + "        , CASE SUM(x.PlayedCount) WHEN 0 THEN 0 ELSE ((SUM(x.WonCount) * 100.0) / SUM(x.PlayedCount)) END AS CountPerCent" 
                + "   FROM   (SELECT   SPH_TERMINAL_ID" 
                + "                  , SUM(SPH_PLAYED_AMOUNT) AS PlayedAmount"
                + "                  , SUM(SPH_WON_AMOUNT) AS WonAmount"
                + "                  , CASE WHEN SUM(SPH_WON_COUNT)>SUM(SPH_PLAYED_COUNT) THEN SUM(SPH_WON_COUNT) ELSE SUM(SPH_PLAYED_COUNT) END AS PlayedCount"
                + "                  , SUM(SPH_WON_COUNT) AS WonCount"
                + "                  , SUM(ISNULL(SPH_PROGRESSIVE_PROVISION_AMOUNT,0)) AS ProgressiveProvisionAmount"
                + "                  , SUM(ISNULL(SPH_JACKPOT_AMOUNT,0) - ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS NonProgressiveJackpotAmount"
                + "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS ProgressiveJackpotAmount"
                + "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT_0,0)) AS ProgressiveJackpotAmount0"
                + "                  , (SELECT   TE_PROVIDER_ID" 
                + "                       FROM   TERMINALS"
                + "                      WHERE   TE_TERMINAL_ID = SALES_PER_HOUR_V2.SPH_TERMINAL_ID" 
                + "                    ) AS Provider"
                + "                  , MIN(SPH_GAME_ID) AS MinGameId"
                + "                  , MAX(SPH_GAME_ID) AS MaxGameId"
                + "                  , (SELECT   PG_GAME_NAME AS GM_NAME" 
                + "                       FROM   PROVIDERS_GAMES"
                + "                      WHERE   PG_GAME_ID = MIN(SALES_PER_HOUR_V2.SPH_GAME_ID)" 
                + "                    ) AS MinGameName"
                + "             FROM   SALES_PER_HOUR_V2 " + _sql_where
                + "          GROUP BY SPH_TERMINAL_ID"
                + "         ) AS x"
                + " GROUP BY Provider"
                + " ORDER BY Provider ";
    } // GetQuerySalesByProvider

    //------------------------------------------------------------------------------
    // PURPOSE: Returns the data table from sales by provider table for the received dates
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - SqlTrx: sql transacionp
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetSalesByProvider(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _str_sql;
      // Provider is the only key because the outer GROUP BY Provider yields at most one row per
      // provider. GetDataTableFromQuery applies the key after the table has been filled.
      String[] _primary_keys = new String[] { "Provider" };
      
      // HasTerminal true with OnlyOneTerminal false places the terminal subquery after IN,
      // restricting sales to terminals of the WIN, T3GS and SAS_HOST types. HasGame false leaves
      // the empty GameId unused.
      _str_sql = GetQuerySalesByProvider(DateFrom, DateTo, true, false,
                                          "(SELECT   TE_TERMINAL_ID " +
                                          "   FROM   TERMINALS " +
                                          "  WHERE   TE_TERMINAL_TYPE IN " +
                                          "            (" + (Int16)TerminalTypes.WIN + 
                                          "           , " + (Int16)TerminalTypes.T3GS + 
                                          "           , " + (Int16)TerminalTypes.SAS_HOST + "  "+
                                          "            ))",
                                         false, "");
      // Returns null when the query or the key assignment fails; GetDataTableFromQuery has already
      // logged the exception.
      return GetDataTableFromQuery("PROVIDERS", _primary_keys, _str_sql, SqlTrx);

    } // GetSalesByProvider

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the number of terminals connected by provider
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - FilterByTerminalSite: 
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetNumTerminalsConnectedByProvider(DateTime DateFrom, DateTime DateTo, Boolean FilterByTerminalSite, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      String _str_where;
      DateTime _from_opening;
      DateTime _to_opening;

      String[] _primary_keys = new String[] { "Provider" };

      _sb = new StringBuilder ();

      // In site mode the dates are ignored. The query returns at most one row: the lowest
      // TE_PROVIDER_ID among SITE-type terminals, with NumTerminals fixed at 1. It returns no rows
      // when no such terminal exists.
      if (FilterByTerminalSite)
      {
        _sb.AppendLine ("SELECT    TOP 1 TE_PROVIDER_ID AS Provider ");
        _sb.AppendLine ("        , 1                    AS NumTerminals ");
        _sb.AppendLine ("  FROM   TERMINALS ");
        _sb.AppendLine (" WHERE   TE_TERMINAL_TYPE  = " + (Int16)TerminalTypes.SITE);
        _sb.AppendLine (" ORDER BY TE_PROVIDER_ID ");
      }
      else
      {
        // Both bounds start unbounded and are replaced only when the caller supplied one, so WHERE
        // fragments are added below only for real bounds.
        _from_opening = DateTime.MinValue;
        _to_opening = DateTime.MaxValue;

        if (DateFrom != DateTime.MinValue)
        {
          // The supplied instant is passed through Misc.Opening and its minutes are dropped,
          // keeping the hour; for example, a result at 08:30 becomes 08:00. Only the date part is
          // compared later, against TC_DATE.
          _from_opening = WELVOLIA.CommonA.Misc.Opening (DateFrom);
          _from_opening = _from_opening.AddMinutes (-(_from_opening.Minute));
        }

        if (DateTo != DateTime.MaxValue)
        {
          _to_opening = WELVOLIA.CommonA.Misc.Opening (DateTo);
          _to_opening = _to_opening.AddMinutes (-(_to_opening.Minute));

          // When DateTo equals its own truncated opening, the upper date moves back one day. A
          // range that ends exactly at an opening therefore does not include the date that starts
          // there; otherwise the opening's own date is included.
          if (DateTo == _to_opening)
          {
            _to_opening = _to_opening.AddDays (-1);
          }
        }

        _str_where = "";
        if (_from_opening > DateTime.MinValue)
        {
          // Both date bounds are inclusive and compare TC_DATE with a midnight value, so each
          // TERMINALS_CONNECTED row is selected by its calendar date.
          _str_where += " AND TC.TC_DATE >= " + GUI_FormatDateDB (_from_opening.Date) + " ";
        }

        if (_to_opening < DateTime.MaxValue)
        {
          _str_where += " AND TC.TC_DATE <= " + GUI_FormatDateDB (_to_opening.Date) + " ";
        }

        _sb.AppendLine ("SELECT                                      ");
        _sb.AppendLine ("    A.TE_PROVIDER_ID AS Provider,           ");
        _sb.AppendLine ("    COUNT(A.te_terminal_id) AS NumTerminals ");
        _sb.AppendLine ("FROM                                        ");
        _sb.AppendLine ("(                                           ");
        // DISTINCT on provider and terminal makes a terminal connected on several dates count only
        // once. NumTerminals is therefore the number of different terminals per provider in the
        // range, not the number of connection-days.
        _sb.AppendLine ("  SELECT DISTINCT TE.TE_PROVIDER_ID,        ");
        _sb.AppendLine ("                  TE.te_terminal_id         ");
        _sb.AppendLine ("  FROM   TERMINALS_CONNECTED TC             ");
        _sb.AppendLine ("  INNER JOIN TERMINALS TE                   ");
        _sb.AppendLine ("    ON TE.TE_TERMINAL_ID = TC.TC_TERMINAL_ID");
        // The inner join drops connection rows whose terminal is missing from TERMINALS. Only rows
        // flagged as connected and of the three listed terminal types remain.
        _sb.AppendLine ("  WHERE TC.TC_CONNECTED      = 1            ");
        _sb.AppendLine ("    AND TE.TE_TYPE           = 1            ");   // Terminal type (GM or SAS system)     
        _sb.AppendLine ("    AND TE.TE_TERMINAL_TYPE IN              ");
        _sb.AppendLine ("    (                                       ");
        _sb.AppendLine ("            " + (Int16)TerminalTypes.WIN);
        _sb.AppendLine ("          , " + (Int16)TerminalTypes.T3GS);
        _sb.AppendLine ("          , " + (Int16)TerminalTypes.SAS_HOST);
        _sb.AppendLine ("           )");
        // Each date fragment starts with " AND", so it continues the WHERE above. When both bounds
        // are open the fragment is empty and all dates are counted.
        _sb.AppendLine (_str_where);
        _sb.AppendLine (")AS A                                       ");
        _sb.AppendLine ("GROUP BY A.TE_PROVIDER_ID                   ");
      }

      // Keyed on Provider; returns null after logging if the query or the key assignment fails.
      return GetDataTableFromQuery("PROVIDERS", _primary_keys, _sb.ToString(), SqlTrx); 
    } // GetNumTerminalsConnectedByProvider

    //------------------------------------------------------------------------------
    // PURPOSE: Gets net win by provider
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - FilterByTerminalSite: 
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetNetWinByProvider(DateTime DateFrom, DateTime DateTo, Boolean FilterByTerminalSite, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      String _str_where;
      String _str_terminal_type;
      String _without_draws_conditional;

      String[] _primary_keys = new String[] { "Provider" };

      _sb = new StringBuilder();

      _str_where = "";
      _str_terminal_type = "";
      _without_draws_conditional = "";

      // Dates
      if (DateFrom > DateTime.MinValue)
      {
        // Sessions are filtered on PS_FINISHED with an inclusive start and an exclusive end, the
        // same half-open shape used for the sales ranges in this class.
        _str_where += " AND PS_FINISHED >= " + GUI_FormatDateDB(DateFrom) + " ";
      }
      if (DateTo < DateTime.MaxValue)
      {
        _str_where += " AND PS_FINISHED < " + GUI_FormatDateDB(DateTo) + " ";
      }

      // When the general setting is true, sessions of the two terminal-draw types are left out.
      // Otherwise the fragment stays empty and adds nothing to the WHERE.
      if (WELVOLIA.CommonA.Misc.ExcludeTerminalDrawsOnCashSummaryMail())
      {
        _without_draws_conditional = _without_draws_conditional + " AND PS_TYPE <> " + (Int16) PlaySessionType.TERMINAL_DRAW + " ";
        _without_draws_conditional = _without_draws_conditional + " AND PS_TYPE <> " + (Int16) PlaySessionType.TERMINAL_DRAW_RECHARGE + " ";
      }

      // Terminal type
      if (FilterByTerminalSite)
      {
        // Site mode restricts sessions to SITE-type terminals. Otherwise the list holds the
        // integer values of WIN, T3GS and SAS_HOST separated by commas, pasted inside IN (...).
        _str_terminal_type = Convert.ToString((Int16)TerminalTypes.SITE);
      }
      else
      {
        _str_terminal_type = (Int16)TerminalTypes.WIN
           + " , " + (Int16)TerminalTypes.T3GS
         + " , " + (Int16)TerminalTypes.SAS_HOST;
      }

      // Only summed CashIn and CashOut are returned per provider; their difference is not computed
      // here. The inner query sums per terminal and finds the provider by a correlated subquery,
      // so the outer GROUP BY merges terminals of the same provider. Example: two terminals of one
      // provider with cash in of 100 and 50 give one row with CashIn 150.
      _sb.AppendLine("SELECT   Provider ");
      _sb.AppendLine("       , SUM(cash_in)  AS CashIn "); 
      _sb.AppendLine("       , SUM(cash_out) AS CashOut "); 
      _sb.AppendLine("  FROM   (SELECT   SUM(ps_total_cash_in)  AS cash_in "); 
      _sb.AppendLine("                 , SUM(ps_total_cash_out) AS cash_out ");
      _sb.AppendLine("                 , (SELECT   te_provider_id "); 
      _sb.AppendLine("                      FROM   terminals ");
      _sb.AppendLine("                     WHERE   te_terminal_id = PLAY_SESSIONS.PS_terminal_id "); 
      _sb.AppendLine("                   ) AS Provider ");
      _sb.AppendLine("            FROM   PLAY_SESSIONS ");
      _sb.AppendLine("           WHERE   PS_STATUS   <> 0 "); // Status (1: open, or 2: closed)
      _sb.AppendLine("             AND   PS_PROMO    =  0 "); // IsPromo
      // Both optional fragments begin with " AND", so either can be empty without breaking the
      // chain of conditions.
      _sb.AppendLine("         " + _str_where);
      _sb.AppendLine("         " + _without_draws_conditional);
      _sb.AppendLine("             AND   PS_TERMINAL_ID IN (SELECT   te_terminal_id ");
      _sb.AppendLine("                                        FROM   terminals ");
      _sb.AppendLine("                                       WHERE   te_terminal_type IN (" + _str_terminal_type + ")");
      _sb.AppendLine("                                     ) ");
      _sb.AppendLine("          GROUP BY PS_TERMINAL_ID ");
      _sb.AppendLine("         ) AS x ");
      _sb.AppendLine("GROUP BY Provider ");
      _sb.AppendLine("ORDER BY Provider ");

      // Keyed on Provider; returns null after logging on failure.
      return GetDataTableFromQuery("PROVIDERS", _primary_keys, _sb.ToString(), SqlTrx);
    } // GetNetWinByProvider

    //------------------------------------------------------------------------------
    // PURPOSE: Returns game information sales
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom
    //          - DateTo
    //          - SqlTrx
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetGamesInfoSales(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      DataTable _dt_sph;
      DataTable _dt_c2;
      DataTable _dt_games;
      Int32 _site_identifier;
      String _site_name;
      Decimal _jackpot_contribution_pct;

      // Read before the table is built so it can be the default of JackpotContributionPct.
      // DB_GetJackpotContributionPct returns 0 when the read fails or finds no row.
      _jackpot_contribution_pct = DB_GetJackpotContributionPct(SqlTrx);

      // TryParse leaves 0 when the Site.Identifier parameter is missing or not numeric; the site
      // name may be null.
      Int32.TryParse(WELVOLIA.CommonA.Misc.ReadGeneralParams("Site", "Identifier", SqlTrx), out _site_identifier);
      _site_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Site", "Name", SqlTrx);

      // Create a [merged] DataTable with the Sales and the Jackpots
      _dt_games = new DataTable("GAMES");
      // Default values fill columns that neither source table supplies. Merged rows take the site
      // identifier and name, a Jackpot of 0 for game-days without jackpot rows, and the
      // contribution percentage.
      _dt_games.Columns.Add("SiteIdentifier", Type.GetType("System.Int32")).DefaultValue = _site_identifier;
      _dt_games.Columns.Add("SiteName", Type.GetType("System.String")).DefaultValue = _site_name;
      _dt_games.Columns.Add("Game", Type.GetType("System.String"));
      _dt_games.Columns.Add("Date", Type.GetType("System.DateTime"));
      _dt_games.Columns.Add("PlayedAmount", Type.GetType("System.Decimal"));
      _dt_games.Columns.Add("WonAmount", Type.GetType("System.Decimal"));
      _dt_games.Columns.Add("PlayedCount", Type.GetType("System.Int64"));
      _dt_games.Columns.Add("WonCount", Type.GetType("System.Int64"));
      _dt_games.Columns.Add("NumTerminals", Type.GetType("System.Int32"));
      _dt_games.Columns.Add("Jackpot", Type.GetType("System.Decimal")).DefaultValue = 0;
      _dt_games.Columns.Add("JackpotContributionPct", Type.GetType("System.Decimal")).DefaultValue = _jackpot_contribution_pct;
      // Merge matches rows on the Game plus Date key, so sales and jackpots of the same game and
      // day end up in one row. Both source queries compute Date with the same reference point and
      // opening hour, which keeps their values equal for the same day.
      _dt_games.PrimaryKey = new DataColumn[] { _dt_games.Columns["Game"], _dt_games.Columns["Date"] };

      _dt_sph = GetSalesByGameAndDay(DateFrom, DateTo, SqlTrx);
      // A null table means the sales query failed and was already logged. The method returns null
      // instead of a partial result, and jackpots are not read at all.
      if (_dt_sph == null)
      {
        Log.Error (" GetGamesInfoSales: Can't obtain SalesByGameAndDay.");
        
        return null;
      }

      _dt_c2 = GetJackpotsByGameAndDay(DateFrom, DateTo, SqlTrx);
      if (_dt_c2 == null)
      {
        Log.Error(" GetGamesInfoSales: Can't obtain JackpotsByGameAndDay.");

        return null;
      }

      // Sales are merged first, then jackpots. A jackpot for a game and day with no sales creates
      // a row holding only Game, Date and Jackpot, plus the column defaults; its sales columns
      // stay null.
      _dt_games.Merge(_dt_sph);
      _dt_games.Merge(_dt_c2);

      return _dt_games;

    } // GetGamesInfoSales

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the number of win terminals connected by day
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetNumWinTerminalsConnectedByDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _str_sql;
      String _str_where;
      DateTime _from_opening;
      DateTime _to_opening;

      String[] _primary_keys;
      
      int _hour;
      string _fixed_date;
      string _base_hour;
      string _computed_date;

      _primary_keys = new String[] { "Date" };

      // Fix/Patch to fit the CAST(DATE AS DATETIME) formatted error,
      //  because CAST DATE AS DATETIME could add an inconsistent date by day, and
      //  the reason is TIME ZONE (at least one hour). For that reason, It fixed the Hour to Zero
      _from_opening = DateTime.MinValue;
      _to_opening = DateTime.MaxValue;

      if (DateFrom != DateTime.MinValue)
      {
        // Same bound preparation as in GetNumTerminalsConnectedByProvider: Misc.Opening, minutes
        // dropped, and only the date part compared later.
        _from_opening = WELVOLIA.CommonA.Misc.Opening(DateFrom);
        _from_opening = _from_opening.AddMinutes(-(_from_opening.Minute));
      }

      if (DateTo != DateTime.MaxValue)
      {
        _to_opening = WELVOLIA.CommonA.Misc.Opening(DateTo);
        _to_opening = _to_opening.AddMinutes(-(_to_opening.Minute));

        if (DateTo == _to_opening)
        {
          _to_opening = _to_opening.AddDays(-1);
        }
      }

      _hour = WELVOLIA.CommonA.Misc.TodayOpening().Hour;
      // The opening hour is written with two digits, so an hour of 6 gives 06:00:00 in the
      // reference string that SQL Server reads when the query runs.
      _fixed_date = "01-01-2007 " + _hour.ToString("00") + ":00:00:000";
      // TC_DATE is shifted forward by the opening hour, hours are counted from the reference at
      // that hour, and the count is integer-divided by 24. Example with opening hour 8: a TC_DATE
      // at midnight three days after the reference moves to 08:00, is 72 hours past the reference,
      // and falls in bucket 3. A date-only TC_DATE thus lands on its own day.
      _base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', DATEADD(HOUR, " + _hour + ", TC_DATE)) / 24";
      // Adds the bucket's day count back to the reference. Bucket 3 becomes the reference plus
      // three days at the opening hour, which is the value returned as Date.
      _computed_date = "DATEADD(DAY, " + _base_hour + ", '" + _fixed_date + "')";


      _str_where = "";
      if (_from_opening > DateTime.MinValue)
      {
        _str_where += " AND TC_DATE >= " + GUI_FormatDateDB(_from_opening.Date) + " ";
      }

      if (_to_opening < DateTime.MaxValue)
      {
        _str_where += " AND TC_DATE <= " + GUI_FormatDateDB(_to_opening.Date) + " ";
      }

      // COUNT(*) counts the joined connection rows per day bucket for connected WIN terminals.
      // There is one result row per day that has any such row; days without connections are absent
      // rather than zero.
      _str_sql = "SELECT   " + _computed_date + "   AS Date" +
                 "        , COUNT(*)             AS NumTerminals " +
                 "   FROM   TERMINALS_CONNECTED " +
                 "        , TERMINALS " +
                 "  WHERE   TC_TERMINAL_ID    = TE_TERMINAL_ID " +
                 "    AND   TC_CONNECTED      = 1   " +  // Connected flag
                 "    AND   TE_TYPE           = 1   " +  // Terminal type (GM or SAS system) 
                 "    AND   TE_TERMINAL_TYPE  = " + (Int16)TerminalTypes.WIN
                 + _str_where +

                 "GROUP BY " + _base_hour +
                 "ORDER BY " + _base_hour;

      // Keyed on Date, one row per bucket; returns null after logging on failure.
      return GetDataTableFromQuery("CONNECTED", _primary_keys, _str_sql, SqlTrx);
    } // GetNumWinTerminalsConnectedByDay

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the number of terminals connected by provider and day
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetNumTerminalsConnectedByProviderAndDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _str_sql;
      String _str_where;
      DateTime _from_opening;
      DateTime _to_opening;

      String[] _primary_keys;

      int _hour;
      string _fixed_date;
      string _base_hour;
      string _computed_date;

      int _site_identifier;
      String _site_name;


      // The key must match the GROUP BY below, which yields one row per provider, terminal type
      // and day.
      _primary_keys = new String[] { "Provider", "TerminalType", "Date" };

      _from_opening = DateTime.MinValue;
      _to_opening = DateTime.MaxValue;

      if (DateFrom != DateTime.MinValue)
      {
        _from_opening = WELVOLIA.CommonA.Misc.Opening(DateFrom);
        _from_opening = _from_opening.AddMinutes(-(_from_opening.Minute));
      }

      if (DateTo != DateTime.MaxValue)
      {
        _to_opening = WELVOLIA.CommonA.Misc.Opening(DateTo);
        _to_opening = _to_opening.AddMinutes(-(_to_opening.Minute));

        if (DateTo == _to_opening)
        {
          _to_opening = _to_opening.AddDays(-1);
        }
      }

      // Site values are read once and written into every result row as constants in the SELECT
      // list.
      Int32.TryParse(WELVOLIA.CommonA.Misc.ReadGeneralParams("Site", "Identifier", SqlTrx), out _site_identifier);
      _site_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Site", "Name", SqlTrx);

      // Fix/Patch to fit the CAST(DATE AS DATETIME) formatted error,
      //  because CAST DATE AS DATETIME could add an inconsistent date by day, and
      //  the reason is TIME ZONE (at least one hour). For that reason, It fixed the Hour to Zero
      _hour = WELVOLIA.CommonA.Misc.TodayOpening().Hour;
      _fixed_date = "01-01-2007 " + _hour.ToString("00") + ":00:00:000";
      // Uses the same shifted-hour day bucket as GetNumWinTerminalsConnectedByDay, so both methods
      // return identical Date values for the same TC_DATE.
      _base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', DATEADD(HOUR, " + _hour + ", TC_DATE)) / 24";
      _computed_date = "DATEADD(DAY, " + _base_hour + ", '" + _fixed_date + "')";


      _str_where = "";
      if (_from_opening > DateTime.MinValue)
      {
        _str_where += " AND TC_DATE >= " + GUI_FormatDateDB(_from_opening.Date) + " ";
      }

      if (_to_opening < DateTime.MaxValue)
      {
        _str_where += " AND TC_DATE <= " + GUI_FormatDateDB(_to_opening.Date) + " ";
      }

      // The site identifier is written as a number and the name as a quoted literal with every
      // single quote doubled. A name containing an apostrophe therefore still closes the literal
      // in the right place. A null name becomes an empty string.
      _str_sql = "SELECT   " + _site_identifier + "     AS SiteIdentifier" +
                 "        , '" + (_site_name ?? "").Replace("'", "''") + "' AS SiteName" +
                 "        , TE_PROVIDER_ID       AS Provider" +
                 "        , TE_TERMINAL_TYPE     AS TerminalType" +
                 "        , " + _computed_date + "   AS Date" +
                 "        , COUNT(*)             AS NumTerminals " +
                 "   FROM   TERMINALS_CONNECTED " +
                 "        , TERMINALS " +
                 "  WHERE   TC_TERMINAL_ID    = TE_TERMINAL_ID " +
                 "    AND   TC_CONNECTED      = 1            " +  // Connected flag
                 "    AND   TE_TYPE           = 1            " +  // Terminal type (GM or SAS system) 
                 "    AND   TE_TERMINAL_TYPE IN           " +
                 "                         (" + (Int16)TerminalTypes.WIN +
                 "                          , " + (Int16)TerminalTypes.T3GS +
                 "                          , " + (Int16)TerminalTypes.SAS_HOST + 
                 "                           )" + 
                 _str_where +

                 "GROUP BY TE_PROVIDER_ID, TE_TERMINAL_TYPE, " + _base_hour +
                 "ORDER BY TE_PROVIDER_ID, TE_TERMINAL_TYPE, " + _base_hour;

      // Grouping repeats the bucket expression instead of the Date alias, because SQL Server does
      // not accept SELECT aliases in GROUP BY. The result is keyed on Provider, TerminalType and
      // Date.
      return GetDataTableFromQuery("PROVIDERS", _primary_keys, _str_sql, SqlTrx);
    } // GetNumTerminalsConnectedByProviderAndDay

    //------------------------------------------------------------------------------
    // PURPOSE: GetNumTerminalsConnectedByProviderAndDayGamingHall
    //          Gets the number of terminals connected by provider and day. GamingHall
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - SqlTrx: sql transaction
    //
    //  RETURNS:
    //      - DataTable
    //
    public static DataTable GetNumTerminalsConnectedByProviderAndDayGamingHall(DateTime DateFrom, SqlTransaction SqlTrx)
    {
      // Runs a stored procedure on the caller's transaction with no try/catch, so database errors
      // reach the caller as exceptions rather than as a null table. The result is an unnamed table
      // without a primary key.
      using (SqlCommand _sql_cmd = new SqlCommand("SP_TerminalsConnectedVenues", SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.CommandType = CommandType.StoredProcedure;

        // @Month receives the full DateFrom value, and @Mode is fixed to 1 for this report.
        _sql_cmd.Parameters.Add("@Month", SqlDbType.DateTime).Value = DateFrom;
        _sql_cmd.Parameters.Add("@Mode", SqlDbType.Int).Value = 1;

        using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
        {
          DataTable _dt = new DataTable();
          _sql_da.Fill(_dt);

          return _dt;
        }
      }
    } // GetNumTerminalsConnectedByProviderAndDayGamingHall

    //------------------------------------------------------------------------------
    // PURPOSE: GetActivityTables
    //          Gets the part of the previous month for monthly mailing about non used gaming tables and low activity tables.
    //
    //  PARAMS:
    //      - INPUT:
    //          - YearMonth: Year_Month to get part of the previous month
    //          - SqlTrx: sql transaction
    //
    //  RETURNS:
    //      - DataTable
    //    
    public static DataTable GetActivityTables(DateTime YearMonth, SqlTransaction SqlTrx)
    {
      // Passes a single date parameter. GetDataTableFromStored runs sp_GetTablesActivity with its
      // 60-second timeout and returns an unkeyed table named ACTIVITY, or null after logging.
      SqlParameter[] _sql_parameters = new SqlParameter[] {
          new SqlParameter("@pDate", YearMonth)
      };

      return GetDataTableFromStored("ACTIVITY", _sql_parameters, "sp_GetTablesActivity", SqlTrx);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the number of terminals connected by provider and day
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetNumTerminalsConnectedByProviderAndDay(DateTime DateFrom, DateTime DateTo, Boolean GroupByTerminalType, SqlTransaction SqlTrx, List<TerminalTypes> TerminalTypeList = null)
    {
      String _str_sql;
      String _str_where;
      DateTime _from_opening;
      DateTime _to_opening;

      String[] _primary_keys;

      int _hour;
      string _fixed_date;
      string _base_hour;
      string _computed_date;

      int _site_identifier;
      String _site_name;

      String _terminal_type_str;


      // The key follows GroupByTerminalType because the TerminalType column exists only when
      // selected. A key naming a missing column would make GetDataTableFromQuery fail and return
      // null.
      _primary_keys = GroupByTerminalType ? new String[] { "Provider", "TerminalType", "Date" } : new String[] { "Provider", "Date" };

      _from_opening = DateTime.MinValue;
      _to_opening = DateTime.MaxValue;

      if (DateFrom != DateTime.MinValue)
      {
        _from_opening = WELVOLIA.CommonA.Misc.Opening(DateFrom);
        _from_opening = _from_opening.AddMinutes(-(_from_opening.Minute));
      }

      if (DateTo != DateTime.MaxValue)
      {
        _to_opening = WELVOLIA.CommonA.Misc.Opening(DateTo);
        _to_opening = _to_opening.AddMinutes(-(_to_opening.Minute));

        if (DateTo == _to_opening)
        {
          _to_opening = _to_opening.AddDays(-1);
        }
      }

      // A non-empty list replaces the default types, each enum value written as its integer and
      // joined with " , ". Example: two types with values 1 and 5 give "1 , 5" inside IN (...). A
      // null or empty list falls back to WIN, T3GS and SAS_HOST.
      if (TerminalTypeList != null && TerminalTypeList.Count > 0)
      {
        _terminal_type_str = String.Join(" , ", TerminalTypeList.ConvertAll<string>(delegate(TerminalTypes x) { return ((int)x).ToString(); }).ToArray());
      }
      else
      {
        _terminal_type_str = "" +
                      (Int16)TerminalTypes.WIN
             + " , " + (Int16)TerminalTypes.T3GS
           + " , " + (Int16)TerminalTypes.SAS_HOST;
      }

      Int32.TryParse(WELVOLIA.CommonA.Misc.ReadGeneralParams("Site", "Identifier", SqlTrx), out _site_identifier);
      _site_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Site", "Name", SqlTrx);

      // Fix/Patch to fit the CAST(DATE AS DATETIME) formatted error,
      //  because CAST DATE AS DATETIME could add an inconsistent date by day, and
      //  the reason is TIME ZONE (at least one hour). For that reason, It fixed the Hour to Zero
      _hour = WELVOLIA.CommonA.Misc.TodayOpening().Hour;
      _fixed_date = "01-01-2007 " + _hour.ToString("00") + ":00:00:000";
      _base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', DATEADD(HOUR, " + _hour + ", TC_DATE)) / 24";
      _computed_date = "DATEADD(DAY, " + _base_hour + ", '" + _fixed_date + "')";


      _str_where = "";
      if (_from_opening > DateTime.MinValue)
      {
        _str_where += " AND TC_DATE >= " + GUI_FormatDateDB(_from_opening.Date) + " ";
      }

      if (_to_opening < DateTime.MaxValue)
      {
        _str_where += " AND TC_DATE <= " + GUI_FormatDateDB(_to_opening.Date) + " ";
      }

      // GroupByTerminalType toggles the TerminalType column, its GROUP BY entry and its ORDER BY
      // entry together. All three must stay in step, because a selected non-aggregated column must
      // appear in GROUP BY.
      _str_sql = "SELECT   " + _site_identifier + "     AS SiteIdentifier" +
                 "        , '" + (_site_name ?? "").Replace("'", "''") + "' AS SiteName" +
                 "        , TE_PROVIDER_ID       AS Provider " + 
                 (GroupByTerminalType ? "       , TE_TERMINAL_TYPE     AS TerminalType " : "") +
                 "       , " + _computed_date + "   AS Date" +
                 "        , COUNT(*)             AS NumTerminals " +
                 "   FROM   TERMINALS_CONNECTED " +
                 "        , TERMINALS " +
                 "  WHERE   TC_TERMINAL_ID    = TE_TERMINAL_ID " +
                 "    AND   TC_CONNECTED      = 1            " +  // Connected flag
                 "    AND   TE_TYPE           = 1            " +  // Terminal type (GM or SAS system) 
                 "    AND   TE_TERMINAL_TYPE IN  " +
                 "                         (" + _terminal_type_str +
                 "                           )" +
                 _str_where +

                 "GROUP BY TE_PROVIDER_ID, " + (GroupByTerminalType ? "TE_TERMINAL_TYPE, " : "") + _base_hour +
                 "ORDER BY TE_PROVIDER_ID, " + (GroupByTerminalType ? "TE_TERMINAL_TYPE, " : "") + _base_hour;

      return GetDataTableFromQuery("PROVIDERS", _primary_keys, _str_sql, SqlTrx);
    } // GetNumTerminalsConnectedByProviderAndDay

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the received query using the filters received as parameters to be used in the datagrid,
    //          and create a table 
    //
    //  PARAMS:
    //      - INPUT:
    //          - FromDate: Date from
    //          - ToDate: Date to
    //          - DateFilter: date filter
    //          - SalesProviderFilter: sales provider filter
    //          - HasTerminal: has terminal
    //          - OnlyOneTerminal: only one terminal
    //          - TerminalList: terminals list
    //          - HasGame: has game
    //          - GameId: game id
    //          - IsCenter: is center
    //          - SiteId: site id
    //          - MasterTablesMode: tables mode
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  SQL query text
    //
    public static String GetQuerySalesByDateAndProvider(DateTime FromDate, 
                                                          DateTime ToDate,
                                                          Bralavia.Constants.Legacy.GroupDateFilter DateFilter,
                                                          Bralavia.Constants.Legacy.QuerySalesProviderFilter SalesProviderFilter,
                                                          Boolean HasTerminal,
                                                          Boolean OnlyOneTerminal,
                                                          String TerminalList,
                                                          Boolean HasGame,
                                                          String GameId,
                                                          Boolean IsCenter, 
                                                          String SiteId,
                                                          Int16 MasterTablesMode)
    {

      // Delegates with an empty ExtraSql, so nothing is inserted between the derived table and
      // ORDER BY.
      return GetQuerySalesByDateAndProviderCategories (FromDate,
                                                       ToDate,
                                                       DateFilter,
                                                       SalesProviderFilter,
                                                       HasTerminal,
                                                       OnlyOneTerminal,
                                                       TerminalList,
                                                       HasGame,
                                                       GameId,
                                                       IsCenter,
                                                       SiteId,
                                                       MasterTablesMode,
                                                       "");
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the received SQL query using the filters and categories received as parameters
    //          to be used to generate the datagrid
    //
    //  PARAMS:
    //      - INPUT:
    //          - FromDate: Date from
    //          - ToDate: Date to
    //          - DateFilter: date filter
    //          - SalesProviderFilter: sales provider filter
    //          - HasTerminal: has terminal
    //          - OnlyOneTerminal: only one terminal
    //          - TerminalList: terminals list
    //          - HasGame: has game
    //          - GameId: game id
    //          - IsCenter: is center
    //          - SiteId: site id
    //          - MasterTablesMode: tables mode
    //          - ExtraSql: Extra SQL Filters and Joins
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  SQL query text
    //
    public static String GetQuerySalesByDateAndProviderCategories(DateTime FromDate,
                                                       DateTime ToDate,
                                                       Bralavia.Constants.Legacy.GroupDateFilter DateFilter,
                                                       Bralavia.Constants.Legacy.QuerySalesProviderFilter SalesProviderFilter,
                                                       Boolean HasTerminal,
                                                       Boolean OnlyOneTerminal,
                                                       String TerminalList,
                                                       Boolean HasGame,
                                                       String GameId,
                                                       Boolean IsCenter,
                                                       String SiteId,
                                                       Int16 MasterTablesMode,
                                                       String ExtraSql = "")
    {
      String _str_sql;
      String _str_join_terminals;
      String _sql_select_provider;
      String _sql_select_name;
      String _sql_select_terminal_id;
      String _sql_select_min_game;
      String _sql_select_max_game;
      String _sql_select_min_game_name;
      String _sql_select_since;
      String _sql_select_until;
      String _sql_where;
      String _sql_siteid;

      DateTime _week_y2007_date;
      String _week_y2007_date_str;
      Int32 _hour_opening;
      String _fixed_date;
      String _str_sql_base_hour;
      String _str_sql_base_hour_add;
      String _base_hour;

      String _sqlOrderColumns;
      String _sqlGroupColumns;

      // NONE produces an empty string rather than SQL; every other filter value reaches the query
      // builder below.
      if (SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.NONE)
      {
        return String.Empty;
      }

      _sql_where = "";

      // Placeholders keep the inner SELECT list identical in every mode. A constant '' or 0 needs
      // no GROUP BY entry, and the branches below replace only the columns their mode groups on.
      _sql_select_provider = "''";
      _sql_select_name = "''";
      _sql_select_terminal_id = "''";
      _sql_select_min_game_name = "''";
      _sql_select_min_game = "0";
      _sql_select_max_game = "0";
      _sql_select_since = "";
      _sql_select_until = "";

      // A LEFT join keeps sales rows whose terminal is missing from TERMINALS; their terminal
      // columns come back null.
      _str_join_terminals = " LEFT OUTER JOIN TERMINALS " +
                            "  ON SPH_TERMINAL_ID = TE_TERMINAL_ID ";

      // In center mode the join also matches the site, and SiteId comes from SITE_ID. In other
      // modes SiteId is the constant 0, so all rows share one site.
      if (IsCenter)
      {
        _str_join_terminals += " AND SITE_ID = TE_SITE_ID ";
        _sql_siteid = " SITE_ID ";
      }
      else
      {
        _sql_siteid = " 0 ";
      }

      _sqlGroupColumns = "";
      // Ordering always starts with SiteId. Later branches append Since, Provider and Terminal as
      // those columns come into play.
      _sqlOrderColumns = "x.SiteId";

      if (FromDate > DateTime.MinValue)
      {
        // Same half-open SPH_BASE_HOUR range as in GetQuerySalesByProvider.
        _sql_where += " AND (SPH_BASE_HOUR >= " + GUI_FormatDateDB (FromDate) + ") ";
      }
      if (ToDate < DateTime.MaxValue)
      {
        _sql_where += " AND (SPH_BASE_HOUR <  " + GUI_FormatDateDB (ToDate) + ") ";
      }

      if (HasTerminal)
      {
        if (OnlyOneTerminal)
        {
          _sql_where += " AND SPH_TERMINAL_ID = " + TerminalList;
        }
        else
        {
          _sql_where += " AND SPH_TERMINAL_ID IN " + TerminalList;
        }
      }

      if (HasGame)
      {
        _sql_where += " AND SPH_GAME_ID = " + GameId;
      }

      if (IsCenter && !String.IsNullOrEmpty (SiteId))
      {
        // SiteId is a comma-separated list placed inside IN (...). It is ignored outside center
        // mode.
        _sql_where += " AND SITE_ID IN (" + SiteId + ") ";
      }

      if (!String.IsNullOrEmpty(_sql_where))
      {
        // Strips the leading " AND " and prefixes WHERE, as in GetQuerySalesByProvider.
        _sql_where = _sql_where.Substring (5);
        _sql_where = " WHERE " + _sql_where;
      }

      // Compute the Since & Until columns
      if (   SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROV_TERM
          || SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROVIDER
          || SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROV_COMPENSATION)
      {

        // Only the three time-bucket modes reach this block. The reference date starts at
        // WGDB.MinDate and is moved only for WEEKLY.
        _week_y2007_date = WGDB.MinDate;
        if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.WEEKLY)
        {
          // Move _week_y2007_date to start weekday
          int _aux = (int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (int)_week_y2007_date.DayOfWeek;
          // Weekly buckets must start on the culture's first weekday, so the reference moves
          // forward zero to six days. Example: if the reference is a Monday (1) and the first
          // weekday is Sunday (0), the difference is -1. Then (-1 + 7) % 7 = 6, moving the
          // reference six days forward to a Sunday.
          _aux = (_aux + 7) % 7;
          _week_y2007_date = _week_y2007_date.AddDays(_aux);
        }
        
        _week_y2007_date_str = _week_y2007_date.ToString ("yyyy-MM-dd");
        _hour_opening = WELVOLIA.CommonA.Misc.TodayOpening().Hour;
        // Combines the reference date with the opening hour in "yyyy-MM-ddTHH:00:00" form, so
        // every bucket boundary below falls on the opening hour.
        _fixed_date = _week_y2007_date_str + "T" + String.Format("{0:00}:00:00", _hour_opening);

        switch (DateFilter)
        {
          case Bralavia.Constants.Legacy.GroupDateFilter.HOURLY:
            // One bucket per hour since the reference. Since is the reference plus that many
            // hours, and Until is one hour later.
            _str_sql_base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', SPH_BASE_HOUR)";
            _sql_select_since = "DATEADD(HOUR, " + _str_sql_base_hour + ", '" + _fixed_date + "')";
            _sql_select_until = "DATEADD(HOUR, 1, " + _sql_select_since + ")";

            _sqlGroupColumns = _str_sql_base_hour;

            break;
          case Bralavia.Constants.Legacy.GroupDateFilter.BY_WEEK_DAY:
            // Folds every day onto 24 hourly buckets counted from the opening hour, with Since on
            // the reference day. Example with opening hour 8: a sale at 10:00 on any later day is
            // 2 hours past a multiple of 24. It lands in bucket 2, with Since at 10:00 on the
            // reference day.
            _str_sql_base_hour = "(24 + DATEDIFF(HOUR, '" + _fixed_date + "', SPH_BASE_HOUR)) % 24";
            _sql_select_since = "DATEADD(HOUR, " + _str_sql_base_hour + ", '" + _fixed_date + "')";
            _sql_select_until = "DATEADD(HOUR, 1, " + _sql_select_since + ")";

            _sqlGroupColumns = _str_sql_base_hour;

            break;

          default: // Daily

            // DAILY and any unlisted value use this default branch; the order of the cases inside
            // the switch has no effect. Example with opening hour 8: a sale at 07:00 three days
            // after the reference is 71 hours in, 71 / 24 = 2, so it counts toward the previous
            // day.
            _str_sql_base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', SPH_BASE_HOUR) / 24";
            _sql_select_since = "DATEADD(DAY, " + _str_sql_base_hour + ", '" + _fixed_date + "')";
            _sql_select_until = "DATEADD(HOUR, 24, " + _sql_select_since + ")";

            _sqlGroupColumns = _str_sql_base_hour;
            break;

          case Bralavia.Constants.Legacy.GroupDateFilter.WEEKLY:
            // Counts whole days, then divides by 7 and multiplies back, so Since is the start of a
            // seven-day block. Example: 200 hours after the reference is day 8, week 1, so Since
            // is the reference plus 7 days. Grouping uses the week number without the
            // multiplication, which forms the same groups.
            _str_sql_base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', SPH_BASE_HOUR) / 24 / 7 * 7";
            _str_sql_base_hour_add = "DATEDIFF(HOUR, '" + _fixed_date + "', SPH_BASE_HOUR) / 24 / 7";
            _sql_select_since = "DATEADD(DAY, " + _str_sql_base_hour + ", '" + _fixed_date + "')";
            _sql_select_until = "DATEADD(DAY, 7, " + _sql_select_since + ")";

            _sqlGroupColumns = _str_sql_base_hour_add;
            break;

          case Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY:

            // First subtracts the opening hour, so sales before the opening belong to the previous
            // day, then counts the month boundaries crossed since the reference. Example with
            // opening hour 8: a sale at 05:00 on the first of a month is counted in the month
            // before. Since adds the count to the date-only reference string, so it carries no
            // opening hour.
            _base_hour = "DATEDIFF(MONTH, '" + _fixed_date + "', DATEADD(HOUR, " + "-" + _hour_opening.ToString() + ", SPH_BASE_HOUR))";

            _sql_select_since = "DATEADD(MONTH, " + _base_hour + ", '" + _week_y2007_date_str + "')";
            _sql_select_until = "DATEADD(MONTH, 1, " + _sql_select_since + ")";

            _sqlGroupColumns = _base_hour;
            break;
        }

        // Time-bucket modes order by Since right after SiteId.
        _sqlOrderColumns += ", x.Since ASC";

        if (SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROVIDER)
        {
          // SHOW_PROVIDER drops the terminal join, so rows are summed across all terminals per
          // period. The provider and terminal columns keep their placeholders.
          _str_join_terminals = "";
        }

        if (SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROV_COMPENSATION)
        {
          // Adds the provider to both the select and the grouping, giving one row per period and
          // provider.
          _sql_select_provider = "TE_PROVIDER_ID";
          _sqlGroupColumns += ", te_provider_id";
          _sqlOrderColumns += ", Provider";
        }
      }

      // Compute the Terminal, provider & game columns from inside
      if (SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROV_TERM)
      {
        // Selects the provider, the terminal name and id, and the range of game ids in each group.
        // The minimum game's name comes from a correlated subquery: GAMES in center mode,
        // PROVIDERS_GAMES otherwise.
        _sql_select_provider = "TE_PROVIDER_ID";
        _sql_select_name = "TE_NAME";
        _sql_select_terminal_id = "TE_TERMINAL_ID";
        _sql_select_min_game = "MIN(SPH_GAME_ID)";
        _sql_select_max_game = "MAX(SPH_GAME_ID)";

        if (IsCenter)
        {
          _sql_select_min_game_name = "(SELECT   GM_GAME_NAME ";
          _sql_select_min_game_name += "   FROM   GAMES ";
          _sql_select_min_game_name += "  WHERE   GM_GAME_ID = MIN(SPH_GAME_ID) ";
        }
        else
        {
          _sql_select_min_game_name = "(SELECT   PG_GAME_NAME AS GM_NAME ";
          _sql_select_min_game_name += "   FROM   PROVIDERS_GAMES ";
          _sql_select_min_game_name += "  WHERE   PG_GAME_ID = MIN(SPH_GAME_ID) ";
        }

        // Take the correct game name, depending of the Site and/or Center
        if (IsCenter && MasterTablesMode != (Int16) GroupBy.Site)
        {
          // In center mode the game name is also matched on the row's site, unless
          // MasterTablesMode equals GroupBy.Site. In that case the name is looked up by game id
          // only.
          _sql_select_min_game_name += "    AND   GM_SITE_ID = SITE_ID ";
        }
        // Closes the correlated subquery opened above, after any site condition has been appended.
        _sql_select_min_game_name += ")";

        // The time-bucket expression is already in the grouping list, so these columns are
        // appended with a leading comma.
        _sqlGroupColumns += ", te_provider_id, te_name, te_terminal_id";
        _sqlOrderColumns += ", Provider, Terminal";
      }

      // Compute the Provider & game columns
      if (   SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_TERMINAL
          || SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_COMPENSATION)
      {
        // These two modes have no time buckets. Since and Until become the earliest and latest
        // hour in the group. The grouping list is replaced rather than appended, because nothing
        // was put there earlier for these modes.
        _sql_select_since = "MIN(SPH_BASE_HOUR)";
        _sql_select_until = "MAX(SPH_BASE_HOUR)";
        _sql_select_provider = "TE_PROVIDER_ID";
        _sqlGroupColumns = "te_provider_id";
        _sqlOrderColumns += ", Provider";

        if (SalesProviderFilter == Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_TERMINAL)
        {
          _sql_select_name = "TE_NAME";
          _sql_select_terminal_id = "TE_TERMINAL_ID";
          _sql_select_min_game = "MIN(SPH_GAME_ID)";
          _sql_select_max_game = "MAX(SPH_GAME_ID)";

          if (IsCenter)
          {
            _sql_select_min_game_name = "(SELECT   GM_GAME_NAME ";
            _sql_select_min_game_name += "   FROM   GAMES ";
            _sql_select_min_game_name += "  WHERE   GM_GAME_ID = MIN(SPH_GAME_ID) ";
          }
          else
          {
            _sql_select_min_game_name = "(SELECT   PG_GAME_NAME AS GM_NAME ";
            _sql_select_min_game_name += "   FROM   PROVIDERS_GAMES ";
            _sql_select_min_game_name += "  WHERE   PG_GAME_ID = MIN(SPH_GAME_ID) ";
          }

          if (IsCenter)
          {
            // Here the site condition on the game name applies in every center-mode query, without
            // the MasterTablesMode check used for SHOW_PROV_TERM.
            _sql_select_min_game_name += "    AND   GM_SITE_ID = SITE_ID ";
          }
          _sql_select_min_game_name += ")";

          _sqlGroupColumns += ", te_name, te_terminal_id";
          _sqlOrderColumns += ", Terminal";
        }
      }

      if (!String.IsNullOrEmpty(_sql_select_provider))
      {
        // The condition is always true, because the provider expression starts as "''".
        // LTRIM(RTRIM('')) still yields an empty string, so the placeholder survives the wrapping.
        _sql_select_provider = "LTRIM(RTRIM(" + _sql_select_provider + "))";
      }

      if (IsCenter)
      {
        // In center mode SITE_ID is grouped too, so the same period and provider at different
        // sites remain separate rows.
        _sqlGroupColumns += ", SITE_ID";
      }

      // The outer query recomputes percentages and net win from the inner sums, giving 0 when the
      // divisor is 0. Missing game ids default to 0 and missing names to 'UNKNOWN'.
      // GetSalesByDateAndProvider, InsertEmptyRows and GroupData address columns by these aliases
      // (Since, Until, Terminal, Provider, SiteId, MinGameId and others), so renaming one breaks
      // those steps. ExtraSql lands between the derived table and ORDER BY, so it can add joins or
      // conditions on x. Amounts are cast to DECIMAL(22,4) before summing, so they arrive as
      // Decimal values.
      _str_sql = "SELECT   x.Since " +
                      "        , x.Until " +
                      "        , x.te_name AS Terminal" +
                      "       , x.PlayedAmount" +
                      "        , x.WonAmount" +
                      "        , CASE x.PlayedAmount WHEN 0 THEN 0 ELSE ((WonAmount +  ProgressiveProvisionAmount - ProgressiveJackpotAmount0)*100/x.PlayedAmount) END as AmountPc" +
                      "        , PlayedAmount-(WonAmount +  ProgressiveProvisionAmount - ProgressiveJackpotAmount0) as Netwin" +
                      "        , CASE x.PlayedAmount WHEN 0 THEN 0 ELSE ((PlayedAmount-(WonAmount +  ProgressiveProvisionAmount - ProgressiveJackpotAmount0))*100/x.PlayedAmount) END as NetwinPc" +
                      "        , x.PlayedCount" +
                      "        , x.WonCount" +
                      "        , CASE x.PlayedCount WHEN 0 THEN 0 ELSE((x.WonCount* 100.0)/x.PlayedCount) END as CountPc" +
                      "        , x.te_provider_id AS Provider" +
                      "        , ISNULL(x.MinGameId,0) AS MinGameId" +
                      "        , ISNULL(x.MaxGameId,0) AS MaxGameId" +
                      "        , ISNULL(x.MinGameName, 'UNKNOWN') AS MinGameName" +
                      "        , CASE x.PlayedAmount WHEN 0 THEN 0 ELSE (x.TheoreticalWonAmount*100/PlayedAmount) END as TheoreticalAmountPc" +
                      "        , x.TheoreticalWonAmount" +
                      "        , x.SiteId" +
                      "        , x.ProgressiveProvisionAmount" +
                      "        , x.NonProgressiveJackpotAmount" +
                      "        , x.ProgressiveJackpotAmount" +
                      "        , x.ProgressiveJackpotAmount0" +
      // Needed for UserSitesStatistics report generation
                      "        , x.TE_TERMINAL_ID " +
                      "   FROM   (SELECT   " + _sql_select_provider + " AS TE_PROVIDER_ID " +
                      "                  , " + _sql_select_name + " AS TE_NAME" +
                      "                  , " + _sql_select_terminal_id + " AS TE_TERMINAL_ID" +
                      "                  , " + _sql_select_since + " AS SINCE " +
                      "                  , " + _sql_select_until + " AS UNTIL " +
                      "                  , SUM(CAST(SPH_PLAYED_AMOUNT AS DECIMAL(22,4))) AS PlayedAmount " +
                      "                  , SUM(CAST(SPH_WON_AMOUNT AS DECIMAL(22,4))) AS WonAmount" +
                      "                  , CASE WHEN SUM(SPH_WON_COUNT)>SUM(SPH_PLAYED_COUNT) THEN SUM(SPH_WON_COUNT) ELSE SUM(SPH_PLAYED_COUNT) END AS PlayedCount" +
                      "                  , SUM(SPH_WON_COUNT) AS WonCount" +
                      "                  , " + _sql_select_min_game + " AS MinGameId" +
                      "                  , " + _sql_select_max_game + " AS MaxGameId" +
                      "                  , " + _sql_select_min_game_name + " AS MinGameName" +
                      "                  , SUM(SPH_THEORETICAL_WON_AMOUNT) AS TheoreticalWonAmount" + ", "
                      + _sql_siteid + " AS SiteId" +
                      "                  , SUM(ISNULL(SPH_PROGRESSIVE_PROVISION_AMOUNT,0)) AS ProgressiveProvisionAmount" +
                      "                  , SUM(ISNULL(SPH_JACKPOT_AMOUNT,0) - ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS NonProgressiveJackpotAmount" +
                      "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS ProgressiveJackpotAmount" +
                      "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT_0,0)) AS ProgressiveJackpotAmount0" +
                      "             FROM   SALES_PER_HOUR_V2 " + _str_join_terminals
                      + _sql_where +
                      "          GROUP BY " + _sqlGroupColumns +
                      "         ) AS x  " +
                        ExtraSql +
                      " ORDER BY " + _sqlOrderColumns;


      return _str_sql;

    } // GetQuerySalesByDateAndProviderCategories

    //------------------------------------------------------------------------------
    // PURPOSE: get the needed data from the received information 
    //
    //  PARAMS:
    //      - INPUT:
    //          - SqlTxt: sql query text
    //          - FromDate: date from
    //          - ToDate: date to
    //          - DateFilter: date filter
    //          - SalesProviderFilter: sales provider filter
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataSet
    //
    public static DataSet GetSalesByDateAndProvider(String SqlTxt, 
                                                     DateTime FromDate,
                                                     DateTime ToDate,
                                                     Bralavia.Constants.Legacy.GroupDateFilter DateFilter,
                                                     Bralavia.Constants.Legacy.QuerySalesProviderFilter SalesProviderFilter,
                                                     SqlTransaction SqlTrx)
    {
      // Table names and keys use the same letters: S for SiteId, D for Since, P for Provider and T
      // for Terminal. SalesProviderFilter must match the value used to build SqlTxt, because each
      // key assumes that query's grouping.
      String[] _pKs1 = new String[] { "SiteId", "Since", "Provider", "Terminal" };
      String[] _pKs2 = new String[] { "SiteId", "Since", "Provider" };
      String[] _pKs3 = new String[] { "SiteId", "Provider", "Terminal" };
      String[] _pKs4 = new String[] { "SiteId", "Provider" };
      String[] _pKs5 = new String[] { "SiteId", "Since" };
      String[] _pKs6 = new String[] { "SiteId" };
      DataTable _data_sdpt;
      DataTable _data_sdp;
      DataTable _data_spt;
      DataTable _data_sp;
      DataTable _data_sd;
      DataTable _data_s;

      _data_sdpt = null;
      _data_sdp = null;
      _data_spt = null;
      _data_sp = null;
      _data_sd = null;
      _data_s = null;

      // The finest table is read from the query and the coarser ones are derived from it in
      // memory, so the database is queried once per call.
      switch (SalesProviderFilter)
      {
        case Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROV_TERM:
          _data_sdpt = GetDataTableFromQuery("DATA_SDPT", _pKs1, SqlTxt, SqlTrx);
          // Only the time-bucket modes are padded, so every period in the range has at least one
          // row per site before grouping.
          _data_sdpt = InsertEmptyRows(FromDate, ToDate, DateFilter, _data_sdpt);
          // Each level is built from a table that still holds its key columns: SDP and SPT from
          // SDPT, SP and SD from SDP, S from SD.
          _data_sdp = GroupData(_data_sdpt, "DATA_SDP");
          _data_spt = GroupData(_data_sdpt, "DATA_SPT");
          _data_sp = GroupData(_data_sdp, "DATA_SP");
          _data_sd = GroupData(_data_sdp, "DATA_SD");
          _data_s = GroupData(_data_sd, "DATA_S");

          break;
        case Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROV_COMPENSATION:
          _data_sdp = GetDataTableFromQuery("DATA_SDP", _pKs2, SqlTxt, SqlTrx);
          _data_sdp = InsertEmptyRows(FromDate, ToDate, DateFilter, _data_sdp);
          _data_sp = GroupData(_data_sdp, "DATA_SP");
          _data_sd = GroupData(_data_sdp, "DATA_SD");
          _data_s = GroupData(_data_sd, "DATA_S");

          break;
        case Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_PROVIDER:
          _data_sd = GetDataTableFromQuery("DATA_SD", _pKs5, SqlTxt, SqlTrx);
          _data_sd = InsertEmptyRows(FromDate, ToDate, DateFilter, _data_sd);
          _data_s = GroupData(_data_sd, "DATA_S");

          break;
        case Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_TERMINAL:
          // SHOW_TERMINAL has no periods, so nothing is padded; only provider-level and site-level
          // totals are derived from the terminal rows.
          _data_spt = GetDataTableFromQuery("DATA_SPT", _pKs3, SqlTxt, SqlTrx);
          _data_sp = GroupData(_data_spt, "DATA_SP");
          _data_s = GroupData(_data_sp, "DATA_S");

          break;
        case Bralavia.Constants.Legacy.QuerySalesProviderFilter.SHOW_COMPENSATION:
          // SHOW_COMPENSATION yields one row per site and provider, and only the site total is
          // derived.
          _data_sp = GetDataTableFromQuery("DATA_SP", _pKs4, SqlTxt, SqlTrx);
          _data_s = GroupData(_data_sp, "DATA_S");

          break;

        // NONE and any other value leave every table null, giving an empty DataSet named DATA.
        default:
          break;
      }

      // Tables are added only when produced. A DataTable can belong to one DataSet, and every
      // table here is freshly created, so none is already owned.
      DataSet _final_ds = new DataSet("DATA");

      if (_data_sdpt != null)
      {
        _final_ds.Tables.Add(_data_sdpt);
      }
      if (_data_sdp != null)
      {
        _final_ds.Tables.Add(_data_sdp);
      }
      if (_data_spt != null)
      {
        _final_ds.Tables.Add(_data_spt);
      }
      if (_data_sp != null)
      {
        _final_ds.Tables.Add(_data_sp);
      }
      if (_data_sd != null)
      {
        _final_ds.Tables.Add(_data_sd);
      }
      if (_data_s != null)
      {
        _final_ds.Tables.Add(_data_s);
      }

      // Relations are added only when both ends exist. Each one links a coarser table to a finer
      // one through the shared key columns, so child rows can be reached with GetChildRows. The
      // two SiteId relations pass true to create constraints, which requires unique SiteId values
      // in DATA_S and every child SiteId to exist there.
      if (_data_s != null && _data_sd != null)
      {
        _final_ds.Relations.Add("SiteId_SD", _data_s.Columns["SiteId"], _data_sd.Columns["SiteId"], true);
      }
      if (_data_s != null && _data_sp != null)
      {
        _final_ds.Relations.Add("SiteId_SP", _data_s.Columns["SiteId"], _data_sp.Columns["SiteId"], true);
      }
      if (_data_sp != null && _data_sdp != null)
      {
        // Parent and child column arrays must match in count and type; here both sides use SiteId
        // and Provider.
        _final_ds.Relations.Add("Provider_DP"
                              , new DataColumn[] { _data_sp.Columns["SiteId"], _data_sp.Columns["Provider"] }
                              , new DataColumn[] { _data_sdp.Columns["SiteId"], _data_sdp.Columns["Provider"] });
      }

      if (_data_sp != null && _data_spt != null)
      {
        _final_ds.Relations.Add("Provider_PT"
                              , new DataColumn[] { _data_sp.Columns["SiteId"], _data_sp.Columns["Provider"] }
                              , new DataColumn[] { _data_spt.Columns["SiteId"], _data_spt.Columns["Provider"] });
      }
      if (_data_sd != null && _data_sdp != null)
      {
        // Links each period total to its per-provider rows through SiteId and Since.
        _final_ds.Relations.Add("Date"
                              , new DataColumn[] { _data_sd.Columns["SiteId"], _data_sd.Columns["Since"] }
                              , new DataColumn[] { _data_sdp.Columns["SiteId"], _data_sdp.Columns["Since"] });
      }

      if (_data_sdp != null && _data_sdpt != null)
      {
        // The three-column relation ties each period-and-provider row to its per-terminal rows in
        // DATA_SDPT.
        _final_ds.Relations.Add("Date_Provider"
                              , new DataColumn[] { _data_sdp.Columns["SiteId"], _data_sdp.Columns["Since"], _data_sdp.Columns["Provider"] }
                              , new DataColumn[] { _data_sdpt.Columns["SiteId"], _data_sdpt.Columns["Since"], _data_sdpt.Columns["Provider"] });
      }

      if (_data_spt != null && _data_sdpt != null)
      {
        // Ties each terminal total over the whole range to that terminal's per-period rows.
        _final_ds.Relations.Add("Provider_Terminal"
                              , new DataColumn[] { _data_spt.Columns["SiteId"], _data_spt.Columns["Provider"], _data_spt.Columns["Terminal"] }
                              , new DataColumn[] { _data_sdpt.Columns["SiteId"], _data_sdpt.Columns["Provider"], _data_sdpt.Columns["Terminal"] });
      }

      return _final_ds;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Format a value as a DB date/time format
    //
    //  PARAMS:
    //     - INPUT: Value
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //      - String
    //
    public static String GUI_FormatDateDB(DateTime Value)
    {
      String _date_str;

      _date_str = "";

      // The invariant culture keeps "/" and ":" as separators and the 24-hour clock whatever the
      // machine culture is. Milliseconds are dropped; for example, 20:05:09.750 is written as
      // 20:05:09.
      _date_str = Value.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
      // Returns a SQL expression rather than a bare string, so callers append it directly after a
      // comparison operator, as in "PS_FINISHED >= CAST('...' AS DATETIME)".
      _date_str = "CAST('" + _date_str + "' AS DATETIME)";

      return _date_str;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the number of terminals playing by provider
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom: Date from
    //          - DateTo: Date to
    //          - SqlTrx: sql transaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetTerminalsPlayedByProvider(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx, List<TerminalTypes> TerminalTypeList = null)
    {
      StringBuilder _sb;
      String _str_where;
      String _str_terminal_type;

      String[] _primary_keys = new String[] { "Provider" };

      _sb = new StringBuilder();

      _str_where = "";
      _str_terminal_type = "";

      // Dates
      if (DateFrom > DateTime.MinValue)
      {
        // Half-open PS_FINISHED range, as in GetNetWinByProvider.
        _str_where += " AND PS_FINISHED >= " + GUI_FormatDateDB(DateFrom) + " ";
      }
      if (DateTo < DateTime.MaxValue)
      {
        _str_where += " AND PS_FINISHED < " + GUI_FormatDateDB(DateTo) + " ";
      }

      // Terminal type
      if (TerminalTypeList != null && TerminalTypeList.Count > 0)
      {
        // A non-empty TerminalTypeList overrides the three default types, written as integers
        // joined with " , ".
        _str_terminal_type = String.Join(" , ", TerminalTypeList.ConvertAll<string>(delegate(TerminalTypes x) { return ((int)x).ToString(); }).ToArray());
      }
      else
      {
        _str_terminal_type = (Int16)TerminalTypes.WIN
               + " , " + (Int16)TerminalTypes.T3GS
             + " , " + (Int16)TerminalTypes.SAS_HOST;
      }

      // The inner query groups sessions by provider and terminal, so each terminal with at least
      // one qualifying session appears once. The outer COUNT then gives the number of distinct
      // terminals that played per provider. Example: terminal A with 40 sessions and terminal B
      // with 1 session give TerminalsPlayed 2.
      _sb.AppendLine("SELECT   Provider ");
      _sb.AppendLine("       , COUNT(TE_TERMINAL_ID)  AS TerminalsPlayed ");
      _sb.AppendLine("  FROM   (SELECT   TE_PROVIDER_ID AS provider ");
      _sb.AppendLine("			     , TE_TERMINAL_ID ");
      _sb.AppendLine("            FROM   PLAY_SESSIONS PS ");
      _sb.AppendLine("			  INNER JOIN   TERMINALS T ");
      _sb.AppendLine("				  ON PS.PS_TERMINAL_ID = T.TE_TERMINAL_ID ");
      _sb.AppendLine("           WHERE   PS_STATUS   <> 0 "); // Status (1: open, or 2: closed)
      _sb.AppendLine("             AND   PS_PROMO    =  0 "); // IsPromo
      _sb.AppendLine("         " + _str_where);
      _sb.AppendLine("             AND   PS_TERMINAL_ID IN (SELECT   TE_TERMINAL_ID ");
      _sb.AppendLine("                                        FROM   TERMINALS ");
      _sb.AppendLine("                                       WHERE   TE_TERMINAL_TYPE IN (" + _str_terminal_type + ")");
      _sb.AppendLine("                                     ) ");
      _sb.AppendLine("			GROUP BY TE_PROVIDER_ID, TE_TERMINAL_ID ");
      _sb.AppendLine("         ) AS x ");
      _sb.AppendLine("GROUP BY Provider ");
      _sb.AppendLine("ORDER BY Provider ");

      // Keyed on Provider; returns null after logging on failure.
      return GetDataTableFromQuery("PROVIDERS", _primary_keys, _sb.ToString(), SqlTrx);
    } // GetTerminalsPlayedByProvider

    //------------------------------------------------------------------------------
    // PURPOSE: Returns game information sales
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom
    //          - DateTo
    //          - SqlTrx
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    private static DataTable GetSalesByGameAndDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _str_sql;
      String _str_where;

      String[] _primary_keys;

      int _hour;
      string _fixed_date;
      string _base_hour;
      string _computed_date;

      _primary_keys = new String[] { "Game", "Date" };

      // Fix/Patch to fit the CAST(DATE AS DATETIME) formatted error,
      //  because CAST DATE AS DATETIME could add an inconsistent date by day, and
      //  the reason is TIME ZONE (at least one hour). For that reason, It fixed the Hour to Zero
      _hour = WELVOLIA.CommonA.Misc.TodayOpening().Hour;
      _fixed_date = "01-01-2007 " + _hour.ToString("00") + ":00:00:000";
      // SPH_BASE_HOUR carries the hour, so unlike TC_DATE no shift is added; hours are counted
      // straight from the reference at the opening hour. Example with opening hour 8: a sale at
      // 07:00 three days later is 71 hours in, bucket 2, the previous business day. At 08:00 it is
      // 72 hours in, bucket 3.
      _base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', sph_base_hour) / 24";
      _computed_date = "DATEADD(DAY, " + _base_hour + ", '" + _fixed_date + "')";

      _str_where = "";
      if (DateFrom > DateTime.MinValue)
      {
        // Half-open SPH_BASE_HOUR range, with the upper bound exclusive.
        _str_where += " AND SPH_BASE_HOUR >= " + GUI_FormatDateDB(DateFrom) + " ";
      }

      if (DateTo < DateTime.MaxValue)
      {
        _str_where += " AND SPH_BASE_HOUR  < " + GUI_FormatDateDB(DateTo) + " ";
      }

      // Reads SALES_PER_HOUR, not the _V2 table used by the provider reports, and only for WIN
      // terminals and games whose name starts with a fixed prefix. The INNER JOIN with GAMES drops
      // sales of games missing from GAMES. NumTerminals counts distinct terminals per game and
      // day. _str_where follows the last IN (...), which is why its fragments start with AND.
      _str_sql = "SELECT   GM_NAME AS Game" +
                 "        , x.SINCE AS Date" +
                 "        , x.PlayedAmount" +
                 "        , x.WonAmount" +
                 "        , x.PlayedCount" +
                 "        , x.WonCount" +
                 "        , x.NumTerminals " +
                 "   FROM   GAMES " +
                 "  INNER JOIN         (SELECT   SPH_GAME_ID" +
                 "                 , " + _computed_date + " AS SINCE" +
                 "                 , SUM(SPH_PLAYED_AMOUNT)          AS PlayedAmount" +
                 "                 , SUM(SPH_WON_AMOUNT)             AS WonAmount" +
                 "                 , CASE WHEN SUM(SPH_WON_COUNT)>SUM(SPH_PLAYED_COUNT) THEN SUM(SPH_WON_COUNT) ELSE SUM(SPH_PLAYED_COUNT) END AS PlayedCount" +
                 "                 , SUM(SPH_WON_COUNT)              AS WonCount" +
                 "                 , COUNT(DISTINCT SPH_TERMINAL_ID) AS NumTerminals " +
                 "            FROM   SALES_PER_HOUR " +
                 "           WHERE   SPH_TERMINAL_ID IN (SELECT   TE_TERMINAL_ID" +
                 "                                        FROM   TERMINALS" +
                 "                                        WHERE   TE_TERMINAL_TYPE = " + (Int16)TerminalTypes.WIN +
                 "                                     )" +
                 "             AND   SPH_GAME_ID     IN (SELECT   GM_GAME_ID " +
                 "                                         FROM   GAMES" +
                 "                                        WHERE   GM_NAME LIKE 'WELVOLIA - %'" +
                 "                                      ) " +

                 _str_where + // previous 'AND'
                 "         GROUP BY SPH_GAME_ID, " + _base_hour +
                 "        ) x ON GM_GAME_ID = x.SPH_GAME_ID " +
                 "ORDER BY Game, Date ";

      // Keyed on Game and Date. Two games sharing a name in one day bucket would duplicate the
      // key; setting it would then fail and return null, which GetGamesInfoSales logs as an error.
      return GetDataTableFromQuery("GAMES", _primary_keys, _str_sql, SqlTrx);
    } // GetSalesByGameAndDay

    //------------------------------------------------------------------------------
    // PURPOSE: Returns game information jackpots
    //
    //  PARAMS:
    //      - INPUT:
    //          - DateFrom
    //          - DateTo
    //          - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    private static DataTable GetJackpotsByGameAndDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _str_sql;
      String _str_where;
      int _hour;
      string _fixed_date;
      string _base_hour;
      string _computed_date;

      String[] _primary_keys;

      _primary_keys = new String[] { "Game", "Date" };

      // Fix/Patch to fit the CAST(DATE AS DATETIME) formatted error,
      //  because CAST DATE AS DATETIME could add an inconsistent date by day, and
      //  the reason is TIME ZONE (at least one hour). For that reason, It fixed the Hour to Zero
      _hour = WELVOLIA.CommonA.Misc.TodayOpening().Hour;
      _fixed_date = "01-01-2007 " + _hour.ToString("00") + ":00:00:000";
      // Same shape as GetSalesByGameAndDay but bucketed on C2JH_AWARDED, so jackpot dates line up
      // with sales dates when GetGamesInfoSales merges them.
      _base_hour = "DATEDIFF(HOUR, '" + _fixed_date + "', C2JH_AWARDED) / 24";
      _computed_date = "DATEADD(DAY, " + _base_hour + ", '" + _fixed_date + "')";


      _str_where = "";
      if (DateFrom > DateTime.MinValue)
      {
        _str_where += " AND C2JH_AWARDED >= " + GUI_FormatDateDB(DateFrom) + " ";
      }

      if (DateTo < DateTime.MaxValue)
      {
        _str_where += " AND C2JH_AWARDED  < " + GUI_FormatDateDB(DateTo) + " ";
      }

      // Sums only positive jackpot amounts, per game and day. The INNER JOIN keeps only games
      // found in GAMES, and GM_NAME becomes the Game key.
      _str_sql = "SELECT   GM_NAME   AS Game" +
                 "        , x.AWARDED AS Date" +
                 "        , x.AMOUNT  AS Jackpot" +
                 "   FROM   GAMES " +
                 "  INNER JOIN         (SELECT   C2JH_GAME_ID" +
                 "                 , " + _computed_date + " AS AWARDED" +
                 "                 , SUM(C2JH_AMOUNT)     AS AMOUNT" +
                 "            FROM   C2_JACKPOT_HISTORY " +
                 "           WHERE   C2JH_AMOUNT   > 0 " +

                 _str_where + // previous 'AND'
                 "         GROUP BY C2JH_GAME_ID, " + _base_hour +
                 "        ) x ON GM_GAME_ID = x.C2JH_GAME_ID " +
                 "ORDER BY Game, Date ";

      // Keyed on Game and Date, matching the sales table so Merge can pair the rows.
      return GetDataTableFromQuery("JACKPOTS", _primary_keys, _str_sql, SqlTrx);
    } // GetJackpotsByGameAndDay

    //------------------------------------------------------------------------------
    // PURPOSE: Returns terminals without activity
    //
    //  PARAMS:
    //      - INPUT:
    //          - SqlTrx
    //      - OUTPUT:
    //
    // RETURNS:
    //      -  DataTable
    //
    public static DataTable GetTerminalsWithoutActivity(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_str;
      // All four key columns are wrapped in ISNULL(..., '') in the query, so a null area or bank
      // still yields a valid key value. Two terminals with the same area, bank, provider and name
      // would make setting the key fail.
      String[] _primary_keys = new String[] {"TE_AREA"
                                           , "TE_BANK"
                                           , "TE_PROVIDER_ID"
                                           , "TE_NAME" };
      Int32 _max_no_activity_hours;
      _sql_str = new StringBuilder();
      // The number of hours without sales after which a terminal is listed; 24 is passed as the
      // fallback value for the general parameter.
      _max_no_activity_hours = GeneralParam.GetInt32 ("Report.TerminalsWithoutActivity", "MaxNoActivityHours", 24);
      // Example: a configured 0 or 1 becomes 2, while 36 is kept as it is.
      _max_no_activity_hours = Math.Max (_max_no_activity_hours, 2); // Must be greater or equal to 2. The 1 value has impacts on night shutdown.

      _sql_str.AppendLine (" DECLARE   @pNoActivityHours     AS INT                                             ");
      _sql_str.AppendLine (" DECLARE   @pNoActivityHistory   AS INT                                             ");
      _sql_str.AppendLine (" DECLARE   @pNow                 AS DATETIME                                        ");
      _sql_str.AppendLine (" DECLARE   @pFrom                AS DATETIME                                        ");
      _sql_str.AppendLine (" SET   @pNoActivityHours    = " + _max_no_activity_hours.ToString());
      _sql_str.AppendLine (" SET   @pNoActivityHistory  = 8                                                     "); // To improve performance on house: no activity in the last 8 days with no activity
      _sql_str.AppendLine (" SET   @pNow  = GETDATE ()                                                          ");
      // These three steps remove milliseconds, seconds and minutes, so @pNow is the current whole
      // hour, the same granularity as SPH_BASE_HOUR. Example: 14:37:22.500 becomes 14:00:00.
      _sql_str.AppendLine (" SET   @pNow  = DATEADD (MILLISECOND, - DATEPART(MILLISECOND, @pNow), @pNow)        ");
      _sql_str.AppendLine (" SET   @pNow  = DATEADD (SECOND, - DATEPART(SECOND, @pNow), @pNow)                  ");
      _sql_str.AppendLine (" SET   @pNow  = DATEADD (MINUTE, - DATEPART(MINUTE, @pNow), @pNow)                  ");
      // The scan window reaches back the threshold plus the history days. Example: with 24 hours
      // and 8 days, sales older than 9 days before @pNow are not read.
      _sql_str.AppendLine (" SET   @pFrom = DATEADD (HOUR, -@pNoActivityHours, @pNow)                           ");
      _sql_str.AppendLine (" SET   @pFrom = DATEADD (DAY,  -@pNoActivityHistory, @pFrom)                        ");

      _sql_str.AppendLine (" SELECT   ISNULL(AR_NAME, '')                 TE_AREA                               ");
      _sql_str.AppendLine (" 	      , ISNULL(BK_NAME, '')                 TE_BANK                               ");
      _sql_str.AppendLine (" 	      , ISNULL(TE_PROVIDER_ID, '')          TE_PROVIDER_ID                        ");
      _sql_str.AppendLine (" 	      , ISNULL(TE_NAME, '')                 TE_NAME                               ");
      _sql_str.AppendLine (" 	      , ISNULL(TE_FLOOR_ID, '')             TE_FLOOR_ID                           ");
      _sql_str.AppendLine (" 	      , TE_TERMINAL_TYPE                    TE_TERMINAL_TYPE                      ");
      // A terminal with no sales in the window reports @pNoActivityHistory * 24, which is 192 with
      // the value set above. This is a fixed figure, not its real idle time, which is at least
      // that long.
      _sql_str.AppendLine (" 	      , ISNULL(SPH,@pNoActivityHistory*24)  TE_LAST_ACTIVITY                      ");
      _sql_str.AppendLine (" 	 FROM   TERMINALS WITH (INDEX (PK_terminals))                                     ");
      _sql_str.AppendLine (" 	 LEFT JOIN (                                                                      ");
      _sql_str.AppendLine (" SELECT   SPH_TERMINAL_ID                                                           ");
      // Hours between each terminal's latest sales hour inside the window and @pNow.
      _sql_str.AppendLine (" 	      , DATEDIFF (HOUR, MAX(SPH_BASE_HOUR), @pNow) AS SPH                         ");
      _sql_str.AppendLine (" 	 FROM   SALES_PER_HOUR WITH (INDEX (PK_sales_per_hour))                           ");
      _sql_str.AppendLine (" 	WHERE   SPH_BASE_HOUR >= @pFrom                                                   ");
      _sql_str.AppendLine (" 	GROUP BY SPH_TERMINAL_ID                                                          ");
      _sql_str.AppendLine (" ) X ON X.SPH_TERMINAL_ID = TE_TERMINAL_ID                                          ");
      _sql_str.AppendLine (" 	 LEFT JOIN BANKS ON TE_BANK_ID = BK_BANK_ID                                       ");
      _sql_str.AppendLine (" 	 LEFT JOIN AREAS ON BK_AREA_ID = AR_AREA_ID                                       ");
      _sql_str.AppendLine (" 	WHERE   TE_TERMINAL_TYPE IN (                                                     ");
      _sql_str.AppendLine ("                                        " + (Int16)TerminalTypes.WIN + "                     ");
      _sql_str.AppendLine ("                                      , " + (Int16)TerminalTypes.T3GS + "                     ");
      _sql_str.AppendLine ("                                      , " + (Int16)TerminalTypes.SAS_HOST + " )               ");
      _sql_str.AppendLine ("    AND   TE_STATUS = 0                                                             ");
      // A terminal is listed when it has no sales in the window or its last sales hour is at least
      // the threshold old. Example with threshold 24: last sales 30 hours ago is listed; 5 hours
      // ago is not.
      _sql_str.AppendLine ("    AND   ( SPH IS NULL OR SPH >= @pNoActivityHours )                               ");
      _sql_str.AppendLine (" ORDER BY TE_AREA, TE_BANK, TE_PROVIDER_ID, TE_NAME                                 ");

      // Returns null after logging if the query fails or the four-column key is not unique.
      return GetDataTableFromQuery("TERMINALS_WITHOUT_ACTIVITY", _primary_keys, _sql_str.ToString(), SqlTrx);
    } // GetTerminalsWithoutActivity

    //------------------------------------------------------------------------------
    // PURPOSE: Returns data for Hourly Score Report
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable: DateFrom
    //          - SqlTransaction: SqlTrx
    //          
    //      - OUTPUT:
    //          - DataTable: HourlyScoreReport
    // 
    // RETURNS:
    //      -  DataTable: Data to display in the mail (if any data)
    //                    Empty if no data found
    //               Null if an error occurs
    //
    public static Boolean GetHourlyScoreReport(SqlTransaction SqlTrx, DateTime DateFrom,  out DataTable HourlyScoreReport)
    {
      // date from
      SqlParameter[] _sql_parameters = new SqlParameter[] {
          new SqlParameter("@pDateFrom", DateFrom),
          new SqlParameter("@pCageFillerIn", (int) Bralavia.Constants.Legacy.Cages.CageOperationType.FromTerminal),
          new SqlParameter("@pCageFillerOut", (int) Bralavia.Constants.Legacy.Cages.CageOperationType.ToTerminal),
          new SqlParameter("@pChipRE", (int) ChipsSaleAction.ChipPurchase),
          new SqlParameter("@pSaleChips", (int) MovementType.ChipsSale)
      };

      // The table name comes from a resource string, and the enum values are passed to ScoreReport
      // as integers. On failure the out table is null; with no data it is an empty table.
      HourlyScoreReport = GetDataTableFromStored(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT"),_sql_parameters, "ScoreReport", SqlTrx);

      // True only when rows were found. The out value tells an error (null) apart from no data
      // (empty table).
      return (HourlyScoreReport != null && HourlyScoreReport.Rows.Count > 0);
    }


    //------------------------------------------------------------------------------
    // PURPOSE: Returns data for Hourly Score Report
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable: DateFrom
    //          - String: TableIds
    //          - SqlTransaction: SqlTrx
    //          
    //      - OUTPUT:
    //          - DataTable: HourlyScoreReport
    // 
    // RETURNS:
    //      -  DataTable: Data to display in the mail (if any data)
    //                    Empty if no data found
    //               Null if an error occurs
    //
    public static Boolean GetHourlyScoreReportGeneric(SqlTransaction SqlTrx, DateTime DateFrom, String TableIds, out DataTable HourlyScoreReport)
    {
      // date from
      SqlParameter[] _sql_parameters = new SqlParameter[] {
          new SqlParameter("@pDateFrom", DateFrom),
          new SqlParameter("@pGamingTables", TableIds),
      };


      // The gaming-table ids travel as one string parameter, for example a comma-separated list of
      // the form built by GetGamingTableIds.
      HourlyScoreReport = GetDataTableFromStored(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT"), _sql_parameters, "ScoreReportGeneric", SqlTrx);

      return (HourlyScoreReport != null && HourlyScoreReport.Rows.Count > 0);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the available Gaming Tables IDs
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable: DateFrom
    //          - SqlTransaction: SqlTrx
    //          
    //      - OUTPUT:
    //          - DataTable: TableTypes
    // 
    // RETURNS:
    //      -  
    //               Null if an error occurs
    //
    public static Boolean GetGamingTableTypes(SqlTransaction SqlTrx, out String TableTypes)
    {
      TableTypes = "";
      StringBuilder _sql_str;

      _sql_str = new StringBuilder();

      // COALESCE adds ", " only after the first value, building a list of the distinct type ids.
      // Example: ids 2 and 5 give "2, 5". @string is NVARCHAR(255), so a longer list is cut at 255
      // characters.
      _sql_str.AppendLine("DECLARE @string NVARCHAR(255) ");
      _sql_str.AppendLine("SELECT @string = COALESCE(@string + ', ', '') + CAST(GT_TYPE_ID AS NVARCHAR(5))");
      _sql_str.AppendLine("FROM (SELECT DISTINCT GT_TYPE_ID FROM GAMING_TABLES) AS T");
      _sql_str.AppendLine("SELECT @string");

      try
      {
        // Runs on a connection from WGDB.Connection() rather than on SqlTrx, so this read does not
        // take part in the caller's transaction.
        using(SqlConnection _sql_conn = WGDB.Connection())
        {
          using(SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), _sql_conn))
          {
            // With no gaming tables @string stays NULL and ExecuteScalar returns DBNull. The
            // String cast then throws, and the method logs and returns false, leaving TableTypes
            // empty.
            TableTypes = (String)_sql_cmd.ExecuteScalar();
          }
        }
      
        return true;
      } catch(Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;

    } // GetGamingTableTypes



    //------------------------------------------------------------------------------
    // PURPOSE: Gets the available Gaming Tables IDs
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable: DateFrom
    //          - SqlTransaction: SqlTrx
    //          
    //      - OUTPUT:
    //          - DataTable: TableIds
    // 
    // RETURNS:
    //      -  
    //               Null if an error occurs
    //
    public static Boolean GetGamingTableIds(SqlTransaction SqlTrx, out String TableIds)
    {
      TableIds = "";

      StringBuilder _sql_str;

      _sql_str = new StringBuilder();

      // FOR XML PATH('') concatenates ",id" for every row, and STUFF removes the first character.
      // Example: ids 3 and 7 give ",3,7", which becomes "3,7". No ORDER BY is applied, so the list
      // order is not fixed.
      _sql_str.AppendLine("SELECT STUFF((");
      _sql_str.AppendLine("        select ','+ Cast(gt_gaming_table_id as Varchar(10))");
      _sql_str.AppendLine("        from gaming_tables");
      _sql_str.AppendLine("FOR XML PATH('')");
      _sql_str.AppendLine("        )");
      _sql_str.AppendLine("        ,1,1,'') AS GamingTableIds");


      try
      {
        using(SqlConnection _sql_conn = WGDB.Connection())
        {
          using(SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), _sql_conn))
          {
            // With an empty gaming_tables the concatenation is NULL. The cast fails as in
            // GetGamingTableTypes, and the method returns false with TableIds left empty.
            TableIds = (String)_sql_cmd.ExecuteScalar();
          }
        }
      
        return true;
      } catch(Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;

    } // GetGamingTableIds

    #endregion

    #region PRIVATE

    //------------------------------------------------------------------------------
    // PURPOSE: Returns new table grouped
    //
    // PARAMS:
    //      - INPUT:
    //          - DataTable Table
    //          - String NewTableName
    //
    // RETURN:
    //      - DataTable
    //
    // NOTES:
    //
    private static DataTable GroupData(DataTable Table, String NewTableName)
    {
      DataSetHelper _ds_helper;
      DataTable _table_aux;   
      DataTable _new_table;
      Boolean _clear_terminal;
      Boolean _clear_provider;
      Boolean _clear_game;

      _clear_terminal = false;
      _clear_provider = false;
      _clear_game = false;

      _new_table = null;
      _ds_helper = new DataSetHelper ();

      // NewTableName selects both the grouping level and the descriptive columns cleared
      // afterwards. Only the four names GetSalesByDateAndProvider passes are handled.
      switch (NewTableName)
      {
        case "DATA_SDP":
          // The field list sums amounts and counts and takes the min or max of game ids; the last
          // argument lists the group-by columns. Percentage columns are carried without
          // aggregation and are recomputed below from the sums.
          _new_table = _ds_helper.SelectGroupByInto (NewTableName,
                                                     Table, 
                                                     "Since,Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount" +
                                                     ",AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount" +
                                                     ",CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId" +
                                                     ",MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId" +
                                                     ",sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount," +
                                                     "sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID", 
                                                     "", 
                                                     "SiteId,Since,Provider");
          // Grouping by site, period and provider merges terminals, so terminal and game fields no
          // longer describe one terminal and are cleared.
          _clear_terminal = true;
          _clear_game = true;

          break;
        case "DATA_SPT":
          _new_table = _ds_helper.SelectGroupByInto (NewTableName,
                                                     Table, 
                                                     "min(Since) Since,max(Until) Until,Terminal,sum(PlayedAmount) PlayedAmount" +
                                                     ",sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount" +
                                                     ",sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId" +
                                                     ",max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc" +
                                                     ",sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId" +
                                                     ",sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount," +
                                                     "sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID", 
                                                     "",
                                                     "SiteId,Provider,Terminal");
          // DATA_SPT keeps terminal detail, so nothing is cleared. Its Since and Until widen to
          // the first and last period of each terminal.
          break;
        case "DATA_SP":
          _new_table = _ds_helper.SelectGroupByInto (NewTableName,
                                                     Table, 
                                                     "min(Since) Since,max(Until) Until,Terminal,sum(PlayedAmount) PlayedAmount" +
                                                     ",sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount" +
                                                     ",sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId" +
                                                     ",max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc" +
                                                     ",sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId" +
                                                     ",sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount," +
                                                     "sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID",
                                                     "",
                                                     "SiteId,Provider");
          // Site-and-provider totals span many terminals and games, so those fields are cleared.
          _clear_terminal = true;
          _clear_game = true;

          break;
        case "DATA_SD":
          _new_table = _ds_helper.SelectGroupByInto (NewTableName,
                                                     Table, 
                                                     "Since,Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount" +
                                                     ",AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount" +
                                                     ",CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId" +
                                                     ",MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId" +
                                                     ",sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount," +
                                                     "sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID", 
                                                     "",
                                                     "SiteId,Since");
          // Site-and-period totals merge providers as well, so the provider is cleared too.
          _clear_provider = true;
          _clear_terminal = true;
          _clear_game = true;

          break;
        case "DATA_S":
          _new_table = _ds_helper.SelectGroupByInto (NewTableName,
                                                     Table, 
                                                     "Since,Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount" +
                                                     ",AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount" +
                                                     ",CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId" +
                                                     ",MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId" +
                                                     ",sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount," +
                                                     "sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount," +
                                                     "sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID",
                                                     "",
                                                     "SiteId");
          // The site total clears provider, terminal and game, leaving only SiteId and the sums as
          // meaningful values.
          _clear_provider = true;
          _clear_terminal = true;
          _clear_game = true;

          break;
      }

      // Builds a lookup of distinct MinGameId and MinGameName pairs from the source table, used to
      // restore the name of the aggregated minimum game. Setting the key requires each MinGameId
      // to carry a single name in the source.
      _table_aux = Table.DefaultView.ToTable (true, "MinGameId", "MinGameName");
      _table_aux.PrimaryKey = new DataColumn[] { _table_aux.Columns["MinGameId"] };

      DataRow[] _dr_game;

      foreach (DataRow _dr in _new_table.Rows)
      {
        // AmountPc is null for the inserted empty rows
        if (_dr["AmountPc"] != DBNull.Value)
        {
          // Rows with a percentage are recomputed from the summed values. Amounts are read as
          // Decimal and counts as Int64 values converted to Decimal, so any other stored type
          // makes the unboxing cast throw.
          Decimal _played_amount = (Decimal) _dr["PlayedAmount"];
          Decimal _won_amount = (Decimal) _dr["WonAmount"];
          Decimal _theoretical_won_amount = (Decimal) _dr["TheoreticalWonAmount"];
          Decimal _played_count = (Decimal) ((Int64) _dr["PlayedCount"]);
          Decimal _won_count = (Decimal) ((Int64) _dr["WonCount"]);
          Decimal _progressive_provision_amount = (Decimal) _dr["ProgressiveProvisionAmount"];
          Decimal _progressive_jackpot_amount_0 = (Decimal) _dr["ProgressiveJackpotAmount0"];
          Decimal _net_win;

          // Worked example: played 200, won 150, provision 4 and ProgressiveJackpotAmount0 of 2
          // give net win 200 - 152 = 48, AmountPc 76 and NetwinPc 24. With played at 0, every
          // amount percentage becomes 0.
          _net_win = _played_amount - (_won_amount + _progressive_provision_amount - _progressive_jackpot_amount_0);

          _dr["AmountPc"] = (_played_amount == Decimal.Zero) ? Decimal.Zero : (_won_amount + _progressive_provision_amount - _progressive_jackpot_amount_0) * 100 / _played_amount;
          _dr["Netwin"] = _net_win;
          _dr["NetwinPc"] = (_played_amount == Decimal.Zero) ? Decimal.Zero : _net_win * 100 / _played_amount;
          // Example: 30 won of 120 played gives CountPc 25.
          _dr["CountPc"] = (_played_count == Decimal.Zero) ? Decimal.Zero : _won_count * 100 / _played_count;
          _dr["TheoreticalAmountPc"] = (_played_amount == Decimal.Zero) ? Decimal.Zero : _theoretical_won_amount * 100 / _played_amount;
        }

        if (_clear_game)
        {
          _dr["MinGameId"] = 0;
          _dr["MaxGameId"] = 0;
          _dr["MinGameName"] = "";
        }
        else
        {
          // MinGameId is numeric, so the filter needs no quotes. Without a match the grouped name
          // is left as it is.
          _dr_game = _table_aux.Select("MinGameId = " + _dr["MinGameId"]);
          if (_dr_game.Length > 0)
          {
            _dr["MinGameName"] = _dr_game[0]["MinGameName"];
          }
        }

        if (_clear_provider)
        {
          _dr["Provider"] = "";
        }
        else
        {
          // InsertEmptyRows upper-cases providers too, so grouped and padded rows share the same
          // case. The cast requires a non-null Provider.
          _dr["Provider"] = ((String)_dr["Provider"]).ToUpper();
        }

        if (_clear_terminal)
        {
          _dr["Terminal"] = "";

          // Needed for UserSitesStatistics report generation
          _dr["TE_TERMINAL_ID"] = DBNull.Value;
        }
      }

      // The caller receives a new table; the source table's rows are read but not changed here.
      return _new_table;
    } // GroupData

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the data table from a query
    //
    //  PARAMS:
    //      - INPUT:
    //          - String TableName
    //          - String[] PrimaryKeys
    //          - String SqlTxt
    //          - SqlTransaction SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - DataTable
    //
    // NOTES:
    //
    private static DataTable GetDataTableFromQuery(String TableName, String[] PrimaryKeys, String SqlTxt, SqlTransaction SqlTrx)
    {
      try
      {
        DataTable _tmp_table;
        SqlDataAdapter _da;
        SqlCommand _cmd;
        DataColumn[] _cols;

        _tmp_table = new DataTable(TableName);
        _da = new SqlDataAdapter();

        // The command joins the caller's transaction. SqlTrx must be non-null with an open
        // connection, or the exception is caught below.
        _cmd = new SqlCommand(SqlTxt, SqlTrx.Connection, SqlTrx);
        // Long timeout needed in DB queries
        _cmd.CommandTimeout = SQL_COMMAND_TIMEOUT;

        _da.SelectCommand = _cmd;
        // The connection is already open through the transaction, so Fill leaves it open. The
        // command and adapter are disposed once the table is filled.
        _da.Fill(_tmp_table);
        _cmd.Dispose();
        _da.Dispose();

        // Each key name must be a result column and the key values must be unique; otherwise
        // assigning PrimaryKey throws and the method returns null. An empty array leaves the table
        // unkeyed.
        if (PrimaryKeys.Length > 0)
        {
          _cols = new DataColumn[PrimaryKeys.Length];

          for (Int32 _idx = 0; _idx < PrimaryKeys.Length; _idx++)
          {
            _cols[_idx] = _tmp_table.Columns[PrimaryKeys[_idx]];
          }

          _tmp_table.PrimaryKey = _cols;
        }

        return _tmp_table;
      }
      catch (Exception ex)
      {
        // Every failure is logged and turned into null, so callers must test the result before
        // using it.
        Log.Exception(ex);

        return null;
      }
    } // GetDataTableFromQuery

    //------------------------------------------------------------------------------
    // PURPOSE:  Execute Stored Procedure and obtain a Data Table
    //
    //  PARAMS:
    //      - INPUT:
    //          - String TableName
    //          - SqlParameter[] SqlParameters
    //          - String NameStoredProcedure
    //          - SqlTransaction SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - DataTable
    //
    // NOTES:
    //

    public static DataTable GetDataTableFromStored(String TableName, SqlParameter[] SqlParameters, String NameStoredProcedure, SqlTransaction SqlTrx)
    {
      try
      {
        DataTable _tmp_table;
        SqlDataAdapter _da;
        SqlCommand _cmd;

        _tmp_table = new DataTable(TableName);
        _da = new SqlDataAdapter();

        _cmd = new SqlCommand();
        _cmd.Connection = SqlTrx.Connection;
        _cmd.Transaction = SqlTrx;
        _cmd.CommandType = CommandType.StoredProcedure;
        // Fixed at 60 seconds, shorter than the SQL_COMMAND_TIMEOUT used for ad hoc queries.
        _cmd.CommandTimeout = 60;
        _cmd.CommandText = NameStoredProcedure;
        // AddRange attaches the given SqlParameter objects to this command.
        _cmd.Parameters.AddRange(SqlParameters);

        _da.SelectCommand = _cmd;
        // No primary key is set on stored-procedure results, unlike GetDataTableFromQuery.
        _da.Fill(_tmp_table);

        _cmd.Dispose();
        _da.Dispose();

        return _tmp_table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }
    } // GetDataTableFromStored

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts an empty row
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable Table
    //          - DateTime FromDate
    //          - DateTime ToDate
    //          - DateTimeReportType DateFilter
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - DataTable: table
    //
    // NOTES:
    //
    private static DataTable InsertEmptyRows(DateTime FromDate
                                           , DateTime ToDate
                                           , Bralavia.Constants.Legacy.GroupDateFilter DateFilter
                                           , DataTable Table)
    {
      DataTable _tmp_table;
      DateTime _since;
      DateTime _since_aux;
      DateTime _row_since;
      DateTime _until;
      DataRow[] _rows;
      Int32 _hours_until; // must be an integer
      
      Int32 _aux_day;
      DataRow[] _row_sites;
      Int32 _site_id;

      // Clone copies the columns and constraints but no rows. Real rows are imported one by one
      // between the generated ones.
      _tmp_table = Table.Clone ();
      _hours_until = 0;
      _rows = Table.Select ();
      // One padding pass runs per distinct SiteId, so every site gets the full period range.
      _row_sites = Table.DefaultView.ToTable (true, "SiteId").Select ();

      _since = FromDate;
      _until = ToDate;

      // Sets the step per filter: 1 hour, 24 hours or 168 hours. MONTHLY keeps 0 and advances with
      // AddMonths instead. BY_WEEK_DAY replaces the range with the 24 hours of a fixed reference
      // day at the opening hour.
      switch (DateFilter)
      {
        case Bralavia.Constants.Legacy.GroupDateFilter.HOURLY                   : _hours_until = 1; break;
        case Bralavia.Constants.Legacy.GroupDateFilter.BY_WEEK_DAY:
          _since = new DateTime(2007, 1, 1, WELVOLIA.CommonA.Misc.TodayOpening().Hour, 0, 0);
          _until = _since.AddDays(1);
          _hours_until = 1;
          break;
        case Bralavia.Constants.Legacy.GroupDateFilter.DAILY: _hours_until = 24; break;
        case Bralavia.Constants.Legacy.GroupDateFilter.WEEKLY : _hours_until = 168; break;
        case Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY:
          break;
      }

      // If _since and _until are not set, get them from the rows
      if (_since == DateTime.MinValue)
      {
        // With no lower bound the first row returned by Select() supplies the start. Without rows
        // the start falls back to now, to the upper bound, or one day before it for DAILY. With no
        // rows there are also no sites, so the loop below adds nothing.
        if (_rows.Length > 0)
        {
          _since = (DateTime)_rows[0]["Since"];
        }
        else
        {
          if (_until == DateTime.MaxValue || DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.HOURLY)
          {
            _since = WGDB.Now;
          }
          else
          {
            _since = _until;
            if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.DAILY)
            {
              _since = _until.AddDays(-1);
            }
          }
        }
      }

      if (_until == DateTime.MaxValue)
      {
        // An open upper bound ends padding one day after today's opening, or at the current time
        // for HOURLY.
        _until = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(1);
        if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.HOURLY)
        {
          _until = WGDB.Now;
        }
      }

      // The Since will be the first day of the week
      if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.WEEKLY)
      {
        // WEEKLY moves the start back zero to six days to the culture's first weekday, subtracting
        // 7 when the difference is positive. Example with Monday (1) as first weekday: a Thursday
        // (4) gives -3, and a Sunday (0) gives 1, then -6, both landing on a Monday. MONTHLY then
        // moves the start to day 1 of its month, keeping the time of day.
        _aux_day = (Int32)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (int)_since.DayOfWeek;
        _aux_day = _aux_day > 0 ? _aux_day - 7 : _aux_day;
        _since = _since.AddDays(_aux_day);
      }
      else if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY)
      {
        // The Since will be the first day of the month
        _since = _since.AddDays(-_since.Day + 1);
      }

      foreach (DataRow _dr_site in _row_sites)
      {
        // Rows of one site must be in ascending Since order for the gap filling to work. A row
        // earlier than the cursor is imported without padding.
        _rows = Table.Select("SiteId = " + _dr_site["SiteId"]);

        _site_id = (Int32) _dr_site["SiteId"];

        // The cursor restarts at the range start for each site.
        _since_aux = _since;
        foreach (DataRow _dr in _rows)
        {
          _row_since = (DateTime) _dr["Since"];
          // Fills every missing period before the row. Example (DAILY): with the cursor at day 1
          // and the first row at day 3, empty rows are added for days 1 and 2, day 3 is imported,
          // and the cursor moves to day 4. Several rows sharing one Since add nothing between
          // them.
          while (_since_aux < _row_since)
          {
            InsertEmptyRow (DateFilter, _since_aux, _hours_until, _site_id, _tmp_table);
            if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY)
            {
              _since_aux = _since_aux.AddMonths(1);
            }
            else
            {
              _since_aux = _since_aux.AddHours(_hours_until);
            }
          }
          // The provider is upper-cased in the source row before import; a null Provider would
          // make the cast throw.
          _dr["Provider"] = ((String)_dr["Provider"]).ToUpper();
          _tmp_table.ImportRow(_dr);

          if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY)
          {
            // The cursor moves on from the row's own Since, not from the previous cursor, so it
            // stays one period after the latest imported row.
            _since_aux = _row_since.AddMonths(1);
          }
          else
          {
            _since_aux = _row_since.AddHours(_hours_until);
          }
        }

        // Trailing periods are added after the last row, up to the exclusive end.
        while (_since_aux < _until)
        {
          InsertEmptyRow (DateFilter, _since_aux, _hours_until, _site_id, _tmp_table);
          if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY)
          {
            _since_aux = _since_aux.AddMonths(1);
          }
          else
          {
            _since_aux = _since_aux.AddHours(_hours_until);
          }
        }
      }
      DataView _dv = _tmp_table.DefaultView;
      // The result is a new table sorted by SiteId, built by DataView.ToTable, so the caller
      // receives a different instance from the one passed in.
      _dv.Sort = "SiteId asc";
      return _dv.ToTable();
    } // InsertEmptyRows

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts an empty row
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable DateFilter
    //          - DateTime Date
    //          - Int32 HoursUntil
    //          - Int32 SiteId
    //          - DataTable Table
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - 
    //
    // NOTES:
    //
    private static void InsertEmptyRow(Bralavia.Constants.Legacy.GroupDateFilter DateFilter
                                     , DateTime Date
                                     , Int32 HoursUntil
                                     , Int32 SiteId
                                     , DataTable Table)
    {
      DataRow _dr;
      
      _dr = Table.NewRow();
      _dr["Since"] = Date;
      // Until is one month later for MONTHLY and HoursUntil hours later otherwise; for MONTHLY
      // HoursUntil is 0 and not used.
      if (DateFilter == Bralavia.Constants.Legacy.GroupDateFilter.MONTHLY)
      {
        _dr["Until"] = Date.AddMonths(1);
      }
      else
      {
        _dr["Until"] = Date.AddHours(HoursUntil);
      }
      _dr["Terminal"] = "";
      _dr["PlayedAmount"] = 0;
      _dr["WonAmount"] = 0;
      // Percentages and counts are left null, which is the marker GroupData tests through AmountPc
      // to skip recomputation.
      _dr["AmountPc"] = DBNull.Value;
      _dr["Netwin"] = 0;
      _dr["NetwinPc"] = DBNull.Value;
      _dr["PlayedCount"] = DBNull.Value;
      _dr["WonCount"] = DBNull.Value;
      _dr["CountPc"] = DBNull.Value;
      _dr["Provider"] = "";
      // Empty rows carry -1 game ids and empty text. Columns not set here, such as
      // TheoreticalWonAmount and the progressive amounts, keep their column default.
      _dr["MinGameId"] = -1;
      _dr["MaxGameId"] = -1;
      _dr["MinGameName"] = "";
      _dr["TheoreticalAmountPc"] = DBNull.Value;
      _dr["SiteId"] = SiteId;
    
      // Adding enforces the primary key cloned from the source table, so a generated row whose key
      // matched an existing row would throw.
      Table.Rows.Add(_dr);
    } // InsertEmptyRow

    /// <summary>
    /// Returns C2JP_CONTRIBUTION_PCT from the first row of C2_JACKPOT_PARAMETERS, or 0 when there
    /// is no row or the read fails. A DBNull value or a non-decimal column makes the cast throw;
    /// that is logged and also yields 0.
    /// </summary>
    private static Decimal DB_GetJackpotContributionPct(SqlTransaction SqlTrx)
    {
      String _sql_query;
      Object _obj;
      SqlCommand _sql_cmd;

      Decimal _jackpot_ctb_pct;

      _jackpot_ctb_pct = 0;

      try
      {
        _sql_query = "SELECT   C2JP_CONTRIBUTION_PCT " +
                     "  FROM   C2_JACKPOT_PARAMETERS ";
        // Runs inside the caller's transaction, so it sees the same connection state as the other
        // queries of GetGamesInfoSales.
        _sql_cmd = new SqlCommand(_sql_query, SqlTrx.Connection, SqlTrx);

        _obj = _sql_cmd.ExecuteScalar();
        
        if (_obj != null)
        {
          _jackpot_ctb_pct = (Decimal)_obj;
        }

      }
      catch (Exception _ex )
      {
        Log.Exception(_ex);
      }

      return _jackpot_ctb_pct;
    }
    #endregion

  } // SqlStatistics

} // WELVOLIA.Common
