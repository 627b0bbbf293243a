/*
 * Reads and writes the customer entrance price table, whose rows pair a price with a customer
 * level, a default flag, valid gaming days and an accounting price. GetCEPricesToCashier opens its
 * own DB_TRX and fills a DataTable with the prices for one level plus every default row.
 * InsertCustomerEntrancePrices takes a DataTable the caller has edited and writes its added,
 * changed and deleted rows back through one SqlDataAdapter on the caller's transaction, leaving
 * commit or rollback to the caller.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common.Entrances.Entities.Persistence;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Entrances
{
  public static class CustomerEntrancePrices
  {
    public static Boolean Save(CustomerEntrancePrice CEPrice, SqlTransaction SqlTrx)
    {
      return true;
    }

    public static CustomerEntrancePrice GetCEPricesById(Int64 CEPriceId, SqlTransaction SqlTrx)
    {
      CustomerEntrancePrice _cust_ent_price = new CustomerEntrancePrice();

      return _cust_ent_price;
    }

    /// <summary>
    /// DTCuep is created before the query runs, so the caller always receives a table named
    /// CUSTOMER_ENTRANCES_PRICES, which is empty if the query fails. Exceptions are logged and not
    /// rethrown, and the method returns true in every case.
    /// </summary>
    public static Boolean GetCEPricesToCashier(int Level, out DataTable DTCuep)
    {
      DTCuep = new DataTable("CUSTOMER_ENTRANCES_PRICES");

      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine("  SELECT CUEP_PRICE_ID            ");
      _sb.AppendLine("       , CUEP_DESCRIPTION         ");
      _sb.AppendLine("       , CUEP_PRICE               ");
      _sb.AppendLine("       , CUEP_CUSTOMER_LEVEL      ");
      _sb.AppendLine("       , CUEP_DEFAULT             ");
      _sb.AppendLine("       , CUEP_VALID_GAMING_DAYS   ");
      _sb.AppendLine("       , CUEP_ACCOUNTING_PRICE   ");
      _sb.AppendLine("  FROM CUSTOMER_ENTRANCES_PRICES  ");
      _sb.AppendLine("  WHERE CUEP_CUSTOMER_LEVEL = @pLevel   ");
      _sb.AppendLine("     OR CUEP_DEFAULT= 1                 ");
      // Default rows come first, then higher customer levels, then lower prices, then longer
      // validity. For example, with Level 3, a default row at any price comes before a level 3
      // row, and two level 3 rows priced 10 and 20 come out in that order.
      _sb.AppendLine("  ORDER BY CUEP_DEFAULT DESC, CUEP_CUSTOMER_LEVEL DESC, CUEP_PRICE, CUEP_VALID_GAMING_DAYS DESC ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Level is bound as an Int parameter rather than written into the SQL text.
            _sql_cmd.Parameters.Add("@pLevel", System.Data.SqlDbType.Int).Value = Level;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(DTCuep);
            }
          }
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return true;
    }

    public static Boolean DBUpdate(CustomerEntrancePrice CEPrice, SqlTransaction SqlTrx)
    {
      return true;
    }

    /// <summary>
    /// Relies on each row's RowState: the adapter runs the INSERT for Added rows, the UPDATE for
    /// Modified rows and the DELETE for Deleted rows, and skips Unchanged rows. It returns true
    /// when every change was written, and false after logging the first failure; rows written
    /// before that failure remain in _sql_trx until the caller commits or rolls back.
    /// </summary>
    public static Boolean InsertCustomerEntrancePrices(DataTable CustomerEntrancePrices, SqlTransaction _sql_trx)
    {

      try
      {
        SqlDataAdapter _sql_da = new SqlDataAdapter();

        StringBuilder _select = new StringBuilder();
        _select.AppendLine(" SELECT * FROM CUSTOMER_ENTRANCES_PRICES WHERE CUEP_PRICE_ID = @pCuepPriceId");
        SqlCommand _sql_da_insert_command = new SqlCommand(_select.ToString(), _sql_trx.Connection, _sql_trx);
        _sql_da_insert_command.Parameters.Add("@pCuepPriceId", System.Data.SqlDbType.BigInt);
        _sql_da.SelectCommand = _sql_da_insert_command;

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   CUSTOMER_ENTRANCES_PRICES   ");
        _sb.AppendLine("             ( CUEP_DESCRIPTION            ");
        _sb.AppendLine("             , CUEP_PRICE                  ");
        _sb.AppendLine("             , CUEP_CUSTOMER_LEVEL         ");
        _sb.AppendLine("             , CUEP_DEFAULT                ");
        _sb.AppendLine("             , CUEP_VALID_GAMING_DAYS      ");
        _sb.AppendLine("             , CUEP_ACCOUNTING_PRICE       ");
        _sb.AppendLine("             )                             ");
        _sb.AppendLine("      VALUES ( @CuepDescription            ");
        _sb.AppendLine("             , @CuepPrice                  ");
        _sb.AppendLine("             , @CuepCustomerLevel          ");
        _sb.AppendLine("             , @CuepDefault                ");
        _sb.AppendLine("             , @CuepValidGamingDays        ");
        _sb.AppendLine("             , @CuepAccountingPrice        ");
        _sb.AppendLine("             )                             ");
        // The variable is reused, but each assignment creates a new SqlCommand, so the adapter
        // ends up holding three separate insert, update and delete commands.
        _sql_da_insert_command = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx);

        // The fourth argument names the DataTable column that the adapter copies into this
        // parameter for each row, so the table must contain columns with these names.
        _sql_da_insert_command.Parameters.Add("@CuepDescription", SqlDbType.NVarChar, 50, "cuep_description");
        _sql_da_insert_command.Parameters.Add("@CuepPrice", SqlDbType.Money, 8, "cuep_price");
        _sql_da_insert_command.Parameters.Add("@CuepCustomerLevel", SqlDbType.Int, int.MaxValue, "cuep_customer_level");
        _sql_da_insert_command.Parameters.Add("@CuepDefault", SqlDbType.Bit, 1, "cuep_default");
        _sql_da_insert_command.Parameters.Add("@CuepValidGamingDays", SqlDbType.Int, int.MaxValue, "cuep_valid_gaming_days");
        _sql_da_insert_command.Parameters.Add("@CuepAccountingPrice", SqlDbType.Money, 8, "cuep_accounting_price");

        _sql_da.InsertCommand = _sql_da_insert_command;


        StringBuilder _sb_udpate = new StringBuilder();
        _sb_udpate.AppendLine(" UPDATE    CUSTOMER_ENTRANCES_PRICES                       ");
        _sb_udpate.AppendLine("    SET    CUEP_DESCRIPTION        =  @CuepDescription     ");
        _sb_udpate.AppendLine("        ,  CUEP_PRICE              =  @CuepPrice           ");
        _sb_udpate.AppendLine("        ,  CUEP_CUSTOMER_LEVEL     =  @CuepCustomerLevel   ");
        _sb_udpate.AppendLine("        ,  CUEP_DEFAULT            =  @CuepDefault         ");
        _sb_udpate.AppendLine("        ,  CUEP_VALID_GAMING_DAYS  =  @CuepValidGamingDays ");
        _sb_udpate.AppendLine("        ,  CUEP_ACCOUNTING_PRICE   =  @CuepAccountingPrice ");
        _sb_udpate.AppendLine("  WHERE    CUEP_PRICE_ID           = @pCuepPriceId         ");
        _sql_da_insert_command = new SqlCommand(_sb_udpate.ToString(), _sql_trx.Connection, _sql_trx);

        // The row to update is matched by the CUEP_PRICE_ID value held in the DataTable row, so
        // the table must carry that key column even though the INSERT never sets it.
        _sql_da_insert_command.Parameters.Add("@pCuepPriceId", SqlDbType.BigInt, int.MaxValue, "CUEP_PRICE_ID");
        _sql_da_insert_command.Parameters.Add("@CuepDescription", SqlDbType.NVarChar, 50, "cuep_description");
        _sql_da_insert_command.Parameters.Add("@CuepPrice", SqlDbType.Money, 8, "cuep_price");
        _sql_da_insert_command.Parameters.Add("@CuepCustomerLevel", SqlDbType.Int, int.MaxValue, "cuep_customer_level");
        _sql_da_insert_command.Parameters.Add("@CuepDefault", SqlDbType.Bit, 1, "cuep_default");
        _sql_da_insert_command.Parameters.Add("@CuepValidGamingDays", SqlDbType.Int, int.MaxValue, "cuep_valid_gaming_days");
        _sql_da_insert_command.Parameters.Add("@CuepAccountingPrice", SqlDbType.Money, 8, "cuep_accounting_price");

        _sql_da.UpdateCommand = _sql_da_insert_command;



        StringBuilder _sb_delete = new StringBuilder();
        _sb_delete.AppendLine(" DELETE                                ");
        _sb_delete.AppendLine("   FROM  CUSTOMER_ENTRANCES_PRICES     ");
        _sb_delete.AppendLine("  WHERE  CUEP_PRICE_ID = @pCuepPriceId ");
        _sql_da_insert_command = new SqlCommand(_sb_delete.ToString(), _sql_trx.Connection, _sql_trx);

        _sql_da_insert_command.Parameters.Add("@pCuepPriceId", SqlDbType.BigInt, int.MaxValue, "CUEP_PRICE_ID");
        _sql_da.DeleteCommand = _sql_da_insert_command;

        // Update runs one command per changed row and accepts each row's changes once its command
        // succeeds. An UPDATE or DELETE that affects no rows, for example because the id no longer
        // exists, raises DBConcurrencyException and leaves the remaining rows unprocessed.
        _sql_da.Update(CustomerEntrancePrices);


        return true;
      }
      catch (DBConcurrencyException _eb_concurrency_ex)
      {
        Log.Exception(_eb_concurrency_ex);
        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

    }
  }
}
