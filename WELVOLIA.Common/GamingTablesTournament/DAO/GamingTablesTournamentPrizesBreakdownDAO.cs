/*
 * Reads and maintains a tournament's prize breakdown rows, each pairing a ranking with a prize
 * percentage, within the caller's SqlTransaction. The public methods return
 * GAMING_TABLES_TOURNAMENT_OPERATION_RESULT values, OK or ERROR, instead of throwing, after
 * logging any exception. UpdateTournamentPrizes replaces a tournament's breakdown by calling
 * DeleteTournamentPrizes and then the single-entry InsertTournamentPrizes for each item; the list
 * overload of InsertTournamentPrizes does the same without the delete. MapperToObject and
 * MapperToBD convert between result rows or command parameters and the entity.
 */
namespace WELVOLIA.Common.GamingTablesTournament.DAO
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using WELVOLIA.Common.GamingTablesTournament.Entities;
  using WELVOLIA.Common.GamingTablesTournament.SQL;
  using Bralavia.Logger;
  using Bralavia.Constants.Legacy.GamingTablesTournament;

  public class GamingTablesTournamentPrizesBreakdownDAO
  {
    #region PUBLIC 

    /// <summary>
    /// Get object for prize breakdowns 
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="ListPrizesBreakdown"></param>
    /// <returns></returns>
    public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournamentPrizes(Int64 TournamentId, SqlTransaction SqlTrx, out List<eGamingTablesTournamentPrizeBreakdown> ListPrizesBreakdown)
    {

      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournamentPrizesBreakdown.GetSqlReadTournamentPrizes(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            DataTable _result = new DataTable();

            _result.Load(_reader);

            // The list is created only after the query runs, so a tournament with no breakdown
            // yields an empty list and OK, while any exception yields null and ERROR.
            ListPrizesBreakdown = new List<eGamingTablesTournamentPrizeBreakdown>();

            foreach (DataRow _row in _result.Rows)
            {
              eGamingTablesTournamentPrizeBreakdown _breakdown = new eGamingTablesTournamentPrizeBreakdown();

              this.MapperToObject(_breakdown, _row);

              ListPrizesBreakdown.Add(_breakdown);
            }
          }
        }
        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      ListPrizesBreakdown = null;

      return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
    }

    /// <summary>
    /// Delete prize breakdowns
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="SqlTrx"></param>
    public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT DeleteTournamentPrizes(Int64 TournamentId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournamentPrizesBreakdown.GetSqlDeleteTournamentPrizes(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;

          // The affected row count is not checked, so deleting for a tournament with no breakdown
          // rows still returns OK.
          _cmd.ExecuteNonQuery();
        }
        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
    }

    /// <summary>
    /// Update prize breakdowns
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="PrizesBreakdown"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT UpdateTournamentPrizes(Int64 TournamentId, List<eGamingTablesTournamentPrizeBreakdown> PrizesBreakdown, SqlTransaction SqlTrx)
    {
      try
      {
        // Delete runs first and the inserts follow in the same transaction; if an insert fails,
        // the delete and any earlier inserts stay pending in the transaction, and undoing them
        // depends on the caller rolling it back.
        if (DeleteTournamentPrizes(TournamentId, SqlTrx) != GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK)
        {
          return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
        }

        // An empty list leaves the tournament with no breakdown rows and returns OK; a null list
        // throws here, which is logged and returns ERROR.
        foreach (eGamingTablesTournamentPrizeBreakdown _prize_breakdown in PrizesBreakdown)
        {
          if (InsertTournamentPrizes(_prize_breakdown, SqlTrx) != GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK)
          {
            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
          }
        }

        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
    }

    /// <summary>
    /// Insert prize breakdowns
    /// </summary>
    /// <param name="PrizesBreakdown"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT InsertTournamentPrizes(List<eGamingTablesTournamentPrizeBreakdown> PrizesBreakdown, SqlTransaction SqlTrx)
    {
      try
      {
        // Entries are inserted in list order and the first failure ends the loop, leaving earlier
        // inserts in the transaction; an empty list returns OK.
        foreach (eGamingTablesTournamentPrizeBreakdown _prize_breakdown in PrizesBreakdown)
        {
          if (InsertTournamentPrizes(_prize_breakdown, SqlTrx) != GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK)
          {
            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
          }
        }

        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
    }

    /// <summary>
    /// Insert prize breakdown
    /// </summary>
    /// <param name="PrizeBreakdown"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT InsertTournamentPrizes(eGamingTablesTournamentPrizeBreakdown PrizeBreakdown, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournamentPrizesBreakdown.GetSqlInsertTournamentPrizes(), SqlTrx.Connection, SqlTrx))
        {
          // MapperToBD clears the command's parameters and adds the tournament id, ranking and
          // percentage of this one entry.
          MapperToBD(PrizeBreakdown, _cmd);

          // Only more than one affected row gives ERROR; a single row or none returns OK.
          if (_cmd.ExecuteNonQuery() > 1)
          {
            return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
          }
        }
        return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.ERROR;
    }
    #endregion PUBLIC 

    #region PRIVATE 

    /// <summary>
    /// Add the values from database into the object
    /// </summary>
    /// <param name="Object"></param>
    /// <param name="Row"></param>
    /// <returns></returns>
    private Boolean MapperToObject(eGamingTablesTournamentPrizeBreakdown Object, DataRow Row)
    {
      try
      {
        // Direct casts need the columns to come back as bigint, int and decimal; a mismatch or
        // DBNull throws, which is logged and gives false with any earlier fields already set.
        Object.TournamentId = (Int64)Row["GTTPB_TOURNAMENT_ID"];
        Object.Ranking = (Int32)Row["GTTPB_RANKING"];
        Object.PrizePercentage = (Decimal)Row["GTTPB_PRIZE_PERCENTAGE"];

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Add the values from object to sqlcommand
    /// </summary>
    /// <param name="Object"></param>
    /// <param name="SqlCmd"></param>
    /// <returns></returns>
    private Boolean MapperToBD(eGamingTablesTournamentPrizeBreakdown Object, SqlCommand SqlCmd)
    {
      try
      {
        SqlCmd.Parameters.Clear();
        SqlCmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = Object.TournamentId;
        SqlCmd.Parameters.Add("@pRanking", SqlDbType.BigInt).Value = Object.Ranking;
        SqlCmd.Parameters.Add("@pPrizePercentage", SqlDbType.Decimal).Value = Object.PrizePercentage;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }//MapperToBD
    #endregion PRIVATE
  }
}
