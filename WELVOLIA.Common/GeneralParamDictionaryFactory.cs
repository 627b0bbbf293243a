/*
 * Loads general parameters into a GeneralParamDictionary keyed as "group.subject". The
 * parameterless Create opens its own transaction and hands it to the transaction overload. That
 * overload runs a batch of three queries: all parameters, aliases of CASHIER applications under
 * "$$ALIAS$$" keys, and the server name under a fixed "$$C2GO…" key. The third overload loads a
 * single group. Every overload returns null on any exception, without logging it.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;

  public static class GeneralParamDictionaryFactory
  {
    #region "Construction"

    public static GeneralParamDictionary Create()
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The transaction is disposed as the using block exits, after the inner Create has
          // finished reading.
          return Create(_db_trx.SqlTransaction);
        }
      }
      catch
      {
        return null;
      }
    }

    public static GeneralParamDictionary Create(SqlTransaction Trx)
    {
      GeneralParamDictionary _generals_key_value;
      StringBuilder _sb = new StringBuilder();

      try
      {
        _generals_key_value = new GeneralParamDictionary();

        _sb.AppendLine(" SELECT GP_GROUP_KEY, GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE, '') FROM GENERAL_PARAMS ");
        _sb.AppendLine(" ; ");
        // When APP_ALIAS is null, the uppercased machine name is used as the alias.
        _sb.AppendLine(" SELECT APP_NAME, UPPER(APP_MACHINE), ISNULL(APP_ALIAS, UPPER(APP_MACHINE)) FROM APPLICATIONS WHERE APP_NAME = 'CASHIER' ");
        _sb.AppendLine(" ; ");
        // Strips "\" plus the service name and lowercases the rest. For example, "HOST\SQLEXPRESS"
        // with service SQLEXPRESS becomes "host".
        _sb.AppendLine(" SELECT LOWER(REPLACE(@@SERVERNAME,'\\' + @@SERVICENAME,'')) ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // For duplicate keys the first value wins, and each later one is only logged as a
              // warning.
              if (!_generals_key_value.ContainsKey(_reader.GetString(0) + "." + _reader.GetString(1)))
              {
                _generals_key_value.Add(_reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2));
              }
              else
              {
                Log.Warning(String.Format("Duplicate General Param key found, '{0}', value '{1}' ignored using value of '{2}' instead", _reader.GetString(0) + "." + _reader.GetString(1),
                  _reader.GetString(2), _generals_key_value[_reader.GetString(0) + "." + _reader.GetString(1)]));
              }
            }

            // The read loops must follow the order of the statements in the batch; this moves on
            // to the application rows.
            _reader.NextResult();

            while (_reader.Read())
            {
              _generals_key_value.Add("$$ALIAS$$" + "." + _reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2));
            }

            _reader.NextResult();

            while (_reader.Read())
            {
              _generals_key_value.Add("$$C2GO.SERVICES.DEFAULT$$" + "." + "Name", _reader.GetString(0));
            }
          }
        }

        return _generals_key_value;
      }
      catch
      {
        return null;
      }
    }

    public static GeneralParamDictionary Create(SqlTransaction Trx, String SpecifiedGroup)
    {
      GeneralParamDictionary _generals_key_value;
      StringBuilder _sb = new StringBuilder();

      try
      {
        _generals_key_value = new GeneralParamDictionary();

        _sb.AppendLine(" SELECT GP_GROUP_KEY, GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE, '') FROM GENERAL_PARAMS where GP_GROUP_KEY = @pGroupKey");
        _sb.AppendLine(" ; ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // A null group is sent as an empty string, so only rows whose group key is empty match.
          _cmd.Parameters.Add("@pGroupKey", SqlDbType.NVarChar).Value = (Object)SpecifiedGroup ?? String.Empty;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _generals_key_value.Add(_reader.GetString(0) + "." + _reader.GetString(1), _reader.GetString(2));
            }
          }
        }

        return _generals_key_value;
      }
      catch
      {
        return null;
      }
    }
    #endregion
  }
}
