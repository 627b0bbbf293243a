/*
 * Reads, updates, deletes and inserts prize ranking rows for gaming-table tournaments, running
 * each statement on the caller's SqlTransaction and its connection. Every public method catches
 * its own exceptions, logs them and reports the outcome as a Boolean, so the caller checks the
 * return value instead of handling exceptions. ReadPrize fills an existing prize object from its
 * matching row through MapperToObject, and UpdateTournamentPrize writes that object back through
 * MapperToBD. The ranking methods take plain ids: they fetch a tournament's ranking as a
 * DataTable, delete one position or a whole tournament's set of entries, and insert new pending
 * entries. Committing or rolling back is left to whoever owns the transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.Common.GamingTablesTournament.SQL;
using GAMING_TABLES_TOURNAMENT_PRIZE_STATUS = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingTablesTournament.DAO
{
  /// <summary>
  /// Holds no state; each call builds, runs and disposes its own command, so one instance can serve
  /// many calls within the same transaction.
  /// </summary>
  public class GamingTablesTournamentPrizesDAO
  {
    /// <summary>
    /// Read Prize
    /// </summary>
    /// <param name="Prize"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean ReadPrize(eGamingTablesTournamentPrize Prize, SqlTransaction SqlTrx)
    {
      // Prize must already carry TournamentId and Ranking as the lookup key. The method returns
      // true whenever the query runs, whether or not a row was found; with no row the object is
      // left as it was passed in.
      try
      {
        using (SqlCommand sql_cmd = new SqlCommand(SQL_GamingTablesTournamentPrizes.GetSQLReadTournamentPrize(), SqlTrx.Connection, SqlTrx))
        {
          sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = Prize.TournamentId;
          sql_cmd.Parameters.Add("@pRanking", SqlDbType.BigInt).Value = Prize.Ranking;

          using(SqlDataReader _sql_reader = sql_cmd.ExecuteReader())
          {
            // Only the first row is mapped; any further rows are ignored.
            if (_sql_reader.Read())
            {
              this.MapperToObject(Prize, _sql_reader);
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Update Tournament Prize
    /// </summary>
    /// <param name="Prize"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean UpdateTournamentPrize(eGamingTablesTournamentPrize Prize, SqlTransaction SqlTrx)
    {
      try
      {
        // The statement text is built from the prize itself, while all its parameters are set
        // afterwards by MapperToBD.
        using (SqlCommand sql_cmd = new SqlCommand(SQL_GamingTablesTournamentPrizes.GetSQLTournamentPrizeUpdate(Prize), SqlTrx.Connection, SqlTrx))
        {
          // MapperToBD clears the command's parameters first, so anything added to sql_cmd before
          // this call would be lost.
          if (!this.MapperToBD(Prize, sql_cmd))
          {
            return false;
          }

          // Exactly one affected row counts as success; an update that matched no prize or more
          // than one row is treated as failure.
          if (sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }         
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("UpdateTournamentPrizeStatus -> {0}", ex.Message));
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Get Ranking result of the tournament
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="Ranking"></param>
    /// <returns></returns>
    public Boolean GetRankingTournament(long TournamentId, SqlTransaction SqlTrx, out DataTable Ranking)
    {
      try
      {
        // The table is created before the query runs, so a successful call with no matching rows
        // yields an empty table rather than null; on an exception Ranking is set to null and false
        // is returned.
        Ranking = new DataTable();

        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLRanking(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

          using(SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(Ranking);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      Ranking = null;
      return false;
    }

    /// <summary>
    /// Delete of the ranking in /n position
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="Ranking"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean DeleteRanking(long TournamentId, int Ranking, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLDeleteRanking(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;
          _sql_cmd.Parameters.Add("@pRanking", SqlDbType.Int).Value = Ranking;

          // Zero deleted rows still counts as success, so deleting a position that does not exist
          // is not an error; only more than one row fails. When false is returned the deletion has
          // already run inside the transaction, so undoing it is up to the caller.
          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            return false;
          }

          return true;
        }
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Delete of all ranking
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean DeleteAllRanking(long TournamentId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLDeleteAllRanking(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

          // The affected row count is ignored, so a tournament with no ranking rows still returns
          // true.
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

    /// <summary>
    /// Delete of all ranking except paid 
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <returns></returns>
    public Boolean DeleteAllRankingExceptPaid(long TournamentId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLDeleteAllRankingExceptPaid(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;
          // The CLOSED status value is passed as @pStatus for the statement to test against; which
          // rows survive depends on that statement.
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.CLOSED;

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

    /// <summary>
    /// Save the ranking
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="AccountId"></param>
    /// <param name="Ranking"></param>
    /// <param name="Amount"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean SaveRanking(long TournamentId, long AccountId, Int32 Ranking, Decimal Amount, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournaments.GetSQLSaveRanking(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pRanking", SqlDbType.Int).Value = Ranking;
          // New entries always start as PENDING, with the award date taken from WGDB.Now.
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.PENDING;
          // Truncates toward zero to two decimal places rather than rounding: 12.345 becomes
          // 1234.5, truncates to 1234, then 12.34; likewise -12.345 becomes -12.34.
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Decimal.Truncate(Amount * 100) / 100;
          _sql_cmd.Parameters.Add("@pAwardDate", SqlDbType.DateTime).Value = WGDB.Now;
          // WGDB.Now is read a second time here, so expiration is PrizeExpirationDays after that
          // reading; with a setting of 30 the prize expires 30 days after it is awarded.
          _sql_cmd.Parameters.Add("@pExpirationDate", SqlDbType.DateTime).Value = WGDB.Now.AddDays(GamingTablesTournamentsManageConfig.PrizeExpirationDays);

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

    #region Privates
    /// <summary>
    /// Map Object with SqlReader
    /// </summary>
    /// <param name="Object"></param>
    /// <param name="Reader"></param>
    /// <returns></returns>
    private Boolean MapperToObject(eGamingTablesTournamentPrize Object, SqlDataReader Reader)
    {
      try
      {
        // Columns are looked up by name, so their order in the result does not matter, but a
        // missing column makes GetOrdinal throw; false is then returned with the object partly
        // filled.
        Object.TournamentId = Reader.GetInt64(Reader.GetOrdinal("GTTP_TOURNAMENT_ID"));
        Object.Ranking = Reader.GetInt32(Reader.GetOrdinal("GTTP_RANKING"));
        Object.Status = (GAMING_TABLES_TOURNAMENT_PRIZE_STATUS)Reader.GetInt32(Reader.GetOrdinal("GTTP_STATUS"));
        Object.Amount = Reader.GetDecimal(Reader.GetOrdinal("GTTP_AMOUNT"));
        Object.AwardDate = Reader.GetDateTime(Reader.GetOrdinal("GTTP_AWARD_DATE"));
        // When the column is NULL, PaymentDate keeps whatever value the object already had instead
        // of being cleared.
        if (!Reader.IsDBNull(Reader.GetOrdinal("GTTP_PAYMENT_DATE")))
        {
          Object.PaymentDate = Reader.GetDateTime(Reader.GetOrdinal("GTTP_PAYMENT_DATE"));
        }
        Object.ExpirationDate = Reader.GetDateTime(Reader.GetOrdinal("GTTP_EXPIRATION_DATE"));
        Object.AccountId = Reader.GetInt64(Reader.GetOrdinal("GTTP_ACCOUNT_ID"));
        // As with PaymentDate, a NULL operation leaves the object's existing OperationId
        // untouched.
        if (!Reader.IsDBNull(Reader.GetOrdinal("GTTP_OPERATION_ID")))
        {
          Object.OperationId = Reader.GetInt64(Reader.GetOrdinal("GTTP_OPERATION_ID"));
        }
        return true;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    private Boolean MapperToBD(eGamingTablesTournamentPrize Object, SqlCommand SqlCmd)
    {
      try
      {
        // Clearing removes any parameters already on the command, so each call leaves exactly this
        // set.
        SqlCmd.Parameters.Clear();

        SqlCmd.Parameters.Add("@pRanking", SqlDbType.Int).Value = Object.Ranking;
        // The status enum is sent as its numeric value under SqlDbType.Int.
        SqlCmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Object.Status;
        SqlCmd.Parameters.Add("@pAmount", SqlDbType.Decimal).Value = Object.Amount;
        SqlCmd.Parameters.Add("@pAwardDate", SqlDbType.DateTime).Value = Object.AwardDate;
        // A prize with no payment date is written as SQL NULL.
        if(Object.PaymentDate.HasValue)
        {
          SqlCmd.Parameters.Add("@pPaymentDate", SqlDbType.DateTime).Value = Object.PaymentDate;
        }
        else
        {
          SqlCmd.Parameters.Add("@pPaymentDate", SqlDbType.DateTime).Value = DBNull.Value;
        }
        SqlCmd.Parameters.Add("@pExpirationDate", SqlDbType.DateTime).Value = Object.ExpirationDate;        
        // An OperationId of -1 is written as SQL NULL; any other value, including 0, is written as
        // it is.
        if (Object.OperationId != -1)
        {
          SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = Object.OperationId;
        }
        else
        {
          SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = DBNull.Value;
        }
        SqlCmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = Object.TournamentId;
        SqlCmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Object.AccountId;

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    #endregion //Privates

  }
}
