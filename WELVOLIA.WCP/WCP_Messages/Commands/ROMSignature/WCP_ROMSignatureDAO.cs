/*
 * Reads and writes ROM software validation records and terminal authentication fields inside a
 * caller-supplied SQL transaction, using the SQL text from ROMSignatureSQL. Each public method
 * builds a command on the transaction's connection and lets MapperToBD bind only the parameters
 * selected by its flags and arguments. It then runs the command and maps any rows back through
 * MapperToObject or smaller mappers that read columns by position. Failures are logged and
 * reported as a false return instead of an exception. Creating a validation first makes sure the
 * terminal has a seed, generating and storing a random one when it has none, and then inserts the
 * validation row from the terminal's data.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;
using WELVOLIA.Common;
using Log = Bralavia.Logger.Log;


namespace WELVOLIA.WCP.WCP_Messages.Commands.ROMSignature
{
  /// <summary>
  /// Carries one SOFTWARE_VALIDATIONS row. Nullable columns are held as sentinel values (-1, an
  /// empty string, 1 January 1900) rather than as nullable types.
  /// </summary>
  public class eROMSignature
  {
    public Int64 ValidationId { get; set; }
    public DateTime Inserted { get; set; }
    public Int32 TerminalId { get; set; }
    /// <summary>
    /// -1 stands for a NULL method: MapperToObject reads NULL as -1, and MapperToBD writes -1 back
    /// as DBNull.
    /// </summary>
    public Int32 Method { get; set; }
    public string Seed { get; set; }
    public string ExpectedSignature { get; set; }
    public Int32 Status { get; set; }
    public DateTime LastRequest { get; set; }
    /// <summary>
    /// Uses the same -1-for-NULL convention as Method.
    /// </summary>
    public Int32 ReceivedStatus { get; set; }
    public string ReceivedSignature { get; set; }
    /// <summary>
    /// A NULL receive time is read as 1 January 1900.
    /// </summary>
    public DateTime ReceivedDateTime { get; set; }
  }

  public class ROMSignatureDAO
  {
    // Software_Validations SQL indexes
    const int SQL_COLUMN_SVAL_VALIDATION_ID = 0;
    /// <summary>
    /// These positions must match the column order of the two full SELECTs in ROMSignatureSQL,
    /// since the reader is indexed by number.
    /// </summary>
    const int SQL_COLUMN_SVAL_INSERTED = 1;
    const int SQL_COLUMN_SVAL_TERMINAL_ID = 2;
    const int SQL_COLUMN_SVAL_METHOD = 3;
    const int SQL_COLUMN_SVAL_SEED = 4;
    const int SQL_COLUMN_SVAL_EXPECTED_SIGNATURE = 5;
    const int SQL_COLUMN_SVAL_STATUS = 6;
    const int SQL_COLUMN_SVAL_LAST_REQUEST = 7;
    const int SQL_COLUMN_SVAL_RECEIVED_STATUS = 8;
    const int SQL_COLUMN_SVAL_RECEIVED_SIGNATURE = 9;
    const int SQL_COLUMN_SVAL_RECEIVED_DATETIME = 10;

    //Terminals SQL indexes
    const int SQL_COLUMN_TE_AUTHENTICATION_SEED = 0;

    /// <summary>
    /// The command is built from the transaction, so a null transaction ends in the catch and
    /// returns false. Only the first row is mapped. When no row exists, the method returns false
    /// with SWInfo left as an empty new object; when mapping fails or an exception is caught,
    /// SWInfo is null.
    /// </summary>
    public Boolean GetSoftwareValidationById(Int64 ValidationId, SqlTransaction SqlTrx, out eROMSignature SWInfo)
    {
      try
      {
        SWInfo = new eROMSignature();

        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.GetSQLSoftwareValidationById(), SqlTrx.Connection, SqlTrx))
        {
          // Only the validation id is bound; -1 for the terminal id and an empty seed keep
          // MapperToBD from adding those parameters.
          if (!this.MapperToBD(_sql_cmd, ValidationId, -1, string.Empty, null, false,false, false, false))
          {
            return false;
          }

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              Log.Error(string.Format("Error in GetSoftwareValidationById: No results found for ValidationId: {0}", ValidationId));
              return false;
            }

            if (!this.MapperToObject(_reader, out SWInfo))
            {
              Log.Error(string.Format("Error in GetSoftwareValidationById: Can't map to object for ValidationId: {0}", ValidationId));
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      SWInfo = null;
      return false;
    } // GetSoftwareValidationById


    /// <summary>
    /// ValidationId stays -1 unless a row is found and its first column maps as a 64-bit integer. A
    /// terminal with no validations is logged and returns false.
    /// </summary>
    public Boolean GetSoftwareValidationId(Int32 TerminalId, SqlTransaction SqlTrx, out Int64 ValidationId)
    {
      ValidationId = -1;
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.GetSQLSoftwareValidationId(), SqlTrx.Connection, SqlTrx))
        {
          if (!this.MapperToBD(_sql_cmd, -1, TerminalId, string.Empty, null, false,  false, false, false))
          {
            return false;
          }

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              Log.Error(string.Format("Error in GetSoftwareValidationId: No results found for TerminalId: {0}", TerminalId));
              return false;
            }

            if (!this.MapperValidationId(_reader, out ValidationId))
            {
              Log.Error(string.Format("Error in GetSoftwareValidationById: Can't map to ValidationId for TerminalId: {0}", TerminalId));
              return false;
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
    } // GetSoftwareValidationId

    /// <summary>
    /// An empty result returns true with an empty list. The query filters on the pending status,
    /// which MapperToBD binds through the CheckSoftwareValidations flag.
    /// </summary>
    public Boolean GetSoftwareValidations(SqlTransaction SqlTrx, out List<eROMSignature> ListROM)
    {
      try
      {
        ListROM = new List<eROMSignature>();

        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.GetSQLSoftwareValidations(), SqlTrx.Connection, SqlTrx))
        {
          if (!this.MapperToBD(_sql_cmd, -1, -1, string.Empty, null, false, false, true, false))
          {
            return false;
          }

         

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {

              eROMSignature _ROMSignature;
              if (!this.MapperToObject(_reader, out _ROMSignature))
              {
                Log.Error(string.Format("Error in GetSoftwareValidations: Can't map to ROMSignature for TerminalId: {0}", _ROMSignature.TerminalId));
                return false;
              }

              ListROM.Add(_ROMSignature);
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      ListROM = null;
      return false;
    }

    /// <summary>
    /// Relies on SWInfo carrying the -1 and empty-string sentinels from MapperToObject. MapperToBD
    /// turns these back into NULLs for the received status, received signature and expected
    /// signature.
    /// </summary>
    public Boolean UpdateSoftwareValidationInfo(eROMSignature SWInfo, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.UpdateSQLSoftwareValidation(), SqlTrx.Connection, SqlTrx))
        {
          if (!this.MapperToBD(_sql_cmd, -1, -1, string.Empty, SWInfo, false, true, false, false))
          {
            return false;
          }

          // Zero affected rows, as for an unknown id, still returns true; only a count above one
          // is reported as a failure.
          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(string.Format("Error in UpdateSoftwareValidationInfo: Cannot update ValidationId: {0}", SWInfo.ValidationId));
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // UpdateSoftwareValidationInfo

    /// <summary>
    /// Stores the terminal's authentication state from a validation record. The signature written
    /// is the received signature, not the expected one, and a Method of -1 clears the method to
    /// NULL.
    /// </summary>
    public Boolean UpdateTerminalInfo(eROMSignature SWInfo, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.UpdateSQLTerminals(), SqlTrx.Connection, SqlTrx))
        {
          if (!this.MapperToBD(_sql_cmd, -1, SWInfo.TerminalId, string.Empty, SWInfo, true, false, false, false))
          {
            return false;
          }

          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(string.Format("Error in UpdateTerminalInfo: Cannot update TerminalId: {0}", SWInfo.TerminalId));
            return false;
          }

        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // UpdateTerminalInfo

    /// <summary>
    /// Runs these steps in order within one transaction: read the terminal's seed, generate one if
    /// it is empty, write it back to the terminal, then insert the validation. Because the INSERT
    /// prefers the terminal's stored seed, writing it first makes the validation use the same seed
    /// the terminal now holds.
    /// </summary>
    public Boolean InsertSoftwareValidationInfo(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      try
      {
        string _seed;
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.InsertSQLSoftwareValidationInfo(), SqlTrx.Connection, SqlTrx))
        {
          // A failed read is only logged; the seed is then empty, and the next step generates a
          // new one.
          if(!this.GetSeedFromTerminal(SqlTrx, TerminalId, out _seed))
          {
            Log.Error(string.Format("Error in InsertSoftwareValidationInfo: Cannot get Seed from Terminals for TerminalId: {0}", TerminalId));
          }
          if(string.IsNullOrEmpty(_seed))
          {
            _seed = this.GenerateRandomSeed();
          }
          if(!this.UpdateSeedTerminal(SqlTrx, TerminalId, _seed))
          {
            Log.Error(string.Format(
              "Error in InsertSoftwareValidationInfo: Cannot update in Terminals Seed: {0} for TerminalId: {1}",
              _seed, TerminalId));
            return false;
          }

          // Passing a non-empty seed is what makes MapperToBD add the pending status, the method,
          // the random seed and the output id parameter that the INSERT text needs.
          if (!this.MapperToBD(_sql_cmd, -1, TerminalId, _seed, null, false, false, false, false))
          {
            return false;
          }

          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(string.Format("Error in InsertSoftwareValidationInfo: Cannot insert new SoftwareValidation for TerminalId: {0}", TerminalId));
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // InsertSoftwareValidationInfo

    #region "Private Methods"
    /// <summary>
    /// Mapper eROMSignature To Bd Object 
    /// </summary>
    private Boolean MapperToBD(SqlCommand SqlCmd, Int64 ValidationId, Int32 TerminalId, String Seed, eROMSignature SwInfo,
      bool UpdateTerminals, bool UpdateSoftwareValidations, bool CheckSoftwareValidations, bool UpdateSeed)
    {
      // Each parameter group is added only when its trigger applies: an id above -1, a non-empty
      // seed (or UpdateSeed), or its own flag. Three groups add @pStatus, and each caller shown
      // combines its inputs so that only one of them does.
      try
      {
        if (ValidationId > -1)
        {
          SqlCmd.Parameters.Add("@pValidationId", System.Data.SqlDbType.BigInt).Value = ValidationId;
        }

        if(TerminalId > -1)
        {
          SqlCmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int).Value = TerminalId;
        }

        // UpdateSeed forces the seed parameter even when the seed is empty, so the terminal UPDATE
        // always receives a value.
        if(UpdateSeed || !string.IsNullOrEmpty(Seed))
        {
          SqlCmd.Parameters.Add("@pRandomSeed", System.Data.SqlDbType.VarChar).Value = Seed;
        }

        // A non-empty seed selects the insert path: new validations start as pending with a fixed
        // method value, and @pUniqueId is declared as output for the new row id.
        if(!string.IsNullOrEmpty(Seed))
        {
          SqlCmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = SoftwareValidationStatus.Pending;
          SqlCmd.Parameters.Add("@pMethod", System.Data.SqlDbType.Int).Value = 129;

          SqlCmd.Parameters.Add("@pUniqueId", System.Data.SqlDbType.BigInt).Direction = System.Data.ParameterDirection.Output;
        }

        if(UpdateTerminals)
        {
          // -1 is the sentinel for no method and is stored as NULL.
          if (SwInfo.Method.Equals(-1))
          {
            SqlCmd.Parameters.Add("@pAuthenticationMethod", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pAuthenticationMethod", System.Data.SqlDbType.Int).Value = SwInfo.Method;
          }
          SqlCmd.Parameters.Add("@pAuthenticationSeed", System.Data.SqlDbType.NVarChar).Value = SwInfo.Seed;

          if(string.IsNullOrEmpty(SwInfo.ReceivedSignature))
          {
            SqlCmd.Parameters.Add("@pAuthenticationSignature", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pAuthenticationSignature", System.Data.SqlDbType.NVarChar).Value = SwInfo.ReceivedSignature;
          }
          
          SqlCmd.Parameters.Add("@pAuthenticationStatus", System.Data.SqlDbType.Int).Value = SwInfo.Status;
        }

        if(UpdateSoftwareValidations)
        {
          SqlCmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = SwInfo.Status;
          SqlCmd.Parameters.Add("@pSeed", System.Data.SqlDbType.NVarChar).Value = SwInfo.Seed;
          if (string.IsNullOrEmpty(SwInfo.ExpectedSignature))
          {
            SqlCmd.Parameters.Add("@pSignature", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pSignature", System.Data.SqlDbType.NVarChar).Value = SwInfo.ExpectedSignature;
          }
          SqlCmd.Parameters.Add("@pValidationId", System.Data.SqlDbType.Int).Value = SwInfo.ValidationId;

          // A received status of -1 means none and is stored as NULL.
          if(SwInfo.ReceivedStatus.Equals(-1))
          {
            SqlCmd.Parameters.Add("@pReceivedStatus", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pReceivedStatus", System.Data.SqlDbType.Int).Value = SwInfo.ReceivedStatus;
          }

          if (string.IsNullOrEmpty(SwInfo.ReceivedSignature))
          {
            SqlCmd.Parameters.Add("@pReceivedSignature", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pReceivedSignature", System.Data.SqlDbType.NVarChar).Value = SwInfo.ReceivedSignature;
          }
          // Supplies the status that the CASE in the UPDATE compares against when deciding whether
          // to keep the existing receive time.
          SqlCmd.Parameters.Add("@pStatusTimeOut", System.Data.SqlDbType.Int).Value = SoftwareValidationStatus.CanceledTimeout;
        }

        if(CheckSoftwareValidations)
        {
          // GetSoftwareValidations always lists pending validations; the status is fixed here
          // rather than chosen by the caller.
          SqlCmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = SoftwareValidationStatus.Pending;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // MapperToBD

    /// <summary>
    /// Mapper to eROMSignature Object
    /// </summary>
    private Boolean MapperToObject(SqlDataReader Reader, out eROMSignature SWInfo)
    {
      try
      {
        // Each cast needs the exact CLR type of its column (bigint to Int64, int to Int32), and a
        // NULL in a column without an IsDBNull check throws. Both cases are caught, logged and
        // reported as false with SWInfo null.
        SWInfo = new eROMSignature
        {
          ValidationId = (Int64)Reader[SQL_COLUMN_SVAL_VALIDATION_ID],
          Inserted = (DateTime)Reader[SQL_COLUMN_SVAL_INSERTED],
          TerminalId = (Int32)Reader[SQL_COLUMN_SVAL_TERMINAL_ID],
          Method = (Reader.IsDBNull(SQL_COLUMN_SVAL_METHOD) ? -1 : (Int32)Reader[SQL_COLUMN_SVAL_METHOD]),
          Seed = (String)Reader[SQL_COLUMN_SVAL_SEED],
          ExpectedSignature = (Reader.IsDBNull(SQL_COLUMN_SVAL_EXPECTED_SIGNATURE) ? String.Empty : (String)Reader[SQL_COLUMN_SVAL_EXPECTED_SIGNATURE]),
          Status = (Int32)Reader[SQL_COLUMN_SVAL_STATUS],
          LastRequest = (DateTime)Reader[SQL_COLUMN_SVAL_LAST_REQUEST],
          ReceivedStatus = (Reader.IsDBNull(SQL_COLUMN_SVAL_RECEIVED_STATUS) ? -1 : (Int32)Reader[SQL_COLUMN_SVAL_RECEIVED_STATUS]),
          ReceivedSignature = (Reader.IsDBNull(SQL_COLUMN_SVAL_RECEIVED_SIGNATURE) ? String.Empty : (String)Reader[SQL_COLUMN_SVAL_RECEIVED_SIGNATURE]),
          ReceivedDateTime = (Reader.IsDBNull(SQL_COLUMN_SVAL_RECEIVED_DATETIME) ? new DateTime(1900, 01, 01) : (DateTime)Reader[SQL_COLUMN_SVAL_RECEIVED_DATETIME])

        };

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      SWInfo = null;
      return false;
    } // MapperToObject

    /// <summary>
    /// Reads only column 0, which suits the single-column id query.
    /// </summary>
    private Boolean MapperValidationId(SqlDataReader Reader, out Int64 ValidationId)
    {
      ValidationId = -1;
      try
      {
        ValidationId = (Int64)Reader[SQL_COLUMN_SVAL_VALIDATION_ID];
        return true;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// A NULL seed becomes an empty string, which InsertSoftwareValidationInfo treats as no seed
    /// and replaces with a random one.
    /// </summary>
    private Boolean MapperSeed(SqlDataReader Reader, out string Seed)
    {
      Seed = string.Empty;

      try
      {
        Seed = (Reader.IsDBNull(SQL_COLUMN_TE_AUTHENTICATION_SEED) ? string.Empty : (String)Reader[SQL_COLUMN_TE_AUTHENTICATION_SEED]);
        return true;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Returns false with an empty seed when the terminal row is missing or the seed cannot be
    /// mapped. Returns true with an empty seed when the terminal exists but its seed is NULL.
    /// </summary>
    private Boolean GetSeedFromTerminal(SqlTransaction SqlTrx, Int32 TerminalId, out string Seed)
    {
      Seed = string.Empty;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.GetSQLTerminalSeed(), SqlTrx.Connection, SqlTrx))
        {
          if (!this.MapperToBD(_sql_cmd, -1, TerminalId, string.Empty, null, false, false, false, false))
          {
            Log.Error(string.Format("Error in GetSeedFromTerminal: Cannot get  Seed for TerminalId: {0}", TerminalId));
          }

          if(_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(string.Format("Error in GetSeedFromTerminal: Cannot get Seed for TerminalId: {0}", TerminalId));
            return false;
          }
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if(!_reader.Read())
            {
              return false;
            }
            if(!this.MapperSeed(_reader, out Seed))
            {
              return false;
            }
          }
        }
        return true;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private Boolean UpdateSeedTerminal(SqlTransaction SqlTrx, Int32 TerminalId, string Seed)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.UpdateSQLTerminalSeed(), SqlTrx.Connection, SqlTrx))
        {
          if (!this.MapperToBD(_sql_cmd, -1, TerminalId, Seed, null, false, false, false, true))
          {
            Log.Error(string.Format("Error in UpdateSeedTerminal: Cannot update Seed: {0}", Seed));
            return false;
          }

          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(string.Format("Error in UpdateSeedTerminal: Cannot update Seed: {0}", Seed));
            return false;
          }
        }
        return true;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Draws two bytes from the cryptographic generator, turns them into a 16-bit value, and
    /// formats that value as four uppercase hex digits.
    /// </summary>
    private string GenerateRandomSeed()
    {
      Byte[] _bytes = new Byte[2];
      Int32 _random_number;
      using (RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider())
      {
        _rng.GetBytes(_bytes);
      }
      // ToUInt16 yields 0 to 65535, and the modulo maps only 65535 to 0, so results range over 0
      // to 65534. On a little-endian machine, bytes 0x34 and 0x12 give 0x1234 (4660), which
      // formats as "1234"; X4 pads small values, so 10 becomes "000A".
      _random_number = BitConverter.ToUInt16(_bytes, 0) % 0xFFFF;
      return _random_number.ToString("X4");
    }
    #endregion
  }
}
