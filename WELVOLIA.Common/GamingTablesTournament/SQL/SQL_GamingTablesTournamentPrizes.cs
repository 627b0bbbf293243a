/*
 * Builds SQL Server text for the tournament prize table, which is addressed by tournament and
 * ranking position. The read query returns every prize column for one tournament/ranking pair, and
 * the update rewrites that same row with bound values. Together they give the caller a
 * read-then-assign flow keyed by @pTournamentId and @pRanking.
 */
using System;
using System.Text;
using WELVOLIA.Common.GamingTablesTournament.Entities;

namespace WELVOLIA.Common.GamingTablesTournament.SQL
{
  public class SQL_GamingTablesTournamentPrizes
  {

    #region Public Methods

    /// <summary>
    /// This method allows to get the prizes of the tournament
    /// </summary>
    /// <returns></returns>
    public static String GetSQLReadTournamentPrize()
    {
      StringBuilder str_sql = new StringBuilder();

      str_sql.AppendLine(" SELECT   GTTP_TOURNAMENT_ID                  ");
      str_sql.AppendLine("        , GTTP_RANKING                        ");
      str_sql.AppendLine("        , GTTP_STATUS                         ");
      str_sql.AppendLine(" \t      , GTTP_AMOUNT                         ");
      str_sql.AppendLine(" \t      , GTTP_AWARD_DATE                     ");
      str_sql.AppendLine("        , GTTP_PAYMENT_DATE                   ");
      str_sql.AppendLine(" \t      , GTTP_EXPIRATION_DATE                ");
      str_sql.AppendLine("        , GTTP_OPERATION_ID                   ");
      str_sql.AppendLine("        , GTTP_ACCOUNT_ID                     ");
      str_sql.AppendLine("   FROM   GAMING_TABLES_TOURNAMENT_PRIZE      ");
      // Filters on both keys, so only rows of that single ranking position come back, and none if
      // the position is not defined.
      str_sql.AppendLine("  WHERE   GTTP_TOURNAMENT_ID = @pTournamentId ");
      str_sql.AppendLine("    AND   GTTP_RANKING = @pRanking            ");

      return str_sql.ToString();
    }

    /// <summary>
    /// This method allows to assign a prize to player
    /// </summary>
    /// <param name="Prize"></param>
    /// <returns></returns>
    public static String GetSQLTournamentPrizeUpdate(eGamingTablesTournamentPrize Prize)
    {
      StringBuilder str_sql = new StringBuilder();

      // Every column is overwritten, so the caller must bind all nine parameters, including
      // unchanged ones. GTTP_RANKING is set to the same @pRanking used in the WHERE, so the
      // ranking itself does not move.
      str_sql.AppendLine(" UPDATE   GAMING_TABLES_TOURNAMENT_PRIZE           ");
      str_sql.AppendLine("    SET   GTTP_RANKING = @pRanking\t\t\t           ");
      str_sql.AppendLine("        , GTTP_STATUS = @pStatus                   ");
      str_sql.AppendLine("        , GTTP_AMOUNT = @pAmount  \t\t\t           ");
      str_sql.AppendLine("        , GTTP_AWARD_DATE = @pAwardDate            ");
      str_sql.AppendLine("        , GTTP_PAYMENT_DATE = @pPaymentDate  \t\t   ");
      str_sql.AppendLine("        , GTTP_EXPIRATION_DATE = @pExpirationDate  ");
      str_sql.AppendLine("        , GTTP_OPERATION_ID = @pOperationId   \t\t ");
      str_sql.AppendLine("        , GTTP_ACCOUNT_ID = @pAccountId            ");
      str_sql.AppendLine("  WHERE   GTTP_TOURNAMENT_ID = @pTournamentId \t\t ");
      str_sql.AppendLine("    AND   GTTP_RANKING = @pRanking                 ");

      return str_sql.ToString();
    }
    #endregion 
  }
}
