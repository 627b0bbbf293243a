/*
 * Loads a player's summary statistics by calling the stored procedure sp_GetPlayerSummaryStats
 * with an account id and a month count. The public method opens a DB_TRX and passes its
 * transaction to the private worker. The worker maps the procedure's first three result sets to
 * the EGM, GT and total tables and reads the two last-visit dates from the first row of the
 * fourth.
 */
namespace WELVOLIA.Common.Entrances
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Database;
  using Bralavia.Logger;

  public static class PlayerSummaryStats
  {
    /// <summary>
    /// Get player summary stats
    /// </summary>
    public static Boolean GetPlayerSummaryStats(long AccountId, int CustomMonths, out DataTable EGMStats, out DataTable GTStats, out DataTable TotalStats, out DateTime? EGMLastVisitDate, out DateTime? GTLastVisitDate)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetPlayerSummaryStats(AccountId, CustomMonths, _db_trx.SqlTransaction, out EGMStats, out GTStats, out TotalStats, out EGMLastVisitDate, out GTLastVisitDate);
      }
    }

    private static Boolean DB_GetPlayerSummaryStats(long AccountId, int CustomMonths, SqlTransaction SqlTrx, out DataTable EGMStats, out DataTable GTStats, out DataTable TotalStats, out DateTime? EGMLastVisitDate, out DateTime? GTLastVisitDate)
    {
      const String PROCEDURE_NAME = "[dbo].[sp_GetPlayerSummaryStats]";
      DataSet _ds = new DataSet();
      String _EGMLastVisitDateString = null;
      String _GTLastVisitDateString = null;

      // Every out parameter is set before the try, so each one has a defined value even when the
      // call fails before it is reached.
      EGMStats = null;
      GTStats = null;
      TotalStats = null;

      EGMLastVisitDate = null;
      GTLastVisitDate = null;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(PROCEDURE_NAME, SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;
          _cmd.Parameters.AddRange(new SqlParameter[] { new SqlParameter() { ParameterName = "@pCustomerId", Value = AccountId, SqlDbType = SqlDbType.BigInt },
                                                      new SqlParameter() { ParameterName = "@pCustomMonths", Value = CustomMonths, SqlDbType = SqlDbType.Int }});
          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.SelectCommand = _cmd;
            _da.Fill(_ds);

            // Result sets are taken by position, so the procedure must return at least four of
            // them in this order, with a row in the fourth; otherwise an index exception goes to
            // the catch. Tables assigned before such an exception stay in their out parameters
            // even though false is returned.
            EGMStats = _ds.Tables[0];
            GTStats = _ds.Tables[1];
            TotalStats = _ds.Tables[2];
            _EGMLastVisitDateString = _ds.Tables[3].Rows[0][0] != DBNull.Value ? _ds.Tables[3].Rows[0][0].ToString() : null;
            _GTLastVisitDateString = _ds.Tables[3].Rows[0][1] != DBNull.Value ? _ds.Tables[3].Rows[0][1].ToString() : null;

            // The first eight characters are read as a four-digit year, a two-digit month and a
            // two-digit day. A shorter or non-numeric string throws, and the method then returns
            // false with this date left null.
            if(!String.IsNullOrEmpty(_EGMLastVisitDateString))
              EGMLastVisitDate = new DateTime( int.Parse(_EGMLastVisitDateString.Substring(0,4)), int.Parse(_EGMLastVisitDateString.Substring(4,2)), int.Parse(_EGMLastVisitDateString.Substring(6,2)));

            if (!String.IsNullOrEmpty(_GTLastVisitDateString))
              GTLastVisitDate = new DateTime(int.Parse(_GTLastVisitDateString.Substring(0, 4)), int.Parse(_GTLastVisitDateString.Substring(4, 2)), int.Parse(_GTLastVisitDateString.Substring(6, 2)));
          }

        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetPlayerSummaryStats: There was an error getting player summary stats");
        Log.Exception(_ex);

        return false;
      }

      return true;
    }
  }
}
