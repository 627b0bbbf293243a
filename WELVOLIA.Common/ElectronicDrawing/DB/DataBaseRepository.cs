/*
 * Reads and writes electronic draw data in SQL Server: draw executions, their entries and the
 * draw's winners, through stored procedures and inline SQL. Each public method opens its own
 * DB_TRX and hands its SqlTransaction to private helpers that take the transaction as a parameter,
 * so several helpers can share one transaction. ExecuteDrawDB chains these helpers in order. It
 * checks the draw status, loads the last execution and applies exclusions and inclusions. It then
 * runs the draw procedure, drops winners marked for deletion, saves the execution and its new
 * entries, reads them back and commits once at the end. ChangeDrawExecutionStatus also commits;
 * the other public methods never call Commit.
 */
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Database;
using WELVOLIA.Common.ElectronicDrawing.Factories;
using WELVOLIA.Common.ElectronicDrawing.Models;
using System.Data;
using System.Data.SqlClient;
using static Bralavia.Constants.Legacy.ElectronicDrawing;

namespace WELVOLIA.Common.ElectronicDrawing.DB
{
    /// <summary>
    /// Implements IDataBaseRepository and holds no fields, so each call's state lives only in the
    /// transaction it opens.
    /// </summary>
    public class DataBaseRepository:IDataBaseRepository
    {
        /// <summary>
        /// Return total entries to create winners
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public int GetTotalEntriesDB(GetTotalEntriesRequest request)
        {
            int _return;


            // The transaction is opened only so its connection can be passed to the private
            // overload; Commit is never called here.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                _return = GetTotalEntriesDB(request, _db_trx.SqlTransaction);
            }

            return _return;
        }

        /// <summary>
        /// Get the drawexecution by ID
        /// </summary>
        /// <param name="drawExecutionID"></param>
        /// <returns></returns>
        public DrawExecution GetDrawExecutionDB(Int64 drawExecutionID)
        {
            DrawExecution _return;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                _return = GetDrawExecutionDB(drawExecutionID, _db_trx.SqlTransaction);
            }

            return _return;
        }

        /// <summary>
        /// Get the last drawexecution of a drawID
        /// </summary>
        /// <param name="drawID"></param>
        /// <returns></returns>
        public DrawExecution GetLastDrawExecutionDB(Int64 drawID)
        {
            DrawExecution _return;

            // When the draw has no execution row, the result is the factory's default
            // DrawExecution rather than null.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                _return = GetLastDrawExecutionDB(drawID, _db_trx.SqlTransaction);
            }

            return _return;
        }

        /// <summary>
        /// Return dataset to call RPC.GetDrawDataXML
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetDataDrawResult GetDataDrawDB(GetDataDrawRequest request)
        {
            GetDataDrawResult _return;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                // Filling a DataSet rather than a DataTable keeps every result set the procedure
                // returns, each as its own table, for GetDataDrawResultFactory to read.
                using (SqlCommand _cmd = new SqlCommand("Electronic_GetDataDraw", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _cmd.CommandType = CommandType.StoredProcedure;
                    // Only the execution's ID is sent, so request.DrawExecution must not be null.
                    _cmd.Parameters.Add("@pDrawExecutionID", SqlDbType.BigInt).Value = request.DrawExecution.ID;
                    _cmd.Parameters.Add("@pOrigen", SqlDbType.Int).Value = request.OrigenType;

                    using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                    {
                        using (DataSet dataSet = new DataSet())
                        {
                            _adapter.Fill(dataSet);
                            _return = GetDataDrawResultFactory.Create(dataSet);
                        }
                    }
                }
            }
            return _return;
        }

        /// <summary>
        /// Execute draw and create draw exceution.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DrawResult ExecuteDrawDB(DrawRequest request)
        {
            IList<Winner> _winners;
            DrawExecution _execution;
            DrawResult _result;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                // The draw must still be NOT_EXECUTED. Any other status returns
                // DRAW_ALREADY_EXECUTED before anything is written, and the transaction is left
                // without Commit.
                if (GetDrawStatus(request.DrawID, _db_trx.SqlTransaction) != DrawStatus.NOT_EXECUTED)
                {
                    return DrawResultFactory.Create(DrawResultCode.DRAW_ALREADY_EXECUTED);
                }

                // The last execution decides the path. If it is PENDING it is reused as a redraw;
                // any other status makes SaveExecution insert a new execution. With no execution,
                // the factory default is used.
                _execution = GetLastDrawExecutionDB(request.DrawID, _db_trx.SqlTransaction);
                // Exclusions and inclusions change entries only for a PENDING execution. They are
                // applied in this transaction before the draw procedure runs.
                ExcludeOrIncludeEntries(_execution, request.ExcludeWinners, true, _db_trx.SqlTransaction);
                ExcludeOrIncludeEntries(_execution, request.IncludeDiscarded, false, _db_trx.SqlTransaction);
                _winners = GetWinnersDB(request, _db_trx.SqlTransaction);
                // Winners flagged IsToDelete have their entries under the last execution's ID
                // deleted, and they are dropped from the list.
                _winners = DeleteEntryWinner(_execution.ID, _winners, _db_trx.SqlTransaction);
                _result = SaveExecution(request, _execution, _winners, _db_trx.SqlTransaction);

                // Only winners without IsBeforeSave count as new. For example, 3 winners that were
                // all saved before give 0, so the code becomes NO_ENTRIES, yet the saved execution
                // is still committed.
                if ((CountNewWinners(_winners) == 0))
                {
                    _result.Code = DrawResultCode.NO_ENTRIES;
                }

                // One commit covers every write above; an exception before this line leaves all of
                // them uncommitted.
                _db_trx.Commit();
            }
            return _result;
        }

        /// <summary>
        /// Closes out an execution row: it sets the given status, the local time as end time, the
        /// ending user and the total entries, then commits. It returns true after the commit; a
        /// failing command throws rather than returning false. If no row has
        /// request.DrawExecutionID, nothing is updated and it still returns true.
        /// </summary>
        public Boolean ChangeDrawExecutionStatus(StatusRequest request, Bralavia.Constants.Legacy.ElectronicDrawing.ExecutionDrawStatus status)
        {
            Boolean _return = false;

            String _query = @"UPDATE DRAWS_EXECUTIONS      
               SET DE_STATUS = @pStatus  
                  ,DE_DATETIME_END = @pEndDateTime
                  ,DE_USER_ID_END = @pUserID
                  ,DE_TOTAL_ENTRIES = @pTotalEntries
               WHERE DE_ID = @pID 
              ";
            using (DB_TRX _db_trx = new DB_TRX())
            {
                using (SqlCommand _cmd = new SqlCommand(_query, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = status;
                    _cmd.Parameters.Add("@pEndDateTime", SqlDbType.DateTime).Value = DateTime.Now; ;
                    _cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = request.UserID;
                    _cmd.Parameters.Add("@pTotalEntries", SqlDbType.Int).Value = request.TotalEntries;
                    _cmd.Parameters.Add("@pID", SqlDbType.BigInt).Value = request.DrawExecutionID;

                    _cmd.ExecuteNonQuery();
                    _db_trx.Commit();
                    _return = true;
                }
            }
            return _return;
        }


        /// <summary>
        /// Returns the account IDs of one execution's winning entries; an execution with no winners
        /// gives an empty list. The (Int64) cast needs dee_account_id to be non-null in each row.
        /// </summary>
        public IList<Int64> GetWinners(Int64 drawExecutionID)
        {
            IList<Int64> _return = new List<Int64>();
            String _query = @"SELECT dee_account_id
                 FROM draws_executions_entries
                 WHERE dee_draw_executions_id = @pDrawExecutionID AND dee_is_winner = @pIsWinner";

            using (DB_TRX _db_trx = new DB_TRX())
            {
                using (SqlCommand _cmd = new SqlCommand(_query, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _cmd.CommandType = CommandType.Text;
                    _cmd.Parameters.Add("@pDrawExecutionID", SqlDbType.BigInt).Value = drawExecutionID;
                    _cmd.Parameters.Add("@pIsWinner", SqlDbType.Bit).Value = true;

                    using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                    {
                        using (DataTable dataTable = new DataTable())
                        {
                            _adapter.Fill(dataTable);

                            foreach (DataRow _row in dataTable.Rows)
                            {
                                _return.Add((Int64)_row["dee_account_id"]);
                            }
                        }
                    }
                }
            }
            return _return;
        }

        /// <summary>
        /// Return if exist electronic drawing
        /// </summary>
        /// <returns></returns>
        public Boolean ExistElectronicDrawing()
        {
            // True when at least one ELECTRONIC draw is active at the server's GETDATE() time,
            // with start inclusive and end exclusive. For example, a draw from 10:00 to 12:00
            // counts at 10:00 but not at 12:00.
            String _query = @"SELECT COUNT(*)
               FROM DRAWS
               WHERE DR_STARTING_DATE <= GETDATE() 
                 AND                     GETDATE() < DR_ENDING_DATE  
                 AND DR_AUTO_PRINT = @pEntryType
              ";

            using (DB_TRX _db_trx = new DB_TRX())
            {
                using (SqlCommand _cmd = new SqlCommand(_query, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _cmd.Parameters.Add("@pDateNow", SqlDbType.DateTime).Value = DateTime.Now;
                    _cmd.Parameters.Add("@pEntryType", SqlDbType.Int).Value = DrawEntryType.ELECTRONIC;

                    return ((int)_cmd.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Counts the winners not flagged IsBeforeSave, which are the same ones SaveExecution
        /// inserts; for example, 5 winners with 2 flagged gives 3.
        /// </summary>
        private int CountNewWinners(IList<Winner> winners)
        {
            int _return = 0;

            foreach (Winner _winner in winners)
            {
                if (!_winner.IsBeforeSave)
                {
                    _return++;
                }
            }

            return _return;
        }

        private DrawExecution GetDrawExecutionDB(Int64 drawExecutionID, SqlTransaction trx)
        {
            // Starts from the factory default, so an unknown ID yields a default object rather
            // than null; only the first returned row is used.
            DrawExecution _return = DrawExecutionFactory.Create();

            using (SqlCommand _cmd = new SqlCommand("Electronic_GetDrawExecution", trx.Connection, trx))
            {
                _cmd.CommandType = CommandType.StoredProcedure;
                _cmd.Parameters.Add("@pDrawExecutionID", SqlDbType.BigInt).Value = drawExecutionID;

                using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                {
                    using (DataTable dataTable = new DataTable())
                    {
                        _adapter.Fill(dataTable);
                        if (dataTable.Rows.Count > 0)
                        {
                            _return = DrawExecutionFactory.Create(dataTable.Rows[0]);
                        }
                    }
                }
            }
            return _return;
        }

        private DrawExecution GetLastDrawExecutionDB(Int64 drawID, SqlTransaction trx)
        {
            // Follows the same pattern as the by-ID lookup: a default object when the draw has no
            // execution, otherwise the procedure's first row.
            DrawExecution _return = DrawExecutionFactory.Create();

            using (SqlCommand _cmd = new SqlCommand("Electronic_GetLastDrawExecution", trx.Connection, trx))
            {
                _cmd.CommandType = CommandType.StoredProcedure;
                _cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = drawID;

                using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                {
                    using (DataTable dataTable = new DataTable())
                    {
                        _adapter.Fill(dataTable);
                        if (dataTable.Rows.Count > 0)
                        {
                            _return = DrawExecutionFactory.Create(dataTable.Rows[0]);
                        }
                    }
                }
            }
            return _return;
        }

        private int GetTotalEntriesDB(GetTotalEntriesRequest request, SqlTransaction trx)
        {
            int _return;
            using (SqlCommand _cmd = new SqlCommand("Electronic_GetTotalEntries", trx.Connection, trx))
            {
                _cmd.CommandType = CommandType.StoredProcedure;
                _cmd.Parameters.Add("@pExecuteID", SqlDbType.BigInt).Value = request.ExecuteID;
                _cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = request.DrawID;
                _cmd.Parameters.Add("@pOrigenType", SqlDbType.Int).Value = request.OrigenType;

                // ExecuteScalar reads the first column of the first row. The cast needs an int
                // there, and a null result throws.
                _return = (int)_cmd.ExecuteScalar();
            }
            return _return;
        }

        private IList<Winner> GetWinnersDB(DrawRequest request, SqlTransaction trx)
        {

            DataTable _dataTable = new DataTable();
            IList<Winner> _winners;
            // Only the draw ID is sent; each row the procedure returns becomes a Winner through
            // WinnerFactory.
            using (SqlCommand _cmd = new SqlCommand("Electronic_ExecuteDraw", trx.Connection, trx))
            {
                _cmd.CommandType = CommandType.StoredProcedure;
                _cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = request.DrawID;

                using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                {
                    _adapter.Fill(_dataTable);
                    _winners = WinnerFactory.Create(_dataTable);
                }
            }

            return _winners;
        }

        private DrawResult SaveExecution(DrawRequest request, DrawExecution drawExecution, IList<Winner> winners, SqlTransaction trx)
        {
            // _winnerID holds the execution ID that entries are written under. A PENDING
            // execution, say 42, is updated and keeps ID 42; any other status inserts a new
            // execution, and its new identity is used instead.
            Int64 _winnerID = drawExecution.ID;
            if (drawExecution.Status != ExecutionDrawStatus.PENDING)
            {
                _winnerID = InsertExecution(request, trx);
            }
            else
            {
                UpdateExecution(request, drawExecution, trx);
            }

            foreach (Winner _winner in winners)
            {
                // Winners flagged IsBeforeSave are already stored, so only the others are
                // inserted.
                if (!_winner.IsBeforeSave)
                {
                    InsertEntry(_winnerID, _winner, trx);
                }
            }

            // The result is read back from the database, so it lists the execution's stored
            // entries rather than only those inserted in this call.
            DrawResult _return = GetExecutionEntries(_winnerID, trx);
            _return.DrawExecutionID = _winnerID;

            return _return;
        }

        private DrawResult GetExecutionEntries(Int64 executionID, SqlTransaction trx)
        {
            DataTable _dataTable = new DataTable();
            DrawResult _return;

            // The first branch takes entries whose ticket has dt_origin_draw 0, resolves terminal
            // and floor through play_sessions and terminals, and tags them TERMINAL. The second
            // takes dt_origin_draw 1, resolves them through gt_play_sessions and gaming_tables,
            // and tags them GAMING_TABLE. Because WHERE tests dt_origin_draw, an entry with no
            // matching draw_tickets row appears in neither branch. A null floor becomes an empty
            // string.
            String _query = @"SELECT      dee_id                  ExecutionEntryID
	                        ,dee_draw_executions_id  ExecutionID
			                    ,dee_is_winner           IsWinner
			                    ,dee_datetime            ExecutionDateTime
			                    ,ac_account_id           AccountID
			                    ,ac_holder_name          FullName
			                    ,dee_draw_ticket_id      EntryID
			                    ,dt_first_number         FirstNumber
			                    ,dt_last_number          LastNumber
			                    ,dee_play_session_id     PlaySessionID
			                    ,te_terminal_id          TerminalID
			                    ,ISNULL(te_floor_id, '') FloorID 
                          ,@pSourceTerminal         Source
	             FROM        draws_executions_entries
	             LEFT JOIN   accounts ON dee_account_id = ac_account_id 
	             LEFT JOIN   draw_tickets ON dee_draw_ticket_id = dt_id
	             LEFT JOIN   play_sessions ON dee_play_session_id = ps_play_session_id
	             LEFT JOIN   terminals ON ps_terminal_id = te_terminal_id  
	             WHERE       dee_draw_executions_id = @pExecutionID  
                     AND   dt_origin_draw = 0
               
               UNION

               SELECT      dee_id                  ExecutionEntryID
	                        ,dee_draw_executions_id  ExecutionID
			                    ,dee_is_winner           IsWinner
			                    ,dee_datetime            ExecutionDateTime
			                    ,ac_account_id           AccountID
			                    ,ac_holder_name          FullName
			                    ,dee_draw_ticket_id      EntryID
			                    ,dt_first_number         FirstNumber
			                    ,dt_last_number          LastNumber
			                    ,dee_play_session_id     PlaySessionID
			                    ,gt_gaming_table_id          TerminalID
			                    ,ISNULL(gt_floor_id, '') FloorID 
                          ,@pSourceGamingTable      Source
	             FROM        draws_executions_entries
	             LEFT JOIN   accounts ON dee_account_id = ac_account_id 
	             LEFT JOIN   draw_tickets ON dee_draw_ticket_id = dt_id
	             LEFT JOIN   gt_play_sessions ON dee_play_session_id = gtps_play_session_id
	             LEFT JOIN   gaming_tables ON gtps_gaming_table_id = gt_gaming_table_id  
	             WHERE       dee_draw_executions_id = @pExecutionID 
                     AND   dt_origin_draw = 1 ";

            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
                _cmd.Parameters.Add("@pSourceTerminal", SqlDbType.Int).Value = DRAW_OFFER_SOURCE.TERMINAL;
                _cmd.Parameters.Add("@pSourceGamingTable", SqlDbType.Int).Value = DRAW_OFFER_SOURCE.GAMING_TABLE;
                using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                {
                    _adapter.Fill(_dataTable);
                    // DrawResultFactory builds the result from the rows; SaveExecution then sets
                    // DrawExecutionID on it.
                    _return = DrawResultFactory.Create(_dataTable);
                }
            }
            return _return;
        }

        private Int64 InsertExecution(DrawRequest request, SqlTransaction trx)
        {
            // Inserts a new execution in PENDING status with the local time and returns its
            // identity. SCOPE_IDENTITY is cast to BIGINT so that the (Int64) unboxing of the
            // scalar succeeds.
            String _query= @"INSERT INTO DRAWS_EXECUTIONS
                ( DE_DRAW_ID
                 ,DE_USER_ID
                 ,DE_STATUS
                 ,DE_DATETIME)
               VALUES(@pDrawID, @pUserID, @pStatus, @pDateTime)
               SELECT CAST(SCOPE_IDENTITY() AS BIGINT) ID    ";
            Int64 _winnerID;
            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = request.DrawID;
                _cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = request.UserID;
                _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ExecutionDrawStatus.PENDING;
                _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value= DateTime.Now;
                _winnerID= (Int64)_cmd.ExecuteScalar();
            }
            return _winnerID;
        }

        private void UpdateExecution(DrawRequest request, DrawExecution execution, SqlTransaction trx)
        {
            // A redraw keeps the existing execution row and records only the redrawing user, the
            // time and the comment; the status is not changed here.
            String _query = @"UPDATE DRAWS_EXECUTIONS
               SET DE_USER_ID_REDRAW = @pUserID
                  ,DE_DATETIME_REDRAW = @pDateTime
                  ,DE_COMMENT = @pComment
               WHERE DE_ID = @pExecutionID ";
            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = execution.ID;
                _cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value= request.UserID;
                _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = DateTime.Now;
                // A null Comment is written as DBNull, so the parameter is always sent.
                _cmd.Parameters.Add("@pComment", SqlDbType.NVarChar).Value = (object)request.Comment ?? DBNull.Value;
                _cmd.ExecuteNonQuery();
            }
        }

        private void InsertEntry(Int64 executionID, Winner winner, SqlTransaction trx)
        {
            // Every inserted entry is stored as a winner, stamped with the local time and tied to
            // the winner's ticket.
            String _query = @"INSERT INTO DRAWS_EXECUTIONS_ENTRIES
              (DEE_DRAW_EXECUTIONS_ID
              ,DEE_ACCOUNT_ID
              ,DEE_PLAY_SESSION_ID
              ,DEE_IS_WINNER
              ,DEE_DATETIME
              ,DEE_DRAW_TICKET_ID)
             VALUES(@pExecutionID, @pAccountID, @pPlaySessionID, @pIsWinner, @pDateTime, @pEntryID)";
            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
                _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = winner.AccountID;
                // A winner without a play session is stored with a NULL session, so its terminal
                // and floor columns come back null or empty when the entries are read.
                if (!winner.PlaySessionID.HasValue)
                {
                    _cmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = DBNull.Value;
                }
                else
                {
                    _cmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = winner.PlaySessionID;
                }
                
                _cmd.Parameters.Add("@pIsWinner", SqlDbType.Bit).Value = true;
                _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value= DateTime.Now;
                _cmd.Parameters.Add("@pEntryID", SqlDbType.BigInt).Value = winner.EntryID;
                _cmd.ExecuteNonQuery();
            }
        }

        private DrawStatus GetDrawStatus(Int64 drawID, SqlTransaction trx)
        {
            String _query = @"SELECT DR_STATUS
               FROM DRAWS
               WHERE DR_ID = @pDrawID
              ";
            DrawStatus _return;
            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = drawID;
                // If no draw has this ID, ExecuteScalar returns null and the cast throws, so the
                // draw must exist.
                _return= (DrawStatus)_cmd.ExecuteScalar();
            }
            return _return;
        }

        private void ExcludeOrIncludeEntries(DrawExecution execution, IList<Int64> accounts, Boolean isExclude, SqlTransaction trx)
        {
            // Does nothing unless the execution is PENDING and a list is given; an empty list
            // changes no rows. isExclude chooses between marking the account's entries non-winning
            // and deleting them.
            if (execution.Status == ExecutionDrawStatus.PENDING && accounts!=null)
            {
                foreach (Int64 accountID in accounts)
                {
                    if (isExclude)
                    {
                        ExcludeWinners(execution.ID, accountID, trx);
                    }
                    else
                    {
                        IncludeDiscarded(execution.ID, accountID, trx);
                    }
                }
            }
        }

        private IList<Winner> DeleteEntryWinner(Int64 executionID, IList<Winner> winners, SqlTransaction trx)
        {
            // Builds a new list instead of changing the input, deleting the stored entries of each
            // IsToDelete winner. For example, winners A, B (to delete) and C return A and C.
            List<Winner> _return = new List<Winner>();
            foreach (Winner _winner in winners)
            {
                if (_winner.IsToDelete)
                {
                    IncludeDiscarded(executionID, _winner.AccountID, trx);
                }
                else
                {
                    _return.Add(_winner);
                }
            }
            return _return;
        }

        private void IncludeDiscarded(Int64 executionID, Int64 accountID, SqlTransaction trx)
        {
            // Deletes every entry the account has in the execution, not just one.
            String _query = @"DELETE FROM DRAWS_EXECUTIONS_ENTRIES                
               WHERE DEE_DRAW_EXECUTIONS_ID = @pExecutionID AND DEE_ACCOUNT_ID = @pAccountID
              ";

            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
                _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;

                _cmd.ExecuteNonQuery();
            }
        }

        private void ExcludeWinners(Int64 executionID, Int64 accountID, SqlTransaction trx)
        {
            // Keeps the account's entries in the execution but marks each one non-winning and
            // stamps it with the local time.
            String _query= @"UPDATE DRAWS_EXECUTIONS_ENTRIES
                 SET DEE_IS_WINNER = @pIsWinner
                    ,DEE_DATETIME = @pDateTime
               WHERE DEE_DRAW_EXECUTIONS_ID = @pExecutionID AND DEE_ACCOUNT_ID = @pAccountID
              ";
            using (SqlCommand _cmd = new SqlCommand(_query, trx.Connection, trx))
            {
                _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
                _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
                _cmd.Parameters.Add("@pIsWinner", SqlDbType.Bit).Value = false;
                _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = DateTime.Now;

                _cmd.ExecuteNonQuery();
            }
        }


    }
}
