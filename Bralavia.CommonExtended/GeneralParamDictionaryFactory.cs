/*
 * Builds general parameter dictionaries, keyed "group.subject", from the main database or from the
 * local payment system database. Create first tries GetDictionaryLPS and otherwise reads through a
 * transaction. When the local payment system is installed and connected to the main database, it
 * also fills GeneralParam's static LPS and venue collections before loading the dictionary. Every
 * reader catches its own exceptions: the dictionary builders return null, while the loaders log
 * the error and leave their collection as far as it got. UpdateGPLPS pushes a table of parameters
 * into the local payment system database through a stored procedure.
 */
using WELVOLIA.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace Bralavia.CommonExtended
{
  public static class GeneralParamDictionaryFactory
  {
    /// <summary>
    /// Create a new instance of the GeneralParamDictionary
    /// </summary>
    /// <returns></returns>
    public static GeneralParamDictionary Create()
    {
      GeneralParamDictionary _params = null;

      try
      {
        // The LPS dictionary is not used inside the process with this console name; that process
        // always reads through a transaction instead.
        if (LocalPaymentSystem.Installed && !System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("Bralavia.Components.LPSOperations.Console"))
        {
          _params = GetDictionaryLPS();
        }

        // An empty LPS dictionary is treated like a missing one.
        if (_params == null || _params.Count == 0)
        {
          // Uses the main database when it is connected, otherwise the connection the local
          // payment system reports.
          using (DB_TRX _db_trx = WGDB.IsMainDatabaseConnected ? new DB_TRX() : new DB_TRX(LocalPaymentSystem.GetConnectionIdentifier()))
          {
            if (LocalPaymentSystem.IsLpsInstalledAndConnectedMainWpk)
            {
              // Both static collections are filled from the same transaction before the dictionary
              // is read, so in this mode they are reloaded on every Create.
              CreateLPS(_db_trx.SqlTransaction);
              GetGeneralParamVenue(_db_trx.SqlTransaction);
            }
            return GeneralParamDictionaryFactory.Create(_db_trx.SqlTransaction);
          }
        }
        return _params;
      }
      catch (Exception _ex)
      {
        Log.Error("Create() - Error: " + _ex.Message);
        // Callers must handle a null result on any error.
        return null;
      }
    }

    /// <summary>
    /// Reads the general params from the local payment system database, if available
    /// </summary>
    /// <returns></returns>
    public static GeneralParamDictionary GetDictionaryLPS()
    {
      try
      {
        // Returns null, without opening a transaction, when the package is not installed or the
        // LPS connection test fails.
        if (LocalPaymentSystem.InstalledWpk && WGDB.TestConnection(WGDB.DbConnection.LPS))
        {
          using (DB_TRX _db_trx = new DB_TRX(WGDB.DbConnection.LPS))
          {
            return Create(_db_trx.SqlTransaction);
          }
        }
        return null;
      }
      catch (Exception _ex)
      {
        Log.Error("GetDictionaryLPS - Error: " + _ex.Message);
        return null;
      }
    }

    public static GeneralParamDictionary Create(System.Data.SqlClient.SqlTransaction Trx)
    {
      try
      {
        GeneralParamDictionary _params = new GeneralParamDictionary();

        StringBuilder _sb = new StringBuilder();
        // Three result sets come back in one round trip: parameters, cashier aliases and the
        // server name.
        _sb.AppendLine(" SELECT GP_GROUP_KEY, GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE, '') FROM GENERAL_PARAMS ");
        _sb.AppendLine(" ; ");
        _sb.AppendLine(" SELECT APP_NAME, UPPER(APP_MACHINE), ISNULL(APP_ALIAS, UPPER(APP_MACHINE)) FROM APPLICATIONS WHERE APP_NAME = 'CASHIER' ");
        _sb.AppendLine(" ; ");
        // Strips "\instance" from the server name, so "DBHOST\SQL1" with service SQL1 gives
        // "dbhost"; for a default instance the name is only lowercased.
        _sb.AppendLine(" SELECT LOWER(REPLACE(@@SERVERNAME,'\\' + @@SERVICENAME,'')) ");

        using (System.Data.SqlClient.SqlCommand _cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (System.Data.SqlClient.SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // On duplicate keys the first row read wins; later values are only logged.
              if (!_params.ContainsKey(_reader.GetString(0) + "." + _reader.GetString(1)))
              {
                _params.Add(_reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2));
              }
              else
              {
                Log.Warning(string.Format("Duplicate General Param key found, '{0}', value '{1}' ignored using value of '{2}' instead", _reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2), _params[_reader.GetString(0) + "." + _reader.GetString(1)]));
              }
            }

            _reader.NextResult();
            while (_reader.Read())
            {
              // Keys look like "$$ALIAS$$.CASHIER.<upper machine name>", and the value is the
              // alias or, when it is null, the machine name. A repeated key makes Add throw, and
              // the whole method then returns null.
              _params.Add("$$ALIAS$$." + _reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2));
            }

            _reader.NextResult();
            while (_reader.Read())
            {
              _params.Add("$$C2GO.SERVICES.DEFAULT$$.Name", _reader.GetString(0));
            }
          }
        }
        return _params;
      }
      catch (Exception _ex)
      {
        Log.Error("Create - Error: " + _ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Loads the venue general params, without the venue prefix in the group key
    /// </summary>
    public static void GetGeneralParamVenue(SqlTransaction Trx)
    {
      // Replaced before the query, so after an error the venue collection is empty or holds only
      // the rows read so far.
      GeneralParam.m_params_venue = new GeneralParamDictionary();

      try
      {
        // For venue 7 the prefix is "V0007\" and the LIKE filter is "V0007%"; group
        // "V0007\Cashier" with subject "Mode" becomes key "Cashier.Mode".
        String _venue_prefix = "V" + LocalPaymentSystem.VenueId.ToString("0000") + "\\";
        String _venue_filter = "V" + LocalPaymentSystem.VenueId.ToString("0000") + "%";

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" SELECT GP_GROUP_KEY, GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE, '') FROM GENERAL_PARAMS ");
        _sb.AppendLine(" WHERE GP_GROUP_KEY LIKE @pVenue");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pVenue", SqlDbType.NVarChar).Value = _venue_filter;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              String _key = _reader.GetString(0).Replace(_venue_prefix, String.Empty) + "." + _reader.GetString(1);

              // If two keys match once the prefix is stripped, the first value is kept, without a
              // warning.
              if (!GeneralParam.m_params_venue.ContainsKey(_key))
              {
                GeneralParam.m_params_venue.Add(_key, _reader.GetString(2));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("GetGeneralParamVenue - Error: " + _ex.Message);
      }
    }

    /// <summary>
    /// Loads the general params of the local payment system
    /// </summary>
    public static void CreateLPS(SqlTransaction Trx)
    {
      String _key = "";

      // Unlike the dictionary, each entry keeps the group, subject and value separately, read from
      // whichever database the caller's transaction points to.
      GeneralParam.m_params_LPS = new Dictionary<String, GeneralParam.GP>();

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" SELECT GP_GROUP_KEY, GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE, '') FROM GENERAL_PARAMS ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _key = _reader.GetString(0) + "." + _reader.GetString(1);

              if (!GeneralParam.m_params_LPS.ContainsKey(_key))
              {
                GeneralParam.m_params_LPS.Add(_key, new GeneralParam.GP()
                {
                  GP_GROUP_KEY = _reader.GetString(0),
                  GP_SUBJECT_KEY = _reader.GetString(1),
                  GP_KEY_VALUE = _reader.GetString(2)
                });
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("CreateLPS - Error:" + _ex.Message);
      }
    }

    /// <summary>
    /// Sends the general params to the local payment system database
    /// </summary>
    public static Boolean UpdateGPLPS(DataTable GP)
    {
      // Nothing is sent and true is returned when the package is not installed, and likewise when
      // the main database is not connected.
      if (!LocalPaymentSystem.InstalledWpk)
      {
        return true;
      }

      if (WGDB.IsMainDatabaseConnected)
      {
        try
        {
          using (DB_TRX _db_trx = new DB_TRX(WGDB.DbConnection.LPS))
          {
            // The stored procedure is wired as the adapter's insert command, with its parameters
            // bound to the named columns of each row.
            using (SqlCommand _cmd = new SqlCommand("sp_updateLPSGeneralParams", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@GroupKey", SqlDbType.NVarChar).SourceColumn = "GP_GROUP_KEY";
              _cmd.Parameters.Add("@SubjectKey", SqlDbType.NVarChar).SourceColumn = "GP_SUBJECT_KEY";
              _cmd.Parameters.Add("@Value", SqlDbType.NVarChar).SourceColumn = "GP_KEY_VALUE";
              _cmd.CommandType = CommandType.StoredProcedure;

              using (SqlDataAdapter _da = new SqlDataAdapter())
              {
                _da.InsertCommand = _cmd;
                _da.InsertCommand.UpdatedRowSource = UpdateRowSource.OutputParameters;
                // Rows are sent in batches of up to 1000 calls.
                _da.UpdateBatchSize = 1000;
                _da.Update(GP);
                _da.ContinueUpdateOnError = true;

                // The commit happens only after every row was sent; an exception skips it and the
                // method returns false.
                _db_trx.Commit();
              }
            }
          }
        }
        catch (SqlException _sql_ex)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");

          return false;
        }
        catch (Exception _ex)
        {
          Log.Error("UpdateGPLPS - Error: " + _ex.Message.ToString());

          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Create a new instance of the GeneralParamDictionary
    /// </summary>
    /// <returns></returns>
    public static GeneralParamDictionary Create(System.Data.SqlClient.SqlTransaction Trx, String SpecifiedGroup)
    {
      try
      {
        GeneralParamDictionary _params = new GeneralParamDictionary();

        StringBuilder _sb = new StringBuilder();
        // Reads only rows of the given group; a null group is searched as an empty string.
        _sb.AppendLine(" SELECT GP_GROUP_KEY, GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE, '') FROM GENERAL_PARAMS where GP_GROUP_KEY = @pGroupKey");
        _sb.AppendLine(" ; ");

        using (System.Data.SqlClient.SqlCommand _cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGroupKey", SqlDbType.NVarChar).Value = SpecifiedGroup ?? String.Empty;

          using (System.Data.SqlClient.SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // There is no duplicate check here: a repeated key makes Add throw, and the method
              // returns null.
              _params.Add(_reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2));
            }
          }
        }
        return _params;
      }
      catch (Exception _ex)
      {
        Log.Error("Create (Trx, SpecifiedGroup) - SpecifiedGroup:" + SpecifiedGroup + ", Error: " + _ex.Message.ToString());
        return null;
      }
    }
  }
}
