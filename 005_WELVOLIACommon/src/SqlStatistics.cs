/*
 * Builds T-SQL report queries over sales, play-session, connection and jackpot tables by joining
 * filter fragments into SELECT text. It runs them on the connection of the caller's SqlTransaction
 * through GetDataTableFromQuery or GetDataTableFromStored and returns DataTables with primary keys
 * set. Date filters treat DateTime.MinValue and DateTime.MaxValue as open ends, and several
 * queries bucket timestamps into days that begin at the opening hour from Misc.TodayOpening. For
 * the sales-by-date-and-provider report, the caller gets SQL text from
 * GetQuerySalesByDateAndProvider and passes it, with the same filters, to
 * GetSalesByDateAndProvider. That method fills the finest table, pads empty periods with
 * InsertEmptyRows, rolls it up through GroupData and links the levels with DataRelations. Query
 * failures are logged and come back as null.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds no mutable state, so its methods can be called in any order. Every SQL statement built
  /// here runs on the connection of the SqlTransaction passed in.
  /// </summary>
  public static class SqlStatistics
  {
    public const Int32 GAME_ID_FOR_GROUPS = -1;

    public const Int32 SQL_COLUMN_0000_DROP = 9;

    public const Int32 SQL_COLUMN_2300_OCCUPATION = 104;

    public const Int32 COLUMN_STEP = 4;

    /// <summary>
    /// Returns SQL text without running it. The inner query sums SALES_PER_HOUR_V2 per terminal and
    /// finds each terminal's provider with a correlated lookup in TERMINALS. The outer query
    /// regroups those per-terminal rows by provider. TerminalList and GameId go into the text as
    /// they are. With OnlyOneTerminal, TerminalList must be a single id; otherwise it must be a
    /// parenthesized list or subquery, as GetSalesByProvider passes.
    /// </summary>
    public static String GetQuerySalesByProvider(DateTime DateFrom, DateTime DateTo,
                                                 Boolean HasTerminal, Boolean OnlyOneTerminal, String TerminalList,
                                                 Boolean HasGame, String GameId)
    {
      String _sql_where_additional;

      _sql_where_additional = "";

      // MinValue and MaxValue mean no bound. When both are given, the range is half-open: from
      // DateFrom inclusive to DateTo exclusive, compared against the stored base hours.
      if (DateFrom != DateTime.MinValue)
      {
        _sql_where_additional = _sql_where_additional + " AND (SPH_BASE_HOUR >= " + GUI_FormatDateDB(DateFrom) + ") ";
      }
      if (DateTo != DateTime.MaxValue)
      {
        _sql_where_additional = _sql_where_additional + " AND (SPH_BASE_HOUR < " + GUI_FormatDateDB(DateTo) + ") ";
      }

      if (HasTerminal)
      {
        if (OnlyOneTerminal)
        {
          _sql_where_additional = _sql_where_additional + " AND SPH_TERMINAL_ID = " + TerminalList;
        }
        else
        {
          _sql_where_additional = _sql_where_additional + " AND SPH_TERMINAL_ID IN " + TerminalList;
        }
      }

      if (HasGame)
      {
        _sql_where_additional = _sql_where_additional + " AND SPH_GAME_ID = " + GameId;
      }

      // Each fragment above starts with the five characters " AND ", so Substring(5) removes
      // exactly the first connector. For example, " AND (SPH_BASE_HOUR >= ...) AND SPH_GAME_ID =
      // 7" becomes "(SPH_BASE_HOUR >= ...) AND SPH_GAME_ID = 7" before WHERE is prefixed. Any new
      // fragment must keep that prefix. With no filters, the inner query gets no WHERE at all.
      if (!String.IsNullOrEmpty(_sql_where_additional))
      {
        // ... Clean External 'AND' and insert 'WHERE'
        _sql_where_additional = _sql_where_additional.Substring(5);
        _sql_where_additional = " WHERE " + _sql_where_additional;
      }

      // Payout is won plus progressive provision minus progressive jackpot 0. AmountPerCent is
      // payout over played, Netwin is played minus payout, and NetwinPc is Netwin over played;
      // each CASE returns 0 when played is 0. Example: played 1000, won 900, provision 20 and
      // jackpot 10 give payout 910, 91 percent, Netwin 90 and 9 percent. Per terminal, PlayedCount
      // is raised to WonCount when smaller, so the summed CountPerCent cannot pass 100. The 100.0
      // literal keeps that ratio out of integer division.
      return "SELECT   Provider "
             + "        , SUM(PlayedAmount) AS PAmount "
             + "        , SUM(WonAmount) AS WAmount "
             + "        , CASE SUM(x.PlayedAmount) WHEN 0 THEN 0 ELSE ((SUM(WonAmount) +  SUM(ProgressiveProvisionAmount) - SUM(ProgressiveJackpotAmount0))*100/SUM(x.PlayedAmount)) END as AmountPerCent "
             + "        , SUM(PlayedAmount) - (SUM(WonAmount) +  SUM(ProgressiveProvisionAmount) - SUM(ProgressiveJackpotAmount0)) as Netwin "
              + "        , CASE SUM(x.PlayedAmount) WHEN 0 THEN 0 ELSE ((SUM(PlayedAmount) - (SUM(WonAmount) +  SUM(ProgressiveProvisionAmount) - SUM(ProgressiveJackpotAmount0)))*100/SUM(x.PlayedAmount)) END as NetwinPc "
             + "        , SUM(PlayedCount) AS PCount "
             + "        , SUM(WonCount) AS WCount "
             + "        , CASE SUM(x.PlayedCount) WHEN 0 THEN 0 ELSE ((SUM(x.WonCount) * 100.0) / SUM(x.PlayedCount)) END AS CountPerCent "
             + "   FROM   (SELECT   SPH_TERMINAL_ID "
             + "                  , SUM(SPH_PLAYED_AMOUNT) AS PlayedAmount "
             + "                  , SUM(SPH_WON_AMOUNT) AS WonAmount "
             + "                  , CASE WHEN SUM(SPH_WON_COUNT)>SUM(SPH_PLAYED_COUNT) THEN SUM(SPH_WON_COUNT) ELSE SUM(SPH_PLAYED_COUNT) END AS PlayedCount "
             + "                  , SUM(SPH_WON_COUNT) AS WonCount "
             + "                  , SUM(ISNULL(SPH_PROGRESSIVE_PROVISION_AMOUNT,0)) AS ProgressiveProvisionAmount "
             + "                  , SUM(ISNULL(SPH_JACKPOT_AMOUNT,0) - ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS NonProgressiveJackpotAmount "
             + "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS ProgressiveJackpotAmount "
             + "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT_0,0)) AS ProgressiveJackpotAmount0 "
             + "                  , (SELECT   TE_PROVIDER_ID "
             + "                       FROM   TERMINALS "
             + "                      WHERE   TE_TERMINAL_ID = SALES_PER_HOUR_V2.SPH_TERMINAL_ID "
             + "                    ) AS Provider "
             + "                  , MIN(SPH_GAME_ID) AS MinGameId "
             + "                  , MAX(SPH_GAME_ID) AS MaxGameId "
             + "                  , (SELECT   PG_GAME_NAME AS GM_NAME "
             + "                       FROM   PROVIDERS_GAMES "
             + "                      WHERE   PG_GAME_ID = MIN(SALES_PER_HOUR_V2.SPH_GAME_ID) "
             + "                    ) AS MinGameName "
             + "             FROM   SALES_PER_HOUR_V2 " + _sql_where_additional
             + "          GROUP BY SPH_TERMINAL_ID "
             + "          ) AS x GROUP BY Provider ORDER BY Provider ";
    } // GetQuerySalesByProvider

    /// <summary>
    /// Restricts the provider query to terminals of types SAS_HOST, WIN and T3GS. It does this by
    /// passing a subquery as TerminalList with OnlyOneTerminal false, which becomes
    /// "SPH_TERMINAL_ID IN (SELECT ...)". No game filter is applied. The result is a PROVIDERS
    /// table keyed on Provider, or null if the query or the key fails.
    /// </summary>
    public static DataTable GetSalesByProvider(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _sql;
      // The outer GROUP BY Provider gives one row per provider, which the key needs. A NULL
      // provider group, from a terminal id with no TERMINALS row, cannot hold a key value, and
      // GetDataTableFromQuery then returns null.
      String[] _prim = new String[] { "Provider" };

      _sql = GetQuerySalesByProvider(DateFrom, DateTo, true, false, "(SELECT   TE_TERMINAL_ID " +
                                                                    "   FROM   TERMINALS " +
                                                                    "  WHERE   TE_TERMINAL_TYPE IN " +
                                                                    "             (" + (Int32)TerminalTypes.SAS_HOST +
                                                                    "           , " + (Int32)TerminalTypes.WIN +
                                                                    "           , " + (Int32)TerminalTypes.T3GS +
                                                                    "            ))", false, "");

      return GetDataTableFromQuery("PROVIDERS", _prim, _sql, SqlTrx);

    } // GetSalesByProvider

    /// <summary>
    /// Counts terminals of types SAS_HOST, WIN and T3GS, per provider, that have at least one
    /// TERMINALS_CONNECTED row flagged connected in the range. DISTINCT over provider and terminal
    /// makes a terminal connected on several days count once. With FilterByTerminalSite, it instead
    /// returns one row: the first provider id in sort order among SITE-type terminals, with
    /// NumTerminals fixed at 1.
    /// </summary>
    public static DataTable GetNumTerminalsConnectedByProvider(DateTime DateFrom, DateTime DateTo, Boolean FilterByTerminalSite, SqlTransaction SqlTrx)
    {

      StringBuilder _builder;
      String _us_interval;
      String[] _prim = new String[] { "Provider" };
      DateTime _open_time_from;
      DateTime _open_time_to;

      _builder = new StringBuilder();

      if (FilterByTerminalSite)
      {
        _builder.AppendLine("SELECT    TOP 1 TE_PROVIDER_ID AS Provider ");
        _builder.AppendLine("        , 1                    AS NumTerminals ");
        _builder.AppendLine("  FROM   TERMINALS ");
        _builder.AppendLine(" WHERE   TE_TERMINAL_TYPE  = " + (Int32)TerminalTypes.SITE);
        _builder.AppendLine(" ORDER BY TE_PROVIDER_ID ");
      }
      else
      {
        // Check Opening Hour
        _open_time_from = DateTime.MinValue;
        _open_time_to = DateTime.MaxValue;

        // Misc.Opening maps each bound to an opening time, and the minutes are then removed. The
        // filter below uses only the date part of the result, so these lines decide which calendar
        // days of TC_DATE are included.
        if (DateFrom != DateTime.MinValue)
        {
          _open_time_from = Misc.Opening(DateFrom);
          // AddMinutes(-Minute) clears minutes only: an opening time of 08:30:15 becomes 08:00:15,
          // with the seconds untouched.
          _open_time_from = _open_time_from.AddMinutes(-_open_time_from.Minute);
        }
        if (DateTo != DateTime.MaxValue)
        {
          _open_time_to = Misc.Opening(DateTo);
          _open_time_to = _open_time_to.AddMinutes(-_open_time_to.Minute);

          // When DateTo equals the adjusted opening, the range ends exactly where that day starts,
          // so the bound moves back one day. With the inclusive <= used below, that day is then
          // left out.
          if (DateTo == _open_time_to)
          {
            _open_time_to = _open_time_to.AddDays(-1);
          }
        }

        _us_interval = "";
        if (_open_time_from != DateTime.MinValue)
        {
          // Both bounds compare TC_DATE with midnight of the chosen day, and the upper bound uses
          // <=, so both end days are included.
          _us_interval = _us_interval + " AND TC.TC_DATE >= " + GUI_FormatDateDB(_open_time_from.Date) + " ";
        }
        if (_open_time_to != DateTime.MaxValue)
        {
          _us_interval = _us_interval + " AND TC.TC_DATE <= " + GUI_FormatDateDB(_open_time_to.Date) + " ";
        }

        _builder.AppendLine("SELECT                                      ");
        _builder.AppendLine("    A.TE_PROVIDER_ID AS Provider,           ");
        _builder.AppendLine("    COUNT(A.te_terminal_id) AS NumTerminals ");
        _builder.AppendLine("FROM                                        ");
        _builder.AppendLine("(                                           ");
        _builder.AppendLine("  SELECT DISTINCT TE.TE_PROVIDER_ID,        ");
        _builder.AppendLine("                  TE.te_terminal_id         ");
        _builder.AppendLine("  FROM   TERMINALS_CONNECTED TC             ");
        _builder.AppendLine("  INNER JOIN TERMINALS TE                   ");
        _builder.AppendLine("    ON TE.TE_TERMINAL_ID = TC.TC_TERMINAL_ID");
        _builder.AppendLine("  WHERE TC.TC_CONNECTED      = 1            ");
        _builder.AppendLine("    AND TE.TE_TYPE           = 1            ");
        _builder.AppendLine("    AND TE.TE_TERMINAL_TYPE IN              ");
        _builder.AppendLine("    (                                       ");

        // The integer codes of the enum values go into the IN list; the closing parenthesis
        // follows on its own line.
        _builder.AppendLine("            " + (Int32)TerminalTypes.SAS_HOST);
        _builder.AppendLine("          , " + (Int32)TerminalTypes.WIN);
        _builder.AppendLine("          , " + (Int32)TerminalTypes.T3GS);
        _builder.AppendLine("           )");

        // The interval fragments start with " AND " and follow conditions already in the WHERE, so
        // no trimming is needed here. An empty interval leaves the count unbounded in time.
        _builder.AppendLine(_us_interval);
        _builder.AppendLine(")AS A                                       ");
        _builder.AppendLine("GROUP BY A.TE_PROVIDER_ID                   ");
      }

      return GetDataTableFromQuery("PROVIDERS", _prim, _builder.ToString(), SqlTrx);
    } // GetNumTerminalsConnectedByProvider

    /// <summary>
    /// Sums total cash in and cash out of play sessions that are not Opened and not promotional. It
    /// sums first per terminal, then per provider through a correlated provider lookup. The range
    /// applies to PS_FINISHED and is half-open, like the sales queries. FilterByTerminalSite
    /// switches the terminal filter from types SAS_HOST, WIN and T3GS to SITE only.
    /// </summary>
    public static DataTable GetNetWinByProvider(DateTime DateFrom, DateTime DateTo, Boolean FilterByTerminalSite, SqlTransaction SqlTrx)
    {
      StringBuilder _builder;
      String _date_filter;
      String _is_vlt;
      String _voucher_modelog;
      String[] _prim = new String[] { "Provider" };

      _builder = new StringBuilder();

      _date_filter = "";
      _is_vlt = "";
      _voucher_modelog = "";

      if (DateFrom != DateTime.MinValue)
      {
        _date_filter = _date_filter + " AND PS_FINISHED >= " + GUI_FormatDateDB(DateFrom) + " ";
      }
      if (DateTo != DateTime.MaxValue)
      {
        _date_filter = _date_filter + " AND PS_FINISHED < " + GUI_FormatDateDB(DateTo) + " ";
      }
      // When Misc.IsVoucherModeLogrand() is true, sessions of type LOGRAND_PART are left out of
      // both totals.
      if (Misc.IsVoucherModeLogrand())
      {
        _voucher_modelog = " AND PS_TYPE <> " + (Int32)PlaySessions.TypePlaySession.LOGRAND_PART + " ";
      }

      if (FilterByTerminalSite)
      {
        // _is_vlt is a comma-separated list of type codes that goes into the IN clause below; the
        // SITE case has a single entry.
        _is_vlt = Convert.ToString((Int32)TerminalTypes.SITE);
      }
      else
      {
        _is_vlt = (Int32)TerminalTypes.SAS_HOST + " , " + (Int32)TerminalTypes.WIN + " , " + (Int32)TerminalTypes.T3GS;
      }

      _builder.AppendLine("SELECT   Provider ");
      _builder.AppendLine("       , SUM(cash_in)  AS CashIn ");
      _builder.AppendLine("       , SUM(cash_out) AS CashOut ");
      _builder.AppendLine("  FROM   (SELECT   SUM(ps_total_cash_in)  AS cash_in ");
      _builder.AppendLine("                 , SUM(ps_total_cash_out) AS cash_out ");
      _builder.AppendLine("                 , (SELECT   te_provider_id ");
      _builder.AppendLine("                      FROM   terminals ");
      _builder.AppendLine("                     WHERE   te_terminal_id = PLAY_SESSIONS.PS_terminal_id ");
      _builder.AppendLine("                   ) AS Provider ");
      _builder.AppendLine("            FROM   PLAY_SESSIONS ");
      // Requiring a status other than Opened keeps sessions still in progress out of the totals.
      _builder.AppendLine("           WHERE   PS_STATUS   <> " + (Int32)PlaySessionStatus.Opened);
      _builder.AppendLine("             AND   PS_PROMO    =  0 ");
      _builder.AppendLine("         " + _date_filter);
      _builder.AppendLine("         " + _voucher_modelog);

      _builder.AppendLine("             AND   PS_TERMINAL_ID IN (SELECT   te_terminal_id ");
      _builder.AppendLine("                                        FROM   terminals ");
      _builder.AppendLine("                                       WHERE   te_terminal_type IN (" + _is_vlt + ")");
      _builder.AppendLine("                                     ) ");
      // Grouping per terminal first turns the provider lookup into one scalar per terminal, which
      // the outer query then groups on.
      _builder.AppendLine("          GROUP BY PS_TERMINAL_ID ");
      _builder.AppendLine("         ) AS x ");
      _builder.AppendLine("GROUP BY Provider ");
      _builder.AppendLine("ORDER BY Provider ");

      return GetDataTableFromQuery("PROVIDERS", _prim, _builder.ToString(), SqlTrx);
    } // GetNetWinByProvider

    /// <summary>
    /// Assembles one table keyed on game name and day. Sales rows come from GetSalesByGameAndDay,
    /// and rows from GetJackpotsByGameAndDay are merged in on the same key, so a game and day
    /// present in both end up as one row. Neither query returns the site identifier, site name or
    /// jackpot contribution percentage; the DefaultValue set on those columns is their only source
    /// here. A null from either query makes the whole result null.
    /// </summary>
    public static DataTable GetGamesInfoSales(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      DataTable _table;
      DataTable _jackpot_table;
      Decimal _jackpot_ctribution_pct;
      // Read before the table is built because the value becomes a column default below. It is 0
      // when the parameter table has no row or the read fails.
      _jackpot_ctribution_pct = DB_GetJackpotContributionPct(SqlTrx);
      Int32 _site_identifier;
      // If the parameter is missing or not numeric, TryParse leaves _site_identifier at 0.
      Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier", SqlTrx), out _site_identifier);
      String _site_name;
      _site_name = Misc.ReadGeneralParams("Site", "Name", SqlTrx);

      DataTable _games;
      _games = new DataTable("GAMES");

      _games.Columns.Add("SiteIdentifier", Type.GetType("System.Int32")).DefaultValue = _site_identifier;
      _games.Columns.Add("SiteName", Type.GetType("System.String")).DefaultValue = _site_name;
      _games.Columns.Add("Game", Type.GetType("System.String"));
      _games.Columns.Add("Date", Type.GetType("System.DateTime"));
      _games.Columns.Add("PlayedAmount", Type.GetType("System.Decimal"));
      _games.Columns.Add("WonAmount", Type.GetType("System.Decimal"));
      _games.Columns.Add("PlayedCount", Type.GetType("System.Int64"));
      _games.Columns.Add("WonCount", Type.GetType("System.Int64"));
      _games.Columns.Add("NumTerminals", Type.GetType("System.Int32"));
      _games.Columns.Add("Jackpot", Type.GetType("System.Decimal")).DefaultValue = 0;
      _games.Columns.Add("JackpotContributionPct", Type.GetType("System.Decimal")).DefaultValue = _jackpot_ctribution_pct;

      // Both source tables are keyed on the same Game and Date pair, which Merge uses to match
      // their rows.
      _games.PrimaryKey = new DataColumn[] { _games.Columns["Game"], _games.Columns["Date"] };

      // Sales by Game and Day information
      _table = GetSalesByGameAndDay(DateFrom, DateTo, SqlTrx);

      // GetDataTableFromQuery has already logged the exception; this adds which step failed before
      // returning null.
      if (_table == null)
      {
        Log.Error(" GetGamesInfoSales: Can't obtain SalesByGameAndDay.");

        return null;
      }

      // Jackpots by Game and Day information
      _jackpot_table = GetJackpotsByGameAndDay(DateFrom, DateTo, SqlTrx);

      if (_jackpot_table == null)
      {
        Log.Error(" GetGamesInfoSales: Can't obtain JackpotsByGameAndDay.");

        return null;
      }

      // Sales are merged first, then jackpots. A jackpot for a game and day with no sales still
      // adds a row of its own.
      _games.Merge(_table);
      _games.Merge(_jackpot_table);

      return _games;
    } // GetGamesInfoSales

    /// <summary>
    /// Counts TERMINALS_CONNECTED rows flagged connected per opening-hour day, for terminal types
    /// SAS_HOST and T3GS only; WIN is not in this list. COUNT(*) counts connection rows, not
    /// distinct terminals, so a terminal with two rows in one day counts twice. The Date key holds
    /// because the GROUP BY yields one row per day.
    /// </summary>
    public static DataTable GetNumWinTerminalsConnectedByDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _sql;
      String _us_interval;
      String[] _prim = new String[] { "Date" };

      DateTime _open_time_from;
      DateTime _open_time_to;

      int _opening_hour;
      String _t1;
      String _s1;
      String _exp1;

      _open_time_from = DateTime.MinValue;
      _open_time_to = DateTime.MaxValue;

      // Same bound adjustment as in GetNumTerminalsConnectedByProvider. The date part of the
      // minute-stripped opening time becomes an inclusive day bound, stepped back a day when
      // DateTo falls exactly on it.
      if (DateFrom != DateTime.MinValue)
      {
        _open_time_from = Misc.Opening(DateFrom);
        _open_time_from = _open_time_from.AddMinutes(-_open_time_from.Minute);
      }
      if (DateTo != DateTime.MaxValue)
      {
        _open_time_to = Misc.Opening(DateTo);
        _open_time_to = _open_time_to.AddMinutes(-_open_time_to.Minute);

        if (DateTo == _open_time_to)
        {
          _open_time_to = _open_time_to.AddDays(-1);
        }
      }

      _opening_hour = Misc.TodayOpening().Hour;
      // _t1 is a fixed anchor day at the opening hour. _s1 adds the opening hour to TC_DATE before
      // counting whole days from the anchor, which cancels the anchor's hour offset. With opening
      // hour 8, a TC_DATE at midnight lands 24n hours after the anchor once shifted, so n is that
      // day's index, and _exp1 labels it that day at 08:00. A TC_DATE at 23:59 the same day shifts
      // to 23 hours past that point and still gives n.
      _t1 = "01-01-2007 " + _opening_hour.ToString("00") + ":00:00:000";

      _s1 = "DATEDIFF(HOUR, '" + _t1 + "', DATEADD(HOUR, " + _opening_hour + ", TC_DATE)) / 24";

      _exp1 = "DATEADD(DAY, " + _s1 + ", '" + _t1 + "')";

      _us_interval = "";
      if (_open_time_from != DateTime.MinValue)
      {
        _us_interval = _us_interval + " AND TC_DATE >= " + GUI_FormatDateDB(_open_time_from.Date) + " ";
      }
      if (_open_time_to != DateTime.MaxValue)
      {
        _us_interval = _us_interval + " AND TC_DATE <= " + GUI_FormatDateDB(_open_time_to.Date) + " ";
      }

      // The Date column wraps _s1 inside _exp1, so it is an expression over the grouped value and
      // valid in this grouped SELECT. The leading " AND " of _us_interval joins it to the earlier
      // conditions.
      _sql = "SELECT   " + _exp1 + "   AS Date "
             + "        , COUNT(*)             AS NumTerminals "
             + "   FROM   TERMINALS_CONNECTED "
             + "        , TERMINALS "
             + "  WHERE   TC_TERMINAL_ID    = TE_TERMINAL_ID "
             + "    AND   TC_CONNECTED      = 1 "
             + "    AND   TE_TYPE           = 1 "
             + "    AND   TE_TERMINAL_TYPE  IN ( " + (Int32)TerminalTypes.SAS_HOST + ", " + (Int32)TerminalTypes.T3GS + ")  " + _us_interval
             + "GROUP BY " + _s1 + "ORDER BY " + _s1;

      return GetDataTableFromQuery("CONNECTED", _prim, _sql, SqlTrx);
    } // GetNumWinTerminalsConnectedByDay

    /// <summary>
    /// Counts connection rows per provider, terminal type and opening-hour day for types SAS_HOST,
    /// WIN and T3GS. The site identifier and name from general parameters are written into the text
    /// as literal columns, so each row carries them. The key matches the three GROUP BY terms. The
    /// overload below does the same with a chosen type list and optional type grouping.
    /// </summary>
    public static DataTable GetNumTerminalsConnectedByProviderAndDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _sql;
      String _us_interval;
      String[] _prim = new String[] { "Provider", "TerminalType", "Date" };
      DateTime _open_time_from;
      DateTime _open_time_to;
      Int32 _site_id;
      String _site_name;

      Int32 _opening_hour;
      String _t1;
      String _s1;
      String _exp1;

      _open_time_from = DateTime.MinValue;
      _open_time_to = DateTime.MaxValue;

      if (DateFrom != DateTime.MinValue)
      {
        _open_time_from = Misc.Opening(DateFrom);
        _open_time_from = _open_time_from.AddMinutes(-_open_time_from.Minute);
      }
      if (DateTo != DateTime.MaxValue)
      {
        _open_time_to = Misc.Opening(DateTo);
        _open_time_to = _open_time_to.AddMinutes(-_open_time_to.Minute);

        if (DateTo == _open_time_to)
        {
          _open_time_to = _open_time_to.AddDays(-1);
        }
      }

      // A missing or non-numeric identifier leaves _site_id at 0.
      Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier", SqlTrx), out _site_id);
      _site_name = Misc.ReadGeneralParams("Site", "Name", SqlTrx);

      _opening_hour = Misc.TodayOpening().Hour;
      _t1 = "01-01-2007 " + _opening_hour.ToString("00") + ":00:00:000";

      _s1 = "DATEDIFF(HOUR, '" + _t1 + "', DATEADD(HOUR, " + _opening_hour + ", TC_DATE)) / 24";

      _exp1 = "DATEADD(DAY, " + _s1 + ", '" + _t1 + "')";

      _us_interval = "";
      if (_open_time_from != DateTime.MinValue)
      {
        _us_interval = _us_interval + " AND TC_DATE >= " + GUI_FormatDateDB(_open_time_from.Date) + " ";
      }
      if (_open_time_to != DateTime.MaxValue)
      {
        _us_interval = _us_interval + " AND TC_DATE <= " + GUI_FormatDateDB(_open_time_to.Date) + " ";
      }

      // Single quotes in the site name are doubled to stay inside the SQL string literal, so A'B
      // becomes 'A''B'. A null name becomes ''.
      _sql = "SELECT   " + _site_id + "     AS SiteIdentifier"
             + "        , '" + (_site_name ?? "").Replace("'", "''") + "' AS SiteName"
             + "        , TE_PROVIDER_ID       AS Provider "
             + "       , TE_TERMINAL_TYPE     AS TerminalType "
             + "       , " + _exp1 + "   AS Date "
             + "        , COUNT(*)             AS NumTerminals "
             + "   FROM   TERMINALS_CONNECTED "
             + "        , TERMINALS "
             + "  WHERE   TC_TERMINAL_ID    = TE_TERMINAL_ID "
             + "    AND   TC_CONNECTED      = 1 "
             + "    AND   TE_TYPE           = 1 "
             + "    AND   TE_TERMINAL_TYPE IN " +
             "           (" + (Int32)TerminalTypes.SAS_HOST
             + "          , " + (Int32)TerminalTypes.WIN
             + "          , " + (Int32)TerminalTypes.T3GS
             + "           )" + _us_interval
             + "GROUP BY TE_PROVIDER_ID, TE_TERMINAL_TYPE, "
             + _s1 + "ORDER BY TE_PROVIDER_ID, TE_TERMINAL_TYPE, "
             + _s1;

      return GetDataTableFromQuery("PROVIDERS", _prim, _sql, SqlTrx);
    } // GetNumTerminalsConnectedByProviderAndDay

    public static DataTable GetActivityTables(DateTime YearMonth, SqlTransaction SqlTrx)
    {
      SqlParameter[] _params;

      _params = new SqlParameter[1];
      _params[0] = new SqlParameter("@pDate", YearMonth);

      return GetDataTableFromStored("ACTIVITY", _params, "sp_GetTablesActivity", SqlTrx);
    } // GetActivityTables

    /// <summary>
    /// Three-argument calls bind to the overload above; passing GroupByTerminalType selects this
    /// one. When GroupByTerminalType is false, the type column and its GROUP BY term are dropped,
    /// so all listed types of one provider add up into one row per day. A null or empty
    /// TerminalTypeList falls back to SAS_HOST, WIN and T3GS.
    /// </summary>
    public static DataTable GetNumTerminalsConnectedByProviderAndDay(DateTime DateFrom, DateTime DateTo, Boolean GroupByTerminalType, SqlTransaction SqlTrx, List<TerminalTypes> TerminalTypeList = null)
    {
      String _sql;
      String _us_interval;
      // The key follows the GROUP BY columns in both modes, which keeps it unique.
      String[] _prim = GroupByTerminalType ? new String[] { "Provider", "TerminalType", "Date" } : new String[] { "Provider", "Date" };
      DateTime _open_time_from;
      DateTime _open_time_to;
      Int32 _site_id;
      String _site_name;
      String _terminal_types;
      Int32 _opening_hour;
      String _t1;
      String _s1;
      String _exp1;

      _open_time_from = DateTime.MinValue;
      _open_time_to = DateTime.MaxValue;

      if (DateFrom != DateTime.MinValue)
      {
        _open_time_from = Misc.Opening(DateFrom);
        _open_time_from = _open_time_from.AddMinutes(-_open_time_from.Minute);
      }
      if (DateTo != DateTime.MaxValue)
      {
        _open_time_to = Misc.Opening(DateTo);
        _open_time_to = _open_time_to.AddMinutes(-_open_time_to.Minute);

        if (DateTo == _open_time_to)
        {
          _open_time_to = _open_time_to.AddDays(-1);
        }
      }

      if (TerminalTypeList != null && TerminalTypeList.Count > 0)
      {
        // Each enum value becomes its integer code, and the codes are joined with " , " for the IN
        // list; a repeated type has no effect there.
        _terminal_types = String.Join(" , ", TerminalTypeList.ConvertAll<String>(delegate(TerminalTypes x) { return ((Int32)x).ToString(); }).ToArray());
      }
      else
      {
        _terminal_types = (Int32)TerminalTypes.SAS_HOST + " , " + (Int32)TerminalTypes.WIN + " , " + (Int32)TerminalTypes.T3GS;
      }

      Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier", SqlTrx), out _site_id);
      _site_name = Misc.ReadGeneralParams("Site", "Name", SqlTrx);
      _opening_hour = Misc.TodayOpening().Hour;
      _t1 = "01-01-2007 " + _opening_hour.ToString("00") + ":00:00:000";
      _s1 = "DATEDIFF(HOUR, '" + _t1 + "', DATEADD(HOUR, " + _opening_hour + ", TC_DATE)) / 24";
      _exp1 = "DATEADD(DAY, " + _s1 + ", '" + _t1 + "')";
      _us_interval = "";
      if (_open_time_from != DateTime.MinValue)
      {
        _us_interval = _us_interval + " AND TC_DATE >= " + GUI_FormatDateDB(_open_time_from.Date) + " ";
      }
      if (_open_time_to != DateTime.MaxValue)
      {
        _us_interval = _us_interval + " AND TC_DATE <= " + GUI_FormatDateDB(_open_time_to.Date) + " ";
      }
      _sql = "SELECT   " + _site_id + "     AS SiteIdentifier"
             + "        , '" + (_site_name ?? "").Replace("'", "''") + "' AS SiteName"
             + "        , TE_PROVIDER_ID       AS Provider "
             + (GroupByTerminalType ? "       , TE_TERMINAL_TYPE     AS TerminalType " : "")
             + "       , " + _exp1 + "   AS Date "
             + "        , COUNT(*)             AS NumTerminals "
             + "   FROM   TERMINALS_CONNECTED "
             + "        , TERMINALS "
             + "  WHERE   TC_TERMINAL_ID    = TE_TERMINAL_ID "
             + "    AND   TC_CONNECTED      = 1 "
             + "    AND   TE_TYPE           = 1 "
             + "    AND   TE_TERMINAL_TYPE IN  (" + _terminal_types + ")" + _us_interval
             + "GROUP BY TE_PROVIDER_ID, "
             + (GroupByTerminalType ? "TE_TERMINAL_TYPE, " : "")
             + _s1 + "ORDER BY TE_PROVIDER_ID, "
             + (GroupByTerminalType ? "TE_TERMINAL_TYPE, " : "")
             + _s1;

      return GetDataTableFromQuery("PROVIDERS", _prim, _sql, SqlTrx);
    } // GetNumTerminalsConnectedByProviderAndDay

    /// <summary>
    /// Returns "" for QuerySalesProviderFilter.NONE; otherwise returns SQL text for
    /// GetSalesByDateAndProvider. The inner query groups SALES_PER_HOUR_V2, left-joined to
    /// TERMINALS, by a time bucket and/or provider and terminal, according to SalesProviderFilter.
    /// It emits the same column list in every mode, using constant placeholders for dimensions that
    /// are not grouped, so later padding and rollup see one shape. Since and Until bound each
    /// bucket. IsCenter adds SITE_ID to the join, the SiteId column, the filter and the grouping;
    /// otherwise SiteId is the constant 0.
    /// </summary>
    public static String GetQuerySalesByDateAndProvider(DateTime FromDate, DateTime ToDate, GroupDateFilter DateFilter,
                                                        QuerySalesProviderFilter SalesProviderFilter,
                                                        Boolean HasTerminal, Boolean OnlyOneTerminal, String TerminalList,
                                                        Boolean HasGame, String GameId,
                                                        Boolean IsCenter, String SiteId, Int16 MasterTablesMode)
    {
      String _sql_where_additional;
      String _group_expression;
      Int32 _opening_hour;
      DateTime _t1;
      String _t1_date;
      String _t1_str;
      String _s1;
      String _s2;
      String _x1;
      String _s3;
      String _s4;
      String _provider_expression;
      String _join_sphv2_with_terminals;
      String _name_expression;
      String _terminal_id_expression;
      String _game_id_min_expression;
      String _game_id_max_expression;
      String _game_name_expression;
      String _group_by_key;
      String _site_column;

      // Checks
      if (SalesProviderFilter == QuerySalesProviderFilter.NONE)
      {
        return "";
      }

      _sql_where_additional = "";
      _s2 = "";
      _x1 = "";
      // The literals '' and 0 stay valid in a grouped SELECT, so dimensions that are not grouped
      // need no aggregate.
      _provider_expression = "''";
      _name_expression = "''";
      _terminal_id_expression = "''";
      _game_id_min_expression = "0";
      _game_id_max_expression = "0";
      _game_name_expression = "''";
      _join_sphv2_with_terminals = " LEFT OUTER JOIN TERMINALS  ON SPH_TERMINAL_ID = TE_TERMINAL_ID ";
      if (IsCenter)
      {
        // In center mode, a sales row joins only the terminal with the same site.
        _join_sphv2_with_terminals = _join_sphv2_with_terminals + " AND SITE_ID = TE_SITE_ID ";
        _site_column = " SITE_ID ";
      }
      else
      {
        _site_column = " 0 ";
      }

      _group_expression = "";
      // _group_by_key becomes the ORDER BY list. Rows sort by site first, then by the keys added
      // below, which gives InsertEmptyRows the order it walks.
      _group_by_key = "x.SiteId";

      // Constructs SQL

      if (FromDate != DateTime.MinValue)
      {
        _sql_where_additional = _sql_where_additional + " AND (SPH_BASE_HOUR >= " + GUI_FormatDateDB(FromDate) + ") ";
      }
      if (ToDate != DateTime.MaxValue)
      {
        _sql_where_additional = _sql_where_additional + " AND (SPH_BASE_HOUR < " + GUI_FormatDateDB(ToDate) + ") ";
      }

      if (HasTerminal)
      {
        if (OnlyOneTerminal)
        {
          _sql_where_additional = _sql_where_additional + " AND SPH_TERMINAL_ID = " + TerminalList;
        }
        else
        {
          _sql_where_additional = _sql_where_additional + " AND SPH_TERMINAL_ID IN " + TerminalList;
        }
      }

      if (HasGame)
      {
        _sql_where_additional = _sql_where_additional + " AND SPH_GAME_ID = " + GameId;
      }

      // SiteId is a comma-separated list placed inside IN ( ).
      if (IsCenter && !String.IsNullOrEmpty(SiteId))
      {
        _sql_where_additional = _sql_where_additional + " AND SITE_ID IN (" + SiteId + ") ";
      }

      // Clean External 'AND' and insert 'WHERE'
      if (!String.IsNullOrEmpty(_sql_where_additional))
      {
        // Same trimming as in GetQuerySalesByProvider: every fragment begins with " AND ", and
        // Substring(5) drops the first one.
        _sql_where_additional = _sql_where_additional.Substring(5);
        _sql_where_additional = " WHERE " + _sql_where_additional;
      }

      // These three modes have a time dimension, built from an anchor. The two provider-only modes
      // further down use the group's first and last base hour instead.
      if (SalesProviderFilter == QuerySalesProviderFilter.DATE
          || SalesProviderFilter == QuerySalesProviderFilter.DATE_PROVIDER
          || SalesProviderFilter == QuerySalesProviderFilter.DATE_PROVIDER_TERMINAL)
      {
        // WGDB.MinDate is the anchor that every bucket is counted from. Bucket labels are the
        // anchor plus whole hours, days, weeks or months.
        _t1 = WGDB.MinDate;
        if (DateFilter == GroupDateFilter.WEEKLY)
        {
          // Avoid first days of the current month coupled with the last days of the previous month.

          Int32 _num_days_diff;
          // Moves the anchor forward 0 to 6 days onto the culture's first day of week. An anchor
          // on Wednesday (3) with Monday (1) as the first day gives (1 - 3 + 7) % 7 = 5 days,
          // landing on a Monday, so weekly buckets start on that weekday.
          _num_days_diff = (Int32)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (Int32)_t1.DayOfWeek;
          _num_days_diff = (_num_days_diff + 7) % 7;
          _t1 = _t1.AddDays(_num_days_diff);
        }

        _t1_date = _t1.ToString("yyyy-MM-dd");
        _opening_hour = Misc.TodayOpening().Hour;

        // The ISO form with T is read the same way by SQL Server under any language or date-format
        // setting.
        _t1_str = _t1_date + "T" + String.Format("{0:00}:00:00", _opening_hour);

        switch (DateFilter)
        {
          case GroupDateFilter.HOURLY:
            // Counts hours since the anchor; Since adds them back, so each base hour is its own
            // bucket, and Until is one hour later.
            _s1 = "DATEDIFF(HOUR, '" + _t1_str + "', SPH_BASE_HOUR)";
            _s2 = "DATEADD(HOUR, " + _s1 + ", '" + _t1_str + "')";
            _x1 = "DATEADD(HOUR, 1, " + _s2 + ")";
            _group_expression = _s1;
            break;

          case GroupDateFilter.G24_HOUR:
            // Folds every day onto the anchor day: hours since the anchor, modulo 24, with +24
            // keeping it non-negative for up to a day before. With opening hour 8, base hours at
            // 10:00 on any day give 2 and Since at anchor 10:00. Base hours at 03:00 give 19,
            // which is 03:00 after the anchor's midnight. So there are at most 24 buckets.
            _s1 = "(24 + DATEDIFF(HOUR, '" + _t1_str + "', SPH_BASE_HOUR)) % 24";
            _s2 = "DATEADD(HOUR, " + _s1 + ", '" + _t1_str + "')";
            _x1 = "DATEADD(HOUR, 1, " + _s2 + ")";
            _group_expression = _s1;
            break;

          // Unmatched filters fall through to daily buckets, which are whole gaming days. With
          // opening hour 8, a base hour of 07:00 is 23 hours past the previous opening, so it
          // counts in the day that began at 08:00 the day before. Since is that opening time and
          // Until is 24 hours later.
          default:
          case GroupDateFilter.DAILY:
            _s1 = "DATEDIFF(HOUR, '" + _t1_str + "', SPH_BASE_HOUR) / 24";
            _s2 = "DATEADD(DAY, " + _s1 + ", '" + _t1_str + "')";
            _x1 = "DATEADD(HOUR, 24, " + _s2 + ")";
            _group_expression = _s1;
            break;

          case GroupDateFilter.WEEKLY:
            // Integer division by 24 and 7, then multiplication by 7, rounds the day count down to
            // a week start; for example, 10 days after the anchor gives 7. Since is that week's
            // first day at the opening hour, and Until is seven days later. Grouping uses the week
            // index _s4, which yields the same buckets.
            _s1 = "DATEDIFF(HOUR, '" + _t1_str + "', SPH_BASE_HOUR) / 24 / 7 * 7";
            _s4 = "DATEDIFF(HOUR, '" + _t1_str + "', SPH_BASE_HOUR) / 24 / 7";
            _s2 = "DATEADD(DAY, " + _s1 + ", '" + _t1_str + "')";
            _x1 = "DATEADD(DAY, 7, " + _s2 + ")";
            _group_expression = _s4;
            break;

          case GroupDateFilter.MONTHLY:
            // Shifting the base hour back by the opening hour puts hours before opening into the
            // previous day, and so possibly the previous month; DATEDIFF(MONTH) then counts month
            // boundaries crossed. Since uses the date-only anchor, so monthly labels carry no
            // opening hour. Until is one month later.
            _s3 = "DATEDIFF(MONTH, '" + _t1_str + "', DATEADD(HOUR, -" + _opening_hour.ToString() + ", SPH_BASE_HOUR))";
            _s2 = "DATEADD(MONTH, " + _s3 + ", '" + _t1_date + "')";
            _x1 = "DATEADD(MONTH, 1, " + _s2 + ")";
            _group_expression = _s3;
            break;
        }

        // Rows are ordered by site, then bucket start; InsertEmptyRows relies on ascending Since
        // within a site.
        _group_by_key = _group_by_key + ", x.Since ASC";

        if (SalesProviderFilter == QuerySalesProviderFilter.DATE)
        {
          // Date-only grouping references no terminal column, so the join is dropped.
          _join_sphv2_with_terminals = "";
        }

        if (SalesProviderFilter == QuerySalesProviderFilter.DATE_PROVIDER)
        {
          _provider_expression = "TE_PROVIDER_ID";
          // Grouping on te_provider_id makes the trimmed TE_PROVIDER_ID in the select list an
          // expression over a grouped column.
          _group_expression = _group_expression + ", te_provider_id";
          _group_by_key = _group_by_key + ", Provider";
        }

        if (SalesProviderFilter == QuerySalesProviderFilter.DATE_PROVIDER_TERMINAL)
        {
          _provider_expression = "TE_PROVIDER_ID";
          _name_expression = "TE_NAME";
          _terminal_id_expression = "TE_TERMINAL_ID";
          // Per bucket and terminal, the game range is reported as the lowest and highest game id,
          // and the lowest id's name comes from a correlated subquery on MIN(SPH_GAME_ID). The
          // subquery is left open so a site condition can be appended.
          _game_id_min_expression = "MIN(SPH_GAME_ID)";
          _game_id_max_expression = "MAX(SPH_GAME_ID)";
          if (IsCenter)
          {
            _game_name_expression = "(SELECT   GM_GAME_NAME " + "   FROM   GAMES " + "  WHERE   GM_GAME_ID = MIN(SPH_GAME_ID) ";
          }
          else
          {
            _game_name_expression = "(SELECT   PG_GAME_NAME AS GM_NAME " + "   FROM   PROVIDERS_GAMES " + "  WHERE   PG_GAME_ID = MIN(SPH_GAME_ID) ";
          }

          // In center mode, the name lookup is also tied to the row's site unless MasterTablesMode
          // is 1.
          if (IsCenter && MasterTablesMode != 1)
          {
            _game_name_expression = _game_name_expression + "    AND   GM_SITE_ID = SITE_ID ";
          }
          // Closes the subquery opened above.
          _game_name_expression = _game_name_expression + ")";
          _group_expression = _group_expression + ", te_provider_id, te_name, te_terminal_id";
          _group_by_key = _group_by_key + ", Provider, Terminal";
        }

      }
      else if (SalesProviderFilter == QuerySalesProviderFilter.PROVIDER_TERMINAL || SalesProviderFilter == QuerySalesProviderFilter.PROVIDER)
      {
        // Without a time dimension, Since and Until become the earliest and latest base hour in
        // the group. Until is therefore the start of the last hour, not its end.
        _s2 = "MIN(SPH_BASE_HOUR)";
        _x1 = "MAX(SPH_BASE_HOUR)";

        _provider_expression = "TE_PROVIDER_ID";
        _group_expression = "te_provider_id";
        _group_by_key = _group_by_key + ", Provider";

        if (SalesProviderFilter == QuerySalesProviderFilter.PROVIDER_TERMINAL)
        {
          _name_expression = "TE_NAME";
          _terminal_id_expression = "TE_TERMINAL_ID";
          _game_id_min_expression = "MIN(SPH_GAME_ID)";
          _game_id_max_expression = "MAX(SPH_GAME_ID)";
          if (IsCenter)
          {
            _game_name_expression = "(SELECT   GM_GAME_NAME " + "   FROM   GAMES " + "  WHERE   GM_GAME_ID = MIN(SPH_GAME_ID) ";
          }
          else
          {
            _game_name_expression = "(SELECT   PG_GAME_NAME AS GM_NAME " + "   FROM   PROVIDERS_GAMES " + "  WHERE   PG_GAME_ID = MIN(SPH_GAME_ID) ";
          }
          // Unlike the dated branch, this adds the site condition on every center call, whatever
          // MasterTablesMode holds.
          if (IsCenter)
          {
            _game_name_expression = _game_name_expression + "    AND   GM_SITE_ID = SITE_ID ";
          }
          _game_name_expression = _game_name_expression + ")";
          _group_expression = _group_expression + ", te_name, te_terminal_id";
          _group_by_key = _group_by_key + ", Terminal";
        }
      }

      // _provider_expression starts as "''" and is only ever replaced by TE_PROVIDER_ID, so it is
      // always wrapped, trimming spaces from the provider id shown.
      if (!String.IsNullOrEmpty(_provider_expression))
      {
        _provider_expression = "LTRIM(RTRIM(" + _provider_expression + "))";
      }

      if (IsCenter)
      {
        // In center mode SiteId is the bare SITE_ID column, which must then be grouped.
        _group_expression = _group_expression + ", SITE_ID";
      }

      // The outer select recomputes the percentages per row from the inner sums, using the payout
      // formula of GetQuerySalesByProvider. It turns missing game ids into 0 and names into
      // UNKNOWN, and fixes the column names that GroupData and InsertEmptyRows read. GroupData
      // unboxes PlayedAmount and WonAmount as decimal, which the CAST to DECIMAL(22,4) provides,
      // and PlayedCount and WonCount as long.
      return "SELECT   x.Since "
             + "        , x.Until "
             + "        , x.te_name AS Terminal "
             + "      , x.PlayedAmount "
             + "        , x.WonAmount "
             + "        , CASE x.PlayedAmount WHEN 0 THEN 0 ELSE ((WonAmount +  ProgressiveProvisionAmount - ProgressiveJackpotAmount0)*100/x.PlayedAmount) END as AmountPc "
             + "        , PlayedAmount-(WonAmount +  ProgressiveProvisionAmount - ProgressiveJackpotAmount0) as Netwin "
             + "        , CASE x.PlayedAmount WHEN 0 THEN 0 ELSE ((PlayedAmount-(WonAmount +  ProgressiveProvisionAmount - ProgressiveJackpotAmount0))*100/x.PlayedAmount) END as NetwinPc "
             + "        , x.PlayedCount "
             + "        , x.WonCount "
             + "        , CASE x.PlayedCount WHEN 0 THEN 0 ELSE((x.WonCount* 100.0)/x.PlayedCount) END as CountPc "
             + "        , x.te_provider_id AS Provider "
             + "        , ISNULL(x.MinGameId,0) AS MinGameId "
             + "        , ISNULL(x.MaxGameId,0) AS MaxGameId "
             + "        , ISNULL(x.MinGameName, 'UNKNOWN') AS MinGameName "
             + "        , CASE x.PlayedAmount WHEN 0 THEN 0 ELSE (x.TheoreticalWonAmount*100/PlayedAmount) END as TheoreticalAmountPc "
             + "        , x.TheoreticalWonAmount "
             + "        , x.SiteId "
             + "        , x.ProgressiveProvisionAmount "
             + "        , x.NonProgressiveJackpotAmount "
             + "        , x.ProgressiveJackpotAmount "
             + "        , x.ProgressiveJackpotAmount0 "
             + "        , x.TE_TERMINAL_ID"
             + "   FROM   (SELECT   " + _provider_expression + " AS TE_PROVIDER_ID "
             + "                  , " + _name_expression + " AS TE_NAME "
             + "                 , " + _terminal_id_expression + " AS TE_TERMINAL_ID "
             + "                 , " + _s2 + " AS SINCE "
             + "                  , " + _x1 + " AS UNTIL "
             + "                  , SUM(CAST(SPH_PLAYED_AMOUNT AS DECIMAL(22,4))) AS PlayedAmount "
             + "                  , SUM(CAST(SPH_WON_AMOUNT AS DECIMAL(22,4))) AS WonAmount "
             + "                  , CASE WHEN SUM(SPH_WON_COUNT)>SUM(SPH_PLAYED_COUNT) THEN SUM(SPH_WON_COUNT) ELSE SUM(SPH_PLAYED_COUNT) END AS PlayedCount "
             + "                  , SUM(SPH_WON_COUNT) AS WonCount "
             + "                  , " + _game_id_min_expression + " AS MinGameId "
             + "                  , " + _game_id_max_expression + " AS MaxGameId "
             + "                  , " + _game_name_expression + " AS MinGameName "
             + "                  , SUM(SPH_THEORETICAL_WON_AMOUNT) AS TheoreticalWonAmount "
             + "                  , " + _site_column + " AS SiteId "
             + "                  , SUM(ISNULL(SPH_PROGRESSIVE_PROVISION_AMOUNT,0)) AS ProgressiveProvisionAmount "
             + "                  , SUM(ISNULL(SPH_JACKPOT_AMOUNT,0) - ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS NonProgressiveJackpotAmount "
             + "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT,0)) AS ProgressiveJackpotAmount "
             + "                  , SUM(ISNULL(SPH_PROGRESSIVE_JACKPOT_AMOUNT_0,0)) AS ProgressiveJackpotAmount0 "
             + "             FROM   SALES_PER_HOUR_V2 " + _join_sphv2_with_terminals + _sql_where_additional
             + "          GROUP BY " + _group_expression
             + "         ) AS x ORDER BY " + _group_by_key;
    } // GetQuerySalesByDateAndProvider

    /// <summary>
    /// SqlTxt should come from GetQuerySalesByDateAndProvider with the same SalesProviderFilter,
    /// because the first table's key assumes that mode's grouping. Table names carry key letters: S
    /// for SiteId, D for Since, P for Provider, T for Terminal. The finest table is filled and,
    /// when it has a date dimension, padded with empty periods. It is then rolled up step by step
    /// into coarser tables, and adjacent levels are linked by relations. A filter value not listed
    /// returns an empty DataSet.
    /// </summary>
    public static DataSet GetSalesByDateAndProvider(String SqlTxt, DateTime FromDate, DateTime ToDate,
                                                    GroupDateFilter DateFilter,
                                                    QuerySalesProviderFilter SalesProviderFilter, SqlTransaction SqlTrx)
    {
      String[] _prim_sdpt = new String[] { "SiteId", "Since", "Provider", "Terminal" };
      String[] _prim_sdp = new String[] { "SiteId", "Since", "Provider" };
      String[] _prim_spt = new String[] { "SiteId", "Provider", "Terminal" };
      String[] _prim_sp = new String[] { "SiteId", "Provider" };
      String[] _prim_sd = new String[] { "SiteId", "Since" };
      String[] _prim_s = new String[] { "SiteId" };

      DataTable _table_sdpt;
      DataTable _table_sdp;
      DataTable _table_spt;
      DataTable _table_sp;
      DataTable _table_sd;
      DataTable _table_s;

      _table_sdpt = null;
      _table_sdp = null;
      _table_spt = null;
      _table_sp = null;
      _table_sd = null;
      _table_s = null;

      switch (SalesProviderFilter)
      {
        case QuerySalesProviderFilter.DATE_PROVIDER_TERMINAL:
          _table_sdpt = GetDataTableFromQuery("DATA_SDPT", _prim_sdpt, SqlTxt, SqlTrx);
          _table_sdpt = InsertEmptyRows(FromDate, ToDate, DateFilter, _table_sdpt);
          // Rollup order matters: DATA_SP and DATA_SD are grouped from DATA_SDP, and DATA_S from
          // DATA_SD, so every coarser table sums rows that are already padded.
          _table_sdp = GroupData(_table_sdpt, "DATA_SDP");
          _table_spt = GroupData(_table_sdpt, "DATA_SPT");
          _table_sp = GroupData(_table_sdp, "DATA_SP");
          _table_sd = GroupData(_table_sdp, "DATA_SD");
          _table_s = GroupData(_table_sd, "DATA_S");
          break;

        case QuerySalesProviderFilter.DATE_PROVIDER:
          _table_sdp = GetDataTableFromQuery("DATA_SDP", _prim_sdp, SqlTxt, SqlTrx);
          _table_sdp = InsertEmptyRows(FromDate, ToDate, DateFilter, _table_sdp);
          _table_sp = GroupData(_table_sdp, "DATA_SP");
          _table_sd = GroupData(_table_sdp, "DATA_SD");
          _table_s = GroupData(_table_sd, "DATA_S");
          break;

        case QuerySalesProviderFilter.DATE:
          _table_sd = GetDataTableFromQuery("DATA_SD", _prim_sd, SqlTxt, SqlTrx);
          _table_sd = InsertEmptyRows(FromDate, ToDate, DateFilter, _table_sd);
          _table_s = GroupData(_table_sd, "DATA_S");
          break;

        case QuerySalesProviderFilter.PROVIDER_TERMINAL:
          _table_spt = GetDataTableFromQuery("DATA_SPT", _prim_spt, SqlTxt, SqlTrx);
          _table_sp = GroupData(_table_spt, "DATA_SP");
          _table_s = GroupData(_table_sp, "DATA_S");
          break;

        case QuerySalesProviderFilter.PROVIDER:
          _table_sp = GetDataTableFromQuery("DATA_SP", _prim_sp, SqlTxt, SqlTrx);
          _table_s = GroupData(_table_sp, "DATA_S");
          break;
      }

      DataSet _ds;
      _ds = new DataSet("DATA");

      // Each table is added only if it was built, and each relation below only when both its
      // tables exist.
      if (_table_sdpt != null)
      {
        _ds.Tables.Add(_table_sdpt);
      }
      if (_table_sdp != null)
      {
        _ds.Tables.Add(_table_sdp);
      }
      if (_table_spt != null)
      {
        _ds.Tables.Add(_table_spt);
      }
      if (_table_sp != null)
      {
        _ds.Tables.Add(_table_sp);
      }
      if (_table_sd != null)
      {
        _ds.Tables.Add(_table_sd);
      }
      if (_table_s != null)
      {
        _ds.Tables.Add(_table_s);
      }


      if (_table_s != null && _table_sd != null)
      {
        // With createConstraints true, DATA_S's SiteId gets a unique constraint and the child gets
        // a foreign key. DATA_S has one row per site, and every child site comes from the rows
        // DATA_S was grouped from, so both constraints hold. The later Add calls without the flag
        // also create constraints.
        _ds.Relations.Add("SiteId_SD", _table_s.Columns["SiteId"], _table_sd.Columns["SiteId"], true);
      }
      if (_table_s != null && _table_sp != null)
      {
        _ds.Relations.Add("SiteId_SP", _table_s.Columns["SiteId"], _table_sp.Columns["SiteId"], true);
      }

      if (_table_sp != null && _table_sdp != null)
      {
        // The relations below match on site together with the other key columns, since the same
        // provider, date or terminal can appear under several sites.
        _ds.Relations.Add("Provider_DP", new DataColumn[] { _table_sp.Columns["SiteId"], _table_sp.Columns["Provider"] }, new DataColumn[] { _table_sdp.Columns["SiteId"], _table_sdp.Columns["Provider"] });
      }
      if (_table_sp != null && _table_spt != null)
      {
        _ds.Relations.Add("Provider_PT", new DataColumn[] { _table_sp.Columns["SiteId"], _table_sp.Columns["Provider"] }, new DataColumn[] { _table_spt.Columns["SiteId"], _table_spt.Columns["Provider"] });
      }

      if (_table_sd != null && _table_sdp != null)
      {
        _ds.Relations.Add("Date", new DataColumn[] { _table_sd.Columns["SiteId"], _table_sd.Columns["Since"] }, new DataColumn[] { _table_sdp.Columns["SiteId"], _table_sdp.Columns["Since"] });
      }

      if (_table_sdp != null && _table_sdpt != null)
      {
        _ds.Relations.Add("Date_Provider", new DataColumn[] { _table_sdp.Columns["SiteId"], _table_sdp.Columns["Since"], _table_sdp.Columns["Provider"] }, new DataColumn[] { _table_sdpt.Columns["SiteId"], _table_sdpt.Columns["Since"], _table_sdpt.Columns["Provider"] });
      }
      if (_table_spt != null && _table_sdpt != null)
      {
        _ds.Relations.Add("Provider_Terminal", new DataColumn[] { _table_spt.Columns["SiteId"], _table_spt.Columns["Provider"], _table_spt.Columns["Terminal"] }, new DataColumn[] { _table_sdpt.Columns["SiteId"], _table_sdpt.Columns["Provider"], _table_sdpt.Columns["Terminal"] });
      }

      return _ds;
    } // GetSalesByDateAndProvider

    /// <summary>
    /// Formats with the invariant culture, so the separators stay "/" and ":" whatever the thread
    /// culture, with 24-hour HH and no fraction. A value at 14:05:09.750 yields CAST('yyyy/MM/dd
    /// 14:05:09' AS DATETIME) with its own date digits; the milliseconds are lost.
    /// </summary>
    public static String GUI_FormatDateDB(DateTime Value)
    {
      String _sql;

      _sql = Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
      _sql = "CAST('" + _sql + "' AS DATETIME)";

      return _sql;
    } //GUI_FormatDateDB

    /// <summary>
    /// Counts, per provider, the terminals of the listed types with at least one session that is
    /// not Opened and not promotional, finishing in the half-open range. The inner GROUP BY on
    /// provider and terminal yields one row per terminal, so the outer COUNT counts terminals, not
    /// sessions. A null or empty TerminalTypeList falls back to SAS_HOST, WIN and T3GS.
    /// </summary>
    public static DataTable GetTerminalsPlayedByProvider(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx, List<TerminalTypes> TerminalTypeList = null)
    {
      StringBuilder _builder;
      String _date_filter;
      String[] _prim = new String[] { "Provider" };
      String _terminal_types;

      _builder = new StringBuilder();
      _date_filter = "";

      if (DateFrom != DateTime.MinValue)
      {
        _date_filter = _date_filter + " AND PS_FINISHED >= " + GUI_FormatDateDB(DateFrom) + " ";
      }
      if (DateTo != DateTime.MaxValue)
      {
        _date_filter = _date_filter + " AND PS_FINISHED < " + GUI_FormatDateDB(DateTo) + " ";
      }

      if (TerminalTypeList != null && TerminalTypeList.Count > 0)
      {
        _terminal_types = String.Join(" , ", TerminalTypeList.ConvertAll<String>(delegate(TerminalTypes x) { return ((Int32)x).ToString(); }).ToArray());
      }
      else
      {
        _terminal_types = (Int32)TerminalTypes.SAS_HOST + " , " + (Int32)TerminalTypes.WIN + " , " + (Int32)TerminalTypes.T3GS;
      }

      _builder.AppendLine("SELECT   Provider ");
      _builder.AppendLine("       , COUNT	(TE_TERMINAL_ID)  AS TerminalsPlayed ");
      _builder.AppendLine("  FROM   (SELECT   TE_PROVIDER_ID AS provider ");
      _builder.AppendLine("			     , TE_TERMINAL_ID ");
      _builder.AppendLine("            FROM   PLAY_SESSIONS PS ");
      _builder.AppendLine("	  INNER JOIN   TERMINALS T ");
      _builder.AppendLine("	    	  ON PS.PS_TERMINAL_ID = T.TE_TERMINAL_ID ");
      _builder.AppendLine("           WHERE   PS_STATUS   <> " + (Int32)PlaySessionStatus.Opened);
      _builder.AppendLine("             AND   PS_PROMO    =  0 ");
      _builder.AppendLine("         " + _date_filter);

      _builder.AppendLine("             AND   PS_TERMINAL_ID IN (SELECT   TE_TERMINAL_ID ");
      _builder.AppendLine("                                        FROM   TERMINALS ");
      _builder.AppendLine("                                       WHERE   TE_TERMINAL_TYPE IN (" + _terminal_types + ")");
      _builder.AppendLine("                                     ) ");
      _builder.AppendLine("			GROUP BY TE_PROVIDER_ID, TE_TERMINAL_ID ");
      _builder.AppendLine("         ) AS x ");
      _builder.AppendLine("GROUP BY Provider ");
      _builder.AppendLine("ORDER BY Provider ");

      return GetDataTableFromQuery("PROVIDERS", _prim, _builder.ToString(), SqlTrx);
    } // GetTerminalsPlayedByProvider
    #region Private Methods

    /// <summary>
    /// Sums SALES_PER_HOUR per game and opening-hour day for terminals of types SAS_HOST and T3GS,
    /// staged in a session temp table that the same batch creates and drops. Base hours carry a
    /// time of day, so unlike the TC_DATE queries no shift is added: with opening hour 8, 07:00
    /// falls in the day that began at 08:00 the day before. NumTerminals counts distinct terminals
    /// with sales of that game that day. The inner join keeps only game ids found in GAMES, and the
    /// Game and Date key needs game names unique per day.
    /// </summary>
    private static DataTable GetSalesByGameAndDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _sql;
      String _us_interval;
      String[] _prim = new String[] { "Game", "Date" };
      Int32 _opening_hour;
      String _t1;
      String _s1;
      String _exp1;

      _us_interval = "";
      if (DateFrom != DateTime.MinValue)
      {
        _us_interval = _us_interval + " AND SPH_BASE_HOUR >= " + GUI_FormatDateDB(DateFrom) + " ";
      }
      if (DateTo != DateTime.MaxValue)
      {
        _us_interval = _us_interval + " AND SPH_BASE_HOUR  < " + GUI_FormatDateDB(DateTo) + " ";
      }

      _opening_hour = Misc.TodayOpening().Hour;
      _t1 = "01-01-2007 " + _opening_hour.ToString("00") + ":00:00:000";

      _s1 = "DATEDIFF(HOUR, '" + _t1 + "', sph_base_hour) / 24";

      _exp1 = "DATEADD(DAY, " + _s1 + ", '" + _t1 + "')";

      // The SELECT INTO, the query and the DROP run as one batch through a single Fill. The INTO
      // produces no result set, so the table is filled from the game query.
      _sql = "SELECT   TE_TERMINAL_ID "
              + "  INTO   #TERMINALS_SELECTED "
              + "  FROM   TERMINALS "
              + "  WHERE  TE_TERMINAL_TYPE IN (" + (Int32)TerminalTypes.SAS_HOST + "," + (Int32)TerminalTypes.T3GS + ")"

             + "SELECT   GM_NAME AS Game "
             + "        , x.SINCE AS Date "
             + "        , x.PlayedAmount "
             + "        , x.WonAmount "
             + "        , x.PlayedCount "
             + "        , x.WonCount "
             + "        , x.NumTerminals "
             + "   FROM   GAMES "
             + " INNER JOIN "
             + "        (SELECT   SPH_GAME_ID "
             + "                 , " + _exp1 + " AS SINCE "
             + "                 , SUM(SPH_PLAYED_AMOUNT)          AS PlayedAmount "
             + "                 , SUM(SPH_WON_AMOUNT)             AS WonAmount "
             + "                  , CASE WHEN SUM(SPH_WON_COUNT)>SUM(SPH_PLAYED_COUNT) THEN SUM(SPH_WON_COUNT) ELSE SUM(SPH_PLAYED_COUNT) END AS PlayedCount "
             + "                 , SUM(SPH_WON_COUNT)              AS WonCount "
             + "                 , COUNT(DISTINCT SPH_TERMINAL_ID) AS NumTerminals "
             + "            FROM   SALES_PER_HOUR"
             + "           WHERE   SPH_TERMINAL_ID IN (SELECT   TE_TERMINAL_ID "
             + "                                         FROM   #TERMINALS_SELECTED "
             + "                                      ) " + _us_interval
             + "         GROUP BY SPH_GAME_ID, " + _s1
             + "        ) x ON GM_GAME_ID = x.SPH_GAME_ID ORDER BY Game, Date "
             + " DROP TABLE #TERMINALS_SELECTED ";

      return GetDataTableFromQuery("GAMES", _prim, _sql, SqlTrx);
    } // GetSalesByGameAndDay

    /// <summary>
    /// Sums positive C2_JACKPOT_HISTORY amounts per game and opening-hour day of C2JH_AWARDED, over
    /// a half-open range. Names come from GAMES, so the rows carry the same Game and Date key as
    /// the sales table they are merged into. Jackpots whose game id has no GAMES row are dropped by
    /// the inner join.
    /// </summary>
    private static DataTable GetJackpotsByGameAndDay(DateTime DateFrom, DateTime DateTo, SqlTransaction SqlTrx)
    {
      String _sql;
      String _us_interval;
      String[] _prim = new String[] { "Game", "Date" };
      Int32 _opening_hour;
      String _t1;
      String _s1;
      String _exp1;

      _us_interval = "";
      if (DateFrom != DateTime.MinValue)
      {
        _us_interval = _us_interval + " AND C2JH_AWARDED >= " + GUI_FormatDateDB(DateFrom) + " ";
      }
      if (DateTo != DateTime.MaxValue)
      {
        _us_interval = _us_interval + " AND C2JH_AWARDED  < " + GUI_FormatDateDB(DateTo) + " ";
      }

      _opening_hour = Misc.TodayOpening().Hour;
      _t1 = "01-01-2007 " + _opening_hour.ToString("00") + ":00:00:000";

      _s1 = "DATEDIFF(HOUR, '" + _t1 + "', C2JH_AWARDED) / 24";

      _exp1 = "DATEADD(DAY, " + _s1 + ", '" + _t1 + "')";

      _sql = "SELECT   GM_NAME   AS Game "
             + "        , x.AWARDED AS Date "
             + "        , x.AMOUNT  AS Jackpot "
             + "   FROM   GAMES "
             + " INNER JOIN "
             + "        (SELECT   C2JH_GAME_ID "
             + "                 , " + _exp1 + " AS AWARDED "
             + "                 , SUM(C2JH_AMOUNT)     AS AMOUNT "
             + "            FROM   C2_JACKPOT_HISTORY"
             + "           WHERE   C2JH_AMOUNT   > 0 " + _us_interval
             + "         GROUP BY C2JH_GAME_ID, " + _s1
             + "        ) x ON GM_GAME_ID = x.C2JH_GAME_ID ORDER BY Game, Date ";

      return GetDataTableFromQuery("JACKPOTS", _prim, _sql, SqlTrx);
    } // GetJackpotsByGameAndDay

    #endregion Private Methods

    #region Terminals without Activity
    public static DataTable GetTerminalsWithoutActivity(SqlTransaction SqlTrx)
    {
      StringBuilder _builder;
      String[] _prim = new String[] { "TE_AREA", "TE_BANK", "TE_PROVIDER_ID", "TE_NAME" };

      _builder = new StringBuilder();

      Int32 _hours;
      _hours = GeneralParam.GetInt32("Report.TerminalsWithoutActivity", "MaxNoActivityHours", 24);
      // The setting defaults to 24 hours and is raised to at least 2; a configured 0 or 1 becomes
      // 2.
      _hours = Math.Max(_hours, 2);

      _builder.AppendLine(" DECLARE   @pNoActivityHours     AS INT                                             ");
      _builder.AppendLine(" DECLARE   @pNoActivityHistory   AS INT                                             ");
      _builder.AppendLine(" DECLARE   @pNow                 AS DATETIME                                        ");
      _builder.AppendLine(" DECLARE   @pFrom                AS DATETIME                                        ");
      _builder.AppendLine(" SET   @pNoActivityHours    = " + _hours.ToString());
      // The DATEADD below applies this value as days, and terminals with no sales in the window
      // report it times 24, which is 192.
      _builder.AppendLine(" SET   @pNoActivityHistory  = 8                                                     "); //hours
      _builder.AppendLine(" SET   @pNow  = GETDATE ()                                                          ");
      // The three DATEADDs remove milliseconds, seconds and minutes, truncating @pNow to the hour
      // so it lines up with base hours.
      _builder.AppendLine(" SET   @pNow  = DATEADD (MILLISECOND, - DATEPART(MILLISECOND, @pNow), @pNow)        ");
      _builder.AppendLine(" SET   @pNow  = DATEADD (SECOND, - DATEPART(SECOND, @pNow), @pNow)                  ");
      _builder.AppendLine(" SET   @pNow  = DATEADD (MINUTE, - DATEPART(MINUTE, @pNow), @pNow)                  ");
      _builder.AppendLine(" SET   @pFrom = DATEADD (HOUR, -@pNoActivityHours, @pNow)                           ");
      _builder.AppendLine(" SET   @pFrom = DATEADD (DAY,  -@pNoActivityHistory, @pFrom)                        ");

      _builder.AppendLine(" SELECT   ISNULL(AR_NAME, '')                 TE_AREA                               ");
      _builder.AppendLine("        , ISNULL(BK_NAME, '')                 TE_BANK                               ");
      _builder.AppendLine("        , ISNULL(TE_PROVIDER_ID, '')          TE_PROVIDER_ID                        ");
      _builder.AppendLine("        , ISNULL(TE_NAME, '')                 TE_NAME                               ");
      _builder.AppendLine("        , ISNULL(TE_FLOOR_ID, '')             TE_FLOOR_ID                           ");
      _builder.AppendLine("        , TE_TERMINAL_TYPE                    TE_TERMINAL_TYPE                      ");
      // SPH is the number of hours from the last base hour to @pNow; a terminal with no rows since
      // @pFrom gets @pNoActivityHistory * 24.
      _builder.AppendLine("        , ISNULL(SPH,@pNoActivityHistory*24)  TE_LAST_ACTIVITY                      ");
      _builder.AppendLine("   FROM   TERMINALS WITH (INDEX (PK_terminals))                                     ");
      _builder.AppendLine("   LEFT JOIN (                                                                      ");
      _builder.AppendLine(" SELECT   SPH_TERMINAL_ID                                                           ");
      _builder.AppendLine("        , DATEDIFF (HOUR, MAX(SPH_BASE_HOUR), @pNow) AS SPH                         ");
      _builder.AppendLine("   FROM   SALES_PER_HOUR WITH (INDEX (PK_sales_per_hour))                           ");
      _builder.AppendLine("  WHERE   SPH_BASE_HOUR >= @pFrom                                                   ");
      _builder.AppendLine("  GROUP BY SPH_TERMINAL_ID                                                          ");
      _builder.AppendLine(" ) X ON X.SPH_TERMINAL_ID = TE_TERMINAL_ID                                          ");
      _builder.AppendLine(" LEFT JOIN BANKS ON TE_BANK_ID = BK_BANK_ID                                         ");
      _builder.AppendLine(" LEFT JOIN AREAS ON BK_AREA_ID = AR_AREA_ID                                         ");
      _builder.AppendLine("  WHERE   TE_TERMINAL_TYPE IN (                                                     ");
      _builder.AppendLine("						                  " + (Int32)TerminalTypes.SAS_HOST + "                     ");
      _builder.AppendLine("						                , " + (Int32)TerminalTypes.WIN + "                     ");
      _builder.AppendLine("						                , " + (Int32)TerminalTypes.T3GS + " )               ");
      _builder.AppendLine("    AND   TE_STATUS = 0                                                             ");
      // Example with 24 hours: with @pNow at 15:00, a last base hour of 10:00 the day before gives
      // SPH 29 and the terminal is listed. A last base hour of 16:00 the day before gives 23, and
      // it is not listed.
      _builder.AppendLine("    AND   ( SPH IS NULL OR SPH >= @pNoActivityHours )                               ");
      _builder.AppendLine(" ORDER BY TE_AREA, TE_BANK, TE_PROVIDER_ID, TE_NAME                                 ");

      return GetDataTableFromQuery("TERMINALS_WITHOUT_ACTIVITY", _prim, _builder.ToString(), SqlTrx);
    } // GetTerminalsWithoutActivity
    #endregion

    #region HourlyScoreReport
    /// <summary>
    /// Get Hourly Score Report. Returns a DataTable with results.
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <param name="DateFrom"></param>
    /// <param name="HourlyScoreReport"></param>
    public static Boolean GetHourlyScoreReport(SqlTransaction SqlTrx, DateTime DateFrom, out DataTable HourlyScoreReport)
    {
      // Calls stored procedure ScoreReport with DateFrom and the integer codes of four enum
      // values, naming the table from a resource string. Returns true only when the call succeeded
      // and produced at least one row; otherwise the out table is null or empty.
      SqlParameter[] _sql_params;

      _sql_params = new SqlParameter[5];

      _sql_params[0] = new SqlParameter("@pDateFrom", DateFrom);
      _sql_params[1] = new SqlParameter("@pCageFillerIn", (Int32)CageMeters.CageOperationType.FromTerminal);
      _sql_params[2] = new SqlParameter("@pCageFillerOut", (Int32)CageMeters.CageOperationType.ToTerminal);
      _sql_params[3] = new SqlParameter("@pChipRE", (Int32)Cage.CageCurrencyType.ChipsRedimible);
      _sql_params[4] = new SqlParameter("@pSaleChips", (Int32)OperationCode.CHIPS_SALE);

      HourlyScoreReport = GetDataTableFromStored(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT"), _sql_params, "ScoreReport", SqlTrx);

      return HourlyScoreReport != null && HourlyScoreReport.Rows.Count > 0;

    } // GetHourlyScoreReport

    #endregion

    #region GroupData
    /// <summary>
    /// Rolls a finer sales table up into the level named by NewTableName, using
    /// DataSetHelper.SelectGroupByInto with a field list of sum, min and max columns and a group-by
    /// list. Only the five names in the switch are recognised; any other leaves _group_dt null, and
    /// the loop below throws. Percentages cannot be summed, so the loop recomputes them from the
    /// summed amounts and then blanks the dimensions the new level no longer has.
    /// </summary>
    private static DataTable GroupData(DataTable Table, String NewTableName)
    {
      DataTable _max_games;
      DataRow[] _rows_by_key;
      DataSetHelper _dsh;
      DataTable _group_dt;
      decimal _play_amount;
      decimal _won_amount;
      decimal _theoretical_won_amount;
      decimal _play_count;
      decimal _won_count;
      decimal _progressive_provision_amount;
      decimal _progressive_jackpot_amount0;
      decimal _net_win;

      // The flags mark what the new level drops. Game info and terminal are dropped on every level
      // except DATA_SPT; provider is dropped only on DATA_SD and DATA_S.
      Boolean _group_by_nothing_but_site = false;
      Boolean _group_by_terminal = false;
      Boolean _group_by_provider = false;

      _group_dt = null;

      _dsh = new DataSetHelper();

      switch (NewTableName)
      {
        case "DATA_SDP":
          _group_dt = _dsh.SelectGroupByInto(NewTableName, Table
              , "Since,Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId,sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount, sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount, sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount, sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID"
              , "", "SiteId,Since,Provider");
          _group_by_nothing_but_site = true;
          _group_by_terminal = true;
          break;

        case "DATA_SPT":
          _group_dt = _dsh.SelectGroupByInto(NewTableName, Table
              , "min(Since) Since,max(Until) Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId,sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount,sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount, sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount, sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID"
              , "", "SiteId,Provider,Terminal");
          break;

        case "DATA_SP":
          _group_dt = _dsh.SelectGroupByInto(NewTableName, Table
              , "min(Since) Since,max(Until) Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId,sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount,sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount, sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount, sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID"
              , "", "SiteId,Provider");
          _group_by_nothing_but_site = true;
          _group_by_terminal = true;
          break;

        case "DATA_SD":
          _group_dt = _dsh.SelectGroupByInto(NewTableName, Table
              , "Since,Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId,sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount,sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount, sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount, sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID"
              , "", "SiteId,Since");
          _group_by_nothing_but_site = true;
          _group_by_terminal = true;
          _group_by_provider = true;
          break;

        case "DATA_S":
          _group_dt = _dsh.SelectGroupByInto(NewTableName, Table
              , "Since,Until,Terminal,sum(PlayedAmount) PlayedAmount,sum(WonAmount) WonAmount,AmountPc,Netwin,NetwinPc,sum(PlayedCount) PlayedCount,sum(WonCount) WonCount,CountPc,Provider,min(MinGameId) MinGameId,max(MaxGameId) MaxGameId,MinGameName,TheoreticalAmountPc,sum(TheoreticalWonAmount) TheoreticalWonAmount,SiteId,sum(ProgressiveProvisionAmount) ProgressiveProvisionAmount, sum(NonProgressiveJackpotAmount) NonProgressiveJackpotAmount, sum(ProgressiveJackpotAmount) ProgressiveJackpotAmount, sum(ProgressiveJackpotAmount0) ProgressiveJackpotAmount0, TE_TERMINAL_ID"
              , "", "SiteId");
          _group_by_nothing_but_site = true;
          _group_by_terminal = true;
          _group_by_provider = true;
          break;
      }

      // Distinct (MinGameId, MinGameName) pairs of the source, keyed by id for the name lookup in
      // the DATA_SPT case. The source must map each id to a single name, or setting this key
      // throws.
      _max_games = Table.DefaultView.ToTable(true, "MinGameId", "MinGameName");
      _max_games.PrimaryKey = new DataColumn[] { _max_games.Columns["MinGameId"] };

      foreach (DataRow _dr in _group_dt.Rows)
      {
        // Padding rows from InsertEmptyRow have AmountPc, PlayedCount and WonCount as DBNull. When
        // the grouped row's AmountPc is DBNull the recomputation is skipped, which also avoids
        // unboxing a DBNull count.
        if (_dr["AmountPc"] != DBNull.Value)
        {
          _play_amount = (decimal)_dr["PlayedAmount"];
          _won_amount = (decimal)_dr["WonAmount"];
          _theoretical_won_amount = (decimal)_dr["TheoreticalWonAmount"];
          _play_count = (decimal)(long)_dr["PlayedCount"];
          _won_count = (decimal)(long)_dr["WonCount"];
          _progressive_provision_amount = (decimal)_dr["ProgressiveProvisionAmount"];
          _progressive_jackpot_amount0 = (decimal)_dr["ProgressiveJackpotAmount0"];
          // Same payout formula as the SQL: played 1000, won 900, provision 20 and
          // ProgressiveJackpotAmount0 10 give payout 910, Netwin 90, AmountPc 91 and NetwinPc 9.
          // Counts are decimals here, so 3 won of 8 played gives CountPc 37.5, not 37.
          _net_win = _play_amount - (_won_amount + _progressive_provision_amount - _progressive_jackpot_amount0);

          _dr["AmountPc"] = (_play_amount == 0) ? 0 : (_won_amount + _progressive_provision_amount - _progressive_jackpot_amount0) * 100 / _play_amount;
          _dr["Netwin"] = _net_win;
          _dr["NetwinPc"] = (_play_amount == 0) ? 0 : _net_win * 100 / _play_amount;
          _dr["CountPc"] = (_play_count == 0) ? 0 : _won_count * 100 / _play_count;
          _dr["TheoreticalAmountPc"] = (_play_amount == 0) ? 0 : _theoretical_won_amount * 100 / _play_amount;
        }
        // Game columns are zeroed on every level except DATA_SPT, where the name for the lowest
        // game id is looked up from the source pairs.
        if (_group_by_nothing_but_site)
        {
          _dr["MinGameId"] = 0;
          _dr["MaxGameId"] = 0;
          _dr["MinGameName"] = "";
        }
        else
        {

          // The id is placed into a DataTable filter expression; when nothing matches, the grouped
          // name is kept.
          _rows_by_key = _max_games.Select("MinGameId = " + _dr["MinGameId"]);

          if (_rows_by_key.Length != 0)
          {
            _dr["MinGameName"] = _rows_by_key[0]["MinGameName"];
          }
        }

        // Levels without a provider dimension blank it; the rest upper-case it, matching the case
        // used in InsertEmptyRows.
        if (_group_by_provider)
        {
          _dr["Provider"] = "";
        }
        else
        {
          _dr["Provider"] = ((String)_dr["Provider"]).ToUpper();
        }

        // Terminal is blanked and TE_TERMINAL_ID set to DBNull on every level except DATA_SPT.
        if (_group_by_terminal)
        {
          _dr["Terminal"] = "";
          _dr["TE_TERMINAL_ID"] = DBNull.Value;
        }
      }

      return _group_dt;
    } // GroupData

    #endregion GroupData

    #region Query Service

    /// <summary>
    /// Gets the data of a SqlCommand from the SqlCommand trought stored procedur, 
    /// and save it on data table
    /// </summary>
    /// <param name="TableName">Name of the new table</param>
    /// <param name="SqlParameters">Array with sql parameters</param>
    /// <param name="NameStoredProcedure">Name of the stored procedure</param>
    /// <param name="SqlTrx">Sql transaction to execute</param>
    public static DataTable GetDataTableFromStored(String TableName, SqlParameter[] SqlParameters,
                    String NameStoredProcedure, SqlTransaction SqlTrx)
    {
      // Runs NameStoredProcedure as a stored procedure on the transaction's connection with a
      // 60-second timeout and returns the first result set. Any exception, including one from a
      // null SqlTrx, is logged and turned into null, so callers test for null. The parameter array
      // is attached to this command; callers here build a fresh array for each call.
      try
      {
        DataTable _table = new DataTable(TableName);
        SqlDataAdapter _adapter = new SqlDataAdapter();
        SqlCommand _cmd;

        _cmd = new SqlCommand();
        _cmd.Connection = SqlTrx.Connection;
        _cmd.Transaction = SqlTrx;
        _cmd.CommandType = CommandType.StoredProcedure;
        _cmd.CommandTimeout = 60;
        _cmd.CommandText = NameStoredProcedure;
        _cmd.Parameters.AddRange(SqlParameters);

        _adapter.SelectCommand = _cmd;

        _adapter.Fill(_table);

        _cmd.Dispose();
        _adapter.Dispose();

        return _table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }// try
    } // GetDataTableFromStored

    /// <summary>
    /// Gets the data of a SqlCommand, and save it on data table
    /// </summary>
    /// <param name="TableName">Name of the new table</param>
    /// <param name="PrimaryKeys">Array with the names of th columns that will be primary keys</param>
    /// <param name="SqlTxt">Sql query, or stored procedure command</param>
    /// <param name="SqlTrx">Sql transaction to execute</param>
    private static DataTable GetDataTableFromQuery(String TableName, String[] PrimaryKeys, String SqlTxt, SqlTransaction SqlTrx)
    {
      // Same pattern as GetDataTableFromStored but for SQL text: a 60-second timeout, and any
      // exception is logged and turned into null. After filling, the listed columns become the
      // primary key, so a duplicate or null in a key column throws here and also yields null. An
      // empty PrimaryKeys array leaves the table without a key.
      try
      {
        DataTable _table = new DataTable(TableName);
        SqlDataAdapter _adapter = new SqlDataAdapter();
        SqlCommand _cmd;

        _cmd = new SqlCommand(SqlTxt, SqlTrx.Connection, SqlTrx);
        _cmd.CommandTimeout = 60;

        _adapter.SelectCommand = _cmd;

        // Fill runs the whole text as one batch and fills from the first result set, so
        // multi-statement text such as DECLARE/SET prologues or temp-table staging works.
        _adapter.Fill(_table);

        _cmd.Dispose();
        _adapter.Dispose();

        // Build primary keys
        if (PrimaryKeys.Length > 0)
        {
          // Columns are looked up by name, so key names must match the column aliases in the query
          // text.
          DataColumn[] _cols = new DataColumn[PrimaryKeys.Length];
          for (Int32 idx = 0; idx < PrimaryKeys.Length; idx++)
          {
            _cols[idx] = _table.Columns[PrimaryKeys[idx]];
          }

          _table.PrimaryKey = _cols;
        }

        return _table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }// try
    } // GetDataTableFromQuery

    #endregion Query Service

    #region Empty rows
    /// <summary>
    /// Returns a copy of Table that has, for each site, a row for every period between the first
    /// and last bound, inserting filler rows where a period has none. Table must list each site's
    /// rows in ascending Since, as the ORDER BY from GetQuerySalesByDateAndProvider provides.
    /// Several rows with the same Since, one per provider or terminal, are all kept; padding fills
    /// only periods with no row at all.
    /// </summary>
    private static DataTable InsertEmptyRows(DateTime FromDate, DateTime ToDate, GroupDateFilter DateFilter, DataTable Table)
    {
      DataTable _data = Table.Clone();
      DateTime _firstDate = FromDate;
      DateTime _lastDate = ToDate;
      DataRow[] _rows = Table.Select();
      DataTable _sites = Table.DefaultView.ToTable(true, "SiteId");
      DataRow[] _sites_rows = _sites.Select();
      // Step length in hours per period. MONTHLY keeps 0 and uses AddMonths instead, since months
      // differ in length.
      Int32 _step = 0;// 0 - DAILY;
      Int32 _dif;

      switch (DateFilter)
      {
        case GroupDateFilter.HOURLY:
          _step = 1;// HOUR
          break;

        case GroupDateFilter.G24_HOUR:
          // The 24-hour view is padded over one fixed anchor day starting at today's opening hour,
          // giving 24 hourly slots.
          _firstDate = new DateTime(2007, 1, 1, Misc.TodayOpening().Hour, 0, 0);
          _lastDate = _firstDate.AddDays(1);
          _step = 1;// HOUR
          break;

        case GroupDateFilter.DAILY:
          _step = 24;// DAY
          break;

        case GroupDateFilter.WEEKLY:
          _step = 7 * 24;// WEEK
          break;
          // MONTH = 0      //Non constant
      }

      // check limit dates
      if (_firstDate == DateTime.MinValue)
      {
        // With no lower bound, padding starts at the table's first Since, taken from the first row
        // overall, not per site. With an empty table it starts now for hourly or unbounded ranges;
        // otherwise it starts at the upper bound, one day earlier for daily.
        if (Table.Rows.Count > 0)
        {
          _firstDate = (DateTime)_rows[0]["Since"];
        }
        else if (_lastDate == DateTime.MaxValue || DateFilter == GroupDateFilter.HOURLY)
        {
          _firstDate = WGDB.Now;
        }
        else
        {
          _firstDate = _lastDate;
          if (DateFilter == GroupDateFilter.DAILY)
          {
            _firstDate = _lastDate.AddDays(-1);
          }
        }
      }

      if (_lastDate == DateTime.MaxValue)
      {
        // With no upper bound, padding runs to the opening one day after Misc.TodayOpening, or to
        // now for hourly.
        _lastDate = Misc.TodayOpening().AddDays(+1);
        if (DateFilter == GroupDateFilter.HOURLY)
        {
          _lastDate = WGDB.Now;
        }
      }

      if (DateFilter == GroupDateFilter.WEEKLY)
      {
        // Moves back 0 to 6 days to the culture's first day of week, keeping the time of day. A
        // Wednesday (3) with Monday (1) first gives -2. A Sunday (0) gives 1, which becomes -6, so
        // back to the previous Monday.
        _dif = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (int)_firstDate.DayOfWeek;
        if (_dif > 0)
        {
          _dif -= 7;
        }
        _firstDate = _firstDate.AddDays(_dif);
      }
      else if (DateFilter == GroupDateFilter.MONTHLY)
      {
        // Moves to the first day of the month, keeping the time of day.
        _firstDate = _firstDate.AddDays(-_firstDate.Day + 1);  // first day (of month)
      }

      foreach (DataRow dr in _sites_rows)
      {
        // SiteId is unboxed as Int32 on the next line, so the column must hold that type; its text
        // form is used as a numeric filter.
        _rows = Table.Select("SiteId = " + dr["SiteId"].ToString());
        Int32 _site_id = (Int32)dr["SiteId"];
        DateTime _date = _firstDate;

        // Insert rows from first date
        foreach (DataRow _row in _rows)
        {
          // Example: daily, with the first bound day 1 at 08:00, the upper bound day 5 at 08:00,
          // and rows on days 1 and 3. Day 1 is imported, day 2 padded and day 3 imported; after
          // this loop, day 4 is padded and the walk stops at day 5.
          DateTime _curdate = (DateTime)_row["Since"];

          while (_date < _curdate)
          {
            InsertEmptyRow(DateFilter, _date, _step, _site_id, _data);
            if (DateFilter == GroupDateFilter.MONTHLY)
            {
              _date = _date.AddMonths(1);
            }
            else
            {
              _date = _date.AddHours(_step); // days or hours, depending on _step value.
            }
          }

          // Upper-cases Provider on the source row before copying it, matching the case GroupData
          // writes.
          _row["Provider"] = ((String)_row["Provider"]).ToUpper();
          _data.ImportRow(_row);

          // The next expected period starts one step after this row, so a later row with the same
          // Since adds no padding.
          if (DateFilter == GroupDateFilter.MONTHLY)
          {
            _date = _curdate.AddMonths(1);
          }
          else
          {
            _date = _curdate.AddHours(_step); // days or hours, depending on _step value.
          }
        }

        // Insert rows from the defined last date
        while (_date < _lastDate)
        {
          InsertEmptyRow(DateFilter, _date, _step, _site_id, _data);
          if (DateFilter == GroupDateFilter.MONTHLY)
          {
            _date = _date.AddMonths(1);
          }
          else
          {
            _date = _date.AddHours(_step); // days or hours, depending on _step value.
          }
        }
      }

      // The result is sorted by site, and DataView.ToTable returns it as a new table.
      DataView _view = _data.DefaultView;
      _view.Sort = "SiteId asc";

      return _view.ToTable();
    }

    /// <summary>
    /// Builds a padding row covering one period: Until is Date plus HoursUntil hours, or one month
    /// for MONTHLY. Amounts and Netwin are 0, while counts and percentages are DBNull, so GroupData
    /// skips recomputing them. MinGameId and MaxGameId are -1, and Provider and Terminal are empty.
    /// Columns not set here, such as TheoreticalWonAmount and the jackpot amounts, stay DBNull.
    /// </summary>
    private static void InsertEmptyRow(GroupDateFilter DateFilter, DateTime Date, Int32 HoursUntil, Int32 SiteId, DataTable Table)
    {
      DataRow _row = Table.NewRow();
      _row["Since"] = Date;
      if (DateFilter == GroupDateFilter.MONTHLY)
      {
        _row["Until"] = Date.AddMonths(1);
      }
      else
      {
        _row["Until"] = Date.AddHours(HoursUntil);
      }
      _row["Terminal"] = "";
      _row["PlayedAmount"] = 0;
      _row["WonAmount"] = 0;
      _row["AmountPc"] = System.DBNull.Value;
      _row["Netwin"] = 0;
      _row["NetwinPc"] = System.DBNull.Value;
      _row["PlayedCount"] = System.DBNull.Value;
      _row["WonCount"] = System.DBNull.Value;
      _row["CountPc"] = System.DBNull.Value;
      _row["Provider"] = "";
      _row["MinGameId"] = -1;
      _row["MaxGameId"] = -1;
      _row["MinGameName"] = "";
      _row["TheoreticalAmountPc"] = System.DBNull.Value;
      _row["SiteId"] = SiteId;
      Table.Rows.Add(_row);
    } // InsertEmptyRow

    #endregion

    #region DB_Access
    /// <summary>
    /// ExecuteScalar returns the first column of the first row of C2_JACKPOT_PARAMETERS, or null
    /// when there is no row, which leaves 0. A value that is not a boxed Decimal, DBNull included,
    /// makes the cast throw; the exception is logged and 0 is returned.
    /// </summary>
    private static Decimal DB_GetJackpotContributionPct(SqlTransaction SqlTrx)
    {
      Object _obj;
      Decimal _jackpot_ctribution_pct;

      _jackpot_ctribution_pct = 0;

      try
      {
        _obj = new SqlCommand("SELECT   C2JP_CONTRIBUTION_PCT " +
                              "   FROM   C2_JACKPOT_PARAMETERS ", SqlTrx.Connection, SqlTrx).ExecuteScalar();
        if (_obj != null)
        {
          _jackpot_ctribution_pct = (Decimal)_obj;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _jackpot_ctribution_pct;
    } // DB_GetJackpotContributionPct 
    #endregion

  } // Class
} // namespace
