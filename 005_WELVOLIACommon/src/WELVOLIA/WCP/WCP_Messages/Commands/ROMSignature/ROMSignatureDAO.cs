/*
 * Reads and writes software-validation records for terminals inside a transaction the caller
 * supplies, using query text from ROMSignatureSQL. Each public method builds a command on
 * SqlTrx.Connection and lets MapperToBD bind the parameters its query needs. It then either reads
 * rows through MapperToObject or one of the smaller mappers, or runs a non-query. Failures are
 * logged and reported as a false return; exceptions inside the methods are caught and logged
 * rather than thrown. Creating a validation first settles the terminal's seed, reusing the stored
 * one or generating a four-digit hex value, and writes it back to TERMINALS before inserting the
 * validation row, so both tables hold the same seed.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;  

using WELVOLIA.WCP.WCP_Messages.Commands.ROMSignature;
using WELVOLIA.Common;

namespace WELVOLIA.WCP.WCP_Messages.Commands.ROMSignature
{
  /// <summary>
  /// Holds no state besides its constant column ordinals, so one instance can serve any number of
  /// calls. Every method needs a non-null transaction whose connection is open.
  /// </summary>
  public class ROMSignatureDAO
  {
    /// <summary>
    /// Column ordinals into the SELECT lists built by GetSQLSoftwareValidationById and
    /// GetSQLSoftwareValidations; reordering those columns means changing these values. Ordinal 0
    /// is also the only column of GetSQLSoftwareValidationId.
    /// </summary>
    private const int SQL_COLUMN_SVAL_VALIDATION_ID = 0;
    private const int SQL_COLUMN_SVAL_INSERTED = 1;
    private const int SQL_COLUMN_SVAL_TERMINAL_ID = 2;
    private const int SQL_COLUMN_SVAL_METHOD = 3;
    private const int SQL_COLUMN_SVAL_SEED = 4;
    private const int SQL_COLUMN_SVAL_EXPECTED_SIGNATURE = 5;
    private const int SQL_COLUMN_SVAL_STATUS = 6;
    private const int SQL_COLUMN_SVAL_LAST_REQUEST = 7;
    private const int SQL_COLUMN_SVAL_RECEIVED_STATUS = 8;
    private const int SQL_COLUMN_SVAL_RECEIVED_SIGNATURE = 9;
    private const int SQL_COLUMN_SVAL_RECEIVED_DATETIME = 10;

    /// <summary>
    /// Ordinal of the single column returned by GetSQLTerminalSeed.
    /// </summary>
    private const int SQL_COLUMN_TE_AUTHENTICATION_SEED = 0;

    #region ROM_Package_with_signature

    /// <summary>
    /// Loads one validation by its id. When no row matches, false is returned with SWInfo still the
    /// empty object created below; after an exception or a mapping failure SWInfo is null. Callers
    /// should therefore check the return value rather than SWInfo.
    /// </summary>
    public Boolean GetSoftwareValidationById(Int64 ValidationId, SqlTransaction SqlTrx,  out eROMSignature SWInfo)
    {
      try
      {
        SWInfo = new eROMSignature();
        using (SqlCommand SqlCmd = new SqlCommand(ROMSignatureSQL.GetSQLSoftwareValidationById(), SqlTrx.Connection, SqlTrx))
        {
          // Only @pValidationId is bound, because TerminalId -1 and an empty seed make MapperToBD
          // skip the other parameters.
          if (MapperToBD(SqlCmd, ValidationId, -1, string.Empty, null, false, false, false, false) == false)
          {
            return false;
          }          

          using (SqlDataReader _sql_reader = SqlCmd.ExecuteReader())
          {
            // Only the first returned row is read.
            if (!_sql_reader.Read())
            {
              Log.Error(String.Format("Error in GetSoftwareValidationById: No results found for ValidationId: {0}", ValidationId));
              return false;
            }

            if (MapperToObject(_sql_reader, out SWInfo) == false)
            {
              Log.Error(String.Format("Error in GetSoftwareValidationById: Can't map to object for ValidationId: {0}", ValidationId));
              return false;
            }
          }
          return true;
        }       
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      SWInfo = null;
      return false;
    }

    /// <summary>
    /// Finds the id of the terminal's newest validation, the highest SVAL_VALIDATION_ID.
    /// ValidationId stays -1 on any failure or when the terminal has no validation.
    /// </summary>
    public Boolean GetSoftwareValidationId(Int32 TerminalId, SqlTransaction SqlTrx, out Int64 ValidationId)
    {
      ValidationId = -1;
      try
      {
        using (SqlCommand SqlCmd = new SqlCommand(ROMSignatureSQL.GetSQLSoftwareValidationId(), SqlTrx.Connection, SqlTrx))
        {
          if (MapperToBD(SqlCmd, -1, TerminalId, string.Empty, null, false, false, false, false) == false)
          {
            return false;
          }

          using (SqlDataReader _sql_reader = SqlCmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              Log.Error(String.Format("Error in GetSoftwareValidationId: No results found for TerminalId: {0}", TerminalId));
              return false;
            }

            if (MapperValidationId(_sql_reader, out ValidationId) == false)
            {
              Log.Error(String.Format("Error in GetSoftwareValidationById: Can't map to ValidationId for TerminalId: {0}", TerminalId));
              return false;
            }
          }
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Lists every validation whose status is Pending. An empty result still returns true with an
    /// empty list; an exception ends with ListROM null.
    /// </summary>
    public Boolean GetSoftwareValidations(SqlTransaction SqlTrx, out List<eROMSignature> ListROM)
    {      
      try
      {
        ListROM = new List<eROMSignature>();        

        using (SqlCommand SqlCmd = new SqlCommand(ROMSignatureSQL.GetSQLSoftwareValidations(), SqlTrx.Connection, SqlTrx))
        {

          // CheckSoftwareValidations set to true makes MapperToBD bind @pStatus to Pending, the
          // query's only parameter.
          if (MapperToBD(SqlCmd, -1, -1, string.Empty, null, false, false, true, false) == false)
          {
            return false;
          }

          using (SqlDataReader _sql_reader = SqlCmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              eROMSignature _SWinfo;

              if (MapperToObject(_sql_reader, out _SWinfo) == false)
              {
                Log.Error(String.Format("Error in GetSoftwareValidations: Can't map to ROMSignature for TerminalId: {0}", _SWinfo.TerminalId));
                return false;
              }

              ListROM.Add(_SWinfo);
            }
          }
          
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      ListROM = null;
      return false;
    }
    #endregion 
        
    /// <summary>
    /// Writes the status, seed, signatures and received fields of SWInfo back to its
    /// SOFTWARE_VALIDATIONS row, matched on SWInfo.ValidationId.
    /// </summary>
    public Boolean UpdateSoftwareValidationInfo(eROMSignature SWInfo, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.UpdateSQLSoftwareValidation(), SqlTrx.Connection, SqlTrx))
        {          
          // ValidationId is passed as -1 because the UpdateSoftwareValidations branch binds
          // @pValidationId itself from SWInfo; binding it here too would add the same parameter
          // twice.
          if (!MapperToBD(_sql_cmd, -1, -1, string.Empty, SWInfo, false, true, false, false))
          {
            return false;
          }

          // Only more than one affected row is reported as a failure; zero rows, as when the id
          // does not exist, returns true.
          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(String.Format("Error in UpdateSoftwareValidationInfo: Cannot update ValidationId: {0}", SWInfo.ValidationId));
            return false;
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Copies the method, seed, received signature and status of SWInfo onto the terminal's row in
    /// TERMINALS.
    /// </summary>
    public Boolean UpdateTerminalInfo(eROMSignature SWInfo, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.UpdateSQLTerminals(), SqlTrx.Connection, SqlTrx))
        {          

          if (!MapperToBD(_sql_cmd, -1, SWInfo.TerminalId, string.Empty, SWInfo, true, false, false, false))
          {
            return false;
          }

          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(String.Format("Error in UpdateTerminalInfo: Cannot update TerminalId: {0}", SWInfo.TerminalId));
            return false;
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }
    
    public Boolean InsertSoftwareValidationInfo(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      try
      {
        String Seed;
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.InsertSQLSoftwareValidationInfo(), SqlTrx.Connection, SqlTrx))
        {
          // Management Seed
          if (!GetSeedFromTerminal(SqlTrx, TerminalId, out Seed))
          {
            Log.Error(String.Format("Error in InsertSoftwareValidationInfo: Cannot get Seed from Terminals for TerminalId: {0}", TerminalId));
          }

          // A failed lookup is only logged. GetSeedFromTerminal leaves Seed empty in that case, as
          // it does for a NULL or missing terminal seed, so each of these cases falls through to a
          // freshly generated seed.
          if (String.IsNullOrEmpty(Seed))
          {
            Seed = GenerateRandomSeed();
          }

          if (!UpdateSeedTerminal(SqlTrx, TerminalId, Seed))
          {
            Log.Error(String.Format("Error in InsertSoftwareValidationInfo: Cannot update in Terminals Seed: {0} for TerminalId: {1}", Seed, TerminalId));
            return false;
          }

          // A non-empty seed makes MapperToBD also bind @pStatus as Pending, @pMethod as
          // CheckSum16Bit and the @pUniqueId output that the insert sets.
          if (!MapperToBD(_sql_cmd, -1, TerminalId, Seed, null, false, false, false, false))
          {
            return false;
          }

          // When no terminal row matches TerminalId nothing is inserted, and that still counts as
          // success here.
          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(String.Format("Error in InsertSoftwareValidationInfo: Cannot insert new SoftwareValidation for TerminalId: {0}", TerminalId));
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
    }    
     
    #region "Private Methods"

    private Boolean MapperToBD(SqlCommand SqlCmd, Int64 ValidationId, Int32 TerminalId, string Seed, eROMSignature SwInfo, Boolean UpdateTerminals, Boolean UpdateSoftwareValidations, Boolean CheckSoftwareValidations, Boolean UpdateSeed)
    {
      try
      {
        if (ValidationId > -1)
        {
          SqlCmd.Parameters.Add("@pValidationId", System.Data.SqlDbType.BigInt).Value = ValidationId;
        }

        if (TerminalId > -1)
        {
          SqlCmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int).Value = TerminalId;
        }

        // UpdateSeed binds @pRandomSeed even for an empty seed, for the TERMINALS seed update;
        // otherwise it is bound only when a seed is given, for the insert.
        if (UpdateSeed || !String.IsNullOrEmpty(Seed))
        {
          SqlCmd.Parameters.Add("@pRandomSeed", System.Data.SqlDbType.VarChar).Value = Seed;
        }

        if (!String.IsNullOrEmpty(Seed))
        {
          // Needed in both queries
          SqlCmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = SoftwareValidationStatus.Pending;
          SqlCmd.Parameters.Add("@pMethod", System.Data.SqlDbType.Int).Value = (Int32)SoftwareValidationType.CheckSum16Bit;
          SqlCmd.Parameters.Add("@pUniqueId", System.Data.SqlDbType.BigInt).Direction = System.Data.ParameterDirection.Output;
        }
                
        if (UpdateTerminals)
        {
          // Method -1 is how MapperToObject represents a NULL SVAL_METHOD, so it is written back
          // as NULL rather than -1.
          if (SwInfo.Method.Equals(-1))
          {
            SqlCmd.Parameters.Add("@pAuthenticationMethod", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pAuthenticationMethod", System.Data.SqlDbType.Int).Value = SwInfo.Method;
          }

          SqlCmd.Parameters.Add("@pAuthenticationSeed",      System.Data.SqlDbType.NVarChar).Value = SwInfo.Seed;

          // An empty received signature is stored as NULL, the reverse of MapperToObject reading
          // NULL as an empty string.
          if (String.IsNullOrEmpty(SwInfo.ReceivedSignature))
          {
            SqlCmd.Parameters.Add("@pAuthenticationSignature", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pAuthenticationSignature", System.Data.SqlDbType.NVarChar).Value = SwInfo.ReceivedSignature;			      
          }

          SqlCmd.Parameters.Add("@pAuthenticationStatus",    System.Data.SqlDbType.Int).Value       = SwInfo.Status;
        }

        if (UpdateSoftwareValidations)
        {
          SqlCmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value                    = SwInfo.Status;
          SqlCmd.Parameters.Add("@pSeed", System.Data.SqlDbType.NVarChar).Value                 = SwInfo.Seed;

          if (String.IsNullOrEmpty(SwInfo.ExpectedSignature))
          {
            SqlCmd.Parameters.Add("@pSignature", System.Data.SqlDbType.NVarChar).Value          = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pSignature", System.Data.SqlDbType.NVarChar).Value          = SwInfo.ExpectedSignature;
          }
          SqlCmd.Parameters.Add("@pValidationId", System.Data.SqlDbType.Int).Value              = SwInfo.ValidationId;

          // ReceivedStatus -1 and empty signatures go back to the database as NULL, matching the
          // reading rules in MapperToObject.
          if (SwInfo.ReceivedStatus.Equals(-1))
          {
            SqlCmd.Parameters.Add("@pReceivedStatus", System.Data.SqlDbType.Int).Value          = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pReceivedStatus", System.Data.SqlDbType.Int).Value          = SwInfo.ReceivedStatus; ;
          }

          if (String.IsNullOrEmpty(SwInfo.ReceivedSignature))
          {
            SqlCmd.Parameters.Add("@pReceivedSignature", System.Data.SqlDbType.NVarChar).Value  = System.DBNull.Value;
          }
          else
          {
            SqlCmd.Parameters.Add("@pReceivedSignature", System.Data.SqlDbType.NVarChar).Value	 = SwInfo.ReceivedSignature;
          }
                    
          // @pStatusTimeOut lets the UPDATE keep the existing received time when the new status is
          // CanceledTimeout.
          SqlCmd.Parameters.Add("@pStatusTimeOut", System.Data.SqlDbType.Int).Value             = SoftwareValidationStatus.CanceledTimeout;
        }

        if (CheckSoftwareValidations)
        {
          SqlCmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = SoftwareValidationStatus.Pending;    
        }
        
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }  // MapperToBD

    /// <summary>
    /// Builds an eROMSignature from the current reader row using the ordinal constants. A NULL
    /// method or received status becomes -1, NULL signatures become empty strings, and a NULL
    /// received time becomes a fixed placeholder DateTime. The remaining columns are cast directly,
    /// so a NULL in any of them throws, is logged, and yields false with SWInfo null.
    /// </summary>
    private Boolean MapperToObject(SqlDataReader Reader, out eROMSignature SWInfo)
    {
      try
      {
        SWInfo = new eROMSignature();
        SWInfo.ValidationId = (Int64)Reader[SQL_COLUMN_SVAL_VALIDATION_ID];
        SWInfo.Inserted = (DateTime)Reader[SQL_COLUMN_SVAL_INSERTED];
        SWInfo.TerminalId = (Int32)Reader[SQL_COLUMN_SVAL_TERMINAL_ID];
        SWInfo.Method = Reader.IsDBNull(SQL_COLUMN_SVAL_METHOD) ? -1 : (Int32)Reader[SQL_COLUMN_SVAL_METHOD];
        // SVAL_SEED needs no NULL check because both SELECTs replace a NULL seed with '0'.
        SWInfo.Seed = (String)Reader[SQL_COLUMN_SVAL_SEED];
        SWInfo.ExpectedSignature = Reader.IsDBNull(SQL_COLUMN_SVAL_EXPECTED_SIGNATURE) ? String.Empty : (String)Reader[SQL_COLUMN_SVAL_EXPECTED_SIGNATURE];
        SWInfo.Status = (Int32)Reader[SQL_COLUMN_SVAL_STATUS];
        SWInfo.LastRequest = (DateTime)Reader[SQL_COLUMN_SVAL_LAST_REQUEST];
        SWInfo.ReceivedStatus = Reader.IsDBNull(SQL_COLUMN_SVAL_RECEIVED_STATUS) ? -1 : (Int32)Reader[SQL_COLUMN_SVAL_RECEIVED_STATUS];
        SWInfo.ReceivedSignature = Reader.IsDBNull(SQL_COLUMN_SVAL_RECEIVED_SIGNATURE) ? String.Empty : (String)Reader[SQL_COLUMN_SVAL_RECEIVED_SIGNATURE];
        SWInfo.ReceivedDateTime = Reader.IsDBNull(SQL_COLUMN_SVAL_RECEIVED_DATETIME) ? new DateTime(1900, 1, 1) : (DateTime)Reader[SQL_COLUMN_SVAL_RECEIVED_DATETIME];        

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      SWInfo = null;
      return false;
    }

    /// <summary>
    /// Reads column 0 as Int64. The stored value must be BIGINT or the unboxing cast throws, and
    /// false is returned with ValidationId -1.
    /// </summary>
    private Boolean MapperValidationId(SqlDataReader Reader, out Int64 ValidationId)
    {
      ValidationId = -1;
      try
      {
        ValidationId = (Int64)Reader[SQL_COLUMN_SVAL_VALIDATION_ID];

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Reads the terminal seed. A NULL seed becomes an empty string, which
    /// InsertSoftwareValidationInfo treats as a request to generate a new one.
    /// </summary>
    private Boolean MapperSeed(SqlDataReader Reader, out String Seed)
    {
      Seed = String.Empty;
      try
      {
        Seed = Reader.IsDBNull(SQL_COLUMN_TE_AUTHENTICATION_SEED) ? String.Empty : (String)Reader[SQL_COLUMN_TE_AUTHENTICATION_SEED];
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }


    /// <summary>
    /// Looks up TE_AUTHENTICATION_SEED for the terminal. Seed is empty on every failure path, and
    /// when no terminal row exists false is returned.
    /// </summary>
    private Boolean GetSeedFromTerminal(SqlTransaction SqlTrx, Int32 TerminalId, out String Seed)
    {
      Seed = String.Empty;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.GetSQLTerminalSeed(), SqlTrx.Connection, SqlTrx))
        {
          if (!MapperToBD(_sql_cmd, -1, TerminalId, string.Empty, null, false, false, false, false))
          {
            Log.Error(String.Format("Error in GetSeedFromTerminal: Cannot get  Seed for TerminalId: {0}", TerminalId));
          }

          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(String.Format("Error in GetSeedFromTerminal: Cannot get Seed for TerminalId: {0}", TerminalId));
            return false;
          }

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            if (!MapperSeed(_sql_reader, out Seed))
            {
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
    }

    private Boolean UpdateSeedTerminal(SqlTransaction SqlTrx, Int32 TerminalId, String Seed)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(ROMSignatureSQL.UpdateSQLTerminalSeed(), SqlTrx.Connection, SqlTrx))
        {
          if (!MapperToBD(_sql_cmd, -1, TerminalId, Seed, null, false, false, false, true))
          {
            Log.Error(String.Format("Error in UpdateSeedTerminal: Cannot update Seed: {0}", Seed));
            return false;
          }
      
          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
            Log.Error(String.Format("Error in UpdateSeedTerminal: Cannot update Seed: {0}", Seed));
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
    }

    /// <summary>
    /// Returns a four-character uppercase hex string built from two cryptographically random bytes.
    /// </summary>
    private String GenerateRandomSeed()
    {
      Byte[] RandomBytes;
      Int32 RandomNumber;

      RandomBytes = new Byte[2];
      using (System.Security.Cryptography.RandomNumberGenerator _rng = System.Security.Cryptography.RandomNumberGenerator.Create())
      {
        _rng.GetBytes(RandomBytes);
      }
      // BitConverter reads the bytes in machine byte order. On a little-endian machine bytes 0x2A,
      // 0x01 give 0x012A = 298, and 298 % 65535 stays 298. Only 65535 changes, wrapping to 0, so
      // results run from 0 to 65534. X4 then pads to four digits, giving "012A".
      RandomNumber = BitConverter.ToUInt16(RandomBytes, 0) % 0x0000FFFF;

      // Output format 4-chars hex byte length
      return RandomNumber.ToString("X4");
    } 

    #endregion
  }
}
