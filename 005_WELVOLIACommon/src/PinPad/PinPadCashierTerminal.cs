/*
 * Stores one cashier's PIN pad configuration row in PINPAD_CASHIER_TERMINALS and changes it.
 * DB_Insert adds a row for CashierId, reads the generated key back into Id and commits its own
 * transaction. DB_UpdateById then uses that Id to rewrite port and enabled flag. Both methods
 * stamp the row with WGDB.Now instead of the LastModified property. They log any exception and
 * report failure as false rather than throwing.
 */
#region Usings

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Synchronization;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

#endregion 

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// PinPadCashierTerminal Object
  /// </summary>
  public class PinPadCashierTerminal : IDisposable
  {
    /// <summary>
    /// Each member's number is what gets stored in PCT_PORT, for example COM3 is written as 3 and
    /// USB as 0.
    /// </summary>
    public enum PINPAD_PORT
    {
      USB = 0,
      COM1 = 1,
      COM2 = 2,
      COM3 = 3, 
      COM4 = 4,
      COM5 = 5,
      COM6 = 6,
      COM7 = 7, 
      COM8 = 8, 
      COM9 = 9
    }

    #region Properties

    public int Id { get; set; }

    public int CashierId { get; set; }

    public PinPadType Type { get; set; }

    public PINPAD_PORT Port { get; set; }

    public Boolean Enabled { get; set; }

    /// <summary>
    /// Filled when rows are read back by PinPadCashierTerminals. The write methods store WGDB.Now
    /// in the column and leave this property as it is.
    /// </summary>
    public DateTime LastModified { get; set; }

    #endregion

    #region Methods

    #region Write

    /// <summary>
    /// Creates a new PINPAD_CASHIER_TERMINAL in the database
    /// </summary> 
    public bool DB_Insert()
    {
      try
      {
        StringBuilder _sql_str;

        _sql_str = new StringBuilder();
        _sql_str.AppendLine("  INSERT INTO  PINPAD_CASHIER_TERMINALS ");
        _sql_str.AppendLine("             ( PCT_CASHIER_ID           ");
        _sql_str.AppendLine("             , PCT_TYPE                 ");
        _sql_str.AppendLine("             , PCT_PORT                 ");
        _sql_str.AppendLine("             , PCT_ENABLED              ");
        _sql_str.AppendLine("             , PCT_LAST_MODIFIED )      ");
        _sql_str.AppendLine("      VALUES                            ");
        _sql_str.AppendLine("             ( @pCashierId              ");
        _sql_str.AppendLine("             , @pType                   ");
        _sql_str.AppendLine("             , @pPort                   ");
        _sql_str.AppendLine("             , @pEnabled                ");
        _sql_str.AppendLine("             , @pLastModified )         ");
        // Runs in the same batch as the INSERT, so SCOPE_IDENTITY returns the key generated by
        // this insert and not one from another scope.
        _sql_str.AppendLine("   SET  @pId = SCOPE_IDENTITY()         ");

        // Commit is called only on the success path, so every other way out of this block leaves
        // without committing.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = this.CashierId;
            // The enum values go to the Int parameters as their numbers, matching the integer
            // casts used when the rows are read back.
            _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = this.Type;
            _cmd.Parameters.Add("@pPort", SqlDbType.Int).Value = this.Port;
            _cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = this.Enabled;
            _cmd.Parameters.Add("@pLastModified", SqlDbType.DateTime).Value = WGDB.Now;

            SqlParameter outputParam = _cmd.Parameters.Add("@pId", SqlDbType.Int);
            outputParam.Direction = ParameterDirection.Output;

            // ExecuteNonQuery counts only the INSERT's row, not the SET. Exactly one inserted row,
            // together with an output value, is treated as success.
            if (_cmd.ExecuteNonQuery() == 1            
                && outputParam.Value != null)
            {
              // The unboxing cast needs the output value to be an int, which the Int parameter
              // type gives.
              this.Id = (int)outputParam.Value;

              _db_trx.Commit();
              return true;
            }            
          }
        }
      }
      catch (Exception _ex)
      {
        // Only the CashierId is logged, because Id has not been assigned when an insert fails.
        Log.Error(string.Format("PinPadCashierTerminal.DB_Insert -> CashierId: {0}", CashierId));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Updates Port, Enabled and LastModified by Id from PINPAD_CASHIER_TERMINAL in the database
    /// </summary> 
    public bool DB_UpdateById()
    {
      try
      {
        StringBuilder _sql_str;

        _sql_str = new StringBuilder();
        // PCT_CASHIER_ID and PCT_TYPE are not changed; only port, enabled flag and timestamp are
        // rewritten.
        _sql_str.AppendLine(" UPDATE   PINPAD_CASHIER_TERMINALS ");
        _sql_str.AppendLine("    SET   PCT_PORT = @pPort ");
        _sql_str.AppendLine("        , PCT_ENABLED = @pEnabled ");
        _sql_str.AppendLine("        , PCT_LAST_MODIFIED = @pLastModified ");
        _sql_str.AppendLine("  WHERE   PCT_ID = @pId ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pPort", SqlDbType.Int).Value = this.Port;
            _cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = this.Enabled;
            _cmd.Parameters.Add("@pLastModified", SqlDbType.DateTime).Value = WGDB.Now;
            _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;

            // An Id that matches no row affects 0 rows, so the method returns false without
            // committing.
            if (_cmd.ExecuteNonQuery() == 1)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("PinPadCashierTerminal.DB_UpdateById -> Id: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Empty: the class holds no connections or other resources, so disposing it releases nothing.
    /// </summary>
    public void Dispose()
    {

    }

    #endregion
  }
}
