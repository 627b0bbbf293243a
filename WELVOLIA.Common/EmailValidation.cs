/*
 * Handles e-mail validation for an account holder. It reads the holder's e-mail or name with
 * single-value queries and moves the validation status through a stored procedure. When a
 * submitted address matches the stored one, it marks the address validated and unblocks the
 * account. It also produces an AES-encrypted, hex-encoded token of account id, e-mail and expiry
 * time, and keeps an HTML template row in OBJECT_CONTAINER under the fixed subtype/type pair 1 and
 * 4. Each database method opens its own DB_TRX, logs any exception and signals failure with false
 * or an empty string instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Core.Crypto;
using Bralavia.Core.Crypto.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class EmailValidation
  {
    #region Constants

    /// <summary>
    /// Fallback, in hours, handed to GeneralParam when reading the EmailValidation ExpirationTime
    /// setting.
    /// </summary>
    private const int DEFAULTEXPIRATIONTIME = 72;

    private const string _key = "YOUR_AES_KEY_PLACEHOLDER";
    private const string _IV = "YOUR_AES_IV_PLACEHOLDER";

    /// <summary>
    /// Validate Email
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="Email"></param>
    /// <returns></returns>
    public static Boolean ValidateAccount(Int64 AccountId, String Email)
    {
      // A missing or empty stored address fails validation before the submitted one is compared.
      String m_email = GetEmailByAccountId(AccountId);

      if (String.IsNullOrEmpty(m_email))
      {
        return false;
      }

      // After trimming the comparison is exact, so letter case must match. Because of the
      // short-circuit &&, the status update runs only when the addresses are equal.
      if (Email.Trim() == m_email.Trim() && UpdateDBEmail(AccountId, HolderEmailValidationClass.HoderEmailValidationValues.MailValidated))
      {
        // The unblock runs in a separate transaction from the status update and its result is not
        // checked; true is returned once the status change has committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Unblock Account
          Accounts.BlockUnblockAccountEmailValidation(AccountId, true, _db_trx.SqlTransaction);
          _db_trx.Commit();
        }

        return true;
      }

      return false;
    } //ValidateAccount

    /// <summary>
    /// Forward Email from nd_email_validated
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Boolean ForwardEmail(Int64 AccountId)
    {
      // Only sets the stored status to MailValidationPendingSend and returns UpdateDBEmail's
      // success flag.
      return UpdateDBEmail(AccountId, HolderEmailValidationClass.HoderEmailValidationValues.MailValidationPendingSend);
    }


    /// <summary>
    /// Update status of mail validation.
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="HolderEmailValidation"></param>
    /// <returns></returns>
    private static Boolean UpdateDBEmail(Int64 AccountId, HolderEmailValidationClass.HoderEmailValidationValues HolderEmailValidation)
    {
      StringBuilder _sb = new StringBuilder();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The stored procedure reports success through the @pOK output bit. The update is
          // committed only when that bit is set and rolled back otherwise, and any exception
          // yields false.
          using (SqlCommand _cmd = new SqlCommand("UpdateAccountEmailValidationStatus", _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.CommandType = CommandType.StoredProcedure;

            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = HolderEmailValidation;
            SqlParameter _OK = _cmd.Parameters.Add("@pOK", SqlDbType.Bit);
            _OK.Direction = ParameterDirection.Output;

            _cmd.ExecuteNonQuery();

            if ((Boolean)_OK.Value)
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
        Log.Exception(_ex);
      }

      return false;
    } //UpdateDBEmail

    /// <summary>
    /// Generate validation URL
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public String GenerateUrl(Int64 AccountId)
    {
      // The token layout is AccountId#email#expiry, where the expiry is UTC now plus the
      // configured hours in round-trip ('o') format. For example, account 15 with 72 hours gives
      // '15#<e-mail>#<UTC time 72 h ahead>'. The return value is only the hex ciphertext, or an
      // empty string when anything throws.
      String _url = "";
      try
      {
        // cargo el tiempo máximo de caducidad (las horas)
        Int32 ExpirationTime = GeneralParam.GetInt32("EmailValidation", "ExpirationTime", DEFAULTEXPIRATIONTIME);

        // 1. Obtengo el email del cliente
        String mail = GetEmailByAccountId(AccountId);

        // 2. Concateno el cliente + el email + la fecha y hora de caducidad
        String urlParameters = AccountId + "#" + mail + "#" + DateTime.UtcNow.AddHours(ExpirationTime).ToString("o");

        // 3. Encripto toda la cadena
        _url = this.EncrytURL(urlParameters);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return _url;
    } //GenerateUrl

    /// <summary>
    /// Generate validation URL
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="eMailAccount"></param>
    /// <returns></returns>
    public String GenerateUrl(Int64 accountId, String eMailAccount)
    {
      // Builds the same token as the other overload, but takes the address from the argument
      // instead of reading it from the account.
      String _url = "";
      try
      {
        // cargo el tiempo máximo de caducidad (las horas)
        Int32 _expirationTime = GeneralParam.GetInt32("EmailValidation", "ExpirationTime", DEFAULTEXPIRATIONTIME);

        // 2. Concateno el cliente + el email + la fecha y hora de caducidad
        String _urlParameters = accountId + "#" + eMailAccount + "#" + DateTime.UtcNow.AddHours(_expirationTime).ToString("o");

        // 3. Encripto toda la cadena
        _url = this.EncrytURL(_urlParameters);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _url;
    } //GenerateUrl

    /// <summary>
    /// Returns the Email for the selected account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static String GetEmailByAccountId(Int64 AccountId)
    {
      object _obj;

      StringBuilder _sql_sb = new StringBuilder();

      try
      {
        _sql_sb.Append("SELECT AC_HOLDER_EMAIL_01 ");
        _sql_sb.Append("FROM ACCOUNTS ");
        _sql_sb.Append("WHERE AC_ACCOUNT_ID = @pAccountId");


        // The helper maps DBNull to null, so an account without an e-mail, an unknown account and
        // a failed query all end as an empty string.
        _obj = GetFieldValueByAccountId(AccountId, _sql_sb.ToString());

        if (_obj == null)
        {
          return "";
        }

        return (String)_obj;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return "";
    } //GetEmailByAccountId

    /// <summary>
    /// Returns the Name for the selected account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static String GetNameByAccountId(Int64 AccountId)
    {
      object _obj;

      StringBuilder _sql_sb = new StringBuilder();

      try
      {
        _sql_sb.Append("SELECT AC_HOLDER_NAME ");
        _sql_sb.Append("FROM ACCOUNTS ");
        _sql_sb.Append("WHERE AC_ACCOUNT_ID = @pAccountId");

        _obj = GetFieldValueByAccountId(AccountId, _sql_sb.ToString());

        // Also tests DBNull, although the helper already maps it to null.
        if (_obj == null || _obj == DBNull.Value)
        {
          return "";
        }

        return (String)_obj;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return "";
    } //GetNameByAccountId

    /// <summary>
    /// Load template HTML
    /// </summary>
    /// <returns></returns>
    public static String LoadTemplateHtml()
    {
      StringBuilder _sb = new StringBuilder();
      try
      {
        // Takes a single row for the template pair. The query has no ORDER BY, so when several
        // rows match, which one is returned is not determined.
        _sb.Append("SELECT TOP 1");
        _sb.Append(" OC_RESOURCE");
        _sb.Append(" FROM OBJECT_CONTAINER ");
        _sb.Append(" WHERE OC_SUBTYPE = @ocSubType ");
        _sb.Append(" AND OC_TYPE_RESOURCE = @ocTypeResource ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@ocSubtype", SqlDbType.Int).Value = 1;
            _cmd.Parameters.Add("@ocTypeResource", SqlDbType.Int).Value = 4;
            Object _field_value = _cmd.ExecuteScalar();
            // Only DBNull is mapped to an empty string; with no matching row, ExecuteScalar
            // returns null and the cast passes it through as null.
            if (_field_value == DBNull.Value)
            {
              return "";
            }
            return (String)_field_value;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "";
    } //LoadTemplateHtml

    /// <summary>
    /// Delete template HTML
    /// </summary>
    /// <returns></returns>
    public static Boolean DeleteTemplateHtml()
    {
      StringBuilder _sb = new StringBuilder();
      try
      {
        // Removes every row for the template pair, not just one.
        _sb.Append("DELETE FROM OBJECT_CONTAINER ");
        _sb.Append(" WHERE OC_SUBTYPE = @ocSubType ");
        _sb.Append(" AND OC_TYPE_RESOURCE = @ocTypeResource ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@ocSubtype", SqlDbType.Int).Value = 1;
            _cmd.Parameters.Add("@ocTypeResource", SqlDbType.Int).Value = 4;
            _cmd.ExecuteNonQuery();
          }
          // The commit result becomes the method's result.
          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //DeleteTemplateHtml

    /// <summary>
    /// insert template Html
    /// </summary>
    /// <param name="body"></param>
    /// <returns></returns>
    public static Boolean InsertTemplateHtml(String body)
    {
      StringBuilder _sb = new StringBuilder();
      try
      {
        // Adds a row without removing existing ones. Replacing the template therefore means
        // calling DeleteTemplateHtml first; otherwise LoadTemplateHtml may read either row.
        _sb.Append("INSERT INTO OBJECT_CONTAINER ");
        _sb.Append(" (OC_SUBTYPE,");
        _sb.Append("  OC_RESOURCE,");
        _sb.Append("  OC_TYPE_RESOURCE)");
        _sb.Append("VALUES ");
        _sb.Append("  (@ocSubtype,");
        _sb.Append("   @ocResource,");
        _sb.Append("   @ocTypeREsource)");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@ocSubtype", SqlDbType.Int).Value = 1;
            _cmd.Parameters.Add("@ocResource", SqlDbType.Text).Value = body;
            _cmd.Parameters.Add("@ocTypeResource", SqlDbType.Int).Value = 4;
            _cmd.ExecuteNonQuery();
          }
          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //InsertTemplateHtml

    /// <summary>
    /// Returns the field value for the selected account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTxt"></param>
    /// <returns></returns>
    private static object GetFieldValueByAccountId(Int64 AccountId, String SqlTxt)
    {
      try
      {
        object _obj;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Runs the caller's scalar query in its own transaction, which is never committed; the
          // SQL must use the @pAccountId parameter. DBNull and exceptions both come back as null.
          using (SqlCommand _cmd = new SqlCommand(SqlTxt, _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.NVarChar).Value = AccountId;

            _obj = _cmd.ExecuteScalar();

            if (_obj == DBNull.Value)
            {
              return null;
            }

            return _obj;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return null;
    } //GetFieldValueByAccountId

    /// <summary>
    /// Encrryt the url
    /// </summary>
    /// <param name="urlParameters"></param>
    /// <returns></returns>
    private String EncrytURL(String urlParameters)
    {
      String _encryptedUrl = "";
      try
      {

        // Uses 256-bit AES in ECB mode with PKCS7 padding, with the output converted to a
        // hexadecimal string; any failure returns an empty string.
        AES _crypto = new AES(_key, _IV, AESKeySizeEnum.Bits256,
          System.Security.Cryptography.CipherMode.ECB,
          System.Security.Cryptography.PaddingMode.PKCS7);

        _encryptedUrl = _crypto.Encrypt(urlParameters, ConversionTypeEnum.Hexadecimal);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _encryptedUrl;
    } //EncrytURL

    #endregion //Constants

  } // EmailValidation
} // WELVOLIA.Common
