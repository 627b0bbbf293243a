/*
 * Represents one account's entry in a hot seat draw, tied to a terminal and a play session, and
 * stores it in HOT_SEATS_PARTICIPANTS through the caller's SQL transaction. Save goes through
 * DB_Save. When the inherited IsNew reports a new object it inserts the row; otherwise it runs an
 * update that only flags the stored row as a winner. The insert writes the key fields and reads
 * the generated identity back into Id. The read method joins the participants of one execution
 * with their terminals and accounts into a DataTable. Each database method catches exceptions,
 * logs them and returns false, and leaves commit or rollback to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Jackpot;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.HotSeats
{
    public class HotSeatParticipant : HotSeat
    {
        public Int64 HotSeatId { get; set; }
        public Int64 HotSeatExecutionId { get; set; }
        public DateTime ExecutionDate { get; set; }
        public Int64 AccountId { get; set; }
        public Int64 TerminalId { get; set; }
        public Int64 PlaySessionId { get; set; }
        public Boolean Winner { get; set; }
        public String AccountHolder { get; set; }
        public String TerminalName { get; set; }
        public Int32 PrizeType { get; set; }
        public Int32 PrizeCount { get; set; }
        public DateTime LastUpdate { get; set; }
        
        /// <summary>
        /// Builds an unsaved participant in which -1 marks each id, the prize type and the prize
        /// count as unset, with empty names and the winner flag off.
        /// </summary>
        public HotSeatParticipant()
        {
            this.Id = -1;
            this.HotSeatId = -1;
            this.HotSeatExecutionId = -1;
            this.ExecutionDate = WGDB.Now;
            this.AccountId = -1;
            this.TerminalId = -1;
            this.PlaySessionId = -1;
            this.Winner = false;
            this.AccountHolder = string.Empty;
            this.TerminalName = string.Empty;
            this.PrizeCount = -1;
            this.PrizeType = -1;
            this.LastUpdate = WGDB.MinDate;
        }
        /// <summary>
        /// Copies the hot seat id, execution id and execution date from the execution, and the
        /// account, terminal and play session from the session. Id, the names and the prize fields
        /// are not assigned here, so prize type and count keep the CLR default of 0 rather than the
        /// -1 the parameterless constructor uses, and DB_Insert writes those zeros.
        /// </summary>
        public HotSeatParticipant(HotSeatExecution HotSeatExecution, InfoPlaySession PlaySession)
        {
            this.HotSeatId = HotSeatExecution.HotSeat.Id;
            this.HotSeatExecutionId = HotSeatExecution.Id;
            this.ExecutionDate = HotSeatExecution.ExecutionDate;
            this.AccountId = PlaySession.AccountId;
            this.TerminalId = PlaySession.TerminalId;
            this.PlaySessionId = PlaySession.PlaySessionId;
            this.Winner = false;
        }
        public override bool Save(SqlTransaction SqlTrx)
        {
            return DB_Save(SqlTrx);
        }
        /// <summary>
        /// Chooses insert or update from the inherited IsNew flag. Both paths run on the supplied
        /// transaction and its connection, so the caller must pass an open transaction.
        /// </summary>
        internal override bool DB_Save(SqlTransaction SqlTrx)
        {
            if (this.IsNew)
            {
                return this.DB_Insert(SqlTrx);
            }
            else
            {
                return this.DB_Update(SqlTrx);
            }
        }
        internal override bool DB_Insert(SqlTransaction SqlTrx)
        {
            SqlParameter _param;
            StringBuilder _sb = new StringBuilder();

            try
            {   
                _sb.AppendLine("	INSERT INTO [DBO].[HOT_SEATS_PARTICIPANTS]     ");
                _sb.AppendLine("	           ([HSW_HOT_SEAT_EXECUTION_ID]        ");
                _sb.AppendLine("	           ,[HSW_HOT_SEAT_ID]                  ");
                _sb.AppendLine("	           ,[HSW_ACCOUNT_ID]                   ");
                _sb.AppendLine("	           ,[HSW_TERMINAL_ID]                  ");
                _sb.AppendLine("	           ,[HSW_EXECUTION_DATE]               ");
                _sb.AppendLine("	           ,[HSW_WINNER]                       ");
                _sb.AppendLine("	           ,[HSW_PRIZE_TYPE]                   ");
                _sb.AppendLine("	           ,[HSW_PRIZE_COUNT]                  ");
                _sb.AppendLine("	           ,[HSW_PLAY_SESSION_ID])             ");
                _sb.AppendLine("	     VALUES                                    ");
                _sb.AppendLine("	           ( @hot_seat_execution_id            ");
                _sb.AppendLine("	           , @hot_seat_id                      ");
                _sb.AppendLine("	           , @account_id                       ");
                _sb.AppendLine("	           , @terminal_id                      ");
                _sb.AppendLine("	           , @execution_date                   ");
                _sb.AppendLine("	           , @winner                           ");
                _sb.AppendLine("	           , @prize_type                       ");
                _sb.AppendLine("	           , @prize_count                      ");
                _sb.AppendLine("	           , @play_session_id)                 ");
                _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()               ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    Terminals.ToXml();
                    
                    _cmd.Parameters.Add("@hot_seat_execution_id", SqlDbType.BigInt).Value = HotSeatExecutionId;
                    _cmd.Parameters.Add("@hot_seat_id", SqlDbType.BigInt).Value = HotSeatId;
                    _cmd.Parameters.Add("@account_id", SqlDbType.BigInt).Value = AccountId;
                    _cmd.Parameters.Add("@terminal_id", SqlDbType.Int).Value = TerminalId;
                    _cmd.Parameters.Add("@execution_date", SqlDbType.DateTime).Value = ExecutionDate;
                    _cmd.Parameters.Add("@winner", SqlDbType.Bit).Value = Winner;
                    _cmd.Parameters.Add("@prize_type", SqlDbType.Int).Value = PrizeType;
                    _cmd.Parameters.Add("@prize_count", SqlDbType.Int).Value = PrizeCount;
                    _cmd.Parameters.Add("@play_session_id", SqlDbType.BigInt).Value = PlaySessionId;

                    _param = new SqlParameter("@pId", SqlDbType.BigInt);
                    _param.Direction = ParameterDirection.Output;
                    _cmd.Parameters.Add(_param);

                    // ExecuteNonQuery counts the rows touched by the INSERT, and the SET
                    // assignment adds none. Any result other than 1 means the row was not written,
                    // and Id stays unchanged.
                    if (_cmd.ExecuteNonQuery() != 1)
                    {
                        Log.Error(string.Format("HotSeatParticipants.DB_Insert -> HotSeatExecutionId: {0}", this.HotSeatExecutionId));
                        return false;
                    }
                    // Once the insert succeeds, the output parameter holds a boxed Int64, which
                    // the cast unboxes into Id.
                    this.Id = (long)_param.Value;

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("HotSeatParticipants.DB_Insert -> HotSeatExecutionId: {0}", this.HotSeatExecutionId));
                Log.Exception(_ex);
            }

            return false;
        }
        /// <summary>
        /// The update ignores the Winner property and every other field. It only sets HSW_WINNER to
        /// 1 on the row matching Id, so calling Save on a stored participant always marks it as a
        /// winner.
        /// </summary>
        internal override bool DB_Update(SqlTransaction SqlTrx)
        {
            StringBuilder _sb = new StringBuilder();

            try
            {
                _sb.AppendLine("	UPDATE     [DBO].[HOT_SEATS_PARTICIPANTS]      ");
                _sb.AppendLine("	   SET     [HSW_WINNER] = 1                    ");
                _sb.AppendLine("	WHERE      [HSW_ID] = @Id                      ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@Id", SqlDbType.BigInt).Value = this.Id;

                    // Zero affected rows means no row has this Id; this is logged and returned as
                    // false.
                    if (_cmd.ExecuteNonQuery() != 1)
                    {
                        Log.Error(string.Format("HotSeatParticipants.DB_Update -> HotSeatParticipantId: {0}", this.Id));
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("HotSeatParticipants.DB_Update -> HotSeatParticipantId: {0}", this.Id));
                Log.Exception(_ex);
            }

            return false;
        }
        private bool DB_GetHotSeatParticipants(Int64 HotSeatParticipantId)
        {

            return false;
        }
        /// <summary>
        /// Overload for callers without a transaction: it opens its own DB_TRX, and the using block
        /// disposes it when the query returns.
        /// </summary>
        public bool DB_GetHotSeatParticipantsToDataTable(Int64 HotSeatExecution, out DataTable Dt)
        {
            using (DB_TRX _sql_trx = new DB_TRX())
            {
                return DB_GetHotSeatParticipantsToDataTable(HotSeatExecution, _sql_trx.SqlTransaction, out Dt);
            }
        }
        /// <summary>
        /// Loads terminal id, name, floor, account holder name and play session for every
        /// participant of one execution. The inner joins drop participants whose terminal or
        /// account row does not exist. Dt is assigned before the try, so the out value is never
        /// null, but after a failure it may hold no rows.
        /// </summary>
        public bool DB_GetHotSeatParticipantsToDataTable(Int64 HotSeatExecution, SqlTransaction SqlTrx, out DataTable Dt)
        {
            Dt = new DataTable(); 
            StringBuilder _sb = new StringBuilder();

            try
            {             
                _sb.AppendLine("      SELECT   TE_TERMINAL_ID                                  ");
                _sb.AppendLine("             , TE_NAME                                         ");
                _sb.AppendLine("             , TE_FLOOR_ID                                     ");
                _sb.AppendLine("             , AC_HOLDER_NAME                                  ");
                _sb.AppendLine("             , HSW_PLAY_SESSION_ID                             ");
                _sb.AppendLine("        FROM   HOT_SEATS_PARTICIPANTS H                        ");
                _sb.AppendLine("  INNER JOIN   TERMINALS T                                     ");
                _sb.AppendLine("          ON   T.TE_TERMINAL_ID = H.HSW_TERMINAL_ID            ");
                _sb.AppendLine("  INNER JOIN   ACCOUNTS A                                      ");
                _sb.AppendLine("          ON   A.AC_ACCOUNT_ID = H.HSW_ACCOUNT_ID              ");
                _sb.AppendLine("       WHERE   HSW_HOT_SEAT_EXECUTION_ID = @pHotSeatExecution  ");
                
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pHotSeatExecution", SqlDbType.BigInt).Value = HotSeatExecution;

                    using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
                    {
                        _da.Fill(Dt);
                    }
                }

                // After the fill, the table and the names of its holder-name and play-session
                // columns are passed to HotSeatExecution.SetHolderName, so the column names in the
                // SELECT must match the ones passed here.
                WELVOLIA.Common.HotSeats.HotSeatExecution.SetHolderName(Dt, "AC_HOLDER_NAME", "HSW_PLAY_SESSION_ID");

                return true;
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("HotSeatParticipants.DB_GetHotSeatParticipantsToDataTable -> HotSeatExecution: {0}", HotSeatExecution));
                Log.Exception(_ex);
            }

            return false;
        }

        private bool DB_InsertHotSeatParticipant(HotSeatParticipant HotSeatWinner)
        {
            return false;
        }
        private bool DB_UpdateHotSeatParticipant(Int64 HotSeatParticipantId)
        {
            return false;
        }
    }
}
