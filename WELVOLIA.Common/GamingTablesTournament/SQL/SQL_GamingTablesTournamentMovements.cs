/*
 * Builds SQL Server text for the tournament movements table: inserting a movement and returning
 * its identity, finding the latest operation id of a movement type, reading a movement's add
 * amount, and reversing every movement of an operation. The reversal script inserts negated copies
 * tagged with the undo operation id, then re-marks the originals' undo status. Both of its
 * statements run in one batch and share @pOperationId. Callers supply every @p parameter; the
 * strings themselves carry no values.
 */
using System.Text;

namespace WELVOLIA.Common.GamingTablesTournament.SQL
{
  public class SQL_GamingTablesTournamentMovements
  {
    #region Public methods

    /// <summary>
    /// Get the sql for undo the tournament movements to player
    /// </summary>
    /// <param name="ReturnAll">indicate if its neccesary return all player amount or only entrance fee</param>
    /// <returns></returns>
    public static string GetSQLUndoTournamentMovements(bool ReturnAll)
    {
      StringBuilder str_sql = new StringBuilder();

      // With ReturnAll, each movement of @pOperationId is copied with the same type and both
      // amounts negated. For example, sub 50 / add 0 becomes sub -50 / add 0, which cancels the
      // original in any sum.
      if (ReturnAll)
      {
        str_sql.AppendLine("   INSERT INTO   GAMING_TABLES_TOURNAMENT_MOVEMENTS      ");
        str_sql.AppendLine("               (                                         ");
        str_sql.AppendLine("                 GTTM_TOURNAMENT_ID                      ");
        str_sql.AppendLine("               , GTTM_ACCOUNT_ID                         ");
        str_sql.AppendLine("               , GTTM_TYPE                               ");
        str_sql.AppendLine("               , GTTM_SUB_AMOUNT                         ");
        str_sql.AppendLine("               , GTTM_ADD_AMOUNT                         ");
        str_sql.AppendLine("               , GTTM_DATETIME                           ");
        str_sql.AppendLine("               , GTTM_OPERATION_ID                       ");
        str_sql.AppendLine("               , GTTM_UNDO_STATUS                        ");
        str_sql.AppendLine("               )                                         ");
        str_sql.AppendLine("   SELECT        GTTM_TOURNAMENT_ID                      ");
        str_sql.AppendLine("               , GTTM_ACCOUNT_ID                         ");
        str_sql.AppendLine("               , GTTM_TYPE                               ");
        str_sql.AppendLine("               , GTTM_SUB_AMOUNT * -1                    ");
        str_sql.AppendLine("               , GTTM_ADD_AMOUNT * -1                    ");
        // The copies take the undo timestamp, undo operation id and undo status from parameters,
        // so the new rows no longer match @pOperationId.
        str_sql.AppendLine("               , @pDate                                  ");
        str_sql.AppendLine("               , @pUndoOperationId                       ");
        str_sql.AppendLine("               , @pUndoStatus                            ");
        str_sql.AppendLine("   FROM          GAMING_TABLES_TOURNAMENT_MOVEMENTS      ");
        str_sql.AppendLine("   WHERE         GTTM_OPERATION_ID = @pOperationId;       ");
      }
      else
      {
        // Otherwise each copy gets type + 3 and a negated sub amount, while its add amount is
        // chosen per row. A copy whose new type is 205 (original 202) gets 0.0; every other copy
        // gets @pAmount, so an original of type 201 becomes type 204 with add amount @pAmount.
        str_sql.AppendLine("   INSERT INTO   GAMING_TABLES_TOURNAMENT_MOVEMENTS      ");
        str_sql.AppendLine("               (                                         ");
        str_sql.AppendLine("                 GTTM_TOURNAMENT_ID                      ");
        str_sql.AppendLine("               , GTTM_ACCOUNT_ID                         ");
        str_sql.AppendLine("               , GTTM_TYPE                               ");
        str_sql.AppendLine("               , GTTM_SUB_AMOUNT                         ");
        str_sql.AppendLine("               , GTTM_ADD_AMOUNT                         ");
        str_sql.AppendLine("               , GTTM_DATETIME                           ");
        str_sql.AppendLine("               , GTTM_OPERATION_ID                       ");
        str_sql.AppendLine("               , GTTM_UNDO_STATUS                        ");
        str_sql.AppendLine("               )                                         ");
        str_sql.AppendLine("   SELECT        GTTM_TOURNAMENT_ID                      ");
        str_sql.AppendLine("               , GTTM_ACCOUNT_ID                         ");
        str_sql.AppendLine("               , GTTM_TYPE + 3                           ");
        str_sql.AppendLine("               , GTTM_SUB_AMOUNT * -1                    ");
        // In T-SQL, "name = expression" in a SELECT list is a column alias, so this line is the
        // CASE value inserted into GTTM_ADD_AMOUNT, not a comparison.
        str_sql.AppendLine("               , GTTM_ADD_AMOUNT =                       ");
        str_sql.AppendLine("                 CASE                                    ");
        str_sql.AppendLine("                   WHEN GTTM_TYPE + 3 = 205 THEN 0.0     ");
        str_sql.AppendLine("                   ELSE @pAmount                         ");
        str_sql.AppendLine("                 END                                     ");
        str_sql.AppendLine("               , @pDate                                  ");
        str_sql.AppendLine("               , @pUndoOperationId                       ");
        str_sql.AppendLine("               , @pUndoStatus                            ");
        str_sql.AppendLine("   FROM          GAMING_TABLES_TOURNAMENT_MOVEMENTS      ");
        str_sql.AppendLine("   WHERE         GTTM_OPERATION_ID = @pOperationId;       ");
      }

      // Runs after the insert in the same batch. Because the copies carry @pUndoOperationId, only
      // the original rows of @pOperationId are re-marked, and only those of @pAccountId. The
      // insert above copies rows of every account under that operation.
      str_sql.AppendLine(" UPDATE   GAMING_TABLES_TOURNAMENT_MOVEMENTS  ");
      str_sql.AppendLine("    SET   GTTM_UNDO_STATUS  = @pUndoStatusOld ");
      str_sql.AppendLine("  WHERE   GTTM_OPERATION_ID = @pOperationId   ");
      str_sql.AppendLine("    AND   GTTM_ACCOUNT_ID   = @pAccountId;    ");

      return str_sql.ToString();
    }

    /// <summary>
    /// This method allows to get the movement have more add amount.
    /// </summary>
    /// <returns></returns>
    public static string GetSQLAmountToRepay()
    {
      StringBuilder str_sql = new StringBuilder();

      str_sql.AppendLine("     SELECT   GTTM_ADD_AMOUNT                     ");
      str_sql.AppendLine("       FROM   GAMING_TABLES_TOURNAMENT_MOVEMENTS  ");
      // The inner join drops the movement when no ACCOUNT_OPERATIONS row matches its operation id,
      // and the query then returns no rows. Several matching movements of the same type return
      // several amounts.
      str_sql.AppendLine(" INNER JOIN   ACCOUNT_OPERATIONS                  ");
      str_sql.AppendLine("         ON   GTTM_OPERATION_ID = AO_OPERATION_ID ");
      str_sql.AppendLine("      WHERE   GTTM_OPERATION_ID = @pOperationId   ");
      str_sql.AppendLine("        AND   GTTM_ACCOUNT_ID   = @pAccountId     ");
      str_sql.AppendLine("        AND   GTTM_TYPE         = @pType          ");

      return str_sql.ToString();
    }

    /// <summary>
    /// Get the sql for insert new row in the table tournament movements
    /// </summary>
    /// <returns></returns>
    public static string GetSQLInsertMovement()
    {
      StringBuilder str_sql = new StringBuilder();
      
      // Inserts one movement with every value bound, including GTTM_UNDO_STATUS from @pUndoStatus.
      str_sql.AppendLine("INSERT INTO GAMING_TABLES_TOURNAMENT_MOVEMENTS  ");
      str_sql.AppendLine("(                                               ");
      str_sql.AppendLine("            GTTM_TOURNAMENT_ID                  ");
      str_sql.AppendLine("          , GTTM_ACCOUNT_ID                     ");
      str_sql.AppendLine("          , GTTM_TYPE                           ");
      str_sql.AppendLine("          , GTTM_SUB_AMOUNT                     ");
      str_sql.AppendLine("          , GTTM_ADD_AMOUNT                     ");
      str_sql.AppendLine("          , GTTM_DATETIME                       ");
      str_sql.AppendLine("          , GTTM_OPERATION_ID                   ");
      str_sql.AppendLine("          , GTTM_UNDO_STATUS                    ");
      str_sql.AppendLine(")                                               ");
      str_sql.AppendLine("VALUES                                          ");
      str_sql.AppendLine("(                                               ");
      str_sql.AppendLine("            @pTournamentId                      ");
      str_sql.AppendLine("          , @pAccountId                         ");
      str_sql.AppendLine("          , @pType                              ");
      str_sql.AppendLine("          , @pSubAmount                         ");
      str_sql.AppendLine("          , @pAddAmount                         ");
      str_sql.AppendLine("          , @pDatetime                          ");
      str_sql.AppendLine("          , @pOperationId                       ");
      str_sql.AppendLine("          , @pUndoStatus                        ");
      str_sql.AppendLine(")                                               ");
      // SCOPE_IDENTITY gives the identity just generated in this scope. @pMovementId must be bound
      // as an output parameter for the caller to read the new id.
      str_sql.AppendLine("        SET @pMovementId = SCOPE_IDENTITY();    ");
      return str_sql.ToString();
    }

    /// <summary>
    /// Get the sql to obtain the operation id with paras functions
    /// </summary>
    /// <returns></returns>
    public static string GetsQLOperationID()
    {
      StringBuilder str_sql = new StringBuilder();

      // Picks the newest movement by GTTM_DATETIME for the tournament, account and type. It
      // returns no row when there is none, and when two rows share a timestamp the server picks
      // one.
      str_sql.AppendLine("   SELECT   TOP 1 GTTM_OPERATION_ID             ");
      str_sql.AppendLine("     FROM   GAMING_TABLES_TOURNAMENT_MOVEMENTS  ");
      str_sql.AppendLine("    WHERE   GTTM_TOURNAMENT_ID = @pTournamentId ");
      str_sql.AppendLine("      AND   GTTM_ACCOUNT_ID = @pAccountId       ");
      str_sql.AppendLine("      AND   GTTM_TYPE = @pType                  ");
      str_sql.AppendLine(" ORDER BY   GTTM_DATETIME DESC                  ");
      
      return str_sql.ToString();
    }

    #endregion
  }
}
