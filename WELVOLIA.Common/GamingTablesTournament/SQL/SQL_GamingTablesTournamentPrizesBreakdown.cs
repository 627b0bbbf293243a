/*
 * Builds SQL text to read, update, insert and delete the rows of a tournament's prize breakdown,
 * where each row holds the prize percentage for one ranking position. No method runs a query: each
 * call builds and returns a new string, and the caller must bind the named parameters it uses.
 * Rows are picked by tournament id, and update also matches the ranking.
 */
using System;
using System.Text;

namespace WELVOLIA.Common.GamingTablesTournament.SQL
{
  public class SQL_GamingTablesTournamentPrizesBreakdown
  {
    public static String GetSqlReadTournamentPrizes()
    {
      StringBuilder _sql = new StringBuilder();

      // Each fragment ends with the line break added by AppendLine, so clauses never run together
      // when joined.
      _sql.AppendLine("    SELECT   GTTPB_TOURNAMENT_ID                       ");
      _sql.AppendLine("           , GTTPB_RANKING                             ");
      _sql.AppendLine("           , GTTPB_PRIZE_PERCENTAGE                    ");
      _sql.AppendLine("      FROM   GAMING_TABLES_TOURNAMENT_PRIZES_BREAKDOWN ");
      _sql.AppendLine("     WHERE   GTTPB_TOURNAMENT_ID = @pTournamentId      ");
      // Rows come back with the lowest ranking value first, so callers get the percentages in
      // position order.
      _sql.AppendLine("  ORDER BY   GTTPB_RANKING ASC                         ");
      return _sql.ToString();
    }

    /// <summary>
    /// Matches both tournament id and ranking, so it changes at most that pair's percentage; if no
    /// such row exists nothing is changed and no row is added.
    /// </summary>
    public static String GetSqlUpdateTournamentPrizes()
    {
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine(" UPDATE   GAMING_TABLES_TOURNAMENT_PRIZES_BREAKDOWN  ");
      _sql.AppendLine("    SET   GTTPB_PRIZE_PERCENTAGE = @pPrizePercentage ");
      _sql.AppendLine("  WHERE   GTTPB_TOURNAMENT_ID = @pTournamentId       ");
      _sql.AppendLine("    AND   GTTPB_RANKING = @pRanking                  ");
      return _sql.ToString();
    }

    /// <summary>
    /// Adds exactly one row per run, so a breakdown with several rankings needs one run per
    /// ranking.
    /// </summary>
    public static String GetSqlInsertTournamentPrizes()
    {
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine(" INSERT INTO   GAMING_TABLES_TOURNAMENT_PRIZES_BREAKDOWN ");
      _sql.AppendLine("             ( GTTPB_TOURNAMENT_ID                       ");
      _sql.AppendLine("             , GTTPB_RANKING                             ");
      _sql.AppendLine("             , GTTPB_PRIZE_PERCENTAGE                    ");
      _sql.AppendLine("             )                                           ");
      _sql.AppendLine("  VALUES     ( @pTournamentId                            ");
      _sql.AppendLine("             , @pRanking                                 ");
      _sql.AppendLine("             , @pPrizePercentage                         ");
      _sql.AppendLine("             )                                           ");
      return _sql.ToString();
    }

    /// <summary>
    /// Filters only on tournament id, so every ranking row of that tournament is removed at once.
    /// </summary>
    public static String GetSqlDeleteTournamentPrizes()
    {
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine(" DELETE                                             ");
      _sql.AppendLine("   FROM   GAMING_TABLES_TOURNAMENT_PRIZES_BREAKDOWN ");
      _sql.AppendLine("  WHERE   GTTPB_TOURNAMENT_ID = @pTournamentId      ");
      return _sql.ToString();
    }
  }
}
