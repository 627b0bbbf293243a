/*
 * Imports gaming table play sessions from a sheet-shaped DataTable in two phases that the caller
 * runs in order. GetGamingTablePlaysSessions reads each input row column by column and checks its
 * values. Through one shared database transaction it looks up the table, the account and an open
 * gaming table session, then derives game time and points. It returns a DataSet holding the
 * accepted rows and a row-numbered error list. AddImportedGamingTablePlaysSessions takes rows laid
 * out like that accepted table, registers one operation, and writes each row in its own
 * transaction through DB_InsertGamingTablePlaysSessions, which credits points before inserting the
 * session. Both phases report through the OnRowUpdated event and append every message to the log
 * file given to the constructor.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Interfaces;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.Interfaces;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common
{
    /// <summary>
    /// The only instance state is the log file path and the event handler, both shared by every
    /// reporting call, while all checks and inserts receive their SqlTransaction as an argument.
    /// </summary>
    public class GamingTablePlaysSessionsImport
    {
        /// <summary>
        /// Column positions used both for the incoming sheet and for the table
        /// GetGamingTablePlaysSessions builds. Values 0 to 14 are read from the input in this
        /// order, because the import loop casts each input column index to this enum; values 15 to
        /// 21 exist only in the built table and are filled from lookups and calculations. The built
        /// table adds its columns in exactly this order, so renumbering or inserting a member
        /// requires changing that column list too.
        /// </summary>
        public enum TABLE_COLUMNS
        {
            /// <summary>
            /// The name is looked up in GAMING_TABLES to get the table id and the terminal and
            /// account of its first seat.
            /// </summary>
            GamingTableName = 0,
            AccountId = 1,
            Arrival = 2,
            Departure = 3,
            WalkTime = 4,
            CurrentBet = 5,
            PlayedAmount = 6,
            NoPlays = 7,
            MinBet = 8,
            MaxBet = 9,
            ChipsIn = 10,
            ChipsOut = 11,
            BuyIn = 12,
            AwaredPoints = 13,
            IsoCode = 14,

            /// <summary>
            /// From here on the values are derived: table and first-seat ids come from
            /// CheckTableName, the session id from CheckGamingTableSessionDates, and ComputedPoints
            /// and GameTime from the calculations after the column loop.
            /// </summary>
            GamingTableId = 15,
            VirtualTerminalId = 16,
            VirtualAccountId = 17,
            GamingTableSessionId = 18,
            ComputedPoints = 19,
            GameTime = 20,
            AccountName = 21,
        };

        /// <summary>
        /// Progress step: a read-phase event fires when a row index is a multiple of 2000 (indices
        /// 0, 2000, 4000 and so on), and the insert phase sets a progress text when the inserted
        /// count is a multiple of 2000. It is decimal because both checks apply % to decimal casts.
        /// </summary>
        private static readonly decimal ROWS_FOR_EVENTS = 2000;
        /// <summary>
        /// Offset added to a zero-based input row index when recording an error, so the row at
        /// index 0 is reported as row 2 and index 57 as row 59.
        /// </summary>
        private const int FIRST_DATA_ROW = 2;
        /// <summary>
        /// Handler signature for progress, error and summary notifications, which carry message
        /// text, total rows, pending rows and an import state.
        /// </summary>
        public delegate void RowUpdatedEvent(object sender, GamingTablePlaysSessionsImportEventArgs e);
        /// <summary>
        /// Only the per-row progress block in GetGamingTablePlaysSessions tests this for null
        /// before raising it; every other notification raises it directly, so a handler has to be
        /// attached before the public methods are used.
        /// </summary>
        public event RowUpdatedEvent OnRowUpdated;
        /// <summary>
        /// Path of the text log; WriteLog opens it in append mode on each call, so the file keeps
        /// lines from earlier runs.
        /// </summary>
        private string m_file_out;

        /// <summary>
        /// Stores the log path without opening or checking it; problems with the path only surface
        /// on the first WriteLog call.
        /// </summary>
        public GamingTablePlaysSessionsImport(string LogFile)
        {
            this.m_file_out = LogFile;
        }

        /// <summary>
        /// Persists one validated play session inside the caller's transaction and returns true
        /// only when every step succeeded. When the awarded value is above zero, points are first
        /// credited through GamingTableBusinessLogic.UpdateAccountPoints. That call uses the row's
        /// account id and name, the user name joined to the machine name with "@", and the
        /// PlayToPurse movement type. Then a GT_PLAY_SESSIONS row is inserted. Any exception is
        /// logged and yields false, and the caller throws on false so its transaction is not
        /// committed, keeping the points update and the insert together.
        /// </summary>
        private static Boolean DB_InsertGamingTablePlaysSessions(DataRow GamingTablePlaySession, Int64 OperationId, Int32 CurrentUserId, String CurrentUserName, SqlTransaction Trx)
        {
            try
            {
                // Insert ActivityPoints for each client
                if ((Decimal)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.AwaredPoints] > 0)
                {
                    // Update Account Credit and Points
                    if (!GamingTableBusinessLogic.UpdateAccountPoints(OperationId,
                                                                      (Int64)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.AccountId],
                                                                      (String)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.AccountName],
                                                                      (Decimal)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.AwaredPoints],
                                                                      null,
                                                                      CurrentUserName + "@" + Environment.MachineName,
                                                                      String.Empty,
                                                                      MovementType.PlayToPurse,
                                                                      Trx))
                    {
                        // Returning false here makes AddImportedGamingTablePlaysSessions throw
                        // before committing, so the row is counted as an error and the session is
                        // not inserted.
                        Log.Message("WELVOLIA.Common.GamingTableBusinessLogic.UpdateAccount()");
                        return false;
                    }
                }

                // The column list and the VALUES list must stay in the same order, since each
                // @-parameter is matched to its column by position in this INSERT.
                StringBuilder _sb;
                _sb = new StringBuilder();
                _sb.AppendLine("INSERT INTO   GT_PLAY_SESSIONS ");
                _sb.AppendLine("            ( GTPS_GAMING_TABLE_ID ");
                _sb.AppendLine("            , GTPS_GAMING_TABLE_SESSION_ID ");
                _sb.AppendLine("            , GTPS_STARTED ");
                _sb.AppendLine("            , GTPS_FINISHED ");
                _sb.AppendLine("            , GTPS_ACCOUNT_ID ");
                _sb.AppendLine("            , GTPS_SEAT_ID ");
                _sb.AppendLine("            , GTPS_STATUS ");
                _sb.AppendLine("            , GTPS_PLAYS ");
                _sb.AppendLine("            , GTPS_CURRENT_BET ");
                _sb.AppendLine("            , GTPS_BET_MIN ");
                _sb.AppendLine("            , GTPS_BET_MAX ");
                _sb.AppendLine("            , GTPS_PLAYED_AMOUNT ");
                _sb.AppendLine("            , GTPS_PLAYED_AVERAGE ");
                _sb.AppendLine("            , GTPS_POINTS ");
                _sb.AppendLine("            , GTPS_COMPUTED_POINTS ");
                _sb.AppendLine("            , GTPS_GAME_TIME ");
                _sb.AppendLine("            , GTPS_START_WALK ");
                _sb.AppendLine("            , GTPS_WALK ");
                _sb.AppendLine("            , GTPS_PLAYER_SKILL ");
                _sb.AppendLine("            , GTPS_PLAYER_SPEED ");
                _sb.AppendLine("            , GTPS_FINISHED_USER_ID ");
                _sb.AppendLine("            , GTPS_UPDATED_USER_ID ");
                _sb.AppendLine("            , GTPS_TOTAL_SELL_CHIPS ");
                _sb.AppendLine("            , GTPS_CHIPS_OUT ");
                _sb.AppendLine("            , GTPS_CHIPS_IN ");
                _sb.AppendLine("            , GTPS_NETWIN ");
                _sb.AppendLine("            , GTPS_IMPORT_OPERATION_ID ");
                _sb.AppendLine("            , GTPS_ISO_CODE )");
                _sb.AppendLine("     VALUES ");
                _sb.AppendLine("            ( @pGamingTableId ");
                _sb.AppendLine("            , @pGamingTableSessionId ");
                _sb.AppendLine("            , @pStarted ");
                _sb.AppendLine("            , @pFinished ");
                _sb.AppendLine("            , @pAccountId ");
                _sb.AppendLine("            , @pSeat ");
                _sb.AppendLine("            , @Status ");
                _sb.AppendLine("            , @pPlays ");
                _sb.AppendLine("            , @pCurrentBet ");
                _sb.AppendLine("            , @pBetMin ");
                _sb.AppendLine("            , @pBetMax ");
                _sb.AppendLine("            , @pPlayedAmount ");
                _sb.AppendLine("            , @pPlayedAverage ");
                _sb.AppendLine("            , @pPoints ");
                _sb.AppendLine("            , @pComputedPoints ");
                _sb.AppendLine("            , @pGameTime ");
                _sb.AppendLine("            , @pStartWalk ");
                _sb.AppendLine("            , @pWalk ");
                _sb.AppendLine("            , @pPlayerSkill ");
                _sb.AppendLine("            , @pPlayerSpeed ");
                _sb.AppendLine("            , @pFinishedUserId ");
                _sb.AppendLine("            , @pUpdatedUserId ");
                _sb.AppendLine("            , @pTotalSellChips ");
                _sb.AppendLine("            , @pChipsOut ");
                _sb.AppendLine("            , @pChipsIn ");
                _sb.AppendLine("            , @pNetwin ");
                _sb.AppendLine("            , @pOperationId ");
                _sb.AppendLine("            , @pIsoCode) ");


                // The command runs on the caller's connection and transaction, so its insert
                // commits or is discarded together with the points update above.
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // GamingTableId and GamingTableSessionId were filled during the read phase by
                    // CheckTableName and CheckGamingTableSessionDates; the values are passed
                    // exactly as the DataRow holds them.
                    _sql_cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.GamingTableId];
                    _sql_cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.GamingTableSessionId];

                    // Arrival and Departure become the session start and finish; Departure already
                    // holds Arrival when the sheet left it empty.
                    _sql_cmd.Parameters.Add("@pStarted", SqlDbType.DateTime).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.Arrival];
                    _sql_cmd.Parameters.Add("@pFinished", SqlDbType.DateTime).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.Departure];

                    _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.AccountId];
                    // Imported sessions get the fixed seat value -1 and are stored directly in the
                    // Closed status.
                    _sql_cmd.Parameters.Add("@pSeat", SqlDbType.BigInt).Value = -1;
                    _sql_cmd.Parameters.Add("@Status", SqlDbType.Int).Value = GTPlaySessionStatus.Closed;

                    _sql_cmd.Parameters.Add("@pPlays", SqlDbType.BigInt).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.NoPlays];

                    _sql_cmd.Parameters.Add("@pCurrentBet", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.CurrentBet];
                    _sql_cmd.Parameters.Add("@pBetMin", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.MinBet];
                    _sql_cmd.Parameters.Add("@pBetMax", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.MaxBet];

                    _sql_cmd.Parameters.Add("@pPlayedAmount", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.PlayedAmount];
                    // The played average column takes the CurrentBet cell, the same value sent as
                    // @pCurrentBet.
                    _sql_cmd.Parameters.Add("@pPlayedAverage", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.CurrentBet];

                    // @pPoints carries the awarded points that were credited above, while
                    // @pComputedPoints carries the bucket calculation result; they differ when the
                    // sheet supplied its own points value.
                    _sql_cmd.Parameters.Add("@pPoints", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.AwaredPoints];
                    _sql_cmd.Parameters.Add("@pComputedPoints", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.ComputedPoints]; // ActivityPoints by BucketType
                    _sql_cmd.Parameters.Add("@pGameTime", SqlDbType.Int).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.GameTime];
                    // No walk start time exists for imported rows, so it is stored as NULL, while
                    // the walk duration in seconds goes into @pWalk.
                    _sql_cmd.Parameters.Add("@pStartWalk", SqlDbType.DateTime).Value = DBNull.Value;
                    _sql_cmd.Parameters.Add("@pWalk", SqlDbType.BigInt).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.WalkTime];
                    _sql_cmd.Parameters.Add("@pPlayerSkill", SqlDbType.Int).Value = GTPlaySessionPlayerSkill.NotSelected;
                    _sql_cmd.Parameters.Add("@pPlayerSpeed", SqlDbType.Int).Value = GTPlayerTrackingSpeed.NotSelected;

                    // The importing user is recorded both as the user who finished the session and
                    // as the one who last updated it.
                    _sql_cmd.Parameters.Add("@pFinishedUserId", SqlDbType.Int).Value = CurrentUserId;
                    _sql_cmd.Parameters.Add("@pUpdatedUserId", SqlDbType.Int).Value = CurrentUserId;

                    // The BuyIn cell is stored as total sold chips and also enters the net win
                    // below.
                    _sql_cmd.Parameters.Add("@pTotalSellChips", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.BuyIn];
                    _sql_cmd.Parameters.Add("@pChipsOut", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.ChipsOut];
                    _sql_cmd.Parameters.Add("@pChipsIn", SqlDbType.Money).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.ChipsIn];

                    // Net win is chips in plus buy-in minus chips out; for ChipsIn 100, BuyIn 50
                    // and ChipsOut 30 it is 120. Empty cells were stored as 0 by the read phase,
                    // so the casts find a value.
                    _sql_cmd.Parameters.Add("@pNetwin", SqlDbType.Money).Value = (Decimal)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.ChipsIn]
                                                                               + (Decimal)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.BuyIn]
                                                                               - (Decimal)GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.ChipsOut];

                    _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
                    _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = GamingTablePlaySession[(Int32)GamingTablePlaysSessionsImport.TABLE_COLUMNS.IsoCode];

                    // Zero affected rows is treated as a failure just like an exception.
                    if (_sql_cmd.ExecuteNonQuery() < 1)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception _ex)
            {
                // Exceptions from the points update or the insert end here, and the method then
                // falls through to return false.
                Log.Exception(_ex);
            }

            return false;

        } // DB_InsertGamingTablePlaysSessions

        /// <summary>
        /// Validates the AccountId cell. An empty cell is accepted with an empty holder name, and
        /// the read phase later gives that row the table's first-seat account. Otherwise the text
        /// must parse as Int64 and match an ACCOUNTS row whose AC_HOLDER_LEVEL is above zero; the
        /// holder name is returned for the points update. A parse failure, missing account, NULL
        /// name or exception all give the same not-valid warning and false. Example: "12a" returns
        /// false at the parse step.
        /// </summary>
        private Boolean CheckAccountId(ref Object Account, out String AccountHolderName, out Boolean Warning, out String WarningMessage, SqlTransaction SqlTrx)
        {
            AccountHolderName = "";
            Warning = false;
            WarningMessage = String.Empty;

            try
            {
                if (Account == DBNull.Value)
                    return true; // AccountId not define by user -> Return player account (card) used in player tracking

                Object _holder_name;
                Int64 _account_id;

                // Parsing the cell's text rather than casting lets both numeric cells and numeric
                // strings through; values outside the Int64 range fail here.
                if (!Int64.TryParse(Account.ToString(), out _account_id))
                {
                    Warning = true;
                    WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_ACCOUNT_ID"));

                    return false;
                }

                // ExecuteScalar returns the first column of the first row, or null when no account
                // matches both the id and the holder level condition.
                using (SqlCommand _sql_cmd = new SqlCommand("SELECT AC_HOLDER_NAME FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId AND AC_HOLDER_LEVEL > 0", SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account_id;
                    _holder_name = _sql_cmd.ExecuteScalar();
                }

                // Both a missing row (null) and a NULL holder name are rejected with the same
                // message.
                if (_holder_name == null || _holder_name == DBNull.Value)
                {
                    Warning = true;
                    WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_ACCOUNT_ID"));

                    return false;
                }

                AccountHolderName = (String)_holder_name;

                return true;
            }
            catch (Exception _ex)
            {

            }

            // Reached only after an exception, which is discarded and reported as an invalid
            // account id.
            Warning = true;
            WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_ACCOUNT_ID"));

            return false;
        } // CheckAccountId

        /// <summary>
        /// Finds a gaming table session of the given table whose cashier session covers the whole
        /// span from StartSession to EndSession: opened at or before the start and closed at or
        /// after the end. A cashier session that is still open counts as closing at the server's
        /// current time. The id from the first row returned goes out through GamingTableSessionId;
        /// no match, NULL or an exception gives false and id 0. Example: a cashier session open
        /// from 09:00 to 18:00 covers a play from 10:00 to 11:30 but not one ending at 18:30.
        /// </summary>
        private Boolean CheckGamingTableSessionDates(Int32 GamingTableId, DateTime StartSession, DateTime EndSession, out Int64 GamingTableSessionId, SqlTransaction SqlTrx)
        {
            GamingTableSessionId = 0;

            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();

                _sb.AppendLine(" SELECT   GTS_GAMING_TABLE_SESSION_ID ");
                _sb.AppendLine("   FROM   GAMING_TABLES_SESSIONS ");
                _sb.AppendLine("  INNER   JOIN CASHIER_SESSIONS ON CS_SESSION_ID = GTS_CASHIER_SESSION_ID ");
                _sb.AppendLine("  WHERE   GTS_GAMING_TABLE_ID = @pGamingTableId ");
                _sb.AppendLine("    AND   CS_OPENING_DATE <= @pStartSession ");
                _sb.AppendLine("    AND   ISNULL(CS_CLOSING_DATE, GETDATE()) >= @pEndSession ");

                Object _session_id;

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pGamingTableId", SqlDbType.BigInt).Value = GamingTableId;
                    _sql_cmd.Parameters.Add("@pStartSession", SqlDbType.DateTime).Value = StartSession;
                    _sql_cmd.Parameters.Add("@pEndSession", SqlDbType.DateTime).Value = EndSession;

                    _session_id = _sql_cmd.ExecuteScalar();
                }

                if (_session_id == null || _session_id == DBNull.Value)
                {
                    return false;
                }

                // The cast requires the scalar to come back as an Int64; any other type throws and
                // ends in the catch, returning false.
                GamingTableSessionId = (Int64)_session_id;
                return true;
            }
            catch (Exception _ex)
            {

            }

            return false;
        } // CheckGamingTableSessionDates

        /// <summary>
        /// Resolves a table name to its id and to the terminal and account of its first seat. The
        /// import uses that terminal for the points calculation and that account for rows without
        /// an AccountId. An empty cell, a name with no seats, or any exception produces the
        /// table-name warning and false. Only the first reader row is used.
        /// </summary>
        private Boolean CheckTableName(Object TableName, SqlTransaction SqlTrx, out Int32 TableId, out Int32 VirtualTerminalId, out Int64 VirtualAccountId, out Boolean Warning, out String WarningMessage)
        {
            TableId = 0;
            VirtualTerminalId = 0;
            VirtualAccountId = 0;
            Warning = false;
            WarningMessage = String.Empty;

            StringBuilder _sb;
            _sb = new StringBuilder();
            // The CTE numbers each seat of the named table by terminal id and then account id, so
            // the outer join with SEAT_NO <= 1 keeps just the lowest-ordered seat; a table with no
            // GT_SEATS rows returns nothing and is rejected.
            _sb.AppendLine("WITH     Gam_Tab_Seats AS ( ");
            _sb.AppendLine("    SELECT GTS_GAMING_TABLE_ID, GTS_TERMINAL_ID, GTS_ACCOUNT_ID, ROW_NUMBER() ");
            _sb.AppendLine("                                                                  OVER ( ");
            _sb.AppendLine("                                                                      PARTITION BY GTS_GAMING_TABLE_ID ");
            _sb.AppendLine("                                                                      ORDER BY GTS_TERMINAL_ID, GTS_ACCOUNT_ID ");
            _sb.AppendLine("                                                                  ) AS SEAT_NO ");
            _sb.AppendLine("    FROM GT_SEATS ");
            _sb.AppendLine("   INNER JOIN GAMING_TABLES ON GT_GAMING_TABLE_ID = GTS_GAMING_TABLE_ID ");
            _sb.AppendLine("   WHERE GT_NAME = @pTableName ");
            _sb.AppendLine(") ");
            _sb.AppendLine("SELECT   GT_GAMING_TABLE_ID ");
            _sb.AppendLine("       , GTS_TERMINAL_ID ");
            _sb.AppendLine("       , GTS_ACCOUNT_ID ");
            _sb.AppendLine("  FROM   GAMING_TABLES ");
            _sb.AppendLine(" INNER   JOIN Gam_Tab_Seats    ON GT_GAMING_TABLE_ID = Gam_Tab_Seats.GTS_GAMING_TABLE_ID   AND SEAT_NO    <= 1 ");

            try
            {
                // Warning doubles as the null test, so an empty cell returns with the warning
                // already set.
                Warning = (TableName == DBNull.Value);

                if (Warning)
                {
                    WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_TABLE_NAME"));

                    return false;
                }

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // The raw cell value is sent as NVarChar and compared with GT_NAME by SQL
                    // Server, so the sheet text must match the stored name under that comparison.
                    _sql_cmd.Parameters.Add("@pTableName", SqlDbType.NVarChar).Value = TableName;

                    using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
                    {
                        if (!_sql_reader.Read())
                        {
                            Warning = true;
                            WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_TABLE_NAME"));

                            return false;
                        }

                        // GetInt32 and GetInt64 require non-null columns of exactly those SQL
                        // types; a mismatch throws and is turned into the table-name warning
                        // below.
                        TableId = _sql_reader.GetInt32(0);
                        VirtualTerminalId = _sql_reader.GetInt32(1);
                        VirtualAccountId = _sql_reader.GetInt64(2);
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {

            }

            // Reached only after an exception, which is discarded and reported as an invalid table
            // name.
            Warning = true;
            WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_TABLE_NAME"));

            return false;
        } // CheckTableName

        /// <summary>
        /// Same check as CheckDecimalTypeWithValue, for callers that only need the pass or fail
        /// outcome and the value to store.
        /// </summary>
        private Boolean CheckDecimalType(Object Value, String Field, out Object ValidateValue, out Boolean Warning, out String WarningMessage)
        {
            Decimal? _decimal_value;
            return CheckDecimalTypeWithValue(Value, Field, out ValidateValue, out Warning, out WarningMessage, out _decimal_value);
        } // CheckDecimalType

        /// <summary>
        /// Validates a numeric cell with the thread culture, which GetGamingTablePlaysSessions sets
        /// to en-us, so "12.5" parses as twelve and a half. An empty cell passes with 0 stored and
        /// returned; unparsable text fails with the not-valid message; a negative number fails with
        /// the negative message. On success ValidateValue keeps the original cell object, not the
        /// parsed decimal. Examples: DBNull gives true and 0, "abc" gives false and null, "-5"
        /// gives false and -5, "20" gives true and 20.
        /// </summary>
        private Boolean CheckDecimalTypeWithValue(Object Value, String Field, out Object ValidateValue, out Boolean Warning, out String WarningMessage, out Decimal? DecimalValue)
        {
            ValidateValue = Value;
            Warning = false;
            WarningMessage = "";

            // Empty cells count as zero so the later casts to Decimal in the net win and points
            // calculation find a value.
            if (Value == DBNull.Value)
            {
                ValidateValue = 0;
                DecimalValue = 0;
                return true;
            }

            Decimal _tmp_dec;

            if (!Decimal.TryParse(Value.ToString(), out _tmp_dec))
            {
                Warning = true;
                WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Field);
                DecimalValue = null;

                return false;
            }

            // Set before the sign check so callers see the parsed amount even when it is rejected
            // as negative.
            DecimalValue = _tmp_dec;

            if (_tmp_dec < 0)
            {
                Warning = true;
                WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NEGATIVE", Field);

                return false;
            }

            return true;
        } // CheckDecimalTypeWithValue

        /// <summary>
        /// Integer counterpart of CheckDecimalType with the same rules: empty gives 0, unparsable
        /// or out-of-range text gives the not-valid message, and a negative value gives the
        /// negative message. A valid value is passed through unchanged. "7" passes, while "7.5" and
        /// "-1" fail.
        /// </summary>
        private Boolean CheckInt32Type(Object Value, String Field, out Object ValidateValue, out Boolean Warning, out String WarningMessage)
        {
            ValidateValue = Value;
            Warning = false;
            WarningMessage = "";

            if (Value == DBNull.Value)
            {
                ValidateValue = 0;
                return true;
            }

            Int32 _tmp_int;

            if (Int32.TryParse(Value.ToString(), out _tmp_int))
            {
                if (_tmp_int < 0)
                {
                    Warning = true;
                    WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NEGATIVE", Field);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                Warning = true;
                WarningMessage = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Field);
            }

            // Both failure branches end here after setting Warning and the message.
            return false;

        } // CheckInt32Type

        /// <summary>
        /// Reports a cancelled import by sending the cancel message with zero counts to the log and
        /// to OnRowUpdated. The Replace turns literal backslash-r-backslash-n sequences in the
        /// resource text into real line breaks.
        /// </summary>
        public void setLastEvent()
        {
            GamingTablePlaysSessionsImportEventArgs _gamingTblPlaySession_arg = new GamingTablePlaysSessionsImportEventArgs();

            _gamingTblPlaySession_arg.Message = Resource.String("STR_GTPS_IMPORT_CANCELED").Replace("\\r\\n", "\r\n");
            _gamingTblPlaySession_arg.Row_count = 0;
            _gamingTblPlaySession_arg.Pending_rows = 0;

            WriteLog(_gamingTblPlaySession_arg.Message);
            OnRowUpdated(this, _gamingTblPlaySession_arg);
        }

        /// <summary>
        /// Reports a read failure the same way as setLastEvent, with a leading line break and zero
        /// counts; neither method sets State, so it keeps the event args' default.
        /// </summary>
        public void setErrorEvent()
        {
            GamingTablePlaysSessionsImportEventArgs _gamingTblPlaySession_arg = new GamingTablePlaysSessionsImportEventArgs();

            _gamingTblPlaySession_arg.Message = "\r\n" + Resource.String("STR_AC_IMPORT_POINTS_READ_ERROR").Replace("\\r\\n", "\r\n");
            _gamingTblPlaySession_arg.Row_count = 0;
            _gamingTblPlaySession_arg.Pending_rows = 0;

            WriteLog(_gamingTblPlaySession_arg.Message);
            OnRowUpdated(this, _gamingTblPlaySession_arg);
        }

        /// <summary>
        /// Read and validation phase. Each input row becomes a row of a new table laid out by
        /// TABLE_COLUMNS, checked column by column and enriched with database lookups, points and
        /// game time. A row is kept only if no check failed, and every failure is recorded as a
        /// sheet row number and a message. Returns false for an empty input or an unexpected
        /// exception, leaving the out DataSet null. Otherwise the DataSet holds
        /// GamingTablePlaysSessions first and Errors second, and a summary event with the accepted
        /// count is raised.
        /// </summary>
        public Boolean GetGamingTablePlaysSessions(DataTable GamingTablePlaySessionsToImport, out DataSet GamingTablePlaysSessions)
        {
            GamingTablePlaysSessions = null;
            // Read once per call with 0 as the default; a value above zero disables points for
            // every row below.
            Int32 _external_loyalty_mode = GeneralParam.GetInt32("PlayerTracking.ExternalLoyaltyProgram", "Mode", 0);

            GamingTablePlaysSessionsImportEventArgs _gamingTblPlaySession_arg;

            Int32 _row_counter;

            // Create table to Gaming Table Play Session proccess
            DataTable _dt_new_play_session = new DataTable("GamingTablePlaysSessions");
            // Columns are added in TABLE_COLUMNS order so the enum values can index this table
            // directly; the types here decide what the typed DataRow accepts when validated values
            // are stored.
            _dt_new_play_session.Columns.Add("GamingTableName", Type.GetType("System.String"));
            _dt_new_play_session.Columns.Add("AccountId", Type.GetType("System.Int64"));
            _dt_new_play_session.Columns.Add("Arrival", Type.GetType("System.DateTime"));
            _dt_new_play_session.Columns.Add("Departure", Type.GetType("System.DateTime"));
            _dt_new_play_session.Columns.Add("WalkTime", Type.GetType("System.Int64"));
            _dt_new_play_session.Columns.Add("CurrentBet", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("PlayedAmount", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("NoPlays", Type.GetType("System.Int32"));
            _dt_new_play_session.Columns.Add("MinBet", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("Maxbet", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("ChipsIn", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("ChipsOut", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("BuyIn", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("AwaredPoints", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("IsoCode", Type.GetType("System.String"));

            _dt_new_play_session.Columns.Add("GamingTableId", Type.GetType("System.Int32"));
            _dt_new_play_session.Columns.Add("VirtualTerminalId", Type.GetType("System.Int32"));
            _dt_new_play_session.Columns.Add("VirtualAccountId", Type.GetType("System.Int32"));
            _dt_new_play_session.Columns.Add("GamingTableSessionId", Type.GetType("System.Int64"));
            _dt_new_play_session.Columns.Add("ComputedPoints", Type.GetType("System.Decimal"));
            _dt_new_play_session.Columns.Add("GameTime", Type.GetType("System.Int64"));
            _dt_new_play_session.Columns.Add("AccountName", Type.GetType("System.String"));

            // Create ValidationErrors table to logs all errors
            DataTable _dt_data_errors = new DataTable("Errors");
            // A row can add up to two entries here: one for a failed column, or, when all columns
            // pass, one each for the walk-time date check and the session check.
            _dt_data_errors.Columns.Add("row", typeof(System.Int32));
            _dt_data_errors.Columns.Add("message", typeof(System.String));

            // The empty-input exit happens before the culture is changed and raises no event.
            if (GamingTablePlaySessionsToImport.Rows.Count == 0)
            {
                return false;
            }

            // Number and date parsing below use the thread culture, so it is fixed to en-us for
            // the loop and restored in the finally block even when an exception ends the read.
            CultureInfo _prev_ci = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
            _row_counter = 0;

            try
            {
                Object _tmp_obj;
                Boolean _imported;
                String _tmp_str;
                DateTime _tmp_date;
                DataRow _new_play_session;
                Boolean _warning_row = false;
                String _warning_message;
                Int64 _virtual_account_id;
                Int32 _gaming_table_id;
                Int32 _virtual_terminal_id;
                Int64 _gaming_table_session_id;
                Decimal _total_play;
                Decimal _computed_points;
                TimeSpan _duration;
                Decimal? _buy_in;
                DateTime _arrival;
                DateTime _departure;
                // Set while reading an empty AwaredPoints cell and used after the column loop to
                // copy computed points into AwaredPoints.
                Boolean _iso_code_isEmpty = false;
                Int64 _walkTime;

                // These three settings are read once before the loop; the BuyIn and IsoCode checks
                // depend on them.
                Boolean _is_cashless_mode = WELVOLIA.CommonA.Misc.IsCashlessMode();

                Int32 _num_currenciesInGaming = WELVOLIA.CommonA.CurrencyExchange.GetNumberOfCurrenciesUsedInChips(false);
                String _national_currency = CurrencyExchange.GetNationalCurrency();

                // One transaction serves every lookup in the loop, and this method never commits
                // it; CheckTableName, CheckAccountId and CheckGamingTableSessionDates run only
                // SELECT statements through it.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    foreach (DataRow _row in GamingTablePlaySessionsToImport.Rows)
                    {
                        // Per-row state reset: a row starts as importable and without the
                        // empty-points flag, and gets a fresh row of the new table whose cells
                        // stay DBNull until filled.
                        _imported = true;
                        _iso_code_isEmpty = false;
                        _new_play_session = _dt_new_play_session.NewRow();

                        // Show progress each ROWS_FOR_EVENTS processed
                        if (OnRowUpdated != null)
                        {
                            // Progress fires at indices divisible by ROWS_FOR_EVENTS; with 5000
                            // rows that is at indices 0, 2000 and 4000.
                            if (GamingTablePlaySessionsToImport.Rows.IndexOf(_row) == GamingTablePlaySessionsToImport.Rows.Count ||
                                ((Decimal)(GamingTablePlaySessionsToImport.Rows.IndexOf(_row)) % ROWS_FOR_EVENTS == 0))
                            {
                                _gamingTblPlaySession_arg = new GamingTablePlaysSessionsImportEventArgs();

                                // The message counts rows read as index plus one and appends the
                                // number of errors collected so far.
                                _gamingTblPlaySession_arg.Message = "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING")
                                                                           + Resource.String("STR_AC_IMPORT_READ_ACCOUNTS")
                                                                           + (GamingTablePlaySessionsToImport.Rows.IndexOf(_row) + 1);
                                if (GamingTablePlaySessionsToImport.Rows.IndexOf(_row) != GamingTablePlaySessionsToImport.Rows.Count)
                                {
                                    _gamingTblPlaySession_arg.Message += "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING")
                                                                          + Resource.String("STR_AC_IMPORT_READ_ERRORS_FOUND")
                                                                          + _dt_data_errors.Rows.Count;
                                }
                                _gamingTblPlaySession_arg.Row_count = GamingTablePlaySessionsToImport.Rows.Count;
                                // Pending rows is the total minus the index, so at index 2000 of
                                // 5000 rows it reports 3000; zero or less would mark the read as
                                // finished.
                                _gamingTblPlaySession_arg.Pending_rows = GamingTablePlaySessionsToImport.Rows.Count - GamingTablePlaySessionsToImport.Rows.IndexOf(_row);
                                if (_gamingTblPlaySession_arg.Pending_rows <= 0)
                                {
                                    _gamingTblPlaySession_arg.State = IMPORT_STATES.STATE_READ_FINISHED;
                                }
                                else
                                {
                                    _gamingTblPlaySession_arg.State = IMPORT_STATES.STATE_READ;
                                }

                                WriteLog(_gamingTblPlaySession_arg.Message);
                                OnRowUpdated(this, _gamingTblPlaySession_arg);
                            }
                        }

                        // Build new Play Session
                        foreach (DataColumn _column in GamingTablePlaySessionsToImport.Columns)
                        {
                            // Warning state is cleared for each column, so only the column just
                            // checked decides whether the row stops below.
                            _warning_row = false;
                            _warning_message = String.Empty;

                            // The input column's position, not its header, selects the check;
                            // positions beyond IsoCode fall to the default case and are ignored.
                            switch ((TABLE_COLUMNS)GamingTablePlaySessionsToImport.Columns.IndexOf(_column))
                            {
                                case TABLE_COLUMNS.GamingTableName:
                                    // On failure nothing is stored for the table, and the warning
                                    // ends the row below.
                                    if (CheckTableName(_row[_column], _db_trx.SqlTransaction, out _gaming_table_id, out _virtual_terminal_id, out _virtual_account_id, out _warning_row, out _warning_message))
                                    {
                                        _new_play_session[(Int32)TABLE_COLUMNS.GamingTableName] = _row[_column];
                                        _new_play_session[(Int32)TABLE_COLUMNS.GamingTableId] = _gaming_table_id;
                                        _new_play_session[(Int32)TABLE_COLUMNS.VirtualTerminalId] = _virtual_terminal_id;
                                        _new_play_session[(Int32)TABLE_COLUMNS.VirtualAccountId] = _virtual_account_id;
                                    }
                                    break;

                                case TABLE_COLUMNS.AccountId:
                                    // Copied into a local because CheckAccountId takes the cell by
                                    // ref; on success the same object, possibly DBNull, becomes
                                    // the AccountId.
                                    _tmp_obj = _row[_column];
                                    if (CheckAccountId(ref _tmp_obj, out _tmp_str, out _warning_row, out _warning_message, _db_trx.SqlTransaction))
                                    {
                                        _new_play_session[(Int32)TABLE_COLUMNS.AccountId] = _tmp_obj;
                                    }
                                    // The holder name is stored even when the check fails, where
                                    // it is the empty string, and it stays empty for rows without
                                    // an account.
                                    _new_play_session[(Int32)TABLE_COLUMNS.AccountName] = _tmp_str;
                                    break;

                                case TABLE_COLUMNS.Arrival:
                                    // Arrival palyer - Fecha
                                    if (_row[_column] != DBNull.Value
                                        && ExcelConversion.ConvertDateTime(_row[_column], out _tmp_date))
                                    {
                                        _new_play_session[(Int32)TABLE_COLUMNS.Arrival] = _tmp_date;
                                    }
                                    else
                                    {
                                        // Arrival is mandatory: an empty or unconvertible cell
                                        // rejects the row, unlike Departure and WalkTime.
                                        _warning_row = true;
                                        _warning_message = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_ARRIVAL_DATE"));
                                    }
                                    break;

                                // An empty Departure is allowed and later replaced by Arrival;
                                // only a non-empty cell that fails conversion rejects the row.
                                case TABLE_COLUMNS.Departure:
                                    // Departure Evento - Fecha
                                    if (_row[_column] != DBNull.Value
                                        && ExcelConversion.ConvertDateTime(_row[_column], out _tmp_date))
                                    {
                                        _new_play_session[(Int32)TABLE_COLUMNS.Departure] = _tmp_date;
                                    }
                                    else if (_row[_column] != DBNull.Value)
                                    {
                                        _warning_row = true;
                                        _warning_message = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_GTPS_IMPORT_DEPARTURE_DATE"));
                                    }
                                    break;

                                case TABLE_COLUMNS.WalkTime:

                                    if (_row[_column] != DBNull.Value
                                        && ExcelConversion.ConvertDateTime(_row[_column], out _tmp_date))
                                    {
                                        // Only the time of day of the converted cell is used: it
                                        // is placed on today's date and measured from midnight, so
                                        // a cell showing 00:15:30 becomes 930 seconds whatever its
                                        // date part is.
                                        DateTime _now = WGDB.Now;
                                        DateTime _currentReferenceTime = _now.Date.AddHours(_tmp_date.Hour).AddMinutes(_tmp_date.Minute).AddSeconds(_tmp_date.Second);
                                        _duration = _currentReferenceTime - _now.Date;

                                        // Stored in seconds; when the cell was empty, 0 is assumed
                                        // after the column loop.
                                        _new_play_session[(Int32)TABLE_COLUMNS.WalkTime] = _duration.TotalSeconds;
                                    }
                                    else if (_row[_column] != DBNull.Value)
                                    {
                                        _warning_row = true;
                                        _warning_message = Resource.String("STR_GTPS_IMPORT_FIELD_NOT_VALID", Resource.String("STR_CASHIER_GAMING_TABLE_GB_AWAY_TIME"));
                                    }
                                    break;

                                case TABLE_COLUMNS.CurrentBet:
                                    // For the plain numeric columns the validated value is stored
                                    // at the same ordinal as the input column, which works because
                                    // both tables share the TABLE_COLUMNS layout.
                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_CASHIER_GAMING_TABLE_CURRENT_BET")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.PlayedAmount:
                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_GTPS_IMPORT_TOTAL_PLAYED")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.NoPlays:
                                    // NoPlays uses the integer check, so a fractional number of
                                    // plays rejects the row.
                                    if (CheckInt32Type(_row[_column]
                                                     , Resource.String("STR_GTPS_IMPORT_NUMBER_PLAYS")
                                                     , out _tmp_obj
                                                     , out _warning_row
                                                     , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.MinBet:
                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_CASHIER_GAMING_TABLE_MIN_BET")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.MaxBet:
                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_CASHIER_GAMING_TABLE_MAX_BET")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] =_tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.ChipsIn:
                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_CASHIER_GAMING_TABLE_CHIPS_IN")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.ChipsOut:
                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_CASHIER_GAMING_TABLE_CHIPS_OUT")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.BuyIn:
                                    // BuyIn reads the IsoCode cell directly from the input row,
                                    // because the IsoCode column is validated only after this one
                                    // in the loop.
                                    if (CheckDecimalTypeWithValue(_row[_column]
                                                                , Resource.String("STR_GAMING_TABLE_BTN_SELL_CHIPS")
                                                                , out _tmp_obj
                                                                , out _warning_row
                                                                , out _warning_message
                                                                , out _buy_in))
                                    {
                                        // Buy In con currency distinto a la national
                                        if (_is_cashless_mode
                                            && _buy_in.HasValue
                                            && _buy_in != 0
                                            && _row[(Int32)TABLE_COLUMNS.IsoCode].ToString() != _national_currency
                                            && _num_currenciesInGaming > 1)
                                        {
                                            // In cashless mode with more than one currency used in
                                            // chips, a non-zero buy-in has to be in the national
                                            // currency; a buy-in of 100 with any other code
                                            // rejects the row. The break leaves the switch with
                                            // the warning set, so the value is not stored.
                                            _warning_row = true;
                                            _warning_message = Resource.String("STR_GTPS_IMPORT_BUY_IN_INVALID_CURRENCY");
                                            break;
                                        }

                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.AwaredPoints:

                                    // Checked before validation so the flag is set even though
                                    // CheckDecimalType then stores 0 for the empty cell.
                                    if (_row[_column] == DBNull.Value)
                                    {
                                        _iso_code_isEmpty = true;
                                    }

                                    if (CheckDecimalType(_row[_column]
                                                       , Resource.String("STR_CASHIER_GAMING_TABLE_POINTS_GROUP_BOX")
                                                       , out _tmp_obj
                                                       , out _warning_row
                                                       , out _warning_message))
                                    {
                                        _new_play_session[(Int32)_column.Ordinal] = _tmp_obj;
                                    }
                                    break;

                                case TABLE_COLUMNS.IsoCode:
                                    // An empty code is accepted only when at most one currency is
                                    // used in chips, and the national currency is then filled in;
                                    // with two or more currencies it rejects the row.
                                    if (_row[_column] == DBNull.Value || string.IsNullOrEmpty(_row[_column].ToString()))
                                    {
                                        if (_num_currenciesInGaming > 1)
                                        {
                                            _warning_row = true;
                                            _warning_message = Resource.String("STR_GTPS_IMPORT_CURRENCY_EMPTY");
                                        }
                                        else
                                        {
                                            _new_play_session[(Int32)TABLE_COLUMNS.IsoCode] = _national_currency;
                                        }
                                        break;
                                    }

                                    // The cast requires a string cell; any other value throws and
                                    // ends the whole read through the outer catch.
                                    _tmp_str = (String)_row[_column];
                                    _new_play_session[(Int32)TABLE_COLUMNS.IsoCode] = _tmp_str;
                                    break;

                                default:

                                    break;
                            }

                            if (_warning_row)
                            {
                                // Add Error to final message for show DataTable to User
                                _dt_data_errors.Rows.Add(GamingTablePlaySessionsToImport.Rows.IndexOf(_row) + FIRST_DATA_ROW, _warning_message);
                                // The first failing column stops the remaining columns, so each
                                // row reports at most one column error.
                                _imported = false;
                                break;
                            }
                        } // End import

                        // Check Import fields

                        if (!_warning_row)
                        {
                            // Set default value
                            if (_new_play_session[(Int32)TABLE_COLUMNS.AccountId] == DBNull.Value || _external_loyalty_mode > 0)
                            {
                                // Without an account, or with an external loyalty program mode
                                // above zero, no points are computed or awarded, whatever the
                                // sheet said.
                                _new_play_session[(Int32)TABLE_COLUMNS.ComputedPoints] = 0;
                                _new_play_session[(Int32)TABLE_COLUMNS.AwaredPoints] = 0;
                            }
                            else
                            {
                                _computed_points = 0;
                                // Empty PlayedAmount cells were stored as 0, so the cast finds a
                                // value; it is the amount passed to the bucket calculation.
                                _total_play = (Decimal)_new_play_session[(Int32)TABLE_COLUMNS.PlayedAmount];

                                WonBucketDictResponseDto _bucketRes = new WonBucketDictResponseDto();
                                // The bucket calculation runs with the first seat's terminal and
                                // the row's account inside the read transaction; only the
                                // GamingTableComputedPoints bucket is taken from the result, and 0
                                // is kept when it is absent.
                                GamingTableBusinessLogic.Get_CalculateBuckets(Convert.ToInt64(_new_play_session[(Int32)TABLE_COLUMNS.VirtualTerminalId])
                                                                            , (Int64)_new_play_session[(Int32)TABLE_COLUMNS.AccountId]
                                                                            , (Currency)_total_play
                                                                            , 1
                                                                            , 0
                                                                            , ref _bucketRes
                                                                            , _db_trx.SqlTransaction);
                                if (_bucketRes.Dict.ContainsKey(Bralavia.Constants.Legacy.Buckets.BucketId.GamingTableComputedPoints))
                                {
                                    _computed_points = _bucketRes.Dict[Bralavia.Constants.Legacy.Buckets.BucketId.GamingTableComputedPoints].WonValue;
                                }
                                
                                _new_play_session[(Int32)TABLE_COLUMNS.ComputedPoints] = _computed_points;

                                // The computed points replace AwaredPoints only when the sheet's
                                // points cell was empty; a supplied value, including 0, is kept as
                                // given.
                                if (_iso_code_isEmpty)
                                {
                                    _new_play_session[(Int32)TABLE_COLUMNS.AwaredPoints] = _computed_points;
                                }
                            }

                            // Set VirtualAccountId
                            if (_new_play_session[(Int32)TABLE_COLUMNS.AccountId] == DBNull.Value)
                            {
                                // Rows without an account get the first seat's account found by
                                // CheckTableName; this happens after the points step, so those
                                // rows keep zero points.
                                _new_play_session[(Int32)TABLE_COLUMNS.AccountId] = _new_play_session[(Int32)TABLE_COLUMNS.VirtualAccountId];
                            }

                            // Arrival was required by the column loop, so it is present for rows
                            // that reach this block.
                            _arrival = (DateTime)_new_play_session[(Int32)TABLE_COLUMNS.Arrival];
                            _walkTime = _new_play_session[(Int32)TABLE_COLUMNS.WalkTime] == DBNull.Value ? 0 : (Int64)_new_play_session[(Int32)TABLE_COLUMNS.WalkTime];
                            // An empty Departure is replaced by Arrival and written back, so such
                            // a session has a zero-length span.
                            _departure = _new_play_session[(Int32)TABLE_COLUMNS.Departure] == DBNull.Value
                                         ? _arrival
                                         : (DateTime)_new_play_session[(Int32)TABLE_COLUMNS.Departure];
                            _new_play_session[(Int32)TABLE_COLUMNS.Departure] = _departure;

                            _duration = _departure - _arrival;
                            // Game time is the stay minus the walk time in seconds; arriving at
                            // 10:00 and leaving at 11:00 with 600 seconds of walk gives 3600 - 600
                            // = 3000.
                            _new_play_session[(Int32)TABLE_COLUMNS.GameTime] = _duration.TotalSeconds - _walkTime;

                            // Check Arrival + Walk time
                            if (_arrival.AddSeconds(Convert.ToDouble(_walkTime)) > _departure)
                            {
                                // When walk time exceeds the stay, for example 900 seconds of walk
                                // in a 600-second stay, the row is rejected, but the session check
                                // below still runs and may add a second entry.
                                _warning_message = Resource.String("STR_GTPS_IMPORT_DATES_NOT_VALID", Resource.String("STR_GTPS_IMPORT_DEPARTURE_DATE")
                                                                                                    , Resource.String("STR_GTPS_IMPORT_ARRIVAL_DATE")
                                                                                                    , Resource.String("STR_CASHIER_GAMING_TABLE_GB_AWAY_TIME"));
                                _dt_data_errors.Rows.Add(GamingTablePlaySessionsToImport.Rows.IndexOf(_row) + FIRST_DATA_ROW, _warning_message);
                                _imported = false;
                            }

                            // Check Gaming Session is open on Play Sesison Date
                            if (!CheckGamingTableSessionDates((Int32)_new_play_session[(Int32)TABLE_COLUMNS.GamingTableId], _arrival, _departure, out _gaming_table_session_id, _db_trx.SqlTransaction))
                            {
                                // The session check uses the possibly defaulted departure, so a
                                // row without a departure only needs a cashier session open at its
                                // arrival time.
                                _warning_message = Resource.String("STR_GTPS_IMPORT_NOT_EXIST_SESSION_IN_RANGE");
                                _dt_data_errors.Rows.Add(GamingTablePlaySessionsToImport.Rows.IndexOf(_row) + FIRST_DATA_ROW, _warning_message);
                                _imported = false;
                            }
                            else
                            {
                                // Stored only on success; a rejected row keeps DBNull here but is
                                // not added anyway.
                                _new_play_session[(Int32)TABLE_COLUMNS.GamingTableSessionId] = _gaming_table_session_id;
                            }
                        }

                        // Only rows that passed every check are added and counted, and the count
                        // feeds the summary message.
                        if (_imported)
                        {
                            _dt_new_play_session.Rows.Add(_new_play_session);
                            _row_counter++;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Any unexpected exception, including one from a lookup or a cast, drops the rows
                // read so far and returns false with the DataSet still null and no final event.
                return false;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = _prev_ci;
            }

            // The table order is part of the result: accepted sessions at index 0 and errors at
            // index 1.
            GamingTablePlaysSessions = new DataSet();

            GamingTablePlaysSessions.Tables.Add(_dt_new_play_session);
            GamingTablePlaysSessions.Tables.Add(_dt_data_errors);

            // The summary event marks the read as finished with zero pending rows and reports the
            // count of accepted sessions.
            _gamingTblPlaySession_arg = new GamingTablePlaysSessionsImportEventArgs();

            _gamingTblPlaySession_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_READ_FINISHED").Replace("\\r\\n", "\r\n");
            _gamingTblPlaySession_arg.Message += "\r\n" + Resource.String("STR_GTPS_IMPORT_CORRECT_PLAY_SESSIONS") + _row_counter;

            _gamingTblPlaySession_arg.State = IMPORT_STATES.STATE_READ_FINISHED;
            _gamingTblPlaySession_arg.Row_count = GamingTablePlaySessionsToImport.Rows.Count;
            _gamingTblPlaySession_arg.Pending_rows = 0;
            WriteLog(_gamingTblPlaySession_arg.Message);
            OnRowUpdated(this, _gamingTblPlaySession_arg);

            return true;
        }

        /// <summary>
        /// Insert phase for rows produced by GetGamingTablePlaysSessions. When the MultiSite
        /// IsCenter setting is true the operation id is 0; otherwise one GAMING_TABLE operation is
        /// inserted and committed first, and its id is written with every session. Each row then
        /// gets its own transaction, so a failure skips just that row, counts it and records its
        /// first three cells, while successful rows stay committed. Once the row loop's try is
        /// entered, the finally block sends the totals with STATE_INSERT_IMPORT_FINISHED.
        /// </summary>
        public void AddImportedGamingTablePlaysSessions(DataTable GamingTablePlaySessions, Int32 CurrentUserId, String CurrentUserName)
        {
            // Add operation for Gaming Table Play Session

            GamingTablePlaysSessionsImportEventArgs _fbkbtn;
            Int64 _operation_id;

            _fbkbtn = new GamingTablePlaysSessionsImportEventArgs();
            // One event args object is reused for every insert-phase notification, and its
            // Pending_rows counts down from the row total.
            _fbkbtn.State = IMPORT_STATES.STATE_INSERT_IMPORT;
            _fbkbtn.Row_count = GamingTablePlaySessions.Rows.Count;
            _fbkbtn.Pending_rows = GamingTablePlaySessions.Rows.Count;

            Int32 _countImportedData = 0;
            Int32 _countErrorData = 0;
            StringBuilder _sbError = new StringBuilder();

            if (GeneralParam.GetBoolean("MultiSite", "IsCenter"))
            {
                // No operation is created in this case, and sessions are inserted with operation
                // id 0.
                _operation_id = 0;
            }
            else
            {
                try
                {
                    using (DB_TRX _trx = new DB_TRX())
                    {
                        // The operation has code GAMING_TABLE and zero amounts; it is inserted in
                        // a transaction separate from the sessions.
                        var _request = CommonOperationsFactory
                            .Create(0)
                            .Create(OperationCode.GAMING_TABLE,
                                    0,
                                    0,
                                    0,
                                    0,
                                    (Currency)0m,
                                    (Currency)0m,
                                    0,
                                    0,
                                    string.Empty);

                        var _response = InsertOperationFactory
                                        .GetOperationsController(Log.GetLogger())
                                        .OperationsBusinessLogic
                                        .InsertOperation(_request, _trx.SqlTransaction);

                        // The id is read before the success check, but a failed response still
                        // throws below and ends the import.
                        _operation_id = _response.DataOut;

                        if (!_response.Success)
                        {

                            throw new Exception();
                        }

                        // The operation is committed before any session is written, so it remains
                        // even if every session insert later fails.
                        if (!_trx.Commit())
                        {
                            throw new Exception();
                        }
                    }
                }
                catch (Exception _ex)
                {
                    // Failing to create or commit the operation stops the import before any row is
                    // processed, and this message is the only notification sent.
                    _fbkbtn.Message = Resource.String("STR_GTPS_IMPORT_PLAY_SESSION_OPERATION_ERROR").Replace("\\r\\n", "\r\n");

                    WriteLog(_fbkbtn.Message);
                    OnRowUpdated(this, _fbkbtn);

                    return;
                }
            }

            try
            {
                // The start message is sent once and then cleared, so the per-row events below
                // carry an empty message unless a progress text is set.
                _fbkbtn.Message = Resource.String("STR_AC_IMPORT_POINTS_INSERTED").Replace("\\r\\n", "\r\n");
                WriteLog(_fbkbtn.Message);
                OnRowUpdated(this, _fbkbtn);
                _fbkbtn.Message = String.Empty;

                foreach (DataRow _row in GamingTablePlaySessions.Rows)
                {
                    try
                    {
                        // A fresh transaction per row keeps that row's points update and insert
                        // together without tying rows to each other.
                        using (DB_TRX _db_trx = new DB_TRX())
                        {
                            // A false result is turned into an exception so the shared catch below
                            // handles it and the transaction is not committed.
                            if (!DB_InsertGamingTablePlaysSessions(_row, _operation_id, CurrentUserId, CurrentUserName, _db_trx.SqlTransaction))
                            {
                                throw new Exception();
                            }

                            if (!_db_trx.Commit())
                            {
                                throw new Exception();
                            }
                        }

                        _fbkbtn.Pending_rows--;
                        _countImportedData++;

                        // A progress text with the inserted and pending counts is set only on
                        // every 2000th successful insert; other rows raise the event with an empty
                        // message, which still passes the updated Pending_rows.
                        if ((Decimal)_countImportedData % ROWS_FOR_EVENTS == 0)
                        {
                            _fbkbtn.Message = Resource.String("STR_GTPS_IMPORT_PLAY_SESSIONS_INSERTED_2", _countImportedData, _fbkbtn.Pending_rows).Replace("\\r\\n", "\r\n");
                        }
                        WriteLog(_fbkbtn.Message);
                        OnRowUpdated(this, _fbkbtn);
                        _fbkbtn.Message = String.Empty;
                    }

                    catch (Exception _ex)
                    {
                        // Add Error Info to StringBuilder
                        _countErrorData++;
                        // The error line shows the row's first three cells, which in the
                        // TABLE_COLUMNS layout are the table name, the account id and the arrival.
                        _sbError.AppendLine(Resource.String("STR_GTPS_IMPORT_PLAY_SESSIONS_INFO", _row[0], _row[1], _row[2]));
                        _fbkbtn.Pending_rows--;
                        WriteLog(_fbkbtn.Message);
                        OnRowUpdated(this, _fbkbtn);
                        continue;
                    }
                }
                // This finish message is only logged here; it reaches the event below unless the
                // draw message replaces it.
                _fbkbtn.Message = Resource.String("STR_AC_IMPORT_POINTS_PROCESS_FINISHED").Replace("\\r\\n", "\r\n");
                WriteLog(_fbkbtn.Message);

                // Draw

                if (GamingTableBusinessLogic.IsFeaturesGamingTablesEnabled())
                {
                    // With gaming table features enabled, the draw message replaces the finish
                    // message in the event raised next.
                    _fbkbtn.Message = Resource.String("STR_AC_IMPORT_DRAW_TICKETS_INSERTED").Replace("\\r\\n", "\r\n");
                    WriteLog(_fbkbtn.Message);
                }

                OnRowUpdated(this, _fbkbtn);

                // The return still runs the finally block, which overwrites the message with the
                // totals and raises a second event.
                return;
            }

            catch (Exception _ex)
            {
                // An exception outside the per-row handling is written to both logs, and the
                // finally block still reports the counts reached so far.
                Log.Message("AddImportedGamingTablePlaysSessions() - Error updating imported gaming table play sessions in DB");
                Log.Exception(_ex);
                WriteLog(_ex.Message);

                return;
            }

            // Final Message with results
            finally
            {
                // Totals are built from the counters; for example 95 inserted and 5 failed gives
                // the success text, the error text and the five stored row descriptions.
                _fbkbtn.Message = Resource.String("STR_GTPS_IMPORT_PLAY_SESSIONS_TOTAL_SUCCESS", _countImportedData).Replace("\\r\\n", "\r\n");
                if (_countErrorData > 0)
                {
                    _fbkbtn.Message += Resource.String("STR_GTPS_IMPORT_PLAY_SESSIONS_TOTAL_ERROR", _countErrorData).Replace("\\r\\n", "\r\n");
                    _fbkbtn.Message += _sbError.ToString();
                }
                // Row_count and Pending_rows are reset to zero for the final notification.
                _fbkbtn.State = IMPORT_STATES.STATE_INSERT_IMPORT_FINISHED;
                _fbkbtn.Row_count = 0;
                _fbkbtn.Pending_rows = 0;

                WriteLog(_fbkbtn.Message);
                OnRowUpdated(this, _fbkbtn);
            }

        } // AddImportedGamingTablePlaysSessions

        /// <summary>
        /// Appends one line to the log file, opening and closing it on each call; a null line is
        /// written as an empty line. Opening the file happens outside the try, so an exception
        /// there reaches the caller, while a write failure closes both streams and returns false.
        /// </summary>
        public Boolean WriteLog(String LogLine)
        {
            // Write LOG

            FileStream _fileout = new FileStream(this.m_file_out, FileMode.Append, FileAccess.Write);
            StreamWriter _sw = new StreamWriter(_fileout);

            try
            {

                _sw.WriteLine(LogLine == null ? "" : LogLine);
                _sw.Close();
                _fileout.Close();
                return true;
            }
            catch
            {
                _sw.Close();
                _fileout.Close();

                return false;
            }
        } // WriteLog

    } // GamingTablePlaysSessionsImport
} // WELVOLIA.Common
