/*
 * Creates, reads and updates rows of SOFTWARE_VALIDATIONS and the authentication columns of
 * TERMINALS. A validation is inserted as Pending by copying the terminal's authentication method,
 * seed and expected signature. A freshly generated seed is used only when the terminal has no seed
 * of its own, and the new identity is written back into the caller's DataTable. Validations are
 * later read back by status or by ID with a computed SVAL_ELAPSED. The caller changes them in
 * memory and saves them through a data adapter that only updates a row whose status still matches
 * the status it had when read. Saving an authentication status also sets or clears a machine
 * status flag, and the database methods log exceptions and report failure by returning false.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class SoftwareValidations
  {
    /// <summary>
    /// Reads the SAS protocol signature validation method of a given terminal along with the corresponding seed or signature. 
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="SignatureValidation"></param>
    /// <returns></returns>
    public static Boolean ReadSignatureValidation (Int32 TerminalId, out DataTable SignatureValidation, SqlTransaction SqlTrx)
    {
      // The table is created before the try so the out parameter is assigned even when the query
      // fails.
      SignatureValidation = new DataTable ("TERMINALS");
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder ();
        _sql_txt.AppendLine (" SELECT   TE_AUTHENTICATION_METHOD ");
        _sql_txt.AppendLine ("        , TE_AUTHENTICATION_SEED  ");
        _sql_txt.AppendLine ("        , TE_AUTHENTICATION_SIGNATURE  ");
        _sql_txt.AppendLine ("   FROM   TERMINALS ");
        _sql_txt.AppendLine ("  WHERE   TE_TERMINAL_ID = @pTerminalId");


        using (SqlCommand _sql_cmd = new SqlCommand (_sql_txt.ToString (), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add ("@pTerminalId", SqlDbType.Int).Value = TerminalId;


          using (SqlDataAdapter SignatureValidationDA = new SqlDataAdapter (_sql_cmd))
          {
            // Fill adds a row for a matching terminal; an unknown TerminalId leaves the table
            // empty and the method still returns true, so callers need to check Rows.Count.
            SignatureValidationDA.Fill (SignatureValidation);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error ("ReadSignatureValidation. Exception thrown -> " + _ex.Message);
      }

      // Reached only after an exception has been logged.
      return false;

    } // ReadSignatureValidation

    /// <summary>
    /// Generates a random seed to send to the terminal. 
    /// </summary>
    public static String GenerateRandomSeed ()
    {
      Byte[] _bytes;
      Int32 _random_number;

      _bytes = new Byte[4];
      using (RandomNumberGenerator _rng = RandomNumberGenerator.Create ())
      {
        _rng.GetBytes (_bytes);
      }
      // Four random bytes become an unsigned 32-bit number reduced modulo 65535, giving 0 to
      // 65534, which X4 writes as four uppercase hex digits ("0000" to "FFFE"); e.g. 70000 % 65535
      // = 4465, returned as "1171".
      _random_number = (Int32)(BitConverter.ToUInt32 (_bytes, 0) % 65535);

      return _random_number.ToString ("X4");
    }

    /// <summary>
    /// Inserts a new software validation to do. 
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="Trx"></param>
    public static Boolean InsertSoftwareValidation (Int32 TerminalId, SqlTransaction Trx)
    {
      DataTable _sw_validation_dt;

      // A one-row table is built so the DataTable overload's adapter runs its insert once.
      // Rows.Add leaves the row in Added state, which is what makes Update insert it, and
      // SVAL_VALIDATION_ID stays empty until the output parameter writes the new identity back.
      _sw_validation_dt = new DataTable ();
      _sw_validation_dt.Columns.Add ("SVAL_TERMINAL_ID", typeof (Int32));
      _sw_validation_dt.Columns.Add ("SVAL_RANDOM_SEED", typeof (String));
      _sw_validation_dt.Columns.Add ("SVAL_VALIDATION_ID", typeof (Int64));
      _sw_validation_dt.Rows.Add ();
      _sw_validation_dt.Rows[0]["SVAL_TERMINAL_ID"] = TerminalId;
      // This seed is stored only if the terminal has no seed of its own, because the insert uses
      // ISNULL(TE_AUTHENTICATION_SEED, @pRandomSeed).
      _sw_validation_dt.Rows[0]["SVAL_RANDOM_SEED"] = GenerateRandomSeed ();

      return InsertSoftwareValidation (_sw_validation_dt, Trx);
    }

    /// <summary>
    /// Inserts a new Software validation. 
    /// </summary>
    /// <param name="SoftwareValidation"></param>
    /// <param name="Trx"></param>
    public static Boolean InsertSoftwareValidation (DataTable SoftwareValidation, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder ();
        _sql_txt.AppendLine (" INSERT INTO   SOFTWARE_VALIDATIONS     ");
        _sql_txt.AppendLine ("             ( SVAL_INSERTED            ");
        _sql_txt.AppendLine ("             , SVAL_TERMINAL_ID         ");
        _sql_txt.AppendLine ("             , SVAL_STATUS              ");
        _sql_txt.AppendLine ("             , SVAL_METHOD              ");
        _sql_txt.AppendLine ("             , SVAL_SEED                ");
        _sql_txt.AppendLine ("             , SVAL_EXPECTED_SIGNATURE  ");
        _sql_txt.AppendLine ("             , SVAL_LAST_REQUEST)       ");
        // INSERT ... SELECT copies method, seed and expected signature from the terminal row, so a
        // TerminalId that matches no terminal inserts nothing.
        _sql_txt.AppendLine ("      SELECT   GETDATE()                                    ");
        _sql_txt.AppendLine ("             , @pTerminalId                                 ");
        _sql_txt.AppendLine ("             , @pStatus                                     ");
        _sql_txt.AppendLine ("             , TE_AUTHENTICATION_METHOD                     ");
        _sql_txt.AppendLine ("             , ISNULL(TE_AUTHENTICATION_SEED, @pRandomSeed) ");
        _sql_txt.AppendLine ("             , TE_AUTHENTICATION_SIGNATURE                  ");
        _sql_txt.AppendLine ("             , GETDATE()                                    ");
        _sql_txt.AppendLine ("        FROM   TERMINALS                                    ");
        _sql_txt.AppendLine ("       WHERE   TE_TERMINAL_ID = @pTerminalId                ");
        _sql_txt.AppendLine ("");
        // SCOPE_IDENTITY returns the identity generated by this INSERT in the same scope, so
        // identities created by triggers or other sessions are not picked up.
        _sql_txt.AppendLine ("SET @pUniqueId = SCOPE_IDENTITY()                           ");


        using (SqlCommand _sql_insert_cmd = new SqlCommand (_sql_txt.ToString (), Trx.Connection, Trx))
        {
          // OutputParameters makes the adapter copy @pUniqueId into each row's SVAL_VALIDATION_ID
          // after its insert, so the caller's table holds the new id when the call returns.
          _sql_insert_cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

          SqlParameter _sql_unique_id_param = _sql_insert_cmd.Parameters.Add ("@pUniqueId", SqlDbType.BigInt);
          _sql_unique_id_param.SourceColumn = "SVAL_VALIDATION_ID";
          _sql_unique_id_param.Direction = ParameterDirection.Output;

          // Terminal id and seed are bound per row through SourceColumn, so the input table needs
          // SVAL_TERMINAL_ID and SVAL_RANDOM_SEED columns. The status, however, is a fixed Pending
          // for every row.
          _sql_insert_cmd.Parameters.Add ("@pTerminalId", SqlDbType.Int).SourceColumn = "SVAL_TERMINAL_ID";
          _sql_insert_cmd.Parameters.Add ("@pStatus", SqlDbType.Int).Value = SoftwareValidationStatus.Pending;
          _sql_insert_cmd.Parameters.Add ("@pRandomSeed", SqlDbType.VarChar, 50, "SVAL_RANDOM_SEED");


          using (SqlDataAdapter _sql_da = new SqlDataAdapter ())
          {
            _sql_da.InsertCommand = _sql_insert_cmd;

            // Update runs InsertCommand only for rows in Added state. Success requires the total
            // it reports to equal the table's total row count, so rows that were skipped or not
            // inserted make the method return false.
            if (_sql_da.Update (SoftwareValidation) == SoftwareValidation.Rows.Count)
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error ("InsertSoftwareValidations. Exception thrown -> " + _ex.Message);

        return false;
      }

      return false;

    } // InsertSoftwareValidation


    /// <summary>
    /// Reads the terminal's authentication status and machine status flags
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="AuthenticationStatus"></param>
    /// <param name="MachineStatus"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean ReadAuthenticationMachineStatus (Int32 TerminalId, out ENUM_AUTHENTICATION_STATUS AuthenticationStatus, out Int32 MachineStatus, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;
      // Outputs start as not available and zero so they hold defined values when the terminal is
      // missing or the query fails.
      AuthenticationStatus = ENUM_AUTHENTICATION_STATUS.AUTHENTICATION_STATUS_NOT_AVAILABLE;
      MachineStatus = 0;

      try
      {
        _sql_txt = new StringBuilder ();
        _sql_txt.AppendLine ("    SELECT   TE_AUTHENTICATION_STATUS ");
        _sql_txt.AppendLine ("           , TS_MACHINE_FLAGS ");
        _sql_txt.AppendLine ("      FROM   TERMINALS ");
        // LEFT JOIN keeps the terminal row even without a TERMINAL_STATUS row; TS_MACHINE_FLAGS is
        // then NULL and MachineStatus stays 0.
        _sql_txt.AppendLine (" LEFT JOIN   TERMINAL_STATUS ON TS_TERMINAL_ID = TE_TERMINAL_ID ");
        _sql_txt.AppendLine ("     WHERE   TE_TERMINAL_ID = @pTerminalId");


        using (SqlCommand _sql_cmd = new SqlCommand (_sql_txt.ToString (), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add ("@pTerminalId", SqlDbType.Int).Value = TerminalId;


          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader ())
          {
            if (_sql_reader.Read ())
            {
              // The stored integer is cast to the enum directly, and NULL maps to not available.
              AuthenticationStatus = _sql_reader.IsDBNull (0) ? ENUM_AUTHENTICATION_STATUS.AUTHENTICATION_STATUS_NOT_AVAILABLE : (ENUM_AUTHENTICATION_STATUS)_sql_reader.GetInt32 (0);
              MachineStatus = _sql_reader.IsDBNull (1) ? 0 : _sql_reader.GetInt32 (1);

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error (" ReadAuthenticationStatus. Exception thrown -> " + _ex.Message);
      }

      // False means either no terminal with that id or an exception; the outputs then keep their
      // defaults.
      return false;

    } // ReadAuthenticationMachineStatus

    /// <summary>
    /// Saves the provided authentication status for the given terminal.
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="AuthenticationStatus"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean SaveAuthenticationStatus (Int32 TerminalId, ENUM_AUTHENTICATION_STATUS AuthenticationStatus, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder ();
        _sql_txt.AppendLine (" UPDATE   TERMINALS ");
        _sql_txt.AppendLine ("    SET   TE_AUTHENTICATION_STATUS = @pAuthenticationStatus ");
        // Besides the status, the last-checked time is stamped with the database server's clock.
        _sql_txt.AppendLine ("        , TE_AUTHENTICATION_LAST_CHECKED = GETDATE() ");
        _sql_txt.AppendLine ("  WHERE   TE_TERMINAL_ID = @pTerminalId");


        using (SqlCommand _sql_cmd = new SqlCommand (_sql_txt.ToString (), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add ("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add ("@pAuthenticationStatus", SqlDbType.Int).Value = AuthenticationStatus;


          // Exactly one row must change; zero rows means no such terminal, and the flag steps
          // below are then skipped.
          if (_sql_cmd.ExecuteNonQuery () != 1)
          {
            Log.Error ("SaveAuthenticationStatus. TerminalId: " + TerminalId);

            return false;
          }

          //UnSet
          if (AuthenticationStatus == ENUM_AUTHENTICATION_STATUS.AUTHENTICATION_STATUS_OK)
          {
            // Status OK clears the MachineIllegalInAuthenticationMethod bit of the machine status
            // mask, inside the same transaction as the UPDATE above.
            if (!TerminalStatusFlags.DB_UnsetFlag (TerminalStatusFlags.BITMASK_TYPE.Machine_status,
                                              TerminalId,
                                              (Int32)TerminalStatusFlags.MACHINE_STATUS_BIT_INDEX.MachineIllegalInAuthenticationMethod,
                                              SqlTrx))
            {
              return false;
            }
          }

          //Set
          if (AuthenticationStatus == ENUM_AUTHENTICATION_STATUS.AUTHENTICATION_STATUS_ERROR)
          {
            // Status ERROR sets that bit, and any other status leaves it unchanged. A false from
            // either flag call returns with the status UPDATE already executed in the caller's
            // transaction, leaving commit or rollback to the caller.
            if (!TerminalStatusFlags.DB_SetFlag (TerminalStatusFlags.BITMASK_TYPE.Machine_status,
                                            TerminalId,
                                            (Int32)TerminalStatusFlags.MACHINE_STATUS_BIT_INDEX.MachineIllegalInAuthenticationMethod,
                                            SqlTrx))
            {
              return false;
            }
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error ("SaveAuthenticationStatus. Exception thrown -> " + _ex.Message);
      }

      return false;

    } // SaveAuthenticationStatus


    /// <summary>
    /// Update an existing Software validation in its own transaction. 
    /// </summary>
    /// <param name="SWValidations"></param>
    public static Boolean SaveSoftwareValidation (DataRow[] SWValidations)
    {
      try
      {
        // The work runs in a DB_TRX opened here and is committed only when every row was saved; on
        // false or an exception the commit is skipped.
        using (DB_TRX _db_trx = new DB_TRX ())
        {
          if (SaveSoftwareValidation (SWValidations, _db_trx.SqlTransaction))
          {
            _db_trx.Commit ();

            return true;
          }


          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Error ("UpdateSoftwareValidations. Exception thrown -> " + _ex.Message);

        return false;
      }
    }

    /// <summary>
    /// Update an existing Software validation. 
    /// </summary>
    /// <param name="SWValidations"></param>
    /// <param name="SqlTrx"></param>
    public static Boolean SaveSoftwareValidation (DataRow[] SWValidations, SqlTransaction SqlTrx)
    {
      Int32 _num_updated;
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder ();
        _sql_txt.AppendLine (" UPDATE   SOFTWARE_VALIDATIONS                          ");
        _sql_txt.AppendLine ("    SET   SVAL_SEED               = @pSeed              ");
        _sql_txt.AppendLine ("        , SVAL_EXPECTED_SIGNATURE = @pSignature         ");
        _sql_txt.AppendLine ("        , SVAL_STATUS             = @pStatus1           ");
        _sql_txt.AppendLine ("        , SVAL_LAST_REQUEST       = GETDATE()           ");
        _sql_txt.AppendLine ("        , SVAL_RECEIVED_STATUS    = @pReceivedStatus    ");
        _sql_txt.AppendLine ("        , SVAL_RECEIVED_SIGNATURE = @pReceivedSignature ");
        // SVAL_RECEIVED_DATETIME keeps its old value when the stored received signature already
        // equals the new expected signature, or when the new status is CanceledTimeout; otherwise
        // it becomes the current time. The comparison sees the column as it was before this
        // UPDATE, because SET expressions are evaluated against the pre-update row. E.g. stored
        // received 'AB' with new expected 'AB' keeps the time, while new expected 'CD' and a
        // non-timeout status stamps GETDATE(); a NULL stored signature never matches.
        _sql_txt.AppendLine ("        , SVAL_RECEIVED_DATETIME  = case when SVAL_RECEIVED_SIGNATURE = @pSignature ");
        _sql_txt.AppendLine ("                                           OR @pStatus1               = @pStatusTimeOut ");
        _sql_txt.AppendLine ("                                         then SVAL_RECEIVED_DATETIME else GETDATE() end");
        // Both values come from the row's Original version, which makes this an optimistic check:
        // if SVAL_STATUS changed in the database since the row was read, the row is not updated.
        _sql_txt.AppendLine ("  WHERE   SVAL_VALIDATION_ID      = @pValidationId      ");
        _sql_txt.AppendLine ("    AND   SVAL_STATUS             = @pStatus0           ");


        using (SqlDataAdapter _sql_da = new SqlDataAdapter ())
        {
          using (SqlCommand _sql_update_cmd = new SqlCommand (_sql_txt.ToString (), SqlTrx.Connection, SqlTrx))
          {
            // The same SVAL_STATUS column feeds two parameters. @pStatus0 takes the status the row
            // had when loaded (Original) for the WHERE, and @pStatus1 takes the new status
            // (Current) for the SET.
            SqlParameter _sql_status0_param = new SqlParameter ("@pStatus0", SqlDbType.Int);
            _sql_status0_param.SourceColumn = "SVAL_STATUS";
            _sql_status0_param.SourceVersion = DataRowVersion.Original;
            _sql_update_cmd.Parameters.Add (_sql_status0_param);

            SqlParameter _sql_status1_param = new SqlParameter ("@pStatus1", SqlDbType.Int);
            _sql_status1_param.SourceColumn = "SVAL_STATUS";
            _sql_status1_param.SourceVersion = DataRowVersion.Current;
            _sql_update_cmd.Parameters.Add (_sql_status1_param);

            SqlParameter _sql_seed_param = new SqlParameter ("@pSeed", SqlDbType.NVarChar);
            _sql_seed_param.SourceColumn = "SVAL_SEED";
            _sql_seed_param.SourceVersion = DataRowVersion.Current;
            _sql_update_cmd.Parameters.Add (_sql_seed_param);

            SqlParameter _sql_signature_param = new SqlParameter ("@pSignature", SqlDbType.NVarChar);
            _sql_signature_param.SourceColumn = "SVAL_EXPECTED_SIGNATURE";
            _sql_signature_param.SourceVersion = DataRowVersion.Current;
            _sql_update_cmd.Parameters.Add (_sql_signature_param);

            SqlParameter _sql_softvalidation_param = new SqlParameter ("@pValidationId", SqlDbType.BigInt);
            _sql_softvalidation_param.SourceColumn = "SVAL_VALIDATION_ID";
            // Binding the id from the Original version locates the row even if the caller changed
            // SVAL_VALIDATION_ID in memory.
            _sql_softvalidation_param.SourceVersion = DataRowVersion.Original;
            _sql_update_cmd.Parameters.Add (_sql_softvalidation_param);

            SqlParameter _sql_rec_st_param = new SqlParameter ("@pReceivedStatus", SqlDbType.Int);
            _sql_rec_st_param.SourceColumn = "SVAL_RECEIVED_STATUS";
            _sql_rec_st_param.SourceVersion = DataRowVersion.Current;
            _sql_update_cmd.Parameters.Add (_sql_rec_st_param);

            SqlParameter _sql_rec_signature_param = new SqlParameter ("@pReceivedSignature", SqlDbType.NVarChar);
            _sql_rec_signature_param.SourceColumn = "SVAL_RECEIVED_SIGNATURE";
            _sql_rec_signature_param.SourceVersion = DataRowVersion.Current;
            _sql_update_cmd.Parameters.Add (_sql_rec_signature_param);

            // The timeout status is a fixed value rather than a row value, and it only drives the
            // CASE for SVAL_RECEIVED_DATETIME.
            _sql_update_cmd.Parameters.Add ("@pStatusTimeOut", SqlDbType.Int).Value = SoftwareValidationStatus.CanceledTimeout;

            _sql_da.UpdateCommand = _sql_update_cmd;

            // Update runs the command only for rows whose RowState is Modified, and unchanged rows
            // are not counted. A row the WHERE misses affects zero rows, which the adapter reports
            // as a DBConcurrencyException that ends in the catch below.
            _num_updated = _sql_da.Update (SWValidations);

            // Every passed row must be reported as updated; e.g. three rows of which one is
            // unchanged give 2 against 3, so the counts are logged and false is returned.
            if (_num_updated == SWValidations.Length)
            {
              return true;
            }

            Log.Warning (
            String.Format ("UpdateSoftwareValidation ROLLBACK, NumModified: {0}, NumUpdated: {1}",
                            SWValidations.Length.ToString (), _num_updated.ToString ()));
          }
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;

    } // SaveSoftwareValidation


    /// <summary>
    /// Reads all the validations with the specific status
    /// </summary>
    /// <param name="SoftwareValidationStatus"></param>
    /// <param name="SoftwareValidations"></param>
    /// <returns></returns>
    public static Boolean ReadSoftwareValidationByStatus (SoftwareValidationStatus SoftwareValidationStatus, out DataTable SoftwareValidations)
    {
      StringBuilder _sql_txt;
      // The table is created before the try so the out parameter is always assigned.
      SoftwareValidations = new DataTable ("SOFTWARE_VALIDATIONS");

      try
      {
        // A DB_TRX is opened here just to run the read, and it is not committed.
        using (DB_TRX _db_trx = new DB_TRX ())
        {
          _sql_txt = new StringBuilder ();
          _sql_txt.AppendLine (" SELECT   SVAL_VALIDATION_ID ");
          _sql_txt.AppendLine ("        , SVAL_INSERTED ");
          _sql_txt.AppendLine ("        , SVAL_TERMINAL_ID ");
          _sql_txt.AppendLine ("        , SVAL_METHOD ");
          // A NULL seed comes back as the string '0', so readers of SVAL_SEED do not see DBNull
          // for it.
          _sql_txt.AppendLine ("        , isnull (SVAL_SEED, '0') as SVAL_SEED ");
          _sql_txt.AppendLine ("        , SVAL_EXPECTED_SIGNATURE ");
          _sql_txt.AppendLine ("        , SVAL_STATUS ");
          _sql_txt.AppendLine ("        , SVAL_LAST_REQUEST ");
          _sql_txt.AppendLine ("        , SVAL_RECEIVED_STATUS ");
          _sql_txt.AppendLine ("        , SVAL_RECEIVED_SIGNATURE ");
          _sql_txt.AppendLine ("        , SVAL_RECEIVED_DATETIME ");
          // SVAL_ELAPSED counts seconds since the last request, or since insertion when no request
          // is recorded; e.g. inserted at 10:00:00, no request, read at 10:00:45 gives 45.
          _sql_txt.AppendLine ("        , DATEDIFF (SECOND, isnull (SVAL_LAST_REQUEST, SVAL_INSERTED),  GETDATE()) SVAL_ELAPSED ");
          _sql_txt.AppendLine ("   FROM   SOFTWARE_VALIDATIONS ");
          _sql_txt.AppendLine ("  WHERE   SVAL_STATUS = @pStatus");

          using (SqlCommand _sql_cmd = new SqlCommand (_sql_txt.ToString (), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The enum is sent as its integer value.
            _sql_cmd.Parameters.Add ("@pStatus", SqlDbType.Int).Value = (Int32)SoftwareValidationStatus;

            using (SqlDataAdapter SoftwareValidationsDA = new SqlDataAdapter (_sql_cmd))
            {
              SoftwareValidationsDA.Fill (SoftwareValidations);

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error ("ReadSoftwareValidationByStatus. Exception thrown -> " + _ex.Message);
      }

      return false;

    } // ReadSoftwareValidationByStatus

    /// <summary>
    /// Read all the validations with the specific ID
    /// </summary>
    /// <param name="ValidationID"></param>
    /// <param name="SoftwareValidations"></param>
    /// <returns></returns>
    public static Boolean ReadSoftwareValidationByID (Int64 ValidationID, out DataTable SoftwareValidations, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;
      SoftwareValidations = new DataTable ("SOFTWARE_VALIDATIONS");

      try
      {

        _sql_txt = new StringBuilder ();
        _sql_txt.AppendLine (" SELECT   SVAL_VALIDATION_ID ");
        _sql_txt.AppendLine ("        , SVAL_INSERTED ");
        _sql_txt.AppendLine ("        , SVAL_TERMINAL_ID ");
        _sql_txt.AppendLine ("        , SVAL_METHOD ");
        _sql_txt.AppendLine ("        , isnull (SVAL_SEED, '0') as SVAL_SEED ");
        _sql_txt.AppendLine ("        , SVAL_EXPECTED_SIGNATURE ");
        _sql_txt.AppendLine ("        , SVAL_STATUS ");
        _sql_txt.AppendLine ("        , SVAL_LAST_REQUEST ");
        _sql_txt.AppendLine ("        , SVAL_RECEIVED_STATUS ");
        _sql_txt.AppendLine ("        , SVAL_RECEIVED_SIGNATURE ");
        _sql_txt.AppendLine ("        , SVAL_RECEIVED_DATETIME ");
        _sql_txt.AppendLine ("        , DATEDIFF (SECOND, isnull (SVAL_LAST_REQUEST, SVAL_INSERTED),  GETDATE()) SVAL_ELAPSED ");
        _sql_txt.AppendLine ("   FROM   SOFTWARE_VALIDATIONS ");
        _sql_txt.AppendLine ("  WHERE   SVAL_VALIDATION_ID = @pValidationID");

        // Unlike the by-status read, this one uses the caller's transaction; an id with no match
        // gives an empty table and still returns true.
        using (SqlCommand _sql_cmd = new SqlCommand (_sql_txt.ToString (), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add ("@pValidationID", SqlDbType.BigInt).Value = ValidationID;

          using (SqlDataAdapter SoftwareValidationsDA = new SqlDataAdapter (_sql_cmd))
          {
            SoftwareValidationsDA.Fill (SoftwareValidations);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error ("ReadSoftwareValidationByID. Exception thrown -> " + _ex.Message);
      }

      return false;

    } // ReadSoftwareValidationByID
  }


}
