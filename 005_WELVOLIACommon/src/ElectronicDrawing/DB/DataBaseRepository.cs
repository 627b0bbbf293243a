/*
 * Runs an electronic draw against SQL Server: it reads draw executions and entry totals, picks
 * winners through stored procedures, and records executions and their winning entries. Each public
 * method opens its own DB_TRX and passes that transaction's SqlTransaction to the private helpers,
 * so every command in one call shares one connection and one transaction. Only ExecuteDrawDB and
 * ChangeDrawExecutionStatus call Commit. ExecuteDrawDB checks the draw status, reads the last
 * execution, applies exclusions and inclusions, fetches and filters winners, saves them and reads
 * the entries back, all in that order in one transaction.
 */
namespace WELVOLIA.Common.ElectronicDrawing.DB
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Collections.Generic;
  using WELVOLIA.Common.ElectronicDrawing.Factories;
  using WELVOLIA.Common.ElectronicDrawing.Models;

  /// <summary>
  /// Has no fields, so calls share no state; any state between calls lives only in the database
  /// tables.
  /// </summary>
  public class DataBaseRepository : IDataBaseRepository
  { 

    #region "Public Functions"

    /// <summary>
    /// Get while total of entries of region
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public int GetTotalEntriesDB(GetTotalEntriesRequest request)
    {
      int totalEntries;

      // Read-only: the private overload runs inside this transaction and Commit is never called.
      using (DB_TRX trx = new DB_TRX())
      {
        // The SqlTransaction argument selects the private overload, which runs the
        // Electronic_GetTotalEntries procedure.
        totalEntries = this.GetTotalEntriesDB(request, trx.SqlTransaction);
      }

      return totalEntries;
    }

    /// <summary>
    /// Get entry of Draw
    /// </summary>
    /// <param name="drawExecutionID"></param>
    /// <returns></returns>
    public DrawExecution GetDrawExecutionDB(long drawExecutionID)
    {
      DrawExecution execution;

      using (DB_TRX trx = new DB_TRX())
      {
        // Returns a factory-built default DrawExecution rather than null when the ID has no row.
        execution = this.GetDrawExecutionDB(drawExecutionID, trx.SqlTransaction);
      }

      return execution;
    }

    /// <summary>
    /// Get Last entry of Draw by Draw Id
    /// </summary>
    /// <param name="drawID"></param>
    /// <returns></returns>
    public DrawExecution GetLastDrawExecutionDB(long drawID)
    {
      DrawExecution execution;

      using (DB_TRX trx = new DB_TRX())
      {
        // As with GetDrawExecutionDB, a draw with no execution yields the factory default instead
        // of null.
        execution = this.GetLastDrawExecutionDB(drawID, trx.SqlTransaction);
      }

      return execution;
    }

    /// <summary>
    /// Gets the data to draw
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public GetDataDrawResult GetDataDrawDB(GetDataDrawRequest request)
    {
      GetDataDrawResult results;

      using (DB_TRX trx = new DB_TRX())
      {
        // A DataSet rather than a DataTable is filled, so GetDataDrawResultFactory receives every
        // result set the procedure returns.
        using (SqlCommand sqlCmd = new SqlCommand("Electronic_GetDataDraw", trx.SqlTransaction.Connection, trx.SqlTransaction))
        {
          sqlCmd.CommandType = CommandType.StoredProcedure;
          // request.DrawExecution must be non-null; only its ID is sent.
          sqlCmd.Parameters.Add("@pDrawExecutionID", SqlDbType.BigInt).Value = request.DrawExecution.ID;
          sqlCmd.Parameters.Add("@pOrigen", SqlDbType.Int).Value = request.OrigenType;

          using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
          {
            using (DataSet dt = new DataSet())
            {
              da.Fill(dt);
              results = GetDataDrawResultFactory.Create(dt);
              // Returning from inside the using blocks still disposes the DataSet, adapter,
              // command and transaction; nothing is committed here.
              return results;
            }
          }
        }
      }
    }

    /// <summary>
    /// Execute drawn
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public DrawResult ExecuteDrawDB(DrawRequest request)
    {

      using (DB_TRX trx = new DB_TRX())
      {
        //Get status draw
        DrawStatus status = this.GetDrawStatus(request.DrawID, trx.SqlTransaction);

        // A draw that is not Open ends the call before any write, and Commit is not reached.
        if (status != DrawStatus.Open)
        {
          return DrawResultFactory.Create(DrawResultCode.CloseOrDisableDraw);
        }
        // Get last execution
        DrawExecution execution = this.GetLastDrawExecutionDB(request.DrawID, trx.SqlTransaction);

        // Exclusions run before inclusions, and both only touch the last execution when it is
        // Pending (see ExcludeOrIncludeEntries).
        this.ExcludeOrIncludeEntries(execution, request.ExcludeWinners, true, trx.SqlTransaction);

        this.ExcludeOrIncludeEntries(execution, request.IncludeDiscarded, false, trx.SqlTransaction);

        // Get winners 
        IList<Winner> winners = this.GetWinnersDB(request, trx.SqlTransaction);
        // Deletions use the last execution's ID; when that execution is not Pending, SaveExecution
        // then inserts a new execution, so these deletions hit the older one.
        winners = this.DeleteEntryWinner(execution.ID, winners, trx.SqlTransaction);

        //Save winners to database
        DrawResult result = SaveExecution(request, execution, winners, trx.SqlTransaction);

        // The same filter as the save decides this code: with three winners all marked
        // IsBeforeSave the count is 0, so the code becomes NotFindWinners, yet the execution and
        // its entries are still committed.
        if (this.CountNewWinners(winners) == 0)
        {
          result.Code = DrawResultCode.NotFindWinners;
        }

        // The single commit for the whole draw, so status check, exclusions, deletions, inserts
        // and the read-back all share one transaction.
        trx.Commit();

        return result;
      }
    }

    /// <summary>
    /// Change the Draw execution Status
    /// </summary>
    /// <param name="request"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    public bool ChangeDrawExecutionStatus(StatusRequest request, ExecutionDrawStatus status)
    {
      // Set to true only after ExecuteNonQuery and Commit succeed; an exception there propagates,
      // so the method returns true or throws.
      bool isOk = false;

      // Closes an execution by stamping its end time, ending user and total entries along with the
      // given status.
      String sql = @"UPDATE DRAWS_EXECUTIONS      
               SET DE_STATUS = @pStatus  
                  ,DE_DATETIME_END = @pEndDateTime
                  ,DE_USER_ID_END = @pUserID
                  ,DE_TOTAL_ENTRIES = @pTotalEntries
               WHERE DE_ID = @pID 
              ";

      using (DB_TRX trx = new DB_TRX())
      {
        using (SqlCommand sqlCmd = new SqlCommand(sql, trx.SqlTransaction.Connection, trx.SqlTransaction))
        {
          sqlCmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = status;
          // DateTime.Now is the server's local time, matching the other timestamps written in this
          // class.
          sqlCmd.Parameters.Add("@pEndDateTime", SqlDbType.DateTime).Value = DateTime.Now;
          sqlCmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = request.UserID;
          sqlCmd.Parameters.Add("@pTotalEntries", SqlDbType.Int).Value = request.TotalEntries;
          // If no row has this ID the update affects zero rows and the method still commits and
          // returns true.
          sqlCmd.Parameters.Add("@pID", SqlDbType.BigInt).Value = request.DrawExecutionID;

          sqlCmd.ExecuteNonQuery();
          trx.Commit();

          isOk = true;
        }
      }

      return isOk;
    }

    /// <summary>
    /// Get the winners by DrawExecutionID
    /// </summary>
    /// <param name="drawExecutionID"></param>
    /// <returns></returns>
    public IList<long> GetWinners(long drawExecutionID)
    {
      // Stays empty when the execution has no winning rows, so callers get an empty list, not
      // null.
      IList<long> winners = new List<long>();

      string sql = @"SELECT dee_account_id
                 FROM draws_executions_entries
                 WHERE dee_draw_executions_id = @pDrawExecutionID AND dee_is_winner = @pIsWinner";

      using (DB_TRX trx = new DB_TRX())
      {
        using (SqlCommand sqlCmd = new SqlCommand(sql, trx.SqlTransaction.Connection, trx.SqlTransaction))
        {
          sqlCmd.CommandType = CommandType.Text;
          sqlCmd.Parameters.Add("@pDrawExecutionID", SqlDbType.BigInt).Value = drawExecutionID;
          // Rows whose DEE_IS_WINNER was cleared by ExcludeWinners are left out of this list.
          sqlCmd.Parameters.Add("@pIsWinner", SqlDbType.Bit).Value = true;

          using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
          {
            using (DataTable dt = new DataTable())
            {
              da.Fill(dt);
              foreach(DataRow row in dt.Rows)
              {
                // The unboxing cast needs dee_account_id to come back as a non-null bigint; a
                // DBNull or int value would throw InvalidCastException.
                winners.Add((long)row["dee_account_id"]);
              }
              return winners;
            }
          }
        }
      }
    }

    /// <summary>
    /// Check for electronic drawing
    /// </summary>
    /// <returns></returns>
    public bool ExistElectronicDrawing()
    {
      int totalDraws = 0;
      // Counts draws whose date range contains the current moment and whose DR_AUTO_PRINT equals
      // ELECTRONIC_NO_PRINT.
      string sql = @"SELECT COUNT(*)
               FROM DRAWS
               WHERE DR_STARTING_DATE <= @pDateNow AND DR_ENDING_DATE >= @pDateNow 
                 AND DR_AUTO_PRINT = @pEntryType
              ";
      using (DB_TRX trx = new DB_TRX())
      {
        using (SqlCommand sqlCmd = new SqlCommand(sql, trx.SqlTransaction.Connection, trx.SqlTransaction))
        {
          sqlCmd.Parameters.Add("@pDateNow", SqlDbType.DateTime).Value = DateTime.Now;
          sqlCmd.Parameters.Add("@pEntryType", SqlDbType.Int).Value = DrawEntryType.ELECTRONIC_NO_PRINT;
          // COUNT(*) returns an int, so the unboxing cast matches the scalar's type.
          totalDraws = (int)sqlCmd.ExecuteScalar();
        }
      }

      return totalDraws > 0;
    }
    #endregion

    #region "Private Functions"

    /// <summary>
    /// Count new winners 
    /// </summary>
    /// <param name="winners"></param>
    /// <returns></returns>
    private int CountNewWinners(IList<Winner> winners)
    {
      // Counts winners with IsBeforeSave false; for winners [new, saved before, new] the result is
      // 2.
      int win = 0;

      foreach (Winner winner in winners)
      {
        if (!winner.IsBeforeSave)
        {
          win += 1;
        }
      }

      return win;
    }

    /// <summary>
    /// Get the draw execution
    /// </summary>
    /// <param name="drawExecutionID"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private DrawExecution GetDrawExecutionDB(long drawExecutionID, SqlTransaction trx)
    {
      // Starts from the default execution so a missing ID returns this object instead of null.
      DrawExecution execution = DrawExecutionFactory.Create();

      using (SqlCommand sqlCmd = new SqlCommand("Electronic_GetDrawExecution", trx.Connection, trx))
      {
        sqlCmd.CommandType = CommandType.StoredProcedure;
        sqlCmd.Parameters.Add("@pDrawExecutionID", SqlDbType.BigInt).Value = drawExecutionID;

        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
        {
          using (DataTable dt = new DataTable())
          {
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
              // Only the first row is used if the procedure returns more than one.
              execution = DrawExecutionFactory.Create(dt.Rows[0]);
            }

            return execution;
          }
        }
      }
    }

    /// <summary>
    /// Gets the last draw execution db
    /// </summary>
    /// <param name="drawID"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private DrawExecution GetLastDrawExecutionDB(long drawID, SqlTransaction trx)
    {
      // Same pattern as GetDrawExecutionDB; which execution counts as last is decided inside
      // Electronic_GetLastDrawExecution.
      DrawExecution execution = DrawExecutionFactory.Create();

      using (SqlCommand sqlCmd = new SqlCommand("Electronic_GetLastDrawExecution", trx.Connection, trx))
      {
        sqlCmd.CommandType = CommandType.StoredProcedure;
        sqlCmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = drawID;

        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
        {
          using (DataTable dt = new DataTable())
          {
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
              execution = DrawExecutionFactory.Create(dt.Rows[0]);
            }

            return execution;
          }
        }
      }
    }

    /// <summary>
    /// Gets the total of entries of region 
    /// </summary>
    /// <param name="request"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private int GetTotalEntriesDB(GetTotalEntriesRequest request, SqlTransaction trx)
    {
      int totalEntries;

      using (SqlCommand sqlCmd = new SqlCommand("Electronic_GetTotalEntries", trx.Connection, trx))
      {
        sqlCmd.CommandType = CommandType.StoredProcedure;
        sqlCmd.Parameters.Add("@pExecuteID", SqlDbType.BigInt).Value = request.ExecuteID;
        sqlCmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = request.DrawID;
        sqlCmd.Parameters.Add("@pOrigenType", SqlDbType.Int).Value = request.OrigenType;
        // IncludeWinners is sent as a bit, letting the procedure count or skip entries that
        // already won.
        sqlCmd.Parameters.Add("@pIncludeWinners", SqlDbType.Bit).Value = request.IncludeWinners;

        
        // The cast needs the procedure's first column to be a non-null int; a null scalar would
        // throw.
        totalEntries = (int)sqlCmd.ExecuteScalar();
      }

      return totalEntries;
    }

    /// <summary>
    /// Gets the winners
    /// </summary>
    /// <param name="request"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private IList<Winner> GetWinnersDB(DrawRequest request, SqlTransaction trx)
    {
      IList<Winner> winners;
      DataTable dt = new DataTable();

      // The Electronic_ExecuteDraw procedure picks the winners; WinnerFactory maps its rows,
      // including the IsBeforeSave and IsToDelete flags used later.
      using (SqlCommand sqlCmd = new SqlCommand("Electronic_ExecuteDraw", trx.Connection, trx))
      {
        sqlCmd.CommandType = CommandType.StoredProcedure;
        sqlCmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = request.DrawID;
        sqlCmd.Parameters.Add("@pNumberWinners", SqlDbType.Int).Value = request.NumberWinners;
        // Passed straight to the procedure, which decides whether earlier winners may be picked
        // again.
        sqlCmd.Parameters.Add("@pIncludePreviousWinners", SqlDbType.Bit).Value = request.IncludePreviousWinners;

        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
        {
          da.Fill(dt);
          winners = WinnerFactory.Create(dt);

          return winners;
        }
      }
    }

    /// <summary>
    /// If not exists the execution, then create a new one in other case update the date time
    /// </summary>
    /// <param name="request"></param>
    /// <param name="drawExecution"></param>
    /// <param name="winners"></param>
    /// <param name="trx"></param>
    private DrawResult SaveExecution(DrawRequest request, DrawExecution drawExecution, IList<Winner> winners, SqlTransaction trx)
    {
      long executionID = drawExecution.ID;

      // A Pending last execution is reused and updated as a redraw; any other status (including
      // the factory default) inserts a new Pending execution. Example: last execution ID 40
      // Pending keeps ID 40; otherwise the new identity, say 41, is used for the entries.
      if (drawExecution.Status != ExecutionDrawStatus.Pending)
      {
        executionID = this.InsertExecution(request, trx);
      }
      else
      {
        this.UpdateExecution(request, drawExecution, trx);
      }
      // Winners flagged IsBeforeSave are skipped so an entry already saved is not inserted a
      // second time.
      foreach (Winner winner in winners)
      {
        if (!winner.IsBeforeSave)
        {
          this.InsertEntry(executionID, winner, trx);
        }
      }

      // Reads back all entries of the execution, including earlier winners and rows marked
      // not-winner, so the result shows the full state.
      DrawResult results = GetExecutionEntries(executionID, trx);
      // Set after the factory call so the caller gets the ID actually used, which differs from
      // drawExecution.ID when a new execution was inserted.
      results.DrawExecutionID = executionID;

      return results;
    }

    /// <summary>
    /// Gets the entries of execution 
    /// </summary>
    /// <param name="executionID"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private DrawResult GetExecutionEntries(long executionID, SqlTransaction trx)
    {
      DrawResult results;
      DataTable dt = new DataTable();

      // LEFT JOINs keep each entry even when its account, ticket, play session or terminal row is
      // missing; FloorID becomes an empty string when the terminal has no floor.
      string sql = @"SELECT      dee_id                  ExecutionEntryID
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
	             FROM draws_executions_entries
	             LEFT JOIN accounts ON dee_account_id = ac_account_id 
	             LEFT JOIN draw_tickets ON dee_draw_ticket_id = dt_id
	             LEFT JOIN play_sessions ON dee_play_session_id = ps_play_session_id
	             LEFT JOIN terminals ON ps_terminal_id = te_terminal_id  
	             WHERE dee_draw_executions_id = @pExecutionID ";

      using (SqlCommand sqlCmd = new SqlCommand(sql, trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;

        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
        {
          da.Fill(dt);
          results = DrawResultFactory.Create(dt);

          return results;
        }
      }
    }

    /// <summary>
    /// Insert a new execution
    /// </summary>
    /// <param name="request"></param>
    /// <param name="trx"></param>
    private long InsertExecution(DrawRequest request, SqlTransaction trx)
    {
      long executionID;

      // SCOPE_IDENTITY in the same batch returns the new DE_ID; the BIGINT cast makes the scalar
      // unbox to long.
      using (SqlCommand sqlCmd = new SqlCommand(@"INSERT INTO DRAWS_EXECUTIONS
                ( DE_DRAW_ID
                 ,DE_USER_ID
                 ,DE_STATUS
                 ,DE_DATETIME)
               VALUES(@pDrawID, @pUserID, @pStatus, @pDateTime)
               SELECT CAST(SCOPE_IDENTITY() AS BIGINT) ID    ", trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = request.DrawID;
        sqlCmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = request.UserID;
        // New executions start as Pending, so a later draw call that receives this row as its last
        // execution takes the update branch in SaveExecution.
        sqlCmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ExecutionDrawStatus.Pending;
        sqlCmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = DateTime.Now;
        executionID = (long)sqlCmd.ExecuteScalar();
      }

      return executionID;
    }

    /// <summary>
    /// Update date an the user's id of execution
    /// </summary>
    /// <param name="request"></param>
    /// <param name="execution"></param>
    /// <param name="trx"></param>
    private void UpdateExecution(DrawRequest request, DrawExecution execution, SqlTransaction trx)
    {

      // Writes only the redraw columns and comment; DE_USER_ID and DE_DATETIME from the insert
      // stay as they were.
      using (SqlCommand sqlCmd = new SqlCommand(@"UPDATE DRAWS_EXECUTIONS
               SET DE_USER_ID_REDRAW = @pUserID
                  ,DE_DATETIME_REDRAW = @pDateTime
                  ,DE_COMMENT = @pComment
               WHERE DE_ID = @pExecutionID ", trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = execution.ID;
        sqlCmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = request.UserID;
        sqlCmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = DateTime.Now;
        // A null Comment is written as DBNull, so the parameter is always sent.
        sqlCmd.Parameters.Add("@pComment", SqlDbType.NVarChar).Value = (object)request.Comment ?? DBNull.Value;
        sqlCmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Save the new entry
    /// </summary>
    /// <param name="executionID"></param>
    /// <param name="winner"></param>
    /// <param name="trx"></param>
    private void InsertEntry(long executionID, Winner winner, SqlTransaction trx)
    {
      // Each call inserts one row flagged as a winner with the current time; ExcludeWinners may
      // later clear that flag.
      using (SqlCommand sqlCmd = new SqlCommand(@"INSERT INTO DRAWS_EXECUTIONS_ENTRIES
              (DEE_DRAW_EXECUTIONS_ID
              ,DEE_ACCOUNT_ID
              ,DEE_PLAY_SESSION_ID
              ,DEE_IS_WINNER
              ,DEE_DATETIME
              ,DEE_DRAW_TICKET_ID)
             VALUES(@pExecutionID, @pAccountID, @pPlaySessionID, @pIsWinner, @pDateTime, @pEntryID)", trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
        sqlCmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = winner.AccountID;
        // A missing play session is stored as NULL, which the LEFT JOIN in GetExecutionEntries
        // tolerates.
        if (!winner.PlaySessionID.HasValue)
        {
          sqlCmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = DBNull.Value;
        }
        else
        {
          sqlCmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = winner.PlaySessionID;
        }
        sqlCmd.Parameters.Add("@pIsWinner", SqlDbType.Bit).Value = true;
        sqlCmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = DateTime.Now;
        // EntryID becomes DEE_DRAW_TICKET_ID, the column GetExecutionEntries joins to
        // draw_tickets.
        sqlCmd.Parameters.Add("@pEntryID", SqlDbType.BigInt).Value = winner.EntryID;

        sqlCmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Get the draw status
    /// </summary>
    /// <param name="drawID"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private DrawStatus GetDrawStatus(long drawID, SqlTransaction trx)
    {
      DrawStatus status;

      using (SqlCommand sqlCmd = new SqlCommand(
               @"SELECT DR_STATUS
               FROM DRAWS
               WHERE DR_ID = @pDrawID
              ", trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = drawID;

        // If no draw has this ID, ExecuteScalar returns null and the unboxing cast throws, so
        // ExecuteDrawDB fails before any write; DR_STATUS must be an int column for the enum cast.
        status = (DrawStatus)sqlCmd.ExecuteScalar();
      }

      return status;
    }

    /// <summary>
    /// Exclude or include the accounts in the execution of draw 
    /// </summary>
    /// <param name="execution"></param>
    /// <param name="accounts"></param>
    /// <param name="isExclude"></param>
    /// <param name="trx"></param>
    private void ExcludeOrIncludeEntries(DrawExecution execution, IList<long> accounts, bool isExclude, SqlTransaction trx)
    {
      // Does nothing unless the execution is Pending and a list is given; an empty list is also a
      // no-op.
      if (execution.Status == ExecutionDrawStatus.Pending && accounts != null)
      {
        foreach (long accountID in accounts)
        {
          // isExclude true clears the winner flag and keeps the row; false deletes the account's
          // rows from the execution.
          if (isExclude)
          {
            this.ExcludeWinners(execution.ID, accountID, trx);
          }
          else
          {
            this.IncludeDiscarded(execution.ID, accountID, trx);
          }
        }
      }
    }

    /// <summary>
    /// Delete entry 
    /// </summary>
    /// <param name="executionID"></param>
    /// <param name="winners"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private IList<Winner> DeleteEntryWinner(long executionID, IList<Winner> winners, SqlTransaction trx)
    {
      // Returns a new list: winners flagged IsToDelete have their existing rows for that account
      // deleted and are dropped, the rest keep their order.
      List<Winner> ret = new List<Winner>();
      foreach (Winner winner in winners)
      {
        if (winner.IsToDelete)
        {
          this.IncludeDiscarded(executionID, winner.AccountID, trx);
        }
        else
        {
          ret.Add(winner);
        }
      }

      return ret;
    }

    /// <summary>
    /// Include discarded winners
    /// </summary>
    /// <param name="executionID"></param>
    /// <param name="accountID"></param>
    /// <param name="trx"></param>
    private void IncludeDiscarded(long executionID, long accountID, SqlTransaction trx)
    {

      // Deletes every row of the account in this execution, so an account with two entries loses
      // both.
      using (SqlCommand sqlCmd = new SqlCommand(@"DELETE FROM DRAWS_EXECUTIONS_ENTRIES                
               WHERE DEE_DRAW_EXECUTIONS_ID = @pExecutionID AND DEE_ACCOUNT_ID = @pAccountID
              ", trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
        sqlCmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;

        sqlCmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Exclude winners
    /// </summary>
    /// <param name="executionID"></param>
    /// <param name="accountID"></param>
    /// <param name="trx"></param>
    private void ExcludeWinners(long executionID, long accountID, SqlTransaction trx)
    {

      // The row stays in the table with DEE_IS_WINNER false and a fresh timestamp, so
      // GetExecutionEntries still returns it while GetWinners leaves it out.
      using (SqlCommand sqlCmd = new SqlCommand(
        @"UPDATE DRAWS_EXECUTIONS_ENTRIES
                 SET DEE_IS_WINNER = @pIsWinner
                    ,DEE_DATETIME = @pDateTime
               WHERE DEE_DRAW_EXECUTIONS_ID = @pExecutionID AND DEE_ACCOUNT_ID = @pAccountID
              ", trx.Connection, trx))
      {
        sqlCmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = executionID;
        sqlCmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
        sqlCmd.Parameters.Add("@pIsWinner", SqlDbType.Bit).Value = false;
        sqlCmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = DateTime.Now;

        sqlCmd.ExecuteNonQuery();
      }
    }

    #endregion
  }
}
