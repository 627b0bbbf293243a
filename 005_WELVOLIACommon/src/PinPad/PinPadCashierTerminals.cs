/*
 * Reads and writes the PIN pad rows of one cashier in PINPAD_CASHIER_TERMINALS, selected by the
 * CashierId property, which must be set before any call. Results come back in three forms.
 * DB_GetEnabledList returns a new list. DB_GetByCashierId fills the PinPadTerminals dictionary
 * keyed by PCT_ID. DB_GetDataTableByCashierId fills the PinPads table. DB_Insert and
 * DB_GetByCashierId run on a transaction supplied by the caller. The other methods open their own
 * DB_TRX. Every method catches exceptions, logs them with the cashier id and reports failure as
 * false or as the list built so far.
 */
#region Usings

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Synchronization;
using System.Collections.Generic;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

#endregion 

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// PinPadCashierTerminals Object
  /// </summary>
  public class PinPadCashierTerminals
  {
    #region Properties

    public Int32 CashierId { get; set; }

    /// <summary>
    /// Replaced with a new dictionary at the start of each DB_GetByCashierId call.
    /// </summary>
    public Dictionary<Int32, PinPadCashierTerminal> PinPadTerminals { get; set; }

    /// <summary>
    /// Replaced with a new table each time DB_GetDataTableByCashierId runs.
    /// </summary>
    public DataTable PinPads { get; set; }

    #endregion 

    #region Methods

    #region Write

    /// <summary>
    /// Creates a new database entry in PINPAD_CASHIER_TERMINALS.
    /// </summary> 
    public bool DB_Insert(SqlTransaction transaction)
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
        _sql_str.AppendLine("   SET  @pId = SCOPE_IDENTITY()         ");

        // Runs on the caller's transaction and never commits, so the caller decides whether the
        // row is kept.
        using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), transaction.Connection, transaction))
        {
          _cmd.Parameters.Add("@pCashierId", SqlDbType.NVarChar, 50).Value = CashierId;
          _cmd.Parameters.Add("@pLastModified", SqlDbType.DateTime).Value = WGDB.Now;

          SqlParameter outputParam = _cmd.Parameters.Add("@pId", SqlDbType.BigInt);
          outputParam.Direction = ParameterDirection.Output;

          // The generated id is not stored anywhere, so the method reports only that one row was
          // inserted.
          if (_cmd.ExecuteNonQuery() == 1
              && outputParam.Value != null)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("PinPadCashierTerminals.DB_Insert -> CashierId: {0}", CashierId));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    #region Read

    /// <summary>
    /// Gets a list of PinPadCashierTerminals by CashierId if this one is enabled.
    /// </summary> 
    public List<PinPadCashierTerminal> DB_GetEnabledList()
    {
      // Created before the try block so that callers always get a list, even when the query fails.
      List<PinPadCashierTerminal> enabledPinPads = new List<PinPadCashierTerminal>();

      try
      {
        StringBuilder _sql_str;

        _sql_str = new StringBuilder();
        _sql_str.AppendLine(" SELECT  PCT_ID, PCT_TYPE, PCT_PORT, PCT_ENABLED, PCT_LAST_MODIFIED ");
        _sql_str.AppendLine("   FROM  PINPAD_CASHIER_TERMINALS ");
        // Only rows with PCT_ENABLED = 1 are returned, so PCT_ENABLED is always true in the
        // result.
        _sql_str.AppendLine("  WHERE  PCT_CASHIER_ID = @pId  ");
        _sql_str.AppendLine("    AND  PCT_ENABLED = 1 ");
        
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.CashierId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                PinPadCashierTerminal _pinPad = new PinPadCashierTerminal();

                // Each cast unboxes the column value directly. A NULL or a column of another type
                // throws, and the catch then returns whatever rows were read before that point.
                _pinPad.Id = (Int32)_sql_reader[0];
                // Unboxing an int column into the enum works because the enum's underlying type is
                // int, so stored numbers map straight to members.
                _pinPad.Type = (PinPadType)_sql_reader[1];
                _pinPad.Port = (PinPadCashierTerminal.PINPAD_PORT)_sql_reader[2];
                _pinPad.Enabled = (Boolean)_sql_reader[3];
                _pinPad.LastModified = (DateTime)_sql_reader[4];

                enabledPinPads.Add(_pinPad);
              }

              // A cashier with no enabled rows gets an empty list, not null.
              return enabledPinPads;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("PinPadCashierTerminals.DB_GetEnabledList -> CashierId: {0}", CashierId));
        Log.Exception(_ex);
      }

      return enabledPinPads;
    }

    /// <summary>
    /// Gets a PinPadCashierTerminals by CashierId.
    /// </summary> 
    public bool DB_GetByCashierId(SqlTransaction transaction)
    {
      try
      {
        // The old contents are dropped even when the query later fails, so after a false result
        // the dictionary may be empty or hold only the rows read before the error.
        this.PinPadTerminals = new Dictionary<int, PinPadCashierTerminal>();

        StringBuilder _sql_str;

        _sql_str = new StringBuilder();
        _sql_str.AppendLine("  SELECT   PCT_ID                      ");
        _sql_str.AppendLine("         , PCT_TYPE                    ");
        _sql_str.AppendLine("         , PCT_PORT                    ");
        _sql_str.AppendLine("         , PCT_ENABLED                 ");
        _sql_str.AppendLine("         , PCT_LAST_MODIFIED           ");
        _sql_str.AppendLine("    FROM   PINPAD_CASHIER_TERMINALS    ");
        _sql_str.AppendLine("   WHERE   PCT_CASHIER_ID = @pId       ");

        // Uses the caller's transaction, so the rows read here include changes the caller has made
        // but not yet committed.
        using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), transaction.Connection, transaction))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.CashierId;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // Dictionary.Add throws on a repeated PCT_ID. The catch then turns that into a false
              // result.
              this.PinPadTerminals.Add((Int32)_sql_reader[0], new PinPadCashierTerminal());

              // Each field is set through a lookup by the same key, so the entry added on the line
              // above is the one filled.
              this.PinPadTerminals[(Int32)_sql_reader[0]].Id = (Int32)_sql_reader[0];
              this.PinPadTerminals[(Int32)_sql_reader[0]].Type = (PinPadType)_sql_reader[1];
              this.PinPadTerminals[(Int32)_sql_reader[0]].Port = (PinPadCashierTerminal.PINPAD_PORT)_sql_reader[2];
              this.PinPadTerminals[(Int32)_sql_reader[0]].Enabled = (Boolean)_sql_reader[3];
              this.PinPadTerminals[(Int32)_sql_reader[0]].LastModified = (DateTime)_sql_reader[4];
            }

            // True only when the cashier has at least one row, whatever its enabled state. With no
            // rows the method returns false and the dictionary is empty.
            return this.PinPadTerminals.Count > 0;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("PinPadCashierTerminals.DB_GetByCashierId -> CashierId: {0}", CashierId));
        Log.Exception(_ex);
      }

      return false;
    }    

    /// <summary>
    /// Gets a Boolean to know if exist some PinPadCashierTerminalsEnable by CashierId.
    /// </summary> 
    public bool DB_CheckSomeEnabledByCashierId()
    {
      try
      {
        PinPads = new DataTable();

        StringBuilder _sql_str;

        _sql_str = new StringBuilder();
        // COUNT(1) always returns a single int row, so ExecuteScalar is never null here and the
        // cast to Int32 holds.
        _sql_str.AppendLine(" SELECT  COUNT(1)  ");
        _sql_str.AppendLine("   FROM  PINPAD_CASHIER_TERMINALS ");
        _sql_str.AppendLine("  WHERE  PCT_CASHIER_ID = @pId  ");
        _sql_str.AppendLine("    AND  PCT_ENABLED = 1 ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.CashierId;

            // Any count above zero means the cashier has at least one enabled pad. For example, a
            // count of 2 returns true and a count of 0 returns false.
            if ((Int32)_cmd.ExecuteScalar() > 0)
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("PinPadCashierTerminals.DB_CheckSomeEnabledByCashierId -> CashierId: {0}", CashierId));
        Log.Exception(_ex);
      }

      return false;
    }
 
    /// <summary>
    /// Gets a list of PinPadCashierTerminals by CashierId.
    /// </summary> 
    public bool DB_GetDataTableByCashierId()
    {
      try
      {
        PinPads = new DataTable();

        StringBuilder _sql_str;

        _sql_str = new StringBuilder();
        // The three *_NAME columns come back as empty strings. The query creates these text
        // columns in PinPads but leaves them blank.
        _sql_str.AppendLine("  SELECT  PCT_ID, PCT_TYPE, '' AS PCT_TYPE_NAME, PCT_PORT, '' AS PCT_PORT_NAME, PCT_ENABLED, '' AS PCT_ENABLED_NAME ");
        _sql_str.AppendLine("    FROM  PINPAD_CASHIER_TERMINALS ");
        _sql_str.AppendLine("   WHERE  PCT_CASHIER_ID = @pId ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.CashierId;

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
            {
              // Fill adds one DataTable row per terminal of the cashier, enabled or not.
              _adapter.Fill(PinPads);

              // Returns true even when no rows were found; only an exception gives false.
              return true;
            }                          
          }
        }        
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("PinPadCashierTerminals.DB_GetDataTableByCashierId -> CashierId: {0}", CashierId));
        Log.Exception(_ex);
      }

      return false;
    }    

    #endregion

    #endregion
  }
}
