namespace WELVOLIA.Common
{
  using System;
  using System.Text;
  using System.Security.Cryptography;
  using System.Data.SqlClient;
  using Bralavia.Core.Crypto;
  using Bralavia.Core.Crypto.Enums;
  using System.Data;

  /// <summary>
  /// Tracks the holder email validation state. Validation links are encrypted
  /// "accountId#email#expiry" strings.
  /// </summary>
  public class EmailValidation
  {
    /// <summary>
    /// Hours added to the current UTC time when the "EmailValidation"/"ExpirationTime" general
    /// param is absent. For example, 72 makes a link expire three days after it is generated.
    /// </summary>
    private const Int32 DEFAULTEXPIRATIONTIME = 72;

    private const String _key = "YOUR_AES_KEY_PLACEHOLDER";
    private const String _IV = "YOUR_AES_IV_PLACEHOLDER";
    /// <summary>
    /// Function that validates if the email sent and the email saved in the db are the same
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <param name="Email">Email to validate</param>
    /// <returns>
    /// Result:
    ///   True - The emails comparison is ok
    ///   False - The emails comparison is not ok
    /// </returns>
    public static Boolean ValidateAccount(Int64 AccountId, String Email)
    {
      // Get holder email in the DB
      String _dbEmail = EmailValidation.GetEmailByAccountId(AccountId);

      // No stored email (missing row, NULL column, empty value or failed lookup) means the account
      // never validates, whatever Email is passed.
      if (String.IsNullOrEmpty(_dbEmail))
      {
        return false;
      }
      else if (Email.Trim() == _dbEmail.Trim() && EmailValidation.UpdateDBEmail(AccountId, HolderEmailValidationClass.HoderEmailValidationValues.MailValidated))
      {
        // Reached only when the trimmed emails match exactly (case-sensitive) and the change to
        // MailValidated has committed. The unblock runs in its own transaction, after that commit.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          Accounts.BlockUnblockAccountEmailValidation(AccountId, true, _db_trx.SqlTransaction);
          _db_trx.Commit();
        }
        return true;
      }
      else
      {
        return false;
      }
    } // ValidateAccount

    /// <summary>
    /// Sets the state to MailValidationPendingSend. Returns the same true/false as UpdateDBEmail.
    /// </summary>
    public static Boolean ForwardEmail(Int64 AccountId)
    {
      return EmailValidation.UpdateDBEmail(AccountId, HolderEmailValidationClass.HoderEmailValidationValues.MailValidationPendingSend);
    } // ForwardEmail

    /// <summary>
    /// Method that updates the holder's email validation state in the db
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <param name="HolderEmailValidation">Account HolderEmailValidationValues</param>
    /// <returns>
    /// Result:
    ///     True - the state has been updated successfully
    ///     False - an error occurred while updating the state of the holder's email
    /// </returns>
    private static Boolean UpdateDBEmail(Int64 AccountId, HolderEmailValidationClass.HoderEmailValidationValues HolderEmailValidation)
    {
      StringBuilder _str_bld;

      _str_bld = new StringBuilder();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand("UpdateAccountEmailValidationStatus", _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.CommandType = CommandType.StoredProcedure;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            // The state is sent as its integer enum value.
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = HolderEmailValidation;

            SqlParameter _param_ok = _sql_cmd.Parameters.Add("@pOK", SqlDbType.Bit);
            _param_ok.Direction = ParameterDirection.Output;

            _sql_cmd.ExecuteNonQuery();

            // The procedure reports through @pOK whether the change applies. On false it is rolled
            // back, so nothing is kept. On true the commit result is returned, so a failed commit
            // also gives false.
            if ((Boolean)_param_ok.Value)
            {
              return _db_trx.Commit();
            }
            else
            {
              _db_trx.Rollback();

              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and reported as false, never rethrown.
        Log.Exception(_ex);
      }

      return false;
    }// UpdateDBEmail

    /// <summary>
    /// Method that generates the URL to email validation
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <returns> URL</returns>
    public String GenerateUrl(Int64 AccountId)
    {
      // An empty string means no link could be built, because the lookup or the encryption failed.
      String _url = "";

      try
      {
        Int32 _expirationTimeHours = GeneralParam.GetInt32("EmailValidation", "ExpirationTime", DEFAULTEXPIRATIONTIME); // default the URL expires within 72 Hours
        String _eMailAccount = EmailValidation.GetEmailByAccountId(AccountId);
        // Fields are joined with '#': account id, stored email, expiry in round-trip ("o") UTC
        // form. For account 42 the text starts with "42#".
        String _urlParameters = AccountId + "#" + _eMailAccount + "#" + DateTime.UtcNow.AddHours(_expirationTimeHours).ToString("o");
        _url = EncrytURL(_urlParameters);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _url;
    } // GenerateUrl

    /// <summary>
    /// Same payload as the other overload, but with the caller's address instead of the one stored
    /// for the account.
    /// </summary>
    public String GenerateUrl(Int64 accountId, String eMailAccount)
    {
      String _url = "";

      try
      {
        Int32 _expirationTimeHours = GeneralParam.GetInt32("EmailValidation", "ExpirationTime", DEFAULTEXPIRATIONTIME); // default the URL expires within 72 Hours
        String _urlParameters = accountId + "#" + eMailAccount + "#" + DateTime.UtcNow.AddHours(_expirationTimeHours).ToString("o");
        _url = EncrytURL(_urlParameters);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _url;
    } // GenerateUrl

    /// <summary>
    /// Method that gets the holder's email registered on the DB
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <returns>Holder's email</returns>
    public static String GetEmailByAccountId(Int64 AccountId)
    {
      StringBuilder _str_bld;
      Object _db_email;

      _str_bld = new StringBuilder();

      try
      {
        _str_bld.Append("SELECT AC_HOLDER_EMAIL_01 ");
        _str_bld.Append("FROM ACCOUNTS ");
        _str_bld.Append("WHERE AC_ACCOUNT_ID = @pAccountId");

        _db_email = GetFieldValueByAccountId(AccountId, _str_bld.ToString());

        // The helper turns DBNull and errors into null, so a missing row, a NULL column and a
        // failed query all give "".
        if (_db_email == null)
        {
          return "";
        }

        return (String)_db_email;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "";
    } // GetEmailByAccountId

    /// <summary>
    /// Method that gets the holder's name registered on the DB
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <returns>Holder's name</returns>
    public static String GetNameByAccountId(Int64 AccountId)
    {
      StringBuilder _str_bld;
      Object _db_holderName;

      _str_bld = new StringBuilder();

      try
      {
        _str_bld.Append("SELECT AC_HOLDER_NAME ");
        _str_bld.Append("FROM ACCOUNTS ");
        _str_bld.Append("WHERE AC_ACCOUNT_ID = @pAccountId");

        _db_holderName = GetFieldValueByAccountId(AccountId, _str_bld.ToString());

        // The helper has already turned DBNull into null, so a missing row or a NULL name reaches
        // the cast as null and is returned as null.
        if (DBNull.Value.Equals(_db_holderName))
        {
          return "";
        }

        return (String)_db_holderName;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "";
    } // GetNameByAccountId

    public static String LoadTemplateHtml()
    {
      StringBuilder _sql;
      Object _html;

      _sql = new StringBuilder();

      try
      {
        // Only one template row is read. Without ORDER BY, which row is read when several match is
        // not fixed.
        _sql.Append("SELECT TOP 1");
        _sql.Append(" OC_RESOURCE");
        _sql.Append(" FROM OBJECT_CONTAINER ");
        _sql.Append(" WHERE OC_SUBTYPE = @ocSubType ");
        _sql.Append(" AND OC_TYPE_RESOURCE = @ocTypeResource ");

        using (var _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            // Subtype 1 with resource type 4 identifies the email template. Load, delete and
            // insert must use the same pair.
            _sql_cmd.Parameters.Add("@ocSubtype", SqlDbType.Int).Value = 1;
            _sql_cmd.Parameters.Add("@ocTypeResource", SqlDbType.Int).Value = 4; //type: .html

            _html = _sql_cmd.ExecuteScalar();

            // With no matching row ExecuteScalar returns null, which the cast passes on as null
            // rather than "".
            if (DBNull.Value.Equals(_html))
              return "";

            return (String)_html;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "";
    } // LoadTemplateHtml

    /// <summary>
    /// Removes every row with the template subtype and type.
    /// </summary>
    public static Boolean DeleteTemplateHtml()
    {
      StringBuilder _sql;

      _sql = new StringBuilder();

      try
      {
        _sql.Append("DELETE FROM OBJECT_CONTAINER ");
        _sql.Append(" WHERE OC_SUBTYPE = @ocSubType ");
        _sql.Append(" AND OC_TYPE_RESOURCE = @ocTypeResource ");

        using (var _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@ocSubtype", SqlDbType.Int).Value = 1;
            _sql_cmd.Parameters.Add("@ocTypeResource", SqlDbType.Int).Value = 4; //type: .html

            _sql_cmd.ExecuteNonQuery();
          }

          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeleteTemplateHtml

    /// <summary>
    /// Adds a row without removing earlier ones. LoadTemplateHtml reads only one row.
    /// </summary>
    public static Boolean InsertTemplateHtml(String body)
    {
      StringBuilder _sql;

      _sql = new StringBuilder();

      try
      {
        _sql.Append("INSERT INTO OBJECT_CONTAINER ");
        _sql.Append(" (OC_SUBTYPE,");
        _sql.Append("  OC_RESOURCE,");
        _sql.Append("  OC_TYPE_RESOURCE)");
        _sql.Append("VALUES ");
        _sql.Append("  (@ocSubtype,");
        _sql.Append("   @ocResource,");
        _sql.Append("   @ocTypeREsource)");

        using (var _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@ocSubtype", SqlDbType.Int).Value = 1;
            _sql_cmd.Parameters.Add("@ocResource", SqlDbType.Text).Value = body;
            _sql_cmd.Parameters.Add("@ocTypeResource", SqlDbType.Int).Value = 4; //type: .html

            _sql_cmd.ExecuteNonQuery();
          }

          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // InsertTemplateHtml

    /// <summary>
    /// Generic method that gets a value from the DB
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <param name="SqlTxt">SQL Text/Command</param>
    /// <returns></returns>
    private static Object GetFieldValueByAccountId(Int64 AccountId, String SqlTxt)
    {
      // SqlTxt must use @pAccountId. Only the first column of the first row is read. Returns null
      // for no row, a NULL value or an error.
      Object _valor;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(SqlTxt, _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.NVarChar).Value = AccountId;
            _valor = _sql_cmd.ExecuteScalar();
          }
        }

        if (DBNull.Value.Equals(_valor))
        {
          return null;
        }

        return _valor;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    }//GetFieldValueByAccountId

    /// <summary>
    /// Method that encrypts the URL to maintain security
    /// </summary>
    /// <param name="urlParameters">URL params</param>
    /// <returns>URL encrypted</returns>
    private String EncrytURL(String urlParameters)
    {
      String _url = "";

      try
      {
        // Whatever reads the link back needs the same key, IV, key size, cipher mode and padding.
        AES _cryptor = new AES(_key, _IV, AESKeySizeEnum.Size256, CipherMode.ECB, PaddingMode.PKCS7);
        // The result is Base64 text, which can contain '+', '/' and '='.
        _url = _cryptor.Encrypt(urlParameters, ConversionTypeEnum.Base64);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _url;
    }//EncrytURL
  }
}
