/*
 * Builds parameterized SQL Server text for the tournament enrollment table and for related account
 * operations; callers bind the @p parameters and run the returned strings themselves. The
 * enrolled-accounts query reads one tournament's rows with a given status and joins account holder
 * data. It can also exclude a comma-separated list of account ids. The enroll statement inserts
 * the tournament/account pair when it is absent and otherwise updates the existing row, so running
 * it twice for one pair leaves a single row. The undo lookup finds operations recorded as undoing
 * a given operation.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WELVOLIA.Common.GamingTablesTournament.SQL
{
  public class SQL_GamingTablesTournamentEnrollments
  {

    #region Public Methods

    /// <summary>
    /// This method allows to get all account enrolled in tournament passed of parameter  
    /// </summary>
    /// <returns></returns>
    public static string GetSQLEnrolledAccounts()
    {
      // An empty string takes the no-exclusion path, giving the base query with no NOT IN clause.
      return GetSQLEnrolledAccounts(string.Empty);
    }

    /// <summary>
    /// This method allows to get all account enrolled in tournament passed of parameter  
    /// </summary>
    /// <returns></returns>
    public static string GetSQLEnrolledAccounts(string ListAccountId)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("    SELECT   GTTE_TOURNAMENT_ID                            ");
      sb.AppendLine("           , GTTE_ACCOUNT_ID\t\t                           ");
      sb.AppendLine("           , GTTE_STATUS\t\t\t\t                           ");
      sb.AppendLine("           , GTTE_NUM_REBUYS\t\t                           ");
      sb.AppendLine("           , GTTE_OPERATION_ID\t                           ");
      sb.AppendLine("           , GTTE_LAST_UPDATE\t\t                           ");
      sb.AppendLine("           , AC_HOLDER_NAME   \t                           ");
      sb.AppendLine("           , AC_TRACK_DATA                                 ");
      sb.AppendLine("      FROM   GAMING_TABLES_TOURNAMENT_ENROLLMENT           ");
      // The LEFT JOIN keeps enrollments whose account row is missing; AC_HOLDER_NAME and
      // AC_TRACK_DATA then come back as NULL.
      sb.AppendLine(" LEFT JOIN   ACCOUNTS ON AC_ACCOUNT_ID = GTTE_ACCOUNT_ID   ");
      sb.AppendLine("     WHERE   GTTE_TOURNAMENT_ID = @pTournamentId           ");
      sb.AppendLine("       AND   GTTE_STATUS = @pEnrolledStatus                ");

      // A null or empty list adds nothing, so every account of the tournament with the bound
      // status is returned.
      if (!string.IsNullOrEmpty(ListAccountId))
      {
        List<string> account_ids = new List<string>();
        foreach (string account_id in ListAccountId.Split(','))
        {
          Int64 parsed_id;
          // Each piece is trimmed and parsed, and pieces that are not Int64 are dropped silently.
          // The ids are concatenated into the text rather than bound, so only the reformatted
          // integers reach the SQL.
          if (Int64.TryParse(account_id.Trim(), out parsed_id))
            account_ids.Add(parsed_id.ToString());
        }

        // Example: "12, abc,7" yields "12, 7" and the clause NOT IN (12, 7). If no piece parses,
        // the clause is omitted and nothing is excluded.
        if (account_ids.Count > 0)
          sb.AppendLine(string.Format("       AND   GTTE_ACCOUNT_ID NOT IN ({0})                  ", string.Join(", ", account_ids)));
      }

      return sb.ToString();
    }

    /// <summary>
    /// This method allows to get the sql for add or update the movements table
    /// </summary>
    /// <returns></returns>
    public static string GetSQLEnrollPlayerIntoTournament()
    {
      StringBuilder str_sql = new StringBuilder();
      // Upsert keyed on tournament and account: the EXISTS test picks INSERT for a new pair and
      // UPDATE otherwise. The update never changes the two key columns.
      str_sql.AppendLine("IF NOT EXISTS (SELECT   1                                   ");
      str_sql.AppendLine("                 FROM   GAMING_TABLES_TOURNAMENT_ENROLLMENT ");
      str_sql.AppendLine("                WHERE   GTTE_TOURNAMENT_ID = @pTournamentId ");
      str_sql.AppendLine("                  AND   GTTE_ACCOUNT_ID    = @pAccountId)   ");
      str_sql.AppendLine("BEGIN                                                       ");
      str_sql.AppendLine("INSERT INTO   GAMING_TABLES_TOURNAMENT_ENROLLMENT           ");
      str_sql.AppendLine("            ( GTTE_TOURNAMENT_ID                            ");
      str_sql.AppendLine("            , GTTE_ACCOUNT_ID                               ");
      str_sql.AppendLine("            , GTTE_STATUS                                   ");
      str_sql.AppendLine("            , GTTE_NUM_REBUYS                               ");
      str_sql.AppendLine("            , GTTE_OPERATION_ID                             ");
      str_sql.AppendLine("            , GTTE_LAST_UPDATE                              ");
      str_sql.AppendLine("            )                                               ");
      str_sql.AppendLine("     VALUES                                                 ");
      str_sql.AppendLine("            ( @pTournamentId                                ");
      str_sql.AppendLine("            , @pAccountId                                   ");
      str_sql.AppendLine("            , @pNewStatus                                   ");
      str_sql.AppendLine("            , @pNumRebuys                                   ");
      str_sql.AppendLine("            , @pOperationId                                 ");
      str_sql.AppendLine("            , @pLastUpdate                                  ");
      str_sql.AppendLine("            )                                               ");
      str_sql.AppendLine("END                                                         ");
      str_sql.AppendLine("ELSE                                                        ");
      str_sql.AppendLine("BEGIN                                                       ");
      str_sql.AppendLine("  UPDATE   GAMING_TABLES_TOURNAMENT_ENROLLMENT              ");
      // The update overwrites status, timestamp, operation id and rebuy count with the bound
      // values. It does not add to GTTE_NUM_REBUYS, so the caller must pass the final count.
      str_sql.AppendLine("     SET   GTTE_STATUS        = @pNewStatus                 ");
      str_sql.AppendLine("         , GTTE_LAST_UPDATE   = @pLastUpdate                ");
      str_sql.AppendLine("         , GTTE_OPERATION_ID  = @pOperationId               ");
      str_sql.AppendLine("         , GTTE_NUM_REBUYS    = @pNumRebuys                 ");
      str_sql.AppendLine("   WHERE   GTTE_TOURNAMENT_ID = @pTournamentId              ");
      str_sql.AppendLine("     AND   GTTE_ACCOUNT_ID    = @pAccountId                 ");
      str_sql.AppendLine("END                                                         ");

      return str_sql.ToString();
    }

    /// <summary>
    /// Get the sql for get operation id for unroll tournament.
    /// </summary>
    /// <returns></returns>
    public static string GetSQLUndoOperationIDForEnroll()
    {
      StringBuilder str_sql = new StringBuilder();

      // Returns the operations whose AO_UNDO_OPERATION_ID points at @pOperationId and whose code
      // matches. There can be zero, one or several rows.
      str_sql.AppendLine(" SELECT   AO_OPERATION_ID                        ");
      str_sql.AppendLine("   FROM   ACCOUNT_OPERATIONS                     ");
      str_sql.AppendLine("  WHERE   AO_UNDO_OPERATION_ID = @pOperationId   ");
      str_sql.AppendLine("    AND   AO_CODE = @pOperationCode              ");

      return str_sql.ToString();
    }

    #endregion
  }
}
