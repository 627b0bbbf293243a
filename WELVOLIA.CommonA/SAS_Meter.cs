/*
 * Reads SAS meter data for gaming terminals into DataTables, picks a per-terminal threshold for a
 * given meter code, and deletes meter rows that have no accounting denomination. GetSasMeters
 * builds one of two SQL texts over TERMINAL_SAS_METERS, joined to TERMINALS and MONEY_COLLECTIONS,
 * according to the meter type requested. GetTSMPH reads one time window of
 * TERMINAL_SAS_METERS_PRE_HISTORY rows. Both run on a transaction supplied by the caller, log any
 * exception and report it by returning false. GetBigIncrement only maps a meter code to a
 * BigIncrementsData lookup, and CleanDenomEmpty opens and commits its own transaction instead of
 * joining the caller's.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Constants;
using CardReader_Interface;
using Bralavia.Domain.Dtos;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Database;

namespace WELVOLIA.CommonA
{
    /// <summary>
    /// Adds static query helpers on top of the shared base SAS_Meter class; it keeps no instance or
    /// static state of its own, so every method depends only on its arguments and the database.
    /// </summary>
    public class SAS_Meter : WELVOLIA.Common.SAS_Meter
    {
        /// <summary>
        /// Fills SasMeters with meter rows for the requested type and returns true, or returns
        /// false after logging. MetersType chooses the SQL: BOTH keeps only money-related meters
        /// with a positive delta, and PRE_METERS keeps every meter but links only the money-related
        /// ones to a collection. TerminalId 0 means all terminals, and only the BOTH text narrows
        /// by it. WithDenom widens the BOTH filter and lifts the zero-denomination filter in
        /// PRE_METERS. Trx must be open, because its connection runs the command.
        /// </summary>
        public static Boolean GetSasMeters(ENUM_METERS_TYPE MetersType, Int32 TerminalId, Boolean WithDenom, out DataTable SasMeters, SqlTransaction Trx)
        {
            // The table is created before the try, so even on failure or an unknown meter type the
            // caller gets a non-null table, which has no rows in the unknown-type case.
            SasMeters = new DataTable("DELTA_SAS_METERS");

            // One builder holds whichever SQL text the switch picks; it is run only after the
            // switch, so a new meter type needs a case here or it falls into the failing default.
            StringBuilder _sb_pre = new StringBuilder();

            try
            {
                // Both cases produce the same column list in the same order, so callers read one
                // table shape whichever type they request.
                switch (MetersType)
                {
                    // BOTH returns only money-related meters (bills, tickets, coins, hopper, bill
                    // out, AFT in and out, handpays) that moved since the last read, each tied to
                    // the terminal's highest collection id.
                    case ENUM_METERS_TYPE.BOTH:
                        // Length 0 clears the builder so the text starts empty.
                        _sb_pre.Length = 0;

                        _sb_pre.AppendLine("   SELECT   ISNULL(MC_CASHIER_SESSION_ID, 0) AS TSM_SESSION_ID                                                                          ");
                        _sb_pre.AppendLine("          , TSM_TERMINAL_ID                                                                                                             ");
                        _sb_pre.AppendLine("          , TSM_METER_CODE                                                                                                              ");
                        // A constant 0.0 column keeps the schema the same for every row; this
                        // query does not compute a bill denomination.
                        _sb_pre.AppendLine("          , 0.0 AS TSM_BILL_DENOMINATION                                                                                                ");
                        _sb_pre.AppendLine("          , TSM_GAME_ID                                                                                                                 ");
                        _sb_pre.AppendLine("          , TSM_DENOMINATION                                                                                                            ");
                        _sb_pre.AppendLine("          , TSM_RAW_DELTA_VALUE                                                                                                         ");
                        _sb_pre.AppendLine("          , TSM_DELTA_VALUE                                                                                                             ");
                        // The inner query's collection id is renamed MC_COLLECTION_ID here; a
                        // terminal with no MONEY_COLLECTIONS row gets NULL from the subquery and
                        // so comes out as 0.
                        _sb_pre.AppendLine("          , ISNULL(TSM_COLLECTION_ID, 0) AS MC_COLLECTION_ID                                                                            ");
                        _sb_pre.AppendLine("          , TSM_METER_VALUE                                                                                                             ");
                        // Rows with no matching collection come out with status 0, and with
                        // session id 0 from the first column, instead of NULL.
                        _sb_pre.AppendLine("          , ISNULL(MC_STATUS, 0) AS MC_STATUS                                                                                           ");
                        // Gives 1 for terminals whose SMIB-to-EGM communication type equals the
                        // PULSES value bound below, and 0 otherwise; a NULL type counts as 0 and
                        // so gives 0.
                        _sb_pre.AppendLine("          , CASE WHEN ISNULL(TE_SMIB2EGM_COMM_TYPE,0) = @pPulsesType THEN 1 ELSE 0 END AS TE_PCD_COMM                                   ");
                        _sb_pre.AppendLine("          , TSM_LAST_REPORTED                                                                                                           ");
                        _sb_pre.AppendLine("          , TSM_LAST_MODIFIED                                                                                                           ");
                        _sb_pre.AppendLine("          , TE_SAS_ACCOUNTING_DENOM AS SAS_ACCOUNTING_DENOM                                                                             ");
                        // The derived table x filters and tags meters first, so the outer joins
                        // only have to add terminal and collection data to rows already chosen.
                        _sb_pre.AppendLine("     FROM (                                                                                                                             ");

                        _sb_pre.AppendLine("          SELECT   TSM_TERMINAL_ID                                                                                                      ");
                        _sb_pre.AppendLine("                 , TSM_METER_CODE                                                                                                       ");
                        _sb_pre.AppendLine("                 , TSM_GAME_ID                                                                                                          ");
                        _sb_pre.AppendLine("                 , TSM_DENOMINATION                                                                                                     ");
                        _sb_pre.AppendLine("                 , TSM_RAW_DELTA_VALUE                                                                                                  ");
                        _sb_pre.AppendLine("                 , TSM_DELTA_VALUE                                                                                                      ");
                        // Takes the highest MC_COLLECTION_ID recorded for the same terminal; it is
                        // NULL when the terminal has no collection at all.
                        _sb_pre.AppendLine("                 , ( SELECT MAX(MC_COLLECTION_ID) FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = TSM_TERMINAL_ID ) AS TSM_COLLECTION_ID  ");
                        _sb_pre.AppendLine("                 , TSM_METER_VALUE                                                                                                      ");
                        _sb_pre.AppendLine("                 , TSM_LAST_REPORTED                                                                                                    ");
                        _sb_pre.AppendLine("                 , TSM_LAST_MODIFIED                                                                                                    ");
                        _sb_pre.AppendLine("            FROM   TERMINAL_SAS_METERS                                                                                                  ");

                        _sb_pre.AppendLine("           WHERE   ((TSM_METER_CODE >= @pMinBillMeterCode AND TSM_METER_CODE <= @pMaxBillMeterCode)                                     ");
                        _sb_pre.AppendLine("                 OR (TSM_METER_CODE >= @pMinTicketMeterCode AND TSM_METER_CODE <= @pMaxTicketMeterCode)                                 ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pTotalCreditsBillsAcceptedMeterCode                                                               ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pTotalCoinsAcceptedMeterCode                                                                      ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pTotalCreditsPaidHopperCode                                                                       ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pTotalCreditsBillsDispensedHopperCode                                                             ");
                        // The bill-out range is bound below as codes 111 through 120.
                        _sb_pre.AppendLine("                 OR (TSM_METER_CODE >= @pMinBillOUTMeterCode AND TSM_METER_CODE <= @pMaxBillOUTMeterCode)                               ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pAftInCents                                                                                       ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pAftOutCents                                                                                      ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pHandpays                                                                                         ");
                        _sb_pre.AppendLine("                 OR TSM_METER_CODE = @pReTicketOutAmountMeter                                                                           ");
                        // With WithDenom true, any meter with a positive denomination qualifies
                        // whatever its code; with false only the listed codes do. The trailing
                        // space keeps the next appended line separate from the closing
                        // parenthesis.
                        _sb_pre.AppendFormat("               {0} ", WithDenom ? "OR TSM_DENOMINATION > 0 )" : ")                                                                    ");
                        // Applies after the closing parenthesis, to every row whichever way it
                        // qualified: meters with a zero or negative delta never come back from
                        // BOTH.
                        _sb_pre.AppendLine("             AND   TSM_DELTA_VALUE > 0                                                                                                  ");
                        _sb_pre.AppendLine("           ) x                                                                                                                          ");
                        

                        // The inner join drops meter rows whose terminal has no TERMINALS row.
                        _sb_pre.AppendLine(" INNER JOIN   TERMINALS                                                                                                                 ");
                        _sb_pre.AppendLine("         ON   TSM_TERMINAL_ID = TE_TERMINAL_ID                                                                                          ");
                        // A left join keeps meters whose collection id is NULL; their collection
                        // columns are turned into 0 by the ISNULL calls above.
                        _sb_pre.AppendLine("  LEFT JOIN   MONEY_COLLECTIONS                                                                                                         ");
                        _sb_pre.AppendLine("         ON   MC_COLLECTION_ID = TSM_COLLECTION_ID                                                                                      ");
                        // The terminal type list is built as SQL text by Misc and placed straight
                        // into the IN clause; only those types are returned.
                        _sb_pre.AppendLine("      WHERE   TE_TERMINAL_TYPE IN (" + Misc.GamingTerminalTypeListToString(true) + ")                                           ");
                        // Drops terminals retired more than 24 hours ago. Terminals not retired,
                        // or retired within the last day, stay. A retired terminal with a NULL
                        // retirement date makes the NOT evaluate to unknown in SQL, so it is
                        // dropped as well.
                        _sb_pre.AppendLine("        AND   NOT (TE_STATUS = @pTerminalRetiredStatus AND TE_RETIREMENT_DATE < DATEADD(HOUR, -24 ,GETDATE()) )                         ");

                        // Zero means no terminal filter; any other value narrows the query to that
                        // terminal through @pTerminalId.
                        if (TerminalId != 0)
                        {
                            _sb_pre.AppendLine("      AND   TSM_TERMINAL_ID = @pTerminalId                                                                                            ");
                        }
                        // Rows come back grouped by terminal, then meter code, game and
                        // denomination, so each terminal's meters are contiguous in the table.
                        _sb_pre.AppendLine("   ORDER BY   TSM_TERMINAL_ID                                                                                                           ");
                        _sb_pre.AppendLine("            , TSM_METER_CODE                                                                                                            ");
                        _sb_pre.AppendLine("            , TSM_GAME_ID                                                                                                               ");
                        _sb_pre.AppendLine("            , TSM_DENOMINATION                                                                                                          ");
                        break;

                    // PRE_METERS returns every meter row, money-related or not. Only the
                    // money-related codes carry a collection id; the rest get NULL and so come out
                    // with collection, status and session 0.
                    case ENUM_METERS_TYPE.PRE_METERS:
                        _sb_pre.Length = 0;

                        _sb_pre.AppendLine("   SELECT   ISNULL(MC_CASHIER_SESSION_ID, 0) AS TSM_SESSION_ID                                                                                  ");
                        _sb_pre.AppendLine("          , TSM_TERMINAL_ID                                                                                                                     ");
                        _sb_pre.AppendLine("          , TSM_METER_CODE                                                                                                                      ");
                        _sb_pre.AppendLine("          , 0.0 AS TSM_BILL_DENOMINATION                                                                                                        ");
                        _sb_pre.AppendLine("          , TSM_GAME_ID                                                                                                                         ");
                        _sb_pre.AppendLine("          , TSM_DENOMINATION                                                                                                                    ");
                        _sb_pre.AppendLine("          , TSM_RAW_DELTA_VALUE                                                                                                                 ");
                        _sb_pre.AppendLine("          , TSM_DELTA_VALUE                                                                                                                     ");
                        _sb_pre.AppendLine("          , ISNULL(TSM_COLLECTION_ID, 0) AS MC_COLLECTION_ID                                                                                    ");
                        _sb_pre.AppendLine("          , TSM_METER_VALUE                                                                                                                     ");
                        _sb_pre.AppendLine("          , ISNULL(MC_STATUS, 0) AS MC_STATUS                                                                                                   ");
                        _sb_pre.AppendLine("          , CASE WHEN ISNULL(TE_SMIB2EGM_COMM_TYPE,0) = @pPulsesType THEN 1 ELSE 0 END AS TE_PCD_COMM                                           ");
                        _sb_pre.AppendLine("          , TSM_LAST_REPORTED                                                                                                                   ");
                        _sb_pre.AppendLine("          , TSM_LAST_MODIFIED                                                                                                                   ");
                        _sb_pre.AppendLine("          , TE_SAS_ACCOUNTING_DENOM AS SAS_ACCOUNTING_DENOM                                                                                     ");
                        _sb_pre.AppendLine("     FROM (                                                                                                                                     ");

                        _sb_pre.AppendLine("          SELECT   TSM_TERMINAL_ID                                                                                                              ");
                        _sb_pre.AppendLine("                 , TSM_METER_CODE                                                                                                               ");
                        _sb_pre.AppendLine("                 , TSM_GAME_ID                                                                                                                  ");
                        _sb_pre.AppendLine("                 , TSM_DENOMINATION                                                                                                             ");
                        _sb_pre.AppendLine("                 , TSM_RAW_DELTA_VALUE                                                                                                          ");
                        _sb_pre.AppendLine("                 , TSM_DELTA_VALUE                                                                                                              ");
                        // The same code set that BOTH uses as a filter is used here only to decide
                        // which rows are tagged with a collection, so non-money meters such as
                        // games played are still returned.
                        _sb_pre.AppendLine("                 , CASE WHEN ((TSM_METER_CODE >= @pMinBillMeterCode AND TSM_METER_CODE <= @pMaxBillMeterCode)                                   ");
                        _sb_pre.AppendLine("                        OR (TSM_METER_CODE >= @pMinTicketMeterCode  AND  TSM_METER_CODE <= @pMaxTicketMeterCode)                                ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pTotalCreditsBillsAcceptedMeterCode                                                                ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pTotalCoinsAcceptedMeterCode                                                                       ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pTotalCreditsPaidHopperCode                                                                        ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pTotalCreditsBillsDispensedHopperCode                                                              ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pAftInCents                                                                                        ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pAftOutCents                                                                                       ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pHandpays                                                                                          ");
                        _sb_pre.AppendLine("                        OR TSM_METER_CODE = @pReTicketOutAmountMeter                                                                            ");
                        _sb_pre.AppendLine("                        OR (TSM_METER_CODE >= @pMinBillOUTMeterCode AND TSM_METER_CODE <= @pMaxBillOUTMeterCode)) THEN                          ");
                        // Returns the terminal's highest collection id, or NULL when the terminal
                        // has none.
                        _sb_pre.AppendLine("                     ( SELECT MAX(MC_COLLECTION_ID) FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = TSM_TERMINAL_ID )                             ");
                        // Non-money meters get NULL, which the left join then cannot match to any
                        // collection.
                        _sb_pre.AppendLine("                   ELSE                                                                                                                         ");
                        _sb_pre.AppendLine("                     NULL                                                                                                                       ");
                        _sb_pre.AppendLine("                   END AS TSM_COLLECTION_ID                                                                                                     ");
                        _sb_pre.AppendLine("                 , TSM_METER_VALUE                                                                                                              ");
                        _sb_pre.AppendLine("                 , TSM_LAST_REPORTED                                                                                                            ");
                        _sb_pre.AppendLine("                 , TSM_LAST_MODIFIED                                                                                                            ");
                        // Unlike BOTH, this text has no delta filter, so meters whose delta is
                        // zero are also returned.
                        _sb_pre.AppendLine("            FROM   TERMINAL_SAS_METERS                                                                                                          ");

                        // Don't send meters with denom greater than 0 and not related to games if WithDenom = false.
                        String tsmSql = WithDenom ? String.Empty : " WHERE TSM_DENOMINATION = 0 ";

                        
                        // The result is a meter code cap for historification; -1 is treated as no
                        // cap.
                        var meterCode = Misc.GetSpeficMetersforHistorifying();
                        // Example of the built clause: with WithDenom false and a cap of 200 it
                        // reads " WHERE TSM_DENOMINATION = 0 AND TSM_METER_CODE <= 200"; with
                        // WithDenom true it is " WHERE TSM_METER_CODE <= 200"; with WithDenom true
                        // and -1 it stays empty and no filter is added.
                        if (meterCode != -1)
                        {
                            // WHERE is used when no clause exists yet and AND otherwise, so the
                            // denomination filter and the cap can be combined in either order.
                            tsmSql += String.IsNullOrEmpty(tsmSql) ? " WHERE " : " AND ";
                            tsmSql += " TSM_METER_CODE <= " + meterCode.ToString();
                        }

                        // This line may be empty, which leaves the inner SELECT without a WHERE.
                        _sb_pre.AppendLine(tsmSql);


                        // The derived table keeps the name x so the outer select list can read its
                        // columns.
                        _sb_pre.AppendLine("           ) x ");
                        

                        _sb_pre.AppendLine(" INNER JOIN   TERMINALS ");
                        _sb_pre.AppendLine("         ON   TSM_TERMINAL_ID = TE_TERMINAL_ID ");
                        _sb_pre.AppendLine("  LEFT JOIN   MONEY_COLLECTIONS ");
                        _sb_pre.AppendLine("         ON   MC_COLLECTION_ID = TSM_COLLECTION_ID ");
                        // Same gaming terminal type restriction as BOTH.
                        _sb_pre.AppendLine("      WHERE   TE_TERMINAL_TYPE IN (" + Misc.GamingTerminalTypeListToString(true) + ")");
                        // Uses a one-hour window where BOTH uses 24 hours: terminals retired more
                        // than an hour ago are dropped from PRE_METERS.
                        _sb_pre.AppendLine("        AND   NOT (TE_STATUS = @pTerminalRetiredStatus AND TE_RETIREMENT_DATE < DATEADD(HOUR, -1,GETDATE()) ) ");

                        // Same ordering as BOTH, so rows stay grouped per terminal.
                        _sb_pre.AppendLine("   ORDER BY   TSM_TERMINAL_ID ");
                        _sb_pre.AppendLine("            , TSM_METER_CODE ");
                        _sb_pre.AppendLine("            , TSM_GAME_ID ");
                        _sb_pre.AppendLine("            , TSM_DENOMINATION ");
                        break;

                    // Any other ENUM_METERS_TYPE value runs no query: the call is logged and
                    // returns false with an empty table.
                    default:

                        Log.Error("Error on GetSasMeters");

                        return false;

                }
                // The command joins the caller's transaction on its connection; a null Trx throws
                // here, and the catch logs it and returns false.
                using (SqlCommand _sql_cmd = new SqlCommand(_sb_pre.ToString(), Trx.Connection, Trx))
                {
                    // Every parameter is added whichever text was built; a parameter the chosen
                    // text does not reference has no effect on the query.
                    _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
                    // Compared with TE_STATUS in the retired-terminal filter of both queries.
                    _sql_cmd.Parameters.Add("@pTerminalRetiredStatus", SqlDbType.Int).Value = TerminalStatus.RETIRED;
                    // The meter code limits are bound as plain integers, and the parameter names
                    // give each one's role: bills 64 to 87, tickets 128 to 139, bill out 111 to
                    // 120, plus single codes for bills accepted, coins, hopper, AFT and handpays.
                    _sql_cmd.Parameters.Add("@pMaxBillMeterCode", SqlDbType.Int).Value = 87;
                    _sql_cmd.Parameters.Add("@pMinBillMeterCode", SqlDbType.Int).Value = 64;
                    _sql_cmd.Parameters.Add("@pMaxTicketMeterCode", SqlDbType.Int).Value = 139;
                    _sql_cmd.Parameters.Add("@pMinTicketMeterCode", SqlDbType.Int).Value = 128;
                    _sql_cmd.Parameters.Add("@pTotalCreditsBillsAcceptedMeterCode", SqlDbType.Int).Value = 11;
                    _sql_cmd.Parameters.Add("@pTotalCoinsAcceptedMeterCode", SqlDbType.Int).Value = 8;
                    _sql_cmd.Parameters.Add("@pTotalCreditsPaidHopperCode", SqlDbType.Int).Value = 9;
                    _sql_cmd.Parameters.Add("@pTotalCreditsBillsDispensedHopperCode", SqlDbType.Int).Value = 110;
                    // Compared with TE_SMIB2EGM_COMM_TYPE to set the TE_PCD_COMM flag.
                    _sql_cmd.Parameters.Add("@pPulsesType", SqlDbType.Int).Value = SMIB_COMMUNICATION_TYPE.PULSES;
                    _sql_cmd.Parameters.Add("@pMaxBillOUTMeterCode", SqlDbType.Int).Value = 120;
                    _sql_cmd.Parameters.Add("@pMinBillOUTMeterCode", SqlDbType.Int).Value = 111;
                    _sql_cmd.Parameters.Add("@pAftInCents", SqlDbType.Int).Value = 160;
                    _sql_cmd.Parameters.Add("@pAftOutCents", SqlDbType.Int).Value = 184;
                    _sql_cmd.Parameters.Add("@pHandpays", SqlDbType.Int).Value = 3;
                    // Code 134 lies inside the ticket range 128 to 139 as well, so in BOTH a row
                    // with that code already qualifies through the range check.
                    _sql_cmd.Parameters.Add("@pReTicketOutAmountMeter", SqlDbType.Int).Value = 134;

                    // Fill opens no connection of its own here, because the command already
                    // carries the transaction's open connection.
                    using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
                    {
                        _da.Fill(SasMeters);
                    }
                }
                // Reached only after Fill succeeds; an empty result still returns true.
                return true;
            }
            catch (Exception _ex)
            {
                // Any failure in building or running the query is logged and not rethrown; the
                // caller sees only false.
                Log.Exception(_ex);
            }

            // Reached only from the catch.
            return false;
        }

        /// <summary>
        /// Returns the rows of one time window of TERMINAL_SAS_METERS_PRE_HISTORY, starting at the
        /// row with the lowest positive id. Example: if that row has id 500 at 10:00 and the
        /// interval is 60, the result is every row with id 500 or more dated before 11:00. Rows
        /// come in id order, optionally limited to a number of terminals. It runs on the caller's
        /// open transaction and returns false after logging on any failure.
        /// </summary>
        public static Boolean GetTSMPH(out DataTable SasMeters, SqlTransaction Trx)
        {
            StringBuilder _sb;
            int periodLength = 0;
            int nTerminals = 0;

            // Window length in minutes, bound to @pPeriodLength and used by DATEADD(MINUTE, ...).
            periodLength = Misc.GetWcpSasMeterValidInterval();
            // Values of zero or less leave out the terminal limit join below.
            nTerminals = Misc.GetWcpProcessSasMeterPreMeterGetNumTerminals();

            // Created before the try, so the out table is non-null even when the method fails.
            SasMeters = new DataTable("TSMPH");
            _sb = new StringBuilder();

            try
            {
                _sb.Length = 0;
                // Both variables are SQL locals, so the anchor row is found and used in the same
                // batch and round trip.
                _sb.AppendLine("DECLARE @periodTime AS DATETIME = NULL                                        ");
                _sb.AppendLine("DECLARE @FirstId    AS BIGINT   = 0                                           ");
                _sb.AppendLine("                                                                              ");
                // Records the date and id of the lowest-id row; these become the window start and
                // the lowest id included.
                _sb.AppendLine("SELECT TOP 1  @periodTime = TSMPH_DATETIME                                    ");
                _sb.AppendLine("           ,  @FirstId    = TSMPH_ID                                          ");
                _sb.AppendLine("        FROM  TERMINAL_SAS_METERS_PRE_HISTORY                                 ");
                // Only positive ids are considered when picking the anchor row.
                _sb.AppendLine("       WHERE  TSMPH_ID > 0                                                    ");
                _sb.AppendLine("    ORDER BY  TSMPH_ID ASC                                                    ");
                _sb.AppendLine("                                                                              ");
                // When no positive-id row exists, @periodTime stays NULL and no SELECT runs, so
                // Fill adds no rows and the method still returns true.
                _sb.AppendLine("  IF @periodTime IS NOT NULL                                                  ");
                _sb.AppendLine("  BEGIN                                                                       ");
                _sb.AppendLine("      SELECT    TSMPH_ID                                                      ");
                _sb.AppendLine("              , TSMPH_TERMINAL_ID                                             ");
                _sb.AppendLine("              , TSMPH_METER_CODE                                              ");
                _sb.AppendLine("              , TSMPH_GAME_ID                                                 ");
                _sb.AppendLine("              , TSMPH_DENOMINATION                                            ");
                _sb.AppendLine("              , TSMPH_TYPE                                                    ");
                _sb.AppendLine("              , TSMPH_DATETIME                                                ");
                _sb.AppendLine("              , TSMPH_DATETIME_DAILY                                          ");
                _sb.AppendLine("              , TSMPH_METER_INI_VALUE                                         ");
                _sb.AppendLine("              , TSMPH_METER_FIN_VALUE                                         ");
                _sb.AppendLine("              , TSMPH_METER_INCREMENT                                         ");
                _sb.AppendLine("              , TSMPH_RAW_METER_INCREMENT                                     ");
                _sb.AppendLine("              , TSMPH_LAST_REPORTED                                           ");
                _sb.AppendLine("              , TSMPH_SAS_ACCOUNTING_DENOM                                    ");
                _sb.AppendLine("              , TSMPH_CREATED_DATETIME                                        ");
                _sb.AppendLine("              , TSMPH_NEXT_DATETIME                                           ");
                _sb.AppendLine("              , TSMPH_NEXT_DATETIME_DAILY                                     ");
                _sb.AppendLine("              , TSMPH_HOURLY_DISCONNECTION_EVENT                              ");
                _sb.AppendLine("              , TSMPH_DAILY_DISCONNECTION_EVENT                               ");
                _sb.AppendLine("              , TSMPH_GROUP_ID                                                ");
                _sb.AppendLine("              , TSMPH_METER_ORIGIN                                            ");
                _sb.AppendLine("              , TSMPH_METER_MAX_VALUE                                         ");
                _sb.AppendLine("        FROM    TERMINAL_SAS_METERS_PRE_HISTORY                               ");

                // A positive count adds a join that keeps only rows of terminals found in the
                // window's first nTerminals grouped ids. The subquery has no ORDER BY, so the
                // server decides which terminals those are.
                if (nTerminals > 0)
                {
                    _sb.AppendLine("INNER JOIN ");
                    _sb.AppendLine("    (");
                    // The count is an integer placed into the text directly, because the TOP
                    // clause here takes a literal.
                    _sb.AppendLine("      SELECT TOP " + nTerminals.ToString() + " TSMPH_TERMINAL_ID AS TSMH_ID ");
                    _sb.AppendLine("            FROM  TERMINAL_SAS_METERS_PRE_HISTORY                                   ");
                    // Uses the same id and time bounds as the outer WHERE, so the terminals picked
                    // all have rows inside the returned window.
                    _sb.AppendLine("           WHERE  TSMPH_ID >= @FirstId                                              ");
                    _sb.AppendLine("             AND  TSMPH_DATETIME < DATEADD(MINUTE, @pPeriodLength  ,@periodTime)    ");
                    _sb.AppendLine("        GROUP BY  TSMPH_TERMINAL_ID                                                 ");
                    _sb.AppendLine("    ) AS GT                                                                         ");
                    _sb.AppendLine("ON  GT.TSMH_ID = TSMPH_TERMINAL_ID                                                  ");
                }

                // Rows from the anchor id upward, dated before the anchor's date plus the period;
                // rows with higher ids but later dates are left out.
                _sb.AppendLine("       WHERE    TSMPH_ID >= @FirstId                                          ");
                _sb.AppendLine("         AND    TSMPH_DATETIME < DATEADD(MINUTE, @pPeriodLength ,@periodTime) ");
                // Ascending id order returns rows in the order they were inserted into the table.
                _sb.AppendLine("    ORDER BY    TSMPH_ID ASC                                                  ");
                _sb.AppendLine("  END                                                                         ");

                // Timeout for this query, read from the WCP general parameter
                // HistorificationTimeoutPreMeter, with the three numbers passed to the reader as
                // given; CommandTimeout takes it in seconds.
                int timeOut = GeneralParam.GetInt32("WCP", "HistorificationTimeoutPreMeter", 30, 30, 600);

                //Log timeouts and elapsed times
                if (Misc.IsHistorificationMetersAdvancedLogEnabled())
                {
                    // The start and finish lines both show the timeout and a timestamp, so the two
                    // can be compared to see how long the read took.
                    Log.Message(String.Format("WELVOLIA.CommonA.SAS_Meter.GetTSMPH - Timeout:{0}, Start: {1}", timeOut, WGDB.Now));
                }

                // The command runs on the caller's transaction; a null Trx throws here and is
                // caught below.
                using (SqlCommand _command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // The same interval bounds the window in the outer WHERE and in the terminal
                    // subquery.
                    _command.Parameters.Add("@pPeriodLength", SqlDbType.Int).Value = periodLength;
                    // Without this the command would use the default SqlCommand timeout rather
                    // than the configured one.
                    _command.CommandTimeout = timeOut;
                    using (SqlDataAdapter _data_adapter = new SqlDataAdapter(_command))
                    {
                        // With no result set, when the anchor row is missing, the table gets no
                        // rows.
                        _data_adapter.Fill(SasMeters);
                    }
                }

                //Log timeout and elapsed times
                var rowCount = 0;
                // Counts the rows for the finish log line; zero when the query returned nothing.
                if (SasMeters != null && SasMeters.Rows != null)
                {
                    rowCount = SasMeters.Rows.Count;
                }
                // The finish line is written only when advanced logging is on, the same as the
                // start line.
                if (Misc.IsHistorificationMetersAdvancedLogEnabled())
                {
                    Log.Message(String.Format("WELVOLIA.CommonA.SAS_Meter.GetTSMPH - Timeout:{0}, Finish: {1}, Registers: {2}", timeOut, WGDB.Now, rowCount));
                }

                // Returns true whether or not any rows were found.
                return true;
            }
            catch (Exception _ex)
            {
                // Exceptions, including timeouts, are logged and turned into a false result.
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Sets BigIncrement to the per-terminal value from BigIncrementsData that belongs to the
        /// group of MeterCode. Example: code 70 is in the bill-in-quantity group, so the result is
        /// QuantityBillIn for TerminalId. Codes 8192 to 8207 fall to the default and map to
        /// QuantityFTToEgm. Any code not listed, such as 200, gives 0. Each code reaches exactly
        /// one branch, since C# does not allow a case label to repeat.
        /// </summary>
        public static void GetBigIncrement(Int32 MeterCode, out Int64 BigIncrement, Int32 TerminalId)
        {
            // The groups split cent amounts from quantities, for example ticket in cents versus
            // ticket in quantity, so each code is checked against a value in the matching unit.
            switch (MeterCode)
            {
                // TICKET IN
                case 0:
                case 13:
                case 15:
                case 21:
                case 40:
                case 41:
                case 42:
                case 43:
                case 128:
                case 130:
                case 132:
                    // Each lookup is made per call with TerminalId; nothing is cached in this
                    // method.
                    BigIncrement = BigIncrementsData.CentsTicketIn(TerminalId);
                    break;
                // TICKET OUT
                case 1:
                case 14:
                case 16:
                case 22:
                case 44:
                case 45:
                case 134:
                case 136:
                case 138:
                case 168:
                case 170:
                case 172:
                    BigIncrement = BigIncrementsData.CentsTicketOut(TerminalId);
                    break;
                // COIN OUT
                case 9:
                    BigIncrement = BigIncrementsData.CentsCoinOut(TerminalId);
                    break;
                // WON
                case 2:
                case 3:
                case 4:
                case 10:
                case 12:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                // Codes 88 and 99 belong to the WON group, which is why the bill-in-quantity list
                // below skips them.
                case 88:
                case 99:
                case 140:
                case 142:
                case 144:
                case 146:
                    BigIncrement = BigIncrementsData.CentsWon(TerminalId);
                    break;
                // BILL OUT
                case 110:
                    BigIncrement = BigIncrementsData.CentsBillOut(TerminalId);
                    break;
                // COIN
                case 8:
                    BigIncrement = BigIncrementsData.CentsCoinAcceptor(TerminalId);
                    break;
                // PLAYED
                case 5:
                case 7:
                case 37:
                case 38:
                    BigIncrement = BigIncrementsData.QuantityGamesPlayed(TerminalId);
                    break;
                // Code 6 alone maps to the games-won quantity, separate from the games-played
                // codes above.
                case 6:
                    BigIncrement = BigIncrementsData.QuantityGamesWon(TerminalId);
                    break;
                // TICKET IN QUANTITY
                case 17:
                case 19:
                case 53:
                case 54:
                case 55:
                case 129:
                case 131:
                case 133:
                    BigIncrement = BigIncrementsData.QuantityTicketIn(TerminalId);
                    break;
                // TICKET OUT QUANTITY
                case 18:
                case 20:
                case 56:
                case 57:
                case 135:
                case 137:
                case 139:
                case 141:
                case 143:
                case 145:
                case 147:
                    BigIncrement = BigIncrementsData.QuantityTicketOut(TerminalId);
                    break;
                // FT TO EGM
                case 23:
                case 39:
                case 46:
                case 47:
                case 48:
                case 49:
                case 160:
                case 162:
                case 164:
                case 166:
                case 174:
                case 176:
                    BigIncrement = BigIncrementsData.CentsFTToEgm(TerminalId);
                    break;
                // FT FROM EGM
                case 24:
                case 50:
                case 51:
                case 52:
                case 184:
                case 186:
                case 188:
                    BigIncrement = BigIncrementsData.CentsFTFromEgm(TerminalId);
                    break;
                //PLAYED CENTS
                case 25:
                case 26:
                case 27:
                    BigIncrement = BigIncrementsData.CentsPlayed(TerminalId);
                    break;
                // BILL IN QUANTITY
                case 62:
                // This group covers codes 62 and 64 through 109 except 88 and 99; codes 64 to 87
                // are the same range that GetSasMeters treats as bill meters.
                case 64:
                case 65:
                case 66:
                case 67:
                case 68:
                case 69:
                case 70:
                case 71:
                case 72:
                case 73:
                case 74:
                case 75:
                case 76:
                case 77:
                case 78:
                case 79:
                case 80:
                case 81:
                case 82:
                case 83:
                case 84:
                case 85:
                case 86:
                case 87:
                case 89:
                case 90:
                case 91:
                case 92:
                case 93:
                case 94:
                case 95:
                case 96:
                case 97:
                case 98:
                case 100:
                case 101:
                case 102:
                case 103:
                case 104:
                case 105:
                case 106:
                case 107:
                case 108:
                case 109:
                    BigIncrement = BigIncrementsData.QuantityBillIn(TerminalId);
                    break;
                // BILL OUT QUANTITY
                case 111:
                case 112:
                case 113:
                case 114:
                case 115:
                case 116:
                case 117:
                case 118:
                case 119:
                case 120:
                    BigIncrement = BigIncrementsData.QuantityBillOut(TerminalId);
                    break;
                // BILL IN
                case 11:
                // Code 63 is in the bill-in cents group, not in the bill-in quantity list around
                // it.
                case 63:
                    BigIncrement = BigIncrementsData.CentsBillIn(TerminalId);
                    break;
                // FT TO EGM QUANTITIES
                case 161:
                case 163:
                case 165:
                case 167:
                case 169:
                case 171:
                case 175:
                case 177:
                    BigIncrement = BigIncrementsData.QuantityFTToEgm(TerminalId);
                    break;
                // FT FROM EGM QUANTITIES
                case 173:
                case 185:
                case 187:
                case 189:
                    BigIncrement = BigIncrementsData.QuantityFTFromEgm(TerminalId);
                    break;

                // The range check here runs only for codes that no case label matched.
                default:
                    // FT TO EGM QUANTITIES (meter codes 0x2000 to 0x200F)
                    if (MeterCode >= 8192 && MeterCode <= 8207)
                    {
                        BigIncrement = BigIncrementsData.QuantityFTToEgm(TerminalId);
                        break;
                    }

                    // Unmapped codes get 0; the out parameter is assigned on every path, as C#
                    // requires.
                    BigIncrement = 0;
                    break;
            }

            return;
        }

        /// <summary>
        /// Deletes every TERMINAL_SAS_METERS row whose accounting denomination is NULL, in a
        /// transaction of its own that it commits. Returns true once the delete and commit succeed;
        /// zero rows deleted still counts as success. Any exception is logged and gives false. It
        /// does not take a transaction, so its changes are committed apart from any transaction the
        /// caller holds.
        /// </summary>
        public static Boolean CleanDenomEmpty()
        {
            try
            {
                StringBuilder _sb = new StringBuilder();

                // There is no terminal or meter filter: the NULL denomination check is the only
                // condition.
                _sb.AppendLine(" DELETE FROM   TERMINAL_SAS_METERS              ");
                _sb.AppendLine("       WHERE   TSM_SAS_ACCOUNTING_DENOM IS NULL ");

                // DB_TRX supplies the transaction and its connection; disposing it ends the scope
                // whether or not Commit was reached.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        // The affected row count is ignored.
                        _cmd.ExecuteNonQuery();
                        // Commit comes after the delete, so a failing delete throws before
                        // anything is committed.
                        _db_trx.Commit();
                    }
                    // Returned only after the commit succeeds.
                    return true;
                }
            }
            catch (Exception _ex)
            {
                // Errors from the delete or the commit are logged and not rethrown.
                Log.Exception(_ex);
            }
            // Reached only from the catch, meaning the delete or commit failed.
            return false;

        } // CleanDenomEmpty

    } // SAS_Meter
} // WELVOLIA.CommonA
