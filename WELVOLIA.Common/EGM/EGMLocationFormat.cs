/*
 * Reads and writes the EGM location format configuration kept in the egm_location_format_config
 * table, storing each part as an Int16 setting paired with a Boolean separator flag. Creating an
 * instance immediately loads the first table row into its properties through a reader and a
 * column-ordinal mapper; when no row is found it only logs and leaves the properties at their
 * defaults. The public methods are thin wrappers over private DB_ methods, and each of those opens
 * its own DB_TRX. Update and insert run the overridden DB_Update and DB_Insert inside that
 * transaction and commit only when those return true.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;



namespace WELVOLIA.Common.EGM
{
  public class EGMLocationFormat : EGMLocationFormatBase
  {
    #region "Constants"
    /// <summary>
    /// Column ordinals into the reader built from DB_GetEGMLocationFormatQuery_Select. Each
    /// constant is the previous one plus one, so together they follow the SELECT list order
    /// exactly, from ELFC_ID at 0 to ELFC_POSITION at 11. Adding or reordering a selected column
    /// means shifting every later constant; otherwise the mapper reads the wrong column or throws
    /// on a type mismatch.
    /// </summary>
    private const Int32 DB_ELFC_ID = 0;
    private const Int32 DB_ELFC_AREA_ID = DB_ELFC_ID + 1; //1
    private const Int32 DB_ELFC_AREA_ID_SEPARATOR = DB_ELFC_AREA_ID + 1; //2 
    private const Int32 DB_ELFC_AREA_NAME = DB_ELFC_AREA_ID_SEPARATOR + 1; //3
    private const Int32 DB_ELFC_AREA_NAME_SEPARATOR = DB_ELFC_AREA_NAME + 1; //4
    private const Int32 DB_ELFC_ZONE = DB_ELFC_AREA_NAME_SEPARATOR + 1; //5
    private const Int32 DB_ELFC_ZONE_SEPARATOR = DB_ELFC_ZONE + 1;//6
    private const Int32 DB_ELFC_BANK_ID = DB_ELFC_ZONE_SEPARATOR + 1;//7
    private const Int32 DB_ELFC_BANK_ID_SEPARATOR = DB_ELFC_BANK_ID + 1;//8
    private const Int32 DB_ELFC_BANK_NAME = DB_ELFC_BANK_ID_SEPARATOR + 1;//9
    private const Int32 DB_ELFC_BANK_NAME_SEPARATOR = DB_ELFC_BANK_NAME + 1;//10
    private const Int32 DB_ELFC_POSITION = DB_ELFC_BANK_NAME_SEPARATOR + 1;//11
    #endregion

    #region "Properties"
    /// <summary>
    /// Each Int16 property is read with GetInt16 and written as a SmallInt parameter, and each
    /// Boolean is read with GetBoolean and written as a Bit parameter. The table's columns must
    /// therefore stay SmallInt and Bit for loading to succeed.
    /// </summary>
    public Int16 AreaId { get; set; }
    public Boolean AreaIdSeparator { get; set; }
    public Int16 AreaName { get; set; }
    public Boolean AreaNameSeparator { get; set; }
    public Int16 Zone { get; set; }
    public Boolean ZoneSeparator { get; set; }
    public Int16 BankId { get; set; }
    public Boolean BankIdSeparator { get; set; }
    public Int16 BankName { get; set; }
    public Boolean BankNameSeparator { get; set; }
    public Int16 Position { get; set; }
    #endregion

    #region "Constructor"
    /// <summary>
    /// The constructor performs a database read. If the table is empty or the read fails, every
    /// setting keeps 0 or false, and Id stays 0 rather than DEFAULT_ID_VALUE because neither
    /// constructor assigns it. The constructor's result is not exposed, so a caller needs
    /// GetEGMLocationFormat to get a success flag.
    /// </summary>
    public EGMLocationFormat()
    {
      if (!this.DB_GetEGMLocationFormat())
      {
        Log.Error("EGMLocationFormat config not found - Will insert config on save");
      }
    }

    #endregion

    #region "Public Methods"
    /// <summary>
    /// Returns EGM Location Format from the DB
    /// </summary>
    /// <returns>True if OK</returns>
    public Boolean GetEGMLocationFormat()
    {
      // Reloads the first table row over the current property values. Returns false when the table
      // is empty, when a column cannot be read, or when any exception occurs.
      return DB_GetEGMLocationFormat();
    }

    /// <summary>
    /// Updates EGM Location Format in the DB
    /// </summary>
    public Boolean UpdateEGMLocationFormat()
    {
     // Writes the current property values to the table and commits. Returns false, without
     // committing, when no row was updated or when DB_Update caught an exception.
     return DB_UpdateEGMLocationFormat();
    }

    /// <summary>
    /// Inserts EGM Location Format in the DB
    /// </summary>
    public Boolean InsertEGMLocationFormat()
    {
      // Adds a new configuration row from the current property values and commits, after which Id
      // holds the new identity value. Returns false, without committing, only when DB_Insert
      // caught an exception.
      return DB_InsertEGMLocationFormat();
    }
    #endregion

    #region "Private Methods"

    /// <summary>
    /// Delegate call to DB Get EGMLocationFormat
    /// </summary>
    private Boolean DB_GetEGMLocationFormat()
    {
      try
      {
        // The transaction only scopes the read and is never committed. The reader, command and
        // transaction are disposed in reverse order as each using block ends, including on the
        // early returns.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(DB_GetEGMLocationFormatQuery_Select(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              // Only the first row is mapped. With an empty table nothing is mapped and the method
              // returns false.
              if (_reader.Read())
              {
                // The mapper assigns properties one by one. When it fails on a later column, the
                // earlier properties already hold the new row's values while the rest keep their
                // old ones.
                if (!DB_EGMLocationFormatDataMapper(this, _reader))
                {
                  return false;;
                }
              }
              else
              {
                return false;
              }
            }
          }

          // Reached only after the first row was mapped without error.
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex); 
      }
      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Select query to get all EGM Location Format 
    //
    //  PARAMS:
    //      - INPUT:
    //          - none 
    //
    //      - OUTPUT:
    //          - Query
    // 
    // RETURNS:
    //      - Query
    // 
    private String DB_GetEGMLocationFormatQuery_Select()
    {
      StringBuilder _sql_str;

      _sql_str = new StringBuilder();

      // The query has no WHERE or ORDER BY, so every row comes back; with several rows, which one
      // the reader sees first is not fixed by SQL. The column order here must match the DB_ELFC_
      // constants.
      _sql_str.AppendLine("  SELECT  ELFC_ID,                    ");
      _sql_str.AppendLine("          ELFC_AREA_ID,               ");
      _sql_str.AppendLine("          ELFC_AREA_ID_SEPARATOR,     ");
      _sql_str.AppendLine("          ELFC_AREA_NAME,             ");
      _sql_str.AppendLine("          ELFC_AREA_NAME_SEPARATOR,   ");
      _sql_str.AppendLine("          ELFC_ZONE,                  ");
      _sql_str.AppendLine("          ELFC_ZONE_SEPARATOR,        ");
      _sql_str.AppendLine("          ELFC_BANK_ID,               ");
      _sql_str.AppendLine("          ELFC_BANK_ID_SEPARATOR,     ");
      _sql_str.AppendLine("          ELFC_BANK_NAME,             ");
      _sql_str.AppendLine("          ELFC_BANK_NAME_SEPARATOR,   ");
      _sql_str.AppendLine("          ELFC_POSITION,              ");
      _sql_str.AppendLine("          ELFC_LAST_UPDATE            ");
      _sql_str.AppendLine("  FROM    egm_location_format_config  ");

      return _sql_str.ToString();
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Data for EGM Location Format
    //
    //  PARAMS:
    //      - INPUT:
    //          - EGMLocationFormat: 
    //          - SqlDataReader: 
    //
    // RETURNS:
    //      - True if mapped
    //
    private Boolean DB_EGMLocationFormatDataMapper(EGMLocationFormat EGMLocationFormat, SqlDataReader SqlReader)
    {
      try
      {
        // Each typed getter throws on a NULL value or a mismatched column type. For example, a
        // NULL in ELFC_ZONE stops mapping right after AreaNameSeparator. The exception is logged
        // below and becomes a false result.
        EGMLocationFormat.Id = SqlReader.GetInt32(DB_ELFC_ID);

        EGMLocationFormat.AreaId = SqlReader.GetInt16(DB_ELFC_AREA_ID);

        EGMLocationFormat.AreaIdSeparator = SqlReader.GetBoolean(DB_ELFC_AREA_ID_SEPARATOR);

        EGMLocationFormat.AreaName = SqlReader.GetInt16(DB_ELFC_AREA_NAME);

        EGMLocationFormat.AreaNameSeparator = SqlReader.GetBoolean(DB_ELFC_AREA_NAME_SEPARATOR);

        EGMLocationFormat.Zone = SqlReader.GetInt16(DB_ELFC_ZONE);

        EGMLocationFormat.ZoneSeparator = SqlReader.GetBoolean(DB_ELFC_ZONE_SEPARATOR);

        EGMLocationFormat.BankId = SqlReader.GetInt16(DB_ELFC_BANK_ID);

        EGMLocationFormat.BankIdSeparator = SqlReader.GetBoolean(DB_ELFC_BANK_ID_SEPARATOR);

        EGMLocationFormat.BankName = SqlReader.GetInt16(DB_ELFC_BANK_NAME);

        EGMLocationFormat.BankNameSeparator = SqlReader.GetBoolean(DB_ELFC_BANK_NAME_SEPARATOR);

        EGMLocationFormat.Position = SqlReader.GetInt16(DB_ELFC_POSITION);

        return true;

      }
      catch (Exception ex)
      {
        Log.Error("Error on DB_EGMLocationFormatDataMapper");
        Log.Exception(ex);
      }

      EGMLocationFormat = null;

      return false;
    }

    /// <summary>
    /// Updates EGM Location Format
    /// </summary>
    private Boolean DB_UpdateEGMLocationFormat()
    {
      // DB_Update runs inside this transaction, and Commit is called only on a true result; on
      // false the transaction is disposed uncommitted. An exception from creating the transaction
      // is not caught here and reaches the caller.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.DB_Update(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();
          return true;
        }
        return false;
      }
    }

    /// <summary>
    ///  Inserts EGM Location Format config
    /// </summary>
    private Boolean DB_InsertEGMLocationFormat()
    {
      // Same pattern as the update: DB_Insert runs inside the transaction, and Commit follows only
      // a true result.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.DB_Insert(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();
          return true;
        }
        return false;
      }
    }


    /// <summary>
    /// Updates configuration of EGM Location Format in the DB
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Int32 _rows;

      try
      {
        _sb = new StringBuilder();

        // The statement has no WHERE clause, so it rewrites every row in the table and _rows
        // equals the table's row count. For example, with two rows _rows is 2: this is logged as
        // an error, yet the method still returns true and the change is committed.
        _sb.AppendLine("UPDATE    EGM_LOCATION_FORMAT_CONFIG                        ");
        _sb.AppendLine("   SET    ELFC_AREA_ID = @pAreaId                           ");
        _sb.AppendLine("          , ELFC_AREA_ID_SEPARATOR = @pAreaIdSeparator      ");
        _sb.AppendLine("          , ELFC_AREA_NAME = @pAreaName                     ");
        _sb.AppendLine("          , ELFC_AREA_NAME_SEPARATOR = @pAreaNameSeparator  ");
        _sb.AppendLine("          , ELFC_ZONE = @pZone                     ");
        _sb.AppendLine("          , ELFC_ZONE_SEPARATOR = @pZoneSeparator  ");
        _sb.AppendLine("          , ELFC_BANK_ID = @pBankId                         ");
        _sb.AppendLine("          , ELFC_BANK_ID_SEPARATOR = @pBankIdSeparator      ");
        _sb.AppendLine("          , ELFC_BANK_NAME = @pBankName                     ");
        _sb.AppendLine("          , ELFC_BANK_NAME_SEPARATOR = @pBankNameSeparator  ");
        _sb.AppendLine("          , ELFC_POSITION = @pPosition                      ");
        // ELFC_LAST_UPDATE is set from the database server's clock, not from the LastUpdate
        // property.
        _sb.AppendLine("          , ELFC_LAST_UPDATE = GETDATE()                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Parameter types are given explicitly, SmallInt for the Int16 settings and Bit for the
          // flags, matching how the mapper reads those columns back.
          _cmd.Parameters.Add("@pAreaId", SqlDbType.SmallInt).Value = this.AreaId;
          _cmd.Parameters.Add("@pAreaIdSeparator", SqlDbType.Bit).Value = this.AreaIdSeparator;
          _cmd.Parameters.Add("@pAreaName", SqlDbType.SmallInt).Value = this.AreaName;
          _cmd.Parameters.Add("@pAreaNameSeparator", SqlDbType.Bit).Value = this.AreaNameSeparator;
          _cmd.Parameters.Add("@pZone", SqlDbType.SmallInt).Value = this.Zone;
          _cmd.Parameters.Add("@pZoneSeparator", SqlDbType.Bit).Value = this.ZoneSeparator;
          _cmd.Parameters.Add("@pBankId", SqlDbType.SmallInt).Value = this.BankId;
          _cmd.Parameters.Add("@pBankIdSeparator", SqlDbType.Bit).Value = this.BankIdSeparator;
          _cmd.Parameters.Add("@pBankName", SqlDbType.SmallInt).Value = this.BankName;
          _cmd.Parameters.Add("@pBankNameSeparator", SqlDbType.Bit).Value = this.BankNameSeparator;
          _cmd.Parameters.Add("@pPosition", SqlDbType.SmallInt).Value = this.Position;

          // Any row count other than one is logged. No row updated is reported to the caller as a
          // failure.
          _rows = _cmd.ExecuteNonQuery();
          if (_rows == 1)
          {
            WELVOLIA.CommonA.Misc.WriteLog(String.Format("EGMLocationFormat.Update - OK"), Log.Type.Message);
          }
          else
          {
            WELVOLIA.CommonA.Misc.WriteLog(String.Format("EGMLocationFormat.Update - ERROR"), Log.Type.Message);
            if (_rows == 0)
            {
              return false;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("EGMLocationFormat.Update - ERROR");
        Log.Exception(ex);
        return false;
      }

      // Returns false after an exception or when no row was updated, so DB_UpdateEGMLocationFormat
      // does not commit then.
      return true;
    }

    /// <summary>
    /// Inserts configuration of EGM Location Format in the DB
    /// </summary>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      SqlParameter _param;
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO    EGM_LOCATION_FORMAT_CONFIG  ");
        _sb.AppendLine("              ( ELFC_AREA_ID                ");
        _sb.AppendLine("              , ELFC_AREA_ID_SEPARATOR      ");
        _sb.AppendLine("              , ELFC_AREA_NAME              ");
        _sb.AppendLine("              , ELFC_AREA_NAME_SEPARATOR    ");
        _sb.AppendLine("              , ELFC_ZONE                   ");
        _sb.AppendLine("              , ELFC_ZONE_SEPARATOR         ");
        _sb.AppendLine("              , ELFC_BANK_ID                ");
        _sb.AppendLine("              , ELFC_BANK_ID_SEPARATOR      ");
        _sb.AppendLine("              , ELFC_BANK_NAME              ");
        _sb.AppendLine("              , ELFC_BANK_NAME_SEPARATOR    ");
        _sb.AppendLine("              , ELFC_POSITION               ");
        _sb.AppendLine("              , ELFC_LAST_UPDATE )          ");
        _sb.AppendLine("      VALUES                                ");
        _sb.AppendLine("              ( @pAreaId                    ");
        _sb.AppendLine("              , @pAreaIdSeparator           ");
        _sb.AppendLine("              , @pAreaName                  ");
        _sb.AppendLine("              , @pAreaNameSeparator         ");
        _sb.AppendLine("              , @pZone                      ");
        _sb.AppendLine("              , @pZoneSeparator             ");
        _sb.AppendLine("              , @pBankId                    ");
        _sb.AppendLine("              , @pBankIdSeparator           ");
        _sb.AppendLine("              , @pBankName                  ");
        _sb.AppendLine("              , @pBankNameSeparator         ");
        _sb.AppendLine("              , @pPosition                  ");
        _sb.AppendLine("              , GETDATE() )                 ");
        // SCOPE_IDENTITY returns the identity value generated by the INSERT above in the same
        // scope, and the output parameter @pId carries it back to the client.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()            ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAreaId", SqlDbType.SmallInt).Value = this.AreaId;
          _cmd.Parameters.Add("@pAreaIdSeparator", SqlDbType.Bit).Value = this.AreaIdSeparator;
          _cmd.Parameters.Add("@pAreaName", SqlDbType.SmallInt).Value = this.AreaName;
          _cmd.Parameters.Add("@pAreaNameSeparator", SqlDbType.Bit).Value = this.AreaNameSeparator;
          _cmd.Parameters.Add("@pZone", SqlDbType.SmallInt).Value = this.Zone;
          _cmd.Parameters.Add("@pZoneSeparator", SqlDbType.Bit).Value = this.ZoneSeparator;
          _cmd.Parameters.Add("@pBankId", SqlDbType.SmallInt).Value = this.BankId;
          _cmd.Parameters.Add("@pBankIdSeparator", SqlDbType.Bit).Value = this.BankIdSeparator;
          _cmd.Parameters.Add("@pBankName", SqlDbType.SmallInt).Value = this.BankName;
          _cmd.Parameters.Add("@pBankNameSeparator", SqlDbType.Bit).Value = this.BankNameSeparator;
          _cmd.Parameters.Add("@pPosition", SqlDbType.SmallInt).Value = this.Position;
          _param = new SqlParameter("@pId", SqlDbType.Int);
          _param.Direction = ParameterDirection.Output;
          _cmd.Parameters.Add(_param);

          if (_cmd.ExecuteNonQuery() == 1)
          {
            // Id changes only when exactly one row was inserted; otherwise it keeps its previous
            // value.
            Id = Convert.ToInt32(_param.Value);
            WELVOLIA.CommonA.Misc.WriteLog(String.Format("EGMLocationFormat.Insert - OK"), Log.Type.Message);
          }
          else
          {
            // Unlike DB_Update, a row count other than one is only logged here, and the method
            // still returns true. DB_InsertEGMLocationFormat therefore commits in that case too.
            WELVOLIA.CommonA.Misc.WriteLog(String.Format("EGMLocationFormat.Insert - ERROR"), Log.Type.Message);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("EGMLocationFormat.Insert - ERROR");
        Log.Exception(ex);
        return false;
      }

      return true;
    }
    #endregion

  }//EGMLocationFormat
}//WELVOLIA.Common.EGM
