/*
 * Builds the T-SQL text for reading, creating and updating gaming table tournaments, their prize
 * rankings and the movements recorded against them. Every method only returns a query string and
 * never runs it, so the caller has to supply each @p parameter the text names, and fill the {0}
 * placeholder where one appears. Several builders append clauses depending on their arguments, so
 * which parameters are needed changes with those arguments. The tournament list and prize list
 * builders also name parameters after enum members, so the caller must add a parameter whose name
 * matches each member it passes in. The prize-list filter is the only place that reads
 * configuration, and it writes that value into the SQL as a literal.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.SQL
{
    /// <summary>
    /// Static holder of SQL builders; it keeps no state, so its methods may be called in any order
    /// and from any thread.
    /// </summary>
    public class SQL_GamingTablesTournaments
    {
        public static String GetSqlReadTournament()
        {
            StringBuilder _sb;

            // A fresh builder per call keeps the returned text independent of any earlier call.
            _sb = new StringBuilder();
            _sb.AppendLine("SELECT   GTT_TOURNAMENT_ID                   ");
            _sb.AppendLine("       , GTT_TOURNAMENT_STATUS               ");
            _sb.AppendLine("       , GTT_TOURNAMENT_NAME                 ");
            _sb.AppendLine("       , GTT_FIXED_PRIZE_AMOUNT              ");
            _sb.AppendLine("       , GTT_INCREMENT_PRIZE_AMOUNT          ");
            _sb.AppendLine("       , GTT_TOTAL_PRIZE_AMOUNT              ");
            _sb.AppendLine("       , GTT_ADMISSION_AMOUNT                ");
            _sb.AppendLine("       , GTT_REBUY                           ");
            _sb.AppendLine("       , GTT_REBUY_AMOUNT                    ");
            _sb.AppendLine("       , GTT_REBUY_PCTJ_CONTRIBUTION         ");
            _sb.AppendLine("       , GTT_EVENT_START_DATE                ");
            _sb.AppendLine("       , GTT_EVENT_FINISH_DATE               ");
            _sb.AppendLine("       , GTT_GAME_ROUNDS                     ");
            _sb.AppendLine("       , GTT_INSCRIPTION_START_DATE          ");
            _sb.AppendLine("       , GTT_INSCRIPTION_FINISH_DATE         ");
            _sb.AppendLine("       , GTT_GAME_TYPE                       ");
            _sb.AppendLine("       , GTT_RULES                           ");
            _sb.AppendLine("       , GTT_CAPACITY                        ");
            _sb.AppendLine("       , GTT_SEATS                           ");
            _sb.AppendLine("       , GTT_ENABLED                         ");
            _sb.AppendLine("       , GTT_AVAILABLE_TABLES                ");
            _sb.AppendLine(" FROM    GAMING_TABLES_TOURNAMENTS           ");
            _sb.AppendLine("WHERE    GTT_TOURNAMENT_ID = @pTournamentId  ");

            return _sb.ToString();
        }

        public static String GetSqlGamingTables()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("     SELECT   GTT_GAMING_TABLE_TYPE_ID              ");
            _sb.AppendLine("            , GTT_NAME                              ");
            _sb.AppendLine("            , GT_GAMING_TABLE_ID                    ");
            _sb.AppendLine("            , GT_NAME                               ");
            _sb.AppendLine("            , GT_CODE                               ");
            _sb.AppendLine("            , GT_TYPE_ID                            ");
            _sb.AppendLine("            , GT_NUM_SEATS                          ");
            _sb.AppendLine("       FROM   GAMING_TABLES_TYPES                   ");
            _sb.AppendLine(" INNER JOIN   GAMING_TABLES                         ");
            _sb.AppendLine("         ON   GTT_GAMING_TABLE_TYPE_ID = GT_TYPE_ID ");
            _sb.AppendLine("      WHERE   GTT_ENABLED = @pEnabled               ");
            // The {0} is a String.Format placeholder, so the caller must substitute a
            // comma-separated id or parameter list before running the text; if it is left empty,
            // the IN clause is not valid SQL.
            _sb.AppendLine("        AND   GT_GAMING_TABLE_ID IN ({0})           ");
            // The sort is by type id only, so tables of the same type come out next to each other,
            // but their order within a type is not fixed.
            _sb.AppendLine("   ORDER BY   GTT_GAMING_TABLE_TYPE_ID DESC         ");

            return _sb.ToString();
        }

        public static String GetSqlUpdateTournament()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            _sb.AppendLine("UPDATE   GAMING_TABLES_TOURNAMENTS                              ");
            _sb.AppendLine("   SET   GTT_TOURNAMENT_STATUS = @pTournamentStatus             ");
            _sb.AppendLine("       , GTT_TOURNAMENT_NAME = @pTournamentName                 ");
            _sb.AppendLine("       , GTT_FIXED_PRIZE_AMOUNT = @pFixedPrizeAmount            ");
            _sb.AppendLine("       , GTT_INCREMENT_PRIZE_AMOUNT = @pIncrementPrizeAmount    ");
            _sb.AppendLine("       , GTT_TOTAL_PRIZE_AMOUNT = @pTotalPrizeAmount            ");
            // The parameter is spelled @pAdmissionAmmount here and in the insert, so the caller
            // has to add it under exactly that name.
            _sb.AppendLine("       , GTT_ADMISSION_AMOUNT = @pAdmissionAmmount              ");
            _sb.AppendLine("       , GTT_REBUY = @pRebuy                                    ");
            _sb.AppendLine("       , GTT_REBUY_AMOUNT = @pRebuyAmount                       ");
            _sb.AppendLine("       , GTT_REBUY_PCTJ_CONTRIBUTION = @pRebuyPctjContribution  ");
            _sb.AppendLine("       , GTT_EVENT_START_DATE = @pEventStartDate                ");
            _sb.AppendLine("       , GTT_EVENT_FINISH_DATE = @pEventFinishDate              ");
            _sb.AppendLine("       , GTT_GAME_ROUNDS = @pGameRounds                         ");
            _sb.AppendLine("       , GTT_INSCRIPTION_START_DATE = @pInscriptionStartDate    ");
            _sb.AppendLine("       , GTT_INSCRIPTION_FINISH_DATE = @pInscriptionFinishDate  ");
            _sb.AppendLine("       , GTT_GAME_TYPE = @pGameType                             ");
            _sb.AppendLine("       , GTT_RULES = @pRules                                    ");
            _sb.AppendLine("       , GTT_CAPACITY = @pCapacity                              ");
            _sb.AppendLine("       , GTT_SEATS = @pSeats                                    ");
            _sb.AppendLine("       , GTT_ENABLED = @pEnabled                                ");
            _sb.AppendLine("       , GTT_AVAILABLE_TABLES = @pAvailableTables               ");
            _sb.AppendLine(" WHERE   GTT_TOURNAMENT_ID = @pTournamentId                     ");

            return _sb.ToString();
        }

        public static String GetSqlInsertTournament()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            // GTT_TOURNAMENT_ID is not in the column list, so the database generates it and
            // SCOPE_IDENTITY reads it back below.
            _sb.AppendLine("INSERT INTO   GAMING_TABLES_TOURNAMENTS    ");
            _sb.AppendLine("          (   GTT_TOURNAMENT_STATUS        ");
            _sb.AppendLine("            , GTT_TOURNAMENT_NAME          ");
            _sb.AppendLine("            , GTT_FIXED_PRIZE_AMOUNT       ");
            _sb.AppendLine("            , GTT_INCREMENT_PRIZE_AMOUNT   ");
            _sb.AppendLine("            , GTT_TOTAL_PRIZE_AMOUNT       ");
            _sb.AppendLine("            , GTT_ADMISSION_AMOUNT         ");
            _sb.AppendLine("            , GTT_REBUY                    ");
            _sb.AppendLine("            , GTT_REBUY_AMOUNT             ");
            _sb.AppendLine("            , GTT_REBUY_PCTJ_CONTRIBUTION  ");
            _sb.AppendLine("            , GTT_EVENT_START_DATE         ");
            _sb.AppendLine("            , GTT_EVENT_FINISH_DATE        ");
            _sb.AppendLine("            , GTT_GAME_ROUNDS              ");
            _sb.AppendLine("            , GTT_INSCRIPTION_START_DATE   ");
            _sb.AppendLine("            , GTT_INSCRIPTION_FINISH_DATE  ");
            _sb.AppendLine("            , GTT_GAME_TYPE                ");
            _sb.AppendLine("            , GTT_RULES                    ");
            _sb.AppendLine("            , GTT_CAPACITY                 ");
            _sb.AppendLine("            , GTT_SEATS                    ");
            _sb.AppendLine("            , GTT_ENABLED                  ");
            _sb.AppendLine("            , GTT_AVAILABLE_TABLES         ");
            _sb.AppendLine("          )                                ");
            _sb.AppendLine(" VALUES   (   @pTournamentStatus           ");
            _sb.AppendLine("            , @pTournamentName             ");
            _sb.AppendLine("            , @pFixedPrizeAmount           ");
            _sb.AppendLine("            , @pIncrementPrizeAmount       ");
            _sb.AppendLine("            , @pTotalPrizeAmount           ");
            _sb.AppendLine("            , @pAdmissionAmmount           ");
            _sb.AppendLine("            , @pRebuy                      ");
            _sb.AppendLine("            , @pRebuyAmount                ");
            _sb.AppendLine("            , @pRebuyPctjContribution      ");
            _sb.AppendLine("            , @pEventStartDate             ");
            _sb.AppendLine("            , @pEventFinishDate            ");
            _sb.AppendLine("            , @pGameRounds                 ");
            _sb.AppendLine("            , @pInscriptionStartDate       ");
            _sb.AppendLine("            , @pInscriptionFinishDate      ");
            _sb.AppendLine("            , @pGameType                   ");
            _sb.AppendLine("            , @pRules                      ");
            _sb.AppendLine("            , @pCapacity                   ");
            _sb.AppendLine("            , @pSeats                      ");
            _sb.AppendLine("            , @pEnabled                    ");
            _sb.AppendLine("            , @pAvailableTables            ");
            _sb.AppendLine("          )                                ");
            // SCOPE_IDENTITY gives the identity created in this batch's scope, so triggers
            // inserting elsewhere do not change it; the caller must add @pSessionId as an output
            // parameter to read the new id.
            _sb.AppendLine(" SET   @pSessionId = SCOPE_IDENTITY()      ");

            return _sb.ToString();
        }

        public static String GetSqlUpdateStatus(GAMING_TABLES_TOURNAMENT_STATUS Status)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("UPDATE   GAMING_TABLES_TOURNAMENTS                              ");
            _sb.AppendLine("   SET   GTT_TOURNAMENT_STATUS = @pTournamentStatus             ");
            // STARTED sets the event start date and FINISHED sets the finish date; any other
            // status updates GTT_TOURNAMENT_STATUS alone, so @pDate is needed only for those two
            // values.
            switch (Status)
            {
                case GAMING_TABLES_TOURNAMENT_STATUS.STARTED:
                    _sb.AppendLine("       , GTT_EVENT_START_DATE = @pDate                      ");
                    break;

                case GAMING_TABLES_TOURNAMENT_STATUS.FINISHED:
                    _sb.AppendLine("       , GTT_EVENT_FINISH_DATE = @pDate                     ");
                    break;

                default:
                    break;
            }

            _sb.AppendLine(" WHERE   GTT_TOURNAMENT_ID = @pTournamentId                     ");

            return _sb.ToString();
        }

        /// <summary>
        /// Returns the operation id of the newest movement that has one, so newest is judged by the
        /// highest GTTM_MOVEMENT_ID and not by date.
        /// </summary>
        public static String GetSQLNextGamingTablesTournamentsMovementsId()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            _sb.AppendLine("   SELECT  TOP 1                              ");
            _sb.AppendLine("           GTTM_OPERATION_ID                  ");
            _sb.AppendLine("     FROM  GAMING_TABLES_TOURNAMENT_MOVEMENTS ");
            // Rows without an operation id are skipped; when no movement has one, the query
            // returns no row and the caller gets no value.
            _sb.AppendLine("    WHERE  GTTM_OPERATION_ID IS NOT NULL      ");
            _sb.AppendLine(" ORDER BY  GTTM_MOVEMENT_ID DESC              ");

            return _sb.ToString();
        }

        /// <summary>
        /// Adds up GTTM_ADD_AMOUNT per movement type for one tournament and turns six chosen types
        /// into named columns of a single row.
        /// </summary>
        public static String GetSqGetTournamentBenefitData()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            // ISNULL turns a type with no movements into 0, so the caller reads a number in each
            // column instead of a database null.
            _sb.AppendLine("SELECT   ISNULL([201],0) as 'ENROLLMENT_CHARGE'                         ");
            _sb.AppendLine("       , ISNULL([202],0) as 'ENROLLMENT_CONTRIBUTION'                   ");
            _sb.AppendLine("       , ISNULL([211],0) as 'REBUY_CHARGE'                              ");
            _sb.AppendLine("       , ISNULL([212],0) as 'REBUY_CONTRIBUTION'                        ");
            _sb.AppendLine("       , ISNULL([205],0) as 'UNDO_ENROLLMENT_CONTRIBUTION'              ");
            _sb.AppendLine("       , ISNULL([204],0) as 'UNDO_ENROLLMENT_CHARGE'                    ");
            _sb.AppendLine("FROM     (                                                              ");
            // The inner query keeps only the type and amount; PIVOT groups by every column it does
            // not pivot, so adding a column here would split the result into several rows.
            _sb.AppendLine("          SELECT   GTTM_TYPE, GTTM_ADD_AMOUNT                           ");
            _sb.AppendLine("          FROM     GAMING_TABLES_TOURNAMENT_MOVEMENTS                   ");
            _sb.AppendLine("          WHERE    GTTM_TOURNAMENT_ID =  @pTournamentId                 ");
            _sb.AppendLine("         ) AS QUERY                                                     ");
            _sb.AppendLine("PIVOT    (                                                              ");
            _sb.AppendLine("            SUM(gttm_add_amount)                                        ");
            // Only the types listed in FOR ... IN become columns; movements of any other type are
            // dropped from the sums.
            _sb.AppendLine("            FOR GTTM_TYPE IN ([201], [202], [211], [212], [205], [204]) ");
            _sb.AppendLine("         ) AS PVT                                                       ");

            return _sb.ToString();
        }

        /// <summary>
        /// Builds the tournament list that fits an operation: one common select, then a filter
        /// chosen by Operation, an optional status filter and, for the two undo operations, a
        /// wrapper that limits the list to the tournament of the account's last movement.
        /// </summary>
        public static String GetSQLTournamentList(GAMING_TABLES_TOURNAMENT_OPERATION Operation, CardData Card, List<GAMING_TABLES_TOURNAMENT_STATUS> ListStatus)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            // Both undo operations wrap the whole select in a T-SQL IF block, and the matching END
            // is appended at the very end of the method, so these two checks must stay in step.
            if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLLMENT_UNDO
                || Operation == GAMING_TABLES_TOURNAMENT_OPERATION.PAYMENT_UNDO)
            {
                _sb.AppendLine("DECLARE @STATUS AS INT;");
                _sb.AppendLine("DECLARE @ID AS BIGINT;");
                _sb.AppendLine("DECLARE @TIME AS DATETIME;");
                // Takes the account's newest movement of the @pType type, keeping its tournament,
                // undo status and time; with no such movement the variables stay NULL, the IF
                // below is not true and the batch returns no result set.
                _sb.AppendLine("SELECT TOP 1 @ID = GTTM_TOURNAMENT_ID, @STATUS = GTTM_UNDO_STATUS, @TIME = GTTM_DATETIME FROM GAMING_TABLES_TOURNAMENT_MOVEMENTS WHERE GTTM_ACCOUNT_ID = @pAccountId AND GTTM_TYPE IN (@pType) ORDER BY GTTM_DATETIME DESC");
                // The select runs only when that movement is not already at @pStatusUndo and falls
                // inside the undo window; for example, with @pUndoableMinutes 30 and @pNow 12:00,
                // a movement at 11:40 passes and one at 11:20 does not.
                _sb.AppendLine("IF @STATUS <> @pStatusUndo AND @TIME >= DATEADD(mi, -(@pUndoableMinutes), @pNow)");
                _sb.AppendLine("BEGIN");
            }
            _sb.AppendLine("SELECT   GTT_TOURNAMENT_STATUS                              ");
            // The status description always comes back from the query as an empty string.
            _sb.AppendLine("       , '' AS GTT_TOURNAMENT_STATUS_DESC                   ");
            _sb.AppendLine("       , GTT_TOURNAMENT_ID                                  ");
            _sb.AppendLine("       , GTT_TOURNAMENT_NAME                                ");
            _sb.AppendLine("       , GTT_EVENT_START_DATE                               ");
            _sb.AppendLine("       , GTT_EVENT_FINISH_DATE                              ");
            // Counts the enrollments of each tournament that have @pEnrollmentStatus, so
            // @pEnrollmentStatus is needed for every operation.
            _sb.AppendLine("       , (SELECT  COUNT(1)                                  ");
            _sb.AppendLine("            FROM  GAMING_TABLES_TOURNAMENT_ENROLLMENT       ");
            _sb.AppendLine("           WHERE  GTTE_TOURNAMENT_ID = GTT_TOURNAMENT_ID    ");
            _sb.AppendLine("             AND  GTTE_STATUS = @pEnrollmentStatus          ");
            _sb.AppendLine("          ) AS ENROLLED_PLAYERS                             ");
            _sb.AppendLine("       , GTT_CAPACITY                                       ");
            _sb.AppendLine(" FROM    GAMING_TABLES_TOURNAMENTS                          ");
            // Only enabled tournaments are ever listed; every later filter starts with AND.
            _sb.AppendLine("WHERE   (GTT_ENABLED = 1)                                   ");

            switch (Operation)
            {
                case GAMING_TABLES_TOURNAMENT_OPERATION.ENROLLMENT:
                    // Enrollment is offered only while GETDATE() lies inside the inscription
                    // window, ends included, as BETWEEN works.
                    _sb.AppendLine("  AND   (GETDATE()  BETWEEN   GTT_INSCRIPTION_START_DATE   AND   GTT_INSCRIPTION_FINISH_DATE) ");
                    // A tournament is listed while it still has room or has a capacity of 0, so 0
                    // means no limit; for example, capacity 10 with 10 enrolled players drops it,
                    // while capacity 0 keeps it.
                    _sb.AppendLine("  AND   (GTT_CAPACITY > (SELECT  COUNT(1) FROM  GAMING_TABLES_TOURNAMENT_ENROLLMENT WHERE  GTTE_TOURNAMENT_ID = GTT_TOURNAMENT_ID AND  GTTE_STATUS = @pEnrollmentStatus) OR GTT_CAPACITY = 0) ");

                    // Without a card, or with account id 0, the per-account filter is left out and
                    // @pAccountId is not needed.
                    if (Card != null && Card.AccountId != 0)
                    {
                        // Hides tournaments this account is already enrolled in.
                        _sb.AppendLine("  AND   NOT EXISTS (                                                 ");
                        _sb.AppendLine("                    SELECT   *                                       ");
                        _sb.AppendLine("                      FROM   GAMING_TABLES_TOURNAMENT_ENROLLMENT     ");
                        _sb.AppendLine("                     WHERE   GTTE_TOURNAMENT_ID = GTT_TOURNAMENT_ID  ");
                        _sb.AppendLine("                       AND   GTTE_ACCOUNT_ID = @pAccountId           ");
                        _sb.AppendLine("                       AND   GTTE_STATUS = @pEnrollmentStatus        ");
                        _sb.AppendLine("                   )                                                 ");
                    }
                    break;

                // Undoing an enrollment is also limited to the inscription window, and for a known
                // account only tournaments where it holds an enrollment with @pEnrollmentStatus
                // are listed.
                case GAMING_TABLES_TOURNAMENT_OPERATION.UNDO_ENROLLMENT:
                    _sb.AppendLine("  AND   (GETDATE()  BETWEEN   GTT_INSCRIPTION_START_DATE   AND   GTT_INSCRIPTION_FINISH_DATE)");
                    if (Card != null && Card.AccountId != 0)
                    {
                        _sb.AppendLine("  AND   EXISTS (                                                 ");
                        _sb.AppendLine("                    SELECT   *                                       ");
                        _sb.AppendLine("                      FROM   GAMING_TABLES_TOURNAMENT_ENROLLMENT     ");
                        _sb.AppendLine("                     WHERE   GTTE_TOURNAMENT_ID = GTT_TOURNAMENT_ID  ");
                        _sb.AppendLine("                       AND   GTTE_ACCOUNT_ID = @pAccountId           ");
                        _sb.AppendLine("                       AND   GTTE_STATUS = @pEnrollmentStatus        ");
                        _sb.AppendLine("                   )                                                 ");
                    }
                    break;
                case GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:
                    // Rebuys are offered only when the tournament allows at least one rebuy with a
                    // positive amount, and only between event start and finish.
                    _sb.AppendLine("  AND   (GTT_REBUY > 0 AND GTT_REBUY_AMOUNT > 0)");
                    _sb.AppendLine("  AND   (GETDATE()  BETWEEN   GTT_EVENT_START_DATE   AND   GTT_EVENT_FINISH_DATE)");
                    if (Card != null && Card.AccountId != 0)
                    {
                        _sb.AppendLine("  AND   EXISTS (                                                     ");
                        _sb.AppendLine("                SELECT   *                                           ");
                        _sb.AppendLine("                  FROM   GAMING_TABLES_TOURNAMENT_ENROLLMENT         ");
                        _sb.AppendLine("                 WHERE   GTTE_TOURNAMENT_ID = GTT_TOURNAMENT_ID      ");
                        _sb.AppendLine("                   AND   GTTE_ACCOUNT_ID = @pAccountId               ");
                        _sb.AppendLine("                   AND   GTTE_STATUS = @pEnrollmentStatus            ");
                        // Limits rebuys per player: with GTT_REBUY 3, a player with 2 rebuys still
                        // sees the tournament and one with 3 does not.
                        _sb.AppendLine("                   AND   GTTE_NUM_REBUYS < GTT_REBUY                 ");
                        _sb.AppendLine("                  )                                                  ");
                    }
                    break;
                case GAMING_TABLES_TOURNAMENT_OPERATION.PAYMENT_UNDO:
                case GAMING_TABLES_TOURNAMENT_OPERATION.ENROLLMENT_UNDO:
                    // @ID is the variable declared in the undo prefix, so this clause is valid
                    // only with that prefix, which these same two operations add.
                    _sb.AppendLine(" AND   GTT_TOURNAMENT_ID  = @ID ");
                    break;
                // The list, rebuy-undo and default cases add no filter of their own, so they
                // return every enabled tournament that passes the status filter below.
                case GAMING_TABLES_TOURNAMENT_OPERATION.UNDO_LIST:
                    break;
                case GAMING_TABLES_TOURNAMENT_OPERATION.UNDO_REBUY:
                    break;
                default:
                    break;
            }

            // A null or empty status list adds no status filter at all.
            if (null != ListStatus && ListStatus.Count > 0)
            {
                // Each status becomes a parameter named @p plus the enum's ToString, which is the
                // member name for a defined value; for example, STARTED and FINISHED give "in
                // (@pSTARTED, @pFINISHED)", and the caller must add parameters with those names.
                _sb.AppendLine(String.Format("  AND   (GTT_TOURNAMENT_STATUS in ({0}))", String.Join(", ", ListStatus.ConvertAll(x => "@p" + x.ToString()).ToArray())));
            }

            // Only the event list is sorted, by start date ascending and then name descending;
            // every other operation leaves the row order to the database.
            if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.EVENT_LIST)
            {
                _sb.AppendLine("  ORDER BY GTT_EVENT_START_DATE, GTT_TOURNAMENT_NAME DESC                 ");
            }

            if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLLMENT_UNDO
                || Operation == GAMING_TABLES_TOURNAMENT_OPERATION.PAYMENT_UNDO)
            {
                // Closes the BEGIN opened in the undo prefix; it has to stay the last line, after
                // any ORDER BY.
                _sb.AppendLine("END");
            }

            return _sb.ToString();
        }

        public static string GetSQLRanking()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("    SELECT   GTTPB_TOURNAMENT_ID        AS TOURNAMENT_ID	  ");
            _sb.AppendLine("           , GTTPB_RANKING              AS RANKING			    ");
            _sb.AppendLine("           , AC_HOLDER_NAME             AS HOLDER_NAME		  ");
            // The LEFT JOINs keep ranks that have no prize row or no account yet; such ranks come
            // back with ACCOUNT_ID -1 and STATUS 0, and HOLDER_NAME as null.
            _sb.AppendLine("           , ISNULL(AC_ACCOUNT_ID, -1)  AS ACCOUNT_ID			  ");
            _sb.AppendLine("           , GTTPB_PRIZE_PERCENTAGE     AS PRIZE_PERCENTAGE	");
            _sb.AppendLine("           , ISNULL(GTTP_STATUS, 0)     AS STATUS           ");
            _sb.AppendLine("      FROM   GAMING_TABLES_TOURNAMENT_PRIZES_BREAKDOWN      ");
            _sb.AppendLine(" LEFT JOIN   GAMING_TABLES_TOURNAMENT_PRIZE 			          ");
            _sb.AppendLine("        ON   GTTP_TOURNAMENT_ID = GTTPB_TOURNAMENT_ID       ");
            _sb.AppendLine("       AND   GTTP_RANKING = GTTPB_RANKING			            ");
            _sb.AppendLine(" LEFT JOIN   ACCOUNTS 							                      ");
            _sb.AppendLine("        ON   AC_ACCOUNT_ID = GTTP_ACCOUNT_ID			          ");
            _sb.AppendLine("     WHERE   GTTPB_TOURNAMENT_ID = @pTournamentId           ");
            _sb.AppendLine("  ORDER BY   GTTPB_RANKING ASC                              ");

            return _sb.ToString();
        }

        /// <summary>
        /// Removes the prize row for one rank of one tournament; a rank with no row deletes nothing
        /// and raises no error.
        /// </summary>
        public static string GetSQLDeleteRanking()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("  DELETE                                       ");
            _sb.AppendLine("    FROM   GAMING_TABLES_TOURNAMENT_PRIZE      ");
            _sb.AppendLine("   WHERE   GTTP_TOURNAMENT_ID = @pTournamentId ");
            _sb.AppendLine("     AND   GTTP_RANKING		    = @pRanking			 ");

            return _sb.ToString();
        }

        /// <summary>
        /// Removes every prize row of the tournament, whatever its status.
        /// </summary>
        public static string GetSQLDeleteAllRanking()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("  DELETE                                       ");
            _sb.AppendLine("    FROM   GAMING_TABLES_TOURNAMENT_PRIZE      ");
            _sb.AppendLine("   WHERE   GTTP_TOURNAMENT_ID = @pTournamentId ");

            return _sb.ToString();
        }

        public static string GetSQLDeleteAllRankingExceptPaid()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("  DELETE                                       ");
            _sb.AppendLine("    FROM   GAMING_TABLES_TOURNAMENT_PRIZE      ");
            _sb.AppendLine("   WHERE   GTTP_TOURNAMENT_ID = @pTournamentId ");
            _sb.AppendLine("   AND   GTTP_STATUS <> @pStatus ");

            return _sb.ToString();
        }

        /// <summary>
        /// Saves one rank's prize as an upsert keyed on tournament and rank: it inserts when there
        /// is no row for that pair and otherwise updates the existing row.
        /// </summary>
        public static string GetSQLSaveRanking()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("  IF NOT EXISTS (SELECT   1                                   ");
            _sb.AppendLine("                   FROM   GAMING_TABLES_TOURNAMENT_PRIZE      ");
            _sb.AppendLine("                  WHERE   GTTP_TOURNAMENT_ID = @pTournamentId ");
            _sb.AppendLine("                    AND   GTTP_RANKING		   = @pRanking)     ");
            _sb.AppendLine("  BEGIN																						            ");
            _sb.AppendLine("      INSERT INTO   GAMING_TABLES_TOURNAMENT_PRIZE 	          ");
            _sb.AppendLine("                  ( GTTP_TOURNAMENT_ID             	          ");
            _sb.AppendLine("                  , GTTP_ACCOUNT_ID                	          ");
            _sb.AppendLine("                  , GTTP_RANKING                   	          ");
            // Status is written only when the row is first inserted; the update branch leaves
            // GTTP_STATUS as it is.
            _sb.AppendLine("                  , GTTP_STATUS                    	          ");
            _sb.AppendLine("                  , GTTP_AMOUNT                    	          ");
            _sb.AppendLine("                  , GTTP_AWARD_DATE                	          ");
            _sb.AppendLine("                  , GTTP_EXPIRATION_DATE ) 		              ");
            _sb.AppendLine("           VALUES                                 	          ");
            _sb.AppendLine("                  ( @pTournamentId             			          ");
            _sb.AppendLine("                  , @pAccountId                			          ");
            _sb.AppendLine("                  , @pRanking                   		          ");
            _sb.AppendLine("                  , @pStatus                    		          ");
            _sb.AppendLine("                  , @pAmount									                  ");
            _sb.AppendLine("                  , @pAwardDate								                  ");
            _sb.AppendLine("                  , @pExpirationDate ) 					              ");
            _sb.AppendLine("  END             																			            ");
            _sb.AppendLine("  ELSE																				                    ");
            _sb.AppendLine("  BEGIN																				                    ");
            _sb.AppendLine("  	UPDATE   GAMING_TABLES_TOURNAMENT_PRIZE                 ");
            _sb.AppendLine("  	   SET   GTTP_ACCOUNT_ID		    = @pAccountId 	        ");
            _sb.AppendLine("  		     , GTTP_AMOUNT		        = @pAmount									                ");
            _sb.AppendLine("  		     , GTTP_AWARD_DATE	      = @pAwardDate           ");
            _sb.AppendLine("  		     , GTTP_EXPIRATION_DATE	  = @pExpirationDate      ");
            _sb.AppendLine("  	 WHERE   GTTP_TOURNAMENT_ID     = @pTournamentId 		    ");
            _sb.AppendLine("  	   AND   GTTP_RANKING		        = @pRanking 			            ");
            // A row that already has a payment date is left untouched, so saving a rank that has
            // been paid changes nothing and reports no error.
            _sb.AppendLine("  	   AND   GTTP_PAYMENT_DATE IS NULL        					    ");
            _sb.AppendLine("  END																					                    ");

            return _sb.ToString();
        }

        public static String GetSQlPaymentType()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   CM_TYPE                             ");
            _sb.AppendLine("   FROM   CASHIER_MOVEMENTS                   ");
            _sb.AppendLine("  WHERE   CM_OPERATION_ID = @pOperationId     ");
            _sb.AppendLine("    AND   CM_TYPE BETWEEN  @pLow AND @pHigh   ");

            return _sb.ToString();
        }

        /// <summary>
        /// Lists awarded prizes, with tournament name and holder name, for one tournament or for
        /// all of them, optionally narrowed by prize status.
        /// </summary>
        public static String GetSQLTournamentPrizeList
            (List<GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow, Int64 TournamentId, Boolean ConsiderPaymentUndoExpirationMinutes)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("           SELECT   GTT_TOURNAMENT_ID                                                        ");
            _sb.AppendLine("                  , GTT_TOURNAMENT_NAME                                                      ");
            _sb.AppendLine("                  , GTTP_RANKING                                                             ");
            _sb.AppendLine("                  , GTTP_ACCOUNT_ID                                                          ");
            // Prizes with no matching account still appear, since the join is LEFT OUTER, and the
            // holder name then becomes an empty string.
            _sb.AppendLine("                  , ISNULL(AC_HOLDER_NAME, '')  AS AC_HOLDER_NAME                            ");
            _sb.AppendLine("                  , GTTP_STATUS                                                              ");
            _sb.AppendLine("                  , GTTP_AMOUNT                                                              ");
            _sb.AppendLine("            FROM    GAMING_TABLES_TOURNAMENT_PRIZE                                           ");
            _sb.AppendLine("            JOIN    GAMING_TABLES_TOURNAMENTS    ON GTT_TOURNAMENT_ID = GTTP_TOURNAMENT_ID   ");
            _sb.AppendLine(" LEFT OUTER JOIN    ACCOUNTS                     ON AC_ACCOUNT_ID = GTTP_ACCOUNT_ID          ");
            // "1 = 1" lets each optional filter that follows start with AND whether or not an
            // earlier one was added.
            _sb.AppendLine("           WHERE    1 = 1                                                                    ");

            // A TournamentId of -1 lists prizes of every tournament, and @pTournamentId is then
            // not needed.
            if (TournamentId != -1)
            {
                _sb.AppendLine("             AND   GTTP_TOURNAMENT_ID = @pTournamentId                                       ");
            }

            // When the helper returns an empty string, AppendLine adds only a line break, so the
            // query stays valid.
            _sb.AppendLine(GetSQLWhereTournamentPaymentStatusToFilter(StatusToShow, ConsiderPaymentUndoExpirationMinutes));

            _sb.AppendLine("        ORDER BY   GTT_TOURNAMENT_NAME ASC, GTTP_RANKING ASC                                 ");

            return _sb.ToString();
        }

        private static String GetSQLWhereTournamentPaymentStatusToFilter(List<GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow, Boolean ConsiderPaymentUndoExpirationMinutes)
        {
            //  StatusToShow can be undefined
            if (StatusToShow == null || StatusToShow.Count == 0)
            {
                return String.Empty;
            }

            StringBuilder _sb;
            _sb = new StringBuilder();

            // As in the tournament list, every status becomes @p plus the enum's ToString, and the
            // caller must add a matching parameter for each.
            _sb.AppendLine(String.Format("AND    GTTP_STATUS in ({0})", String.Join(", ",
                                      StatusToShow.ConvertAll(x => "@p" + x.ToString()).ToArray())));

            // The time limit is added only when PAYMENT_DONE is among the shown statuses and the
            // caller asks for it; otherwise paid prizes are shown whatever their age.
            if (StatusToShow.Contains(GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.PAYMENT_DONE) && ConsiderPaymentUndoExpirationMinutes)
            {
                Int32 _paymentUndoExpirationMins;
                // The window in minutes comes from shared configuration and is read at the moment
                // the text is built, not when the query runs.
                _paymentUndoExpirationMins = GamingTablesTournamentsManageConfig.PaymentUndoExpirationMins;

                // A window of 0 turns the time limit off, so all paid prizes are shown.
                if (_paymentUndoExpirationMins != 0)
                {
                    // The status value and the minutes go into the text as literals, not
                    // parameters; with 15 minutes at 10:00, a PAYMENT_DONE prize paid at 09:50 is
                    // kept and one paid at 09:40 is dropped, while other statuses pass. The
                    // comparison is strict, so a payment exactly 15 minutes old is dropped.
                    _sb.AppendLine(String.Format(" AND (((GTTP_STATUS = {0}) AND (GTTP_PAYMENT_DATE > DATEADD(MINUTE, -{1}, GETDATE())))  OR (GTTP_STATUS <> {0}))",
                                                 (Int32)GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.PAYMENT_DONE, _paymentUndoExpirationMins));
                }
            }

            return _sb.ToString();
        }
    }

}
