//------------------------------------------------------------------------------
//  
// CLASS:         GamingTablesTournamentsDAO
// 
// DESCRIPTION:   Class to create DAO from GamingTablesTournament
// 
//------------------------------------------------------------------------------

using System;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using Bralavia.Logger;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using System.Collections.Generic;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using WELVOLIA.Common.GamingTablesTournament.DAO;
using WELVOLIA.Common.GamingTablesTournament.SQL;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using Bralavia.Enums;
using Bralavia.Database;

namespace WELVOLIA.Common.GamingTablesTournament.DAO
{
    /// <summary>
    /// Reads and writes gaming-table tournaments, their display and prize lists, movement ids and
    /// cashier payment types. Every public method takes a SqlTransaction and runs its commands on
    /// that transaction's connection, so all work joins the caller's transaction, and commit or
    /// rollback stays with the caller. Exceptions are caught and logged, then reported as ERROR or
    /// false instead of being thrown.
    /// </summary>
    public class GamingTablesTournamentsDAO
    {
        #region Private variables
        /// <summary>
        /// List of enabled tables, filled by GetGamingTables. ReadTournament clears it on every
        /// read, so each tournament gets its own tables.
        /// </summary>
        private List<eGamingTablesTournamentGameTableInfo> m_TablesGroups;
        #endregion

        #region Public Methods
        /// <summary>
        /// Read the tournament on BD and return the object
        /// </summary>
        /// <param name="TournamentId"></param>
        /// <param name="SqlTrx"></param>
        /// <param name="Tournament"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournament(Int64 TournamentId, SqlTransaction SqlTrx, out eGamingTablesTournament Tournament)
        {
            // Tournament is assigned before any work, so on every ERROR path the caller still gets
            // a non-null object, which may be partly filled.
            Tournament = new eGamingTablesTournament();
            List<string> _tables_groups_ids;
            _tables_groups_ids = new List<string>();

            try
            {
                // The first command reads the tournament row. Its GTT_AVAILABLE_TABLES column
                // holds the tournament's tables as XML listing table ids.
                using (SqlCommand _sql_command = new SqlCommand(SQL_GamingTablesTournaments.GetSqlReadTournament(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                        if (_sql_reader.Read())
                        {
                            // A NULL tables column skips parsing and leaves the id list empty. XML
                            // that fails to parse makes the read return ERROR before any other
                            // column is mapped.
                            if (!_sql_reader.IsDBNull(_sql_reader.GetOrdinal("GTT_AVAILABLE_TABLES")) &&
                                !GetTablesId(_sql_reader.GetString(_sql_reader.GetOrdinal("GTT_AVAILABLE_TABLES")), out _tables_groups_ids))
                            {
                                return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                            }

                            // This first pass maps only the columns and passes no table list. A
                            // NULL in any column that MapperToObject reads makes it return false,
                            // so the read ends in ERROR.
                            if (!MapperToObject(Tournament, _sql_reader, null))
                            {
                                return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                            }
                        }
                        else
                        {
                            // When no row matches the id, the method returns ERROR, the same
                            // result as a failed read.
                            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                        }

                    // Tables are loaded on every read with ids. The reader is already
                    // disposed here, so the connection is free for the next command.
                    m_TablesGroups = null;
                    // With no ids, GetGamingTables is not called and m_TablesGroups stays null.
                    // The next MapperToObject call then leaves AvaibleTables at whatever the new
                    // entity holds by default.
                    if (_tables_groups_ids.Count > 0)
                    {
                        GetGamingTables(_tables_groups_ids, SqlTrx);
                    }

                    // In this second pass the reader is null, so only the table list is applied,
                    // and only when at least one enabled table was found.
                    if (!MapperToObject(Tournament, null, m_TablesGroups))
                    {
                        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                    }
                }

                // The second command loads the enrollment and rebuy totals for the same tournament
                // id.
                using (SqlCommand _sql_command = new SqlCommand(SQL_GamingTablesTournaments.GetSqGetTournamentBenefitData(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

                    // If this query returns no row, the totals keep their defaults and the read
                    // still returns OK. If a returned row has a NULL total,
                    // MapperToObjectBenefitData fails and the read returns ERROR.
                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                        if (_sql_reader.Read())
                        {
                            if (!MapperToObjectBenefitData(Tournament, _sql_reader))
                            {
                                return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                            }
                        }
                }

                return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
            }
            catch (Exception _ex)
            {
                // Any exception is logged and falls through to the ERROR return below. Examples
                // are a dropped connection, a missing column or a cast that fails in a Get call.
                Log.Exception(_ex);
            }

            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
        } //ReadTournament

        /// <summary>
        /// Update the tournament on BD
        /// </summary>
        /// <param name="Tournament"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT UpdateTournament(eGamingTablesTournament Tournament, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSqlUpdateTournament(), SqlTrx.Connection, SqlTrx))
                {
                    // If parameter mapping fails, the method stops before the statement runs and
                    // nothing is written.
                    if (!MapperToBD(Tournament, _sql_cmd))
                    {
                        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                    }

                    // The result is OK only when exactly one row changed. Zero rows, as for an id
                    // that no longer exists, gives ERROR.
                    if (_sql_cmd.ExecuteNonQuery() == 1)
                    {
                        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
        } // UpdateTournament

        /// <summary>
        /// Insert the tournament on BD
        /// </summary>
        /// <param name="Tournament"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT InsertTournament(eGamingTablesTournament Tournament, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSqlInsertTournament(), SqlTrx.Connection, SqlTrx))
                {
                    // The same parameter set used for updates is attached here, including
                    // @pTournamentId.
                    MapperToBD(Tournament, _sql_cmd);

                    // @pSessionId is an output parameter, and its value after execution becomes
                    // the new TournamentId.
                    SqlParameter _param_session_id = _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt);
                    _param_session_id.Direction = ParameterDirection.Output;

                    // More than one affected row is reported as ERROR, and TournamentId is left as
                    // it was.
                    if (_sql_cmd.ExecuteNonQuery() > 1)
                    {
                        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
                    }

                    // For example, an output value of 42 sets TournamentId to 42. A NULL output
                    // turns into an empty string, so long.Parse throws and the catch returns
                    // ERROR.
                    Tournament.TournamentId = long.Parse(_param_session_id.Value.ToString());
                }

                return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
        } // InsertTournament

        /// <summary>
        /// Get the next Operation Id
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <param name="OperationId"></param>
        /// <param name="MessageError"></param>
        /// <returns></returns>
        public Boolean NextGamingTablesTournamentsMovementsId(SqlTransaction SqlTrx, out Int64 OperationId, out string MessageError)
        {
            // Both outputs get defined values first, because every return path, including the
            // exception path, must assign them.
            OperationId = 0;
            MessageError = string.Empty;

            try
            {
                // Read sequence Id and increment it.
                using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLNextGamingTablesTournamentsMovementsId(), SqlTrx.Connection, SqlTrx))
                {
                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        if (_reader.Read())
                        {
                            // Only the first column of the first row is used. NULL counts as 0, so
                            // an empty sequence yields 1, and a stored 41 yields 42.
                            OperationId = (_reader[0] == System.DBNull.Value) ? 0 : (Int64)_reader[0];
                            OperationId++;
                        }
                    }
                }

                // If the query returns no row, OperationId stays 0 and the method still returns
                // true, so callers cannot tell that case apart from success by the Boolean alone.
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                // The exception text is handed back so the caller can show or record it next to
                // the false result.
                MessageError = _ex.Message;
            }

            return false;
        } // NextGamingTablesTournamentsMovementsId

        /// <summary>
        /// Gets the list of tournaments with specific status
        /// </summary>
        public Boolean GetTournamentList(GAMING_TABLES_TOURNAMENT_OPERATION Operation, CardData Card, List<GAMING_TABLES_TOURNAMENT_STATUS> ListStatus, int UndoableMinutes, SqlTransaction SqlTrx, out List<GamingTablesTournamentInfoForDisplay> ListForDisplay)
        {
            try
            {
                // The list is built inside the try and reset to null on failure, so callers get a
                // list only when true is returned.
                ListForDisplay = new List<GamingTablesTournamentInfoForDisplay>();

                using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLTournamentList(Operation, Card, ListStatus), SqlTrx.Connection, SqlTrx))
                {
                    // Adds one Int parameter per requested status, named "@p" plus the enum member
                    // name. A member named X therefore becomes @pX, holding X's numeric value.
                    foreach (GAMING_TABLES_TOURNAMENT_STATUS _status in ListStatus)
                    {
                        _sql_cmd.Parameters.Add("@p" + _status.ToString(), SqlDbType.Int).Value = _status;
                    }

                    // Only enrollments in the ENROLLED state are meant to be counted or matched,
                    // so that status is always passed.
                    _sql_cmd.Parameters.Add("@pEnrollmentStatus", SqlDbType.Int).Value = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.ENROLLED;

                    // The account parameter is added only for a card with a nonzero AccountId. A
                    // null card or account 0 adds no account filter value.
                    if (Card != null && Card.AccountId != 0)
                    {
                        _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;
                    }

                    // Undo operations need four more values: the movement type being undone, the
                    // canceled enrollment status, the allowed undo window in minutes and the
                    // current database time from WGDB.Now. UNDO_REBUY maps to RebuyTournament, and
                    // UNDO_BUY_IN maps to BuyInTournament.
                    if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.UNDO_BUY_IN 
                        || Operation == GAMING_TABLES_TOURNAMENT_OPERATION.UNDO_REBUY)
                    {
                        _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.UNDO_REBUY) ? (Int32)MovementType.RebuyTournament : (Int32)MovementType.BuyInTournament;
                        _sql_cmd.Parameters.Add("@pStatusUndo", SqlDbType.Int).Value = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.CANCELED;
                        _sql_cmd.Parameters.Add("@pUndoableMinutes", SqlDbType.Int).Value = UndoableMinutes;
                        _sql_cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;
                    }

                    using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
                    {
                        while (_sql_dr.Read())
                        {
                            // A NULL in any of these columns makes its Get call throw, which
                            // aborts the whole list and returns false.
                            GamingTablesTournamentInfoForDisplay _tournament_data = new GamingTablesTournamentInfoForDisplay
                            {
                                TournamentId = _sql_dr.GetInt64(_sql_dr.GetOrdinal("GTT_TOURNAMENT_ID")),
                                TournamentStatus = (GAMING_TABLES_TOURNAMENT_STATUS)_sql_dr.GetInt32(_sql_dr.GetOrdinal("GTT_TOURNAMENT_STATUS")),
                                TournamentName = _sql_dr.GetString(_sql_dr.GetOrdinal("GTT_TOURNAMENT_NAME")),
                                EventStartDate = _sql_dr.GetDateTime(_sql_dr.GetOrdinal("GTT_EVENT_START_DATE")),
                                EventFinishDate = _sql_dr.GetDateTime(_sql_dr.GetOrdinal("GTT_EVENT_FINISH_DATE")),
                                EnrolledPlayers = _sql_dr.GetInt32(_sql_dr.GetOrdinal("ENROLLED_PLAYERS")),
                                TournamentCapacity = _sql_dr.GetInt32(_sql_dr.GetOrdinal("GTT_CAPACITY"))
                            };

                            ListForDisplay.Add(_tournament_data);
                        }
                    }
                }

                // Rows are sorted in memory with the display comparer, so callers see the
                // comparer's order, not the order the SQL returned.
                GamingTablesTournamentInfoForDisplayOrderingClass _comparer = new GamingTablesTournamentInfoForDisplayOrderingClass(false);
                ListForDisplay.Sort(_comparer);

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            // The out list is nulled so a false result never comes with a half-filled list.
            ListForDisplay = null;
            return false;
        }

        /// <summary>
        /// Gets the list of tournament Prizes with specific status
        /// </summary>
        public Boolean GetTournamentPrizeList(List<GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow, Int64 TournamentId, Boolean ConsiderPaymentUndoExpirationMinutes,
                                              SqlTransaction SqlTrx, out List<eGamingTablesTournamentPrizeForDisplay> ListForDisplay)
        {
            GAMING_TABLES_TOURNAMENT_PRIZE_STATUS _tournament_prize_status;

            try
            {
                // Created inside the try so it is replaced by null whenever the method returns
                // false.
                ListForDisplay = new List<eGamingTablesTournamentPrizeForDisplay>();

                using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLTournamentPrizeList(StatusToShow, TournamentId, ConsiderPaymentUndoExpirationMinutes), SqlTrx.Connection, SqlTrx))
                {
                    // Uses the same naming as GetTournamentList: one Int parameter per prize
                    // status, named "@p" plus the status member name.
                    foreach (GAMING_TABLES_TOURNAMENT_PRIZE_STATUS _status in StatusToShow)
                    {
                        _sql_cmd.Parameters.Add("@p" + _status.ToString(), SqlDbType.Int).Value = _status;
                    }

                    _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

                    using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
                    {
                        while (_sql_dr.Read())
                        {
                            // The status is read once so that the same value fills both the
                            // numeric status and its description text.
                            _tournament_prize_status = (GAMING_TABLES_TOURNAMENT_PRIZE_STATUS)_sql_dr.GetInt32(_sql_dr.GetOrdinal("GTTP_STATUS"));

                            // Every field is read with a typed getter. A NULL in any of them, such
                            // as a missing AC_HOLDER_NAME, throws and fails the whole list.
                            eGamingTablesTournamentPrizeForDisplay _tournament_prize_data = new eGamingTablesTournamentPrizeForDisplay
                            {
                                TournamentId = _sql_dr.GetInt64(_sql_dr.GetOrdinal("GTT_TOURNAMENT_ID")),
                                TournamentName = _sql_dr.GetString(_sql_dr.GetOrdinal("GTT_TOURNAMENT_NAME")),

                                Ranking = _sql_dr.GetInt32(_sql_dr.GetOrdinal("GTTP_RANKING")),
                                AccountId = _sql_dr.GetInt64(_sql_dr.GetOrdinal("GTTP_ACCOUNT_ID")),
                                AccountName = _sql_dr.GetString(_sql_dr.GetOrdinal("AC_HOLDER_NAME")),
                                TournamentPrizeStatusId = _tournament_prize_status,
                                TournamentPrizeStatusDescription = GamingTablesTournamentsManageResources.GetTournamentPrizeStatusDescription(_tournament_prize_status),
                                Prize = _sql_dr.GetDecimal(_sql_dr.GetOrdinal("GTTP_AMOUNT"))
                            };

                            ListForDisplay.Add(_tournament_prize_data);
                        }
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            // On failure the list is nulled, just as in GetTournamentList.
            ListForDisplay = null;
            return false;
        }

        /// <summary>
        /// Runs the SP_UpdateTournamentStatus stored procedure for one tournament at the given
        /// date. True means it ran without an exception, whatever number of rows it touched.
        /// </summary>
        public Boolean UpdateTournamentsStatus(DateTime CurrentDateTime, Int64 TournamentId, SqlTransaction Trx)
        {

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand("SP_UpdateTournamentStatus", Trx.Connection, Trx))
                {
                    _sql_cmd.CommandType = CommandType.StoredProcedure;
                    _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = CurrentDateTime;
                    _sql_cmd.Parameters.Add("@pTournamentID", SqlDbType.BigInt).Value = TournamentId;
                    _sql_cmd.ExecuteNonQuery();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        public Boolean GetPaymentType(Int64 OperationId, Int64 Low, Int64 High, SqlTransaction Trx, out CASHIER_MOVEMENT CashierMovement)
        {
            // Holds the value when no row matches. The method then returns false, so callers
            // should check the Boolean before using CashierMovement.
            CashierMovement = CASHIER_MOVEMENT.OPEN_TERMINAL;

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQlPaymentType(), Trx.Connection, Trx))
                {
                    _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
                    _sql_cmd.Parameters.Add("@pLow", SqlDbType.BigInt).Value = Low;
                    _sql_cmd.Parameters.Add("@pHigh", SqlDbType.BigInt).Value = High;
                    using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
                    {
                        // Only the first row counts, because the loop returns on its first pass
                        // and any further rows are ignored.
                        while (_reader.Read())
                        {
                            CashierMovement = (CASHIER_MOVEMENT)_reader.GetInt32(_reader.GetOrdinal("CM_TYPE"));
                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Get all enabled tables by IDs
        /// </summary>
        private Boolean GetGamingTables(List<string> TablesIDs, SqlTransaction SqlTrx)
        {
            eGamingTablesTournamentGameTableInfo _table_info;
            List<string> _table_params;

            try
            {
                // The command starts with empty text, which is set once the list of parameter
                // names is known.
                using (SqlCommand _sql_command = new SqlCommand(string.Empty, SqlTrx.Connection, SqlTrx))
                {
                    _table_params = new List<string>();
                    // Adds one parameter per id. For example, ids "4" and "9" give @pTableId0 = 4
                    // and @pTableId1 = 9, and string.Format joins the names as "@pTableId0,
                    // @pTableId1" into the query. A non-numeric id makes Int32.Parse throw, and
                    // the method returns false.
                    for (int _idx = 0; _idx < TablesIDs.Count; _idx++)
                    {
                        _table_params.Add("@pTableId" + _idx);
                        _sql_command.Parameters.Add("@pTableId" + _idx, SqlDbType.Int).Value = Int32.Parse(TablesIDs[_idx]);
                    }

                    _sql_command.CommandText = string.Format(SQL_GamingTablesTournaments.GetSqlGamingTables(), string.Join(", ", _table_params.ToArray()));
                    // Only tables flagged enabled are returned. Ids for disabled or missing tables
                    // simply produce no row.
                    _sql_command.Parameters.Add("@pEnabled", SqlDbType.BigInt).Value = GAMING_TABLES_TOURNAMENT_ENABLED.ENABLED;

                    using (SqlDataReader _sql_dr = _sql_command.ExecuteReader())
                    {
                        while (_sql_dr.Read())
                        {
                            // The list is created on the first row only, so when no table matches,
                            // m_TablesGroups stays null rather than becoming empty.
                            if (m_TablesGroups == null)
                            {
                                m_TablesGroups = new List<eGamingTablesTournamentGameTableInfo>();
                            }

                            _table_info = new eGamingTablesTournamentGameTableInfo();

                            _table_info.Id = _sql_dr.GetInt32(_sql_dr.GetOrdinal("GT_GAMING_TABLE_ID"));
                            _table_info.Code = _sql_dr.GetString(_sql_dr.GetOrdinal("GT_CODE"));
                            _table_info.Name = _sql_dr.GetString(_sql_dr.GetOrdinal("GT_NAME"));
                            _table_info.GameType = _sql_dr.GetInt32(_sql_dr.GetOrdinal("GT_TYPE_ID"));
                            _table_info.NumSeats = _sql_dr.GetInt32(_sql_dr.GetOrdinal("GT_NUM_SEATS"));
                            // Enabled is set to true without reading a column, because the query
                            // already filtered rows with @pEnabled.
                            _table_info.Enabled = true;

                            m_TablesGroups.Add(_table_info);
                        }
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }
        /// <summary>
        /// Map the BD information into the eGamingTablesTournament object
        /// </summary>
        /// <param name="Object"></param>
        /// <param name="Reader"></param>
        /// <returns></returns>
        private Boolean MapperToObjectBenefitData(eGamingTablesTournament Object, SqlDataReader Reader)
        {
            try
            {
                // A null reader skips all mapping and still counts as success.
                if (Reader != null)
                {
                    // GetDecimal throws on NULL, so all six totals must be present in the row.
                    // Otherwise the method logs the error and returns false.
                    Object.TotalEnrollmentCharge = Reader.GetDecimal(Reader.GetOrdinal("ENROLLMENT_CHARGE"));
                    Object.TotalEnrollmentContribution = Reader.GetDecimal(Reader.GetOrdinal("ENROLLMENT_CONTRIBUTION"));
                    Object.TotalRebuyCharge = Reader.GetDecimal(Reader.GetOrdinal("REBUY_CHARGE"));
                    Object.TotalRebuyContribution = Reader.GetDecimal(Reader.GetOrdinal("REBUY_CONTRIBUTION"));
                    Object.TotalUndoEnrollmentContribution = Reader.GetDecimal(Reader.GetOrdinal("UNDO_ENROLLMENT_CONTRIBUTION"));
                    Object.TotalUndoEnrollmentCharge = Reader.GetDecimal(Reader.GetOrdinal("UNDO_ENROLLMENT_CHARGE"));
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // MapperToObjectBenefitData
        /// <summary>
        /// Map the BD information into the eGamingTablesTournament object
        /// </summary>
        /// <param name="Object"></param>
        /// <param name="Reader"></param>
        /// <returns></returns>
        private Boolean MapperToObject(eGamingTablesTournament Object, SqlDataReader Reader, List<eGamingTablesTournamentGameTableInfo> TablesGroups)
        {
            try
            {
                // The reader and the table list are handled separately. ReadTournament calls this
                // once with only the reader and once with only the table list, and each pass sets
                // its own fields.
                if (Reader != null)
                {
                    Object.TournamentId = Reader.GetInt64(Reader.GetOrdinal("GTT_TOURNAMENT_ID"));
                    Object.Status = (GAMING_TABLES_TOURNAMENT_STATUS)Reader.GetInt32(Reader.GetOrdinal("GTT_TOURNAMENT_STATUS"));
                    Object.Name = Reader.GetString(Reader.GetOrdinal("GTT_TOURNAMENT_NAME"));
                    Object.FixedPrizeAmount = Reader.GetDecimal(Reader.GetOrdinal("GTT_FIXED_PRIZE_AMOUNT"));
                    Object.IncrementPrizeAmount = Reader.GetDecimal(Reader.GetOrdinal("GTT_INCREMENT_PRIZE_AMOUNT"));
                    Object.TotalPrizeAmount = Reader.GetDecimal(Reader.GetOrdinal("GTT_TOTAL_PRIZE_AMOUNT"));
                    Object.AdmissionAmount = Reader.GetDecimal(Reader.GetOrdinal("GTT_ADMISSION_AMOUNT"));
                    Object.Rebuy = Reader.GetInt32(Reader.GetOrdinal("GTT_REBUY"));
                    Object.RebuyAmount = Reader.GetDecimal(Reader.GetOrdinal("GTT_REBUY_AMOUNT"));
                    Object.RebuyPctContribution = Reader.GetDecimal(Reader.GetOrdinal("GTT_REBUY_PCTJ_CONTRIBUTION"));
                    Object.EventStartDate = Reader.GetDateTime(Reader.GetOrdinal("GTT_EVENT_START_DATE"));
                    Object.EventFinishDate = Reader.GetDateTime(Reader.GetOrdinal("GTT_EVENT_FINISH_DATE"));
                    Object.GameRounds = Reader.GetInt32(Reader.GetOrdinal("GTT_GAME_ROUNDS"));
                    Object.InscriptionStartDate = Reader.GetDateTime(Reader.GetOrdinal("GTT_INSCRIPTION_START_DATE"));
                    Object.InscriptionFinishDate = Reader.GetDateTime(Reader.GetOrdinal("GTT_INSCRIPTION_FINISH_DATE"));
                    Object.GameType = Reader.GetInt32(Reader.GetOrdinal("GTT_GAME_TYPE"));
                    Object.Rules = Reader.GetString(Reader.GetOrdinal("GTT_RULES"));
                    Object.Capacity = Reader.GetInt32(Reader.GetOrdinal("GTT_CAPACITY"));
                    Object.Seats = Reader.GetInt32(Reader.GetOrdinal("GTT_SEATS"));
                    Object.Enabled = Reader.GetBoolean(Reader.GetOrdinal("GTT_ENABLED"));
                }

                // A null list leaves AvaibleTables as it was instead of clearing it.
                if (TablesGroups != null)
                {
                    Object.AvaibleTables = TablesGroups;
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // MapperToObject

        /// <summary>
        /// Assign the object's information into the parameters of the Update command
        /// </summary>
        /// <param name="Object"></param>
        /// <param name="SqlCmd"></param>
        /// <returns></returns>
        private Boolean MapperToBD(eGamingTablesTournament Object, SqlCommand SqlCmd)
        {

            try
            {
                // UpdateTournament and InsertTournament both get this same parameter set, so each
                // statement finds all of these names on its command.
                SqlCmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = Object.TournamentId;
                SqlCmd.Parameters.Add("@pTournamentStatus", SqlDbType.Int).Value = Object.Status;
                // Name and rules are sent as NVarChar with sizes 100 and 1024. The amounts are
                // sent as Money, and the dates as DateTime.
                SqlCmd.Parameters.Add("@pTournamentName", SqlDbType.NVarChar, 100).Value = Object.Name;
                SqlCmd.Parameters.Add("@pFixedPrizeAmount", SqlDbType.Money).Value = Object.FixedPrizeAmount;
                SqlCmd.Parameters.Add("@pIncrementPrizeAmount", SqlDbType.Money).Value = Object.IncrementPrizeAmount;
                SqlCmd.Parameters.Add("@pTotalPrizeAmount", SqlDbType.Money).Value = Object.TotalPrizeAmount;
                SqlCmd.Parameters.Add("@pAdmissionAmmount", SqlDbType.Money).Value = Object.AdmissionAmount;
                SqlCmd.Parameters.Add("@pRebuy", SqlDbType.Int).Value = Object.Rebuy;
                SqlCmd.Parameters.Add("@pRebuyAmount", SqlDbType.Money).Value = Object.RebuyAmount;
                SqlCmd.Parameters.Add("@pRebuyPctjContribution", SqlDbType.Money).Value = Object.RebuyPctContribution; 
                SqlCmd.Parameters.Add("@pEventStartDate", SqlDbType.DateTime).Value = Object.EventStartDate;
                SqlCmd.Parameters.Add("@pEventFinishDate", SqlDbType.DateTime).Value = Object.EventFinishDate;
                SqlCmd.Parameters.Add("@pGameRounds", SqlDbType.Int).Value = Object.GameRounds;
                SqlCmd.Parameters.Add("@pInscriptionStartDate", SqlDbType.DateTime).Value = Object.InscriptionStartDate;
                SqlCmd.Parameters.Add("@pInscriptionFinishDate", SqlDbType.DateTime).Value = Object.InscriptionFinishDate;
                SqlCmd.Parameters.Add("@pGameType", SqlDbType.Int).Value = Object.GameType;
                SqlCmd.Parameters.Add("@pRules", SqlDbType.NVarChar, 1024).Value = Object.Rules;                
                SqlCmd.Parameters.Add("@pCapacity", SqlDbType.Int).Value = Object.Capacity;
                SqlCmd.Parameters.Add("@pSeats", SqlDbType.Int).Value = Object.Seats;
                SqlCmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = Object.Enabled;
                // The table list is written as XML taken from the entity's AvaibleTablesXml.
                SqlCmd.Parameters.Add("@pAvailableTables", SqlDbType.Xml).Value = Object.AvaibleTablesXml;

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        } // MapperToBD
        /// <summary>
        /// Reads table ids from the stored XML, which has a GAMING_TABLES root with TABLE children
        /// that each carry an ID attribute. For example, &lt;GAMING_TABLES&gt;&lt;TABLE
        /// ID="4"/&gt;&lt;TABLE ID="9"/&gt;&lt;/GAMING_TABLES&gt; gives ["4","9"]. A root with no
        /// TABLE children gives an empty list and true.
        /// </summary>
        private bool GetTablesId(string GamingTablesXML, out List<string> GamingTablesList) {
            try {
                XmlDocument _gaming_tables_xml = new XmlDocument();
                _gaming_tables_xml.LoadXml(GamingTablesXML);
                GamingTablesList = new List<string>();
                GamingTablesList.Clear();
                // If the root is not GAMING_TABLES, SelectSingleNode returns null and the next
                // line throws. A TABLE without an ID also throws. Both cases end in the catch,
                // which returns a null list and false.
                XmlNode _table_list_xml = _gaming_tables_xml.SelectSingleNode("GAMING_TABLES");
                XmlNodeList _tables = _table_list_xml.SelectNodes("TABLE");

                foreach (XmlNode _table in _tables) {
                    GamingTablesList.Add(_table.Attributes["ID"].Value.ToString());
                }
                return true;
            }
            catch (Exception _ex) {
                Log.Exception(_ex);
            }
            // The out list must be assigned on this path too, and null marks the failed parse.
            GamingTablesList = null;
            return false;
        }
        #endregion
    }
}
