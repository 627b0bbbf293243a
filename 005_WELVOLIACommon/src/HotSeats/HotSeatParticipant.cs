/*
 * Stores and reads the participants of a hot-seat execution in the HOT_SEATS_PARTICIPANTS table. A
 * participant is built either with -1 placeholders or from an execution plus a play session, then
 * written through Save, which inserts it when IsNew and otherwise only flags its row as the
 * winner. The list query joins participants to their terminal and account rows and then hands the
 * filled table to HotSeatExecution.SetHolderName. Every database method returns false after
 * logging instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeatParticipant : HotSeat
  {
    #region Properties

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

    #endregion

    #region Constructors

    /// <summary>
    /// Uses -1 as "not yet assigned" for the ids, prize type and prize count, empty strings for the
    /// names and WGDB.MinDate for LastUpdate.
    /// </summary>
    public HotSeatParticipant()
    {
      Id = -1L;
      HotSeatId = -1L;
      HotSeatExecutionId = -1L;
      ExecutionDate = WGDB.Now;
      AccountId = -1L;
      TerminalId = -1L;
      PlaySessionId = -1L;
      Winner = false;
      AccountHolder = String.Empty;
      TerminalName = String.Empty;
      PrizeCount = -1;
      this.PrizeType = -1;
      LastUpdate = WGDB.MinDate;
    }

    /// <summary>
    /// Only seven properties are set here, taken from the execution, its hot seat and the play
    /// session; Id, the names and the prize fields keep what the base constructor and the language
    /// defaults give them.
    /// </summary>
    public HotSeatParticipant(HotSeatExecution HotSeatExecution, WELVOLIA.Common.Jackpot.InfoPlaySession PlaySession)
    {
      HotSeatId = HotSeatExecution.HotSeat.Id;
      HotSeatExecutionId = HotSeatExecution.Id;
      ExecutionDate = HotSeatExecution.ExecutionDate;
      AccountId = PlaySession.AccountId;
      TerminalId = PlaySession.TerminalId;
      PlaySessionId = PlaySession.PlaySessionId;
      Winner = false;
    }

    #endregion

    #region Public Methods

    public override Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    }

    /// <summary>
    /// Opens its own DB_TRX and passes its SqlTransaction to the overload below; the transaction
    /// object is disposed as soon as the query returns.
    /// </summary>
    public Boolean DB_GetHotSeatParticipantsToDataTable(Int64 HotSeatExecution, out DataTable Dt)
    {
      using (DB_TRX _db_trx = new DB_TRX(null))
      {
        return DB_GetHotSeatParticipantsToDataTable(HotSeatExecution, _db_trx.SqlTransaction, out Dt);
      }
    }

    /// <summary>
    /// Dt is created before the try block, so callers get a non-null table even when false is
    /// returned, possibly with some rows already filled.
    /// </summary>
    public Boolean DB_GetHotSeatParticipantsToDataTable(Int64 HotSeatExecution, SqlTransaction SqlTrx, out DataTable Dt)
    {
      StringBuilder _sb;

      Dt = new DataTable();
      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("      SELECT   TE_TERMINAL_ID                                  ");
        _sb.AppendLine("             , TE_NAME                                         ");
        _sb.AppendLine("             , TE_FLOOR_ID                                     ");
        _sb.AppendLine("             , AC_HOLDER_NAME                                  ");
        _sb.AppendLine("             , HSW_PLAY_SESSION_ID                             ");
        // Both joins are inner joins, so a participant whose terminal or account row is missing
        // does not appear in the result.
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

        // Runs only after Fill, with the table and the names of its holder-name and play-session
        // columns.
        WELVOLIA.Common.HotSeats.HotSeatExecution.SetHolderName(Dt, "AC_HOLDER_NAME", "HSW_PLAY_SESSION_ID");

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("HotSeatParticipants.DB_GetHotSeatParticipantsToDataTable -> HotSeatExecution: {0}", HotSeatExecution));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// The choice rests on the base class's IsNew, so a participant that already has a row is never
    /// inserted twice.
    /// </summary>
    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      if (IsNew)
      {
        return DB_Insert(SqlTrx);
      }

      return DB_Update(SqlTrx);
    }

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      SqlParameter _param_id;
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("\tINSERT INTO [DBO].[HOT_SEATS_PARTICIPANTS]     ");
        _sb.AppendLine("\t           ([HSW_HOT_SEAT_EXECUTION_ID]        ");
        _sb.AppendLine("\t           ,[HSW_HOT_SEAT_ID]                  ");
        _sb.AppendLine("\t           ,[HSW_ACCOUNT_ID]                   ");
        _sb.AppendLine("\t           ,[HSW_TERMINAL_ID]                  ");
        _sb.AppendLine("\t           ,[HSW_EXECUTION_DATE]               ");
        _sb.AppendLine("\t           ,[HSW_WINNER]                       ");
        _sb.AppendLine("\t           ,[HSW_PRIZE_TYPE]                   ");
        _sb.AppendLine("\t           ,[HSW_PRIZE_COUNT]                  ");
        _sb.AppendLine("\t           ,[HSW_PLAY_SESSION_ID])             ");
        _sb.AppendLine("\t     VALUES                                    ");
        _sb.AppendLine("\t           ( @hot_seat_execution_id            ");
        _sb.AppendLine("\t           , @hot_seat_id                      ");
        _sb.AppendLine("\t           , @account_id                       ");
        _sb.AppendLine("\t           , @terminal_id                      ");
        _sb.AppendLine("\t           , @execution_date                   ");
        _sb.AppendLine("\t           , @winner                           ");
        _sb.AppendLine("\t           , @prize_type                       ");
        _sb.AppendLine("\t           , @prize_count                      ");
        _sb.AppendLine("\t           , @play_session_id)                 ");
        // Runs in the same batch and scope as the INSERT, so SCOPE_IDENTITY returns the identity
        // of this participant row and not one created by a trigger.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          Terminals.ToXml();

          // The Int64 ids are sent as Int parameters, so each must fit in 32 bits; a larger value
          // makes the command throw, and the method logs it and returns false.
          _cmd.Parameters.Add("@hot_seat_execution_id", SqlDbType.Int).Value = HotSeatExecutionId;
          _cmd.Parameters.Add("@hot_seat_id", SqlDbType.Int).Value = HotSeatId;
          _cmd.Parameters.Add("@account_id", SqlDbType.Int).Value = AccountId;
          _cmd.Parameters.Add("@terminal_id", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@execution_date", SqlDbType.DateTime).Value = ExecutionDate;
          _cmd.Parameters.Add("@winner", SqlDbType.Bit).Value = Winner;
          _cmd.Parameters.Add("@prize_type", SqlDbType.Int).Value = this.PrizeType;
          _cmd.Parameters.Add("@prize_count", SqlDbType.Int).Value = PrizeCount;
          _cmd.Parameters.Add("@play_session_id", SqlDbType.Int).Value = PlaySessionId;

          _param_id = new SqlParameter("@pId", SqlDbType.Int);
          _param_id.Direction = ParameterDirection.Output;
          _cmd.Parameters.Add(_param_id);

          // Exactly one row must be inserted; the SET statement does not add to the count, so any
          // other number is treated as failure and Id is left unchanged.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("HotSeatParticipants.DB_Insert -> HotSeatExecutionId: {0}", HotSeatExecutionId));

            return false;
          }

          // Id is set only after a successful insert, so a failed insert leaves the participant
          // still new for a later Save.
          Id = (Int32)_param_id.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("HotSeatParticipants.DB_Insert -> HotSeatExecutionId: {0}", HotSeatExecutionId));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Writes only HSW_WINNER, always as 1, whatever the Winner property holds; no other column of
    /// the row is changed.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("\tUPDATE     [DBO].[HOT_SEATS_PARTICIPANTS]      ");
        _sb.AppendLine("\t   SET     [HSW_WINNER] = 1                    ");
        _sb.AppendLine("\tWHERE      [HSW_ID] = @Id                      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

          // A count other than one, for example when Id matches no row, is logged and reported as
          // false.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("HotSeatParticipants.DB_Update -> HotSeatParticipantId: {0}", Id));

            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("HotSeatParticipants.DB_Update -> HotSeatParticipantId: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion
  }
}
