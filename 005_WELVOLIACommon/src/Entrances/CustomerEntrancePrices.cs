/*
 * Reads and writes rows of the CUSTOMER_ENTRANCES_PRICES table, where each row is an entrance
 * price tied to a customer level and carries a default flag and a count of valid gaming days. The
 * two readers build a fixed SELECT, run it inside their own DB_TRX, and fill a named DataTable
 * that is returned through an out parameter. They log errors instead of rethrowing them. The batch
 * writer works the other way: it uses the caller's SqlTransaction and pushes every pending change
 * in a DataTable through one SqlDataAdapter, so committing or rolling back is left to the caller.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using WELVOLIA.Common.Entrances.Entities.Persistence;

namespace WELVOLIA.Common.Entrances
{
  public static class CustomerEntrancePrices
  {
    #region Public Methods

    /// <summary>
    /// Save a customer entrance price
    /// </summary>
    /// <param name="CEPrice"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean Save(CustomerEntrancePrice CEPrice, SqlTransaction SqlTrx)
    {
      return true;
    }

    /// <summary>
    /// Returns a DataTable with the CustomerEntrancePrices up to that customer level
    /// </summary>
    /// <param name="Level"></param>
    /// <param name="DTCuep"></param>
    /// <returns></returns>
    public static Boolean GetCEPricesByLevel(int Level, out DataTable DTCuep)
    {
      // The command text is assembled line by line, and the level filter is added only for a
      // non-negative level.
      StringBuilder _sb_command;

      // The table is created before the try block, so the out parameter is set even if the query
      // fails; in that case the caller gets an empty or partly filled table.
      DTCuep = new DataTable("CUSTOMER_ENTRANCES_PRICES");

      _sb_command = new StringBuilder();
      _sb_command.AppendLine("  SELECT  CUEP_PRICE_ID                                    ");
      _sb_command.AppendLine("        , CUEP_DESCRIPTION                                 ");
      // Casting to DECIMAL(12,2) rounds the price to two decimals in the result, so this column's
      // type can differ from the CUEP_PRICE returned by GetCEPricesToCashier.
      _sb_command.AppendLine("        , CAST(CUEP_PRICE AS DECIMAL(12,2)) AS CUEP_PRICE  ");
      _sb_command.AppendLine("        , CUEP_CUSTOMER_LEVEL                              ");
      _sb_command.AppendLine("        , CUEP_DEFAULT                                     ");
      _sb_command.AppendLine("        , CUEP_VALID_GAMING_DAYS                           ");
      _sb_command.AppendLine("    FROM  CUSTOMER_ENTRANCES_PRICES                        ");
      // A negative level drops the WHERE clause and returns every price. For Level 2 the query
      // keeps levels 2 and below, and the ORDER BY lists the highest level first.
      if (Level >= 0)
      {
        _sb_command.AppendLine(" WHERE  CUEP_CUSTOMER_LEVEL <= @pLevel                   ");
      }
      _sb_command.AppendLine("ORDER BY  CUEP_CUSTOMER_LEVEL DESC                         ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb_command.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The parameter is added under the same condition as the WHERE clause that refers to
            // it, so the two checks must change together.
            if (Level >= 0)
            {
              _cmd.Parameters.Add("@pLevel", SqlDbType.Int).Value = Level;
            }
            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(DTCuep);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed, and the method still returns true below, so a true
        // result does not show that the rows were read.
        Log.Exception(_ex);
      }

      return true;
    }

    /// <summary>
    /// Returns a CustomerEntrancePrice from that CustomerEntrancePriceId
    /// </summary>
    /// <param name="CEPriceId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static CustomerEntrancePrice GetCEPricesById(long CEPriceId, SqlTransaction SqlTrx)
    {
      return new CustomerEntrancePrice();
    }

    /// <summary>
    /// Returns a DataTable with the CustomerEntrancePrices of that customer level and the default ones
    /// </summary>
    /// <param name="Level"></param>
    /// <param name="DTCuep"></param>
    /// <returns></returns>
    public static Boolean GetCEPricesToCashier(int Level, out DataTable DTCuep)
    {
      StringBuilder _sb_command;

      // As above, the out table exists before the query runs, so callers can read it even after a
      // failure.
      DTCuep = new DataTable("CUSTOMER_ENTRANCES_PRICES");

      _sb_command = new StringBuilder();
      _sb_command.AppendLine("  SELECT CUEP_PRICE_ID            ");
      _sb_command.AppendLine("       , CUEP_DESCRIPTION         ");
      _sb_command.AppendLine("       , CUEP_PRICE               ");
      _sb_command.AppendLine("       , CUEP_CUSTOMER_LEVEL      ");
      _sb_command.AppendLine("       , CUEP_DEFAULT             ");
      _sb_command.AppendLine("       , CUEP_VALID_GAMING_DAYS   ");
      _sb_command.AppendLine("  FROM CUSTOMER_ENTRANCES_PRICES  ");
      // This returns rows of the given level plus every row flagged default, whatever its level.
      // For Level 3, a default row stored at level 0 is also returned.
      _sb_command.AppendLine("  WHERE CUEP_CUSTOMER_LEVEL = @pLevel   ");
      _sb_command.AppendLine("     OR CUEP_DEFAULT= 1                 ");
      // Defaults come first, then higher levels, then cheaper prices, then longer validity. The
      // price is not cast here, unlike in GetCEPricesByLevel.
      _sb_command.AppendLine("  ORDER BY CUEP_DEFAULT DESC, CUEP_CUSTOMER_LEVEL DESC, CUEP_PRICE, CUEP_VALID_GAMING_DAYS DESC ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb_command.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The level is always bound here, and a negative value is not treated specially as it
            // is in GetCEPricesByLevel; it is compared like any other level.
            _cmd.Parameters.Add("@pLevel", SqlDbType.Int).Value = Level;
            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(DTCuep);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // As in GetCEPricesByLevel, a failure is only logged, and true is still returned.
        Log.Exception(_ex);
      }

      return true;
    }

    /// <summary>
    /// Updates a CustomerEntrancePrice
    /// </summary>
    /// <param name="CEPrice"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean DBUpdate(CustomerEntrancePrice CEPrice, SqlTransaction SqlTrx)
    {
      return true;
    }

    /// <summary>
    /// Inserts, updates and deletes the CustomerEntrancePrices of the table
    /// </summary>
    /// <param name="CustomerEntrancePrices"></param>
    /// <param name="_sql_trx"></param>
    public static Boolean InsertCustomerEntrancePrices(DataTable CustomerEntrancePrices, SqlTransaction _sql_trx)
    {
      SqlDataAdapter _ad;
      SqlCommand _element;
      StringBuilder _sb;

      try
      {
        // One adapter carries all four commands, and each command is bound to the caller's
        // connection and transaction, which must therefore be open and active.
        _ad = new SqlDataAdapter();

        #region Select

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT * FROM CUSTOMER_ENTRANCES_PRICES WHERE CUEP_PRICE_ID = @pCuepPriceId");

        _element = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx);
        _element.Parameters.Add("@pCuepPriceId", SqlDbType.BigInt);

        _ad.SelectCommand = _element;

        #endregion

        #region Insert

        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   CUSTOMER_ENTRANCES_PRICES   ");
        _sb.AppendLine("             ( CUEP_DESCRIPTION            ");
        _sb.AppendLine("             , CUEP_PRICE                  ");
        _sb.AppendLine("             , CUEP_CUSTOMER_LEVEL         ");
        _sb.AppendLine("             , CUEP_DEFAULT                ");
        _sb.AppendLine("             , CUEP_VALID_GAMING_DAYS      ");
        _sb.AppendLine("             )                             ");
        _sb.AppendLine("      VALUES ( @CuepDescription            ");
        _sb.AppendLine("             , @CuepPrice                  ");
        _sb.AppendLine("             , @CuepCustomerLevel          ");
        _sb.AppendLine("             , @CuepDefault                ");
        _sb.AppendLine("             , @CuepValidGamingDays        ");
        _sb.AppendLine("             )                             ");

        _element = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx);
        // The fourth argument names the source column. For each changed row, the adapter copies
        // that column's value into the parameter, so the DataTable must hold columns with these
        // names.
        _element.Parameters.Add("@CuepDescription", SqlDbType.NVarChar, 50, "cuep_description");
        _element.Parameters.Add("@CuepPrice", SqlDbType.Money, 8, "cuep_price");
        _element.Parameters.Add("@CuepCustomerLevel", SqlDbType.Int, Int32.MaxValue, "cuep_customer_level");
        _element.Parameters.Add("@CuepDefault", SqlDbType.Bit, 1, "cuep_default");
        _element.Parameters.Add("@CuepValidGamingDays", SqlDbType.Int, Int32.MaxValue, "cuep_valid_gaming_days");

        _ad.InsertCommand = _element;

        #endregion

        #region Update

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE    CUSTOMER_ENTRANCES_PRICES                       ");
        _sb.AppendLine("    SET    CUEP_DESCRIPTION        =  @CuepDescription     ");
        _sb.AppendLine("        ,  CUEP_PRICE              =  @CuepPrice           ");
        _sb.AppendLine("        ,  CUEP_CUSTOMER_LEVEL     =  @CuepCustomerLevel   ");
        _sb.AppendLine("        ,  CUEP_DEFAULT            =  @CuepDefault         ");
        _sb.AppendLine("        ,  CUEP_VALID_GAMING_DAYS  =  @CuepValidGamingDays ");
        _sb.AppendLine("  WHERE    CUEP_PRICE_ID           = @pCuepPriceId         ");

        _element = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx);
        // The key parameter takes CUEP_PRICE_ID from the row, so an update or delete reaches only
        // the database row with that id.
        _element.Parameters.Add("@pCuepPriceId", SqlDbType.BigInt, Int32.MaxValue, "CUEP_PRICE_ID");
        _element.Parameters.Add("@CuepDescription", SqlDbType.NVarChar, 50, "cuep_description");
        _element.Parameters.Add("@CuepPrice", SqlDbType.Money, 8, "cuep_price");
        _element.Parameters.Add("@CuepCustomerLevel", SqlDbType.Int, Int32.MaxValue, "cuep_customer_level");
        _element.Parameters.Add("@CuepDefault", SqlDbType.Bit, 1, "cuep_default");
        _element.Parameters.Add("@CuepValidGamingDays", SqlDbType.Int, Int32.MaxValue, "cuep_valid_gaming_days");

        _ad.UpdateCommand = _element;

        #endregion

        #region Delete

        _sb = new StringBuilder();
        _sb.AppendLine(" DELETE                                ");
        _sb.AppendLine("   FROM  CUSTOMER_ENTRANCES_PRICES     ");
        _sb.AppendLine("  WHERE  CUEP_PRICE_ID = @pCuepPriceId ");

        _element = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx);
        // The delete matches on the id alone, so it removes the row whatever its other values are.
        _element.Parameters.Add("@pCuepPriceId", SqlDbType.BigInt, Int32.MaxValue, "CUEP_PRICE_ID");

        _ad.DeleteCommand = _element;

        #endregion

        // Update sends each row according to its RowState: added rows run the INSERT, modified
        // rows the UPDATE and deleted rows the DELETE, while unchanged rows are skipped. Rows sent
        // before a failure have already run inside the caller's transaction.
        _ad.Update(CustomerEntrancePrices);
        return true;
      }
      catch (DBConcurrencyException _ex)
      {
        // A DBConcurrencyException is raised when an UPDATE or DELETE affects no row, for example
        // when the id is gone. It is logged and reported as false like any other error, and
        // rollback is left to the caller.
        Log.Exception(_ex);

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    #endregion
  }
}
