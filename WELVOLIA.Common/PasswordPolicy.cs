//------------------------------------------------------------------------------
// 
//   MODULE NAME:   PasswordPolicy.cs
// 
//   DESCRIPTION:   Classes to manage Users Password Policy
//
//-------------------------------------------------------------------------------

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds the password and login-name policy, built from the "User" GeneralParam settings, and
  /// reads, hashes, compares and stores passwords in GUI_USERS. GU_PASSWORD holds the current value
  /// and GU_PASSWORD_H1..H5 hold the five previous ones, either as a 40-byte hash whose first byte
  /// is 0x00 or as legacy plain text.
  /// </summary>
  public class PasswordPolicy
  {
    /// <summary>
    /// Public bounds for policy values. The checks in this class read the instance fields instead,
    /// except MAX_PASSWOD_HISTORY_CONST, which sizes the history columns read in
    /// PasswordRecentlyUsed.
    /// </summary>
    public const Int32 MIN_PASSWORD_LENGHT_CONST = 4;
    public const Int32 MAX_PASSWORD_LENGTH_CONST = 22;
    public const Int32 MIN_LOGIN_LENGTH_CONST = 4;
    public const Int32 MAX_LOGIN_LENGTH_CONST = 15;
    public const Int32 MIN_PASSWORD_DIGITS_CONST = 0;
    public const Int32 MAX_PASSWORD_DIGITS_CONST = 22;
    public const Int32 MIN_PASSWORD_LOWERCASE_CONST = 0;
    public const Int32 MAX_PASSWORD_LOWERCASE_CONST = 22;
    public const Int32 MIN_PASSWORD_UPPERCASE_CONST = 0;
    public const Int32 MAX_PASSWORD_UPPERCASE_CONST = 22;
    public const Int32 MIN_PASSWORD_SPECIALCHARACTER_CONST = 0;
    public const Int32 MAX_PASSWORD_SPECIALCHARACTER_CONST = 22;
    public const Int32 MIN_LOGIN_ATTEMPTS_CONST = 1;
    public const Int32 MAX_LOGIN_ATTEMPTS_CONST = Int32.MaxValue;
    public const Int32 MIN_PASSWORD_HISTORY_CONST = 0;
    public const Int32 MAX_PASSWOD_HISTORY_CONST = 5;
    public const Int32 MIN_CHANGE_PASS_N_DAYS = 0;
    public const Int32 MAX_CHANGE_PASS_N_DAYS = Int32.MaxValue;

    /// <summary>
    /// Defaults loaded by the constructor and by DisableRule, before any configured value replaces
    /// them.
    /// </summary>
    const Int32 DEFAULT_PASSWOD_LENGTH = 6; // minimum password length to be considered correct
    const Int32 DEFAULT_LOGIN_LENGTH = 6;
    const Int32 DEFAULT_COUNT_OF_DIGITS = 2; // minimum number of numbers a password should contains
    const Int32 DEFAULT_COUNT_OF_LOWERCASE = 2; // min number of characters that should be in lowercase in the password
    const Int32 DEFAULT_COUNT_OF_UPPERCASE = 2; // min number of characters that should be in uppercase in the password
    const Int32 DEFAULT_COUNT_OF_SPECIAL_CHARACTER = 0; // min number of characters that should be special characters in the password
    const Int32 DEFAULT_COUNT_OF_LOGIN_ATTEMPT = 3; // max number of attempts for one user when trying to login
    const Int32 DEFAULT_COUNT_OF_PASSWORD_HISTORY = 5; // max number of passwords no acceptables in the history
    const Int32 DEFAULT_COUNT_OF_DAYS_WITHOUT_LOGIN = 24; // max number of days until a password change will be request
    const Int32 DEFAULT_CHANGE_PASSWORD_IN_N_DAYS = 0; // Number of days and password does not expire
    const Int32 DEFAULT_LOGIN_ATTEMPTS = 3;

    /// <summary>
    /// True only when User/Password.RulesEnabled parses to exactly 1. It turns on the length,
    /// content and name checks, and it makes PasswordEquals case-sensitive.
    /// </summary>
    bool       m_rules_enabled;
    /// <summary>
    /// Legacy mode. When set while m_rules_enabled is false, passwords are upper-cased before they
    /// are compared or hashed.
    /// </summary>
    bool       m_old_rules_enabled;
    /// <summary>
    /// Set only by the master-id-0 fallback in VerifyCurrentPassword and not cleared anywhere here,
    /// so every later hash or comparison on this instance upper-cases the password.
    /// </summary>
    bool       m_is_super_user;
                             
    int        m_min_password_length;
    int        m_min_digit;
    int        m_min_lower_case;
    int        m_min_upper_case;
    int        m_min_special_case;
    int        m_max_password_history;
    int        m_max_login_attempts;
    int        m_min_login_length;
    int        m_max_days_without_login;
    int        m_change_in_n_days;

    public Int32 MaxLoginAttempts
    {
      get { return m_max_login_attempts; }
    }

    public bool RulesEnabled
    {
      get { return m_rules_enabled; }
    }

    public bool OldRulesEnabled
    {
      get { return m_old_rules_enabled; }
    }

    public int MinPasswordLength
    {
      get { return m_min_password_length; }
    }

    public int MinPasswordDigits
    {
      get { return m_min_digit; }
    }

    public int MinPasswordLowerCase
    {
      get { return m_min_lower_case; }
    }

    public int MinPasswordUpperCase
    {
      get { return m_min_upper_case; }
    }

    public int MinPasswordSpecialCase
    {
      get { return m_min_special_case; }
    }

    public int MaxPasswordHistory
    {
      get { return m_max_password_history; }
    }

    public int MinLoginLength
    {
      get { return m_min_login_length; }
    }

    public int ChangeInNDays
    {
      get { return m_change_in_n_days; }
    }

    public int MaxDaysWithoutLogin
    {
      get { return m_max_days_without_login; }
    }

    /// <summary>
    /// Starts from the defaults, then overrides each value whose GeneralParam text parses as an
    /// Int32. Text that is missing or not numeric keeps the default.
    /// </summary>
    public PasswordPolicy()
    {
      // Password rule by default
      m_rules_enabled = false;
      m_max_login_attempts = DEFAULT_LOGIN_ATTEMPTS;
      m_min_password_length = DEFAULT_PASSWOD_LENGTH;
      m_min_digit = DEFAULT_COUNT_OF_DIGITS;
      m_min_lower_case = DEFAULT_COUNT_OF_LOWERCASE;
      m_min_upper_case = DEFAULT_COUNT_OF_UPPERCASE;
      m_min_special_case = DEFAULT_COUNT_OF_SPECIAL_CHARACTER;
      m_max_password_history = DEFAULT_COUNT_OF_PASSWORD_HISTORY;
      m_min_login_length = DEFAULT_LOGIN_LENGTH;
      m_change_in_n_days = DEFAULT_CHANGE_PASSWORD_IN_N_DAYS;
      m_max_days_without_login = DEFAULT_COUNT_OF_DAYS_WITHOUT_LOGIN;

      // Read whether or not rules are enabled, because ParsePassword and
      // CleanExtraCharsFromTrackdata use it exactly when rules are off.
      m_old_rules_enabled = GeneralParam.GetBoolean("User", "Password.OldRules", false);
      Int32 _tmp_int;

      if (Int32.TryParse(GeneralParam.Value("User", "Password.RulesEnabled"), out _tmp_int))
      {
        m_rules_enabled = _tmp_int == 1;
      }
      // MaxLoginAttempts is read in both modes. The values below are read only when rules are
      // enabled, so in disabled mode the fields keep their defaults.
      if (Int32.TryParse(GeneralParam.Value("User", "MaxLoginAttempts"), out _tmp_int))
      {
        m_max_login_attempts = _tmp_int;
      }

      if (m_rules_enabled)
      {
        if (Int32.TryParse(GeneralParam.Value("User", "Password.MinLength"), out _tmp_int))
        {
          m_min_password_length = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Password.MinDigits"), out _tmp_int))
        {
          m_min_digit = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Password.MinLowerCase"), out _tmp_int))
        {
          m_min_lower_case = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Password.MinUpperCase"), out _tmp_int))
        {
          m_min_upper_case = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Password.MinSpecialCase"), out _tmp_int))
        {
          m_min_special_case = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Password.MaxPasswordHistory"), out _tmp_int))
        {
          m_max_password_history = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Login.MinLength"), out _tmp_int))
        {
          m_min_login_length = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "Password.ChangeInNDays"), out _tmp_int))
        {
          m_change_in_n_days = _tmp_int;
        }

        if (Int32.TryParse(GeneralParam.Value("User", "MaxDaysWithoutLogin"), out _tmp_int))
        {
          m_max_days_without_login = _tmp_int;
        }
      }
    } // PasswordPolicy

    public bool CheckPasswordRules(string MachineName,
                                   string UserName,
                                   Int32 UserId,
                                   string Password)
    {
      Int32 _count_upper;
      Int32 _count_lower;
      Int32 _count_digit;
      Int32 _count_other;

      _count_upper = 0;
      _count_lower = 0;
      _count_digit = 0;
      _count_other = 0;

      // Leading or trailing whitespace rejects the password before anything else, even when rules
      // are disabled.
      if (Password.Trim() != Password)
      {
        return false;
      }

      // Check if the password was used 
      if (UserId >= 0)
      {
        // A negative UserId skips the history lookup. Otherwise the history check runs in both
        // modes, so reusing one of the last six passwords is refused even with rules off.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (this.PasswordRecentlyUsed(UserId, Password, _db_trx.SqlTransaction))
          {
            return false;
          }
          // Reached only when the password was not found in the history. The early return above
          // leaves the using block without this Commit.
          _db_trx.Commit();
        }
      }

      // With rules disabled, only the whitespace and history checks apply.
      if (!this.RulesEnabled)
      {
        return true;
      }

      if (Password.Length < this.MinPasswordLength)
      {
        return false;
      }

      // Check if the password contains user name
      if (Password.ToUpper().Contains(UserName.ToUpper()))
      {
        return false;
      }

      // Check if the password contains computer name
      if (Password.ToUpper().Contains(MachineName.ToUpper()))
      {
        return false;
      }

      _count_upper = 0;
      _count_lower = 0;
      _count_digit = 0;
      _count_other = 0;

      // Digits go first, then upper case, and every other letter counts as lower case. Everything
      // else is special. For example, "Ab1$cd" gives upper 1, lower 3, digit 1 and other 1, so it
      // fails the default minimum of 2 upper-case characters.
      foreach (char c in Password.ToCharArray())
      {
        if (Char.IsLetterOrDigit(c))
        {
          if (Char.IsDigit(c))
          {
            _count_digit++;
          }
          else
          {
            if (Char.IsUpper(c))
            {
              _count_upper++;
            }
            else
            {
              _count_lower++;
            }
          }
        }
        else
        {
          _count_other++;
        }
      }

      // Each category is checked against its own minimum. A minimum of 0 always passes.
      if (_count_upper < MinPasswordUpperCase)
      {
        return false;
      }

      if (_count_lower < MinPasswordLowerCase)
      {
        return false;
      }

      if (_count_digit < MinPasswordDigits)
      {
        return false;
      }

      if (_count_other < MinPasswordSpecialCase)
      {
        return false;
      }

      return true;
    } // CheckPasswordRules

    /// <summary>
    /// Reads the stored password and the master id for UserId, then checks the given password
    /// against it. Returns false when there is no row or on any exception, which is logged.
    /// </summary>
    public bool VerifyCurrentPassword(Int32 UserId,
                                      String Password, 
                                      SqlTransaction SqlTrx)
    {
      Byte[] _password;
      Int32 _master_id;
      Boolean _compared;
      StringBuilder _sb;
      SqlCommand _sql_command;

      try
      {
        _compared = false;

        // Get data from database
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   GU_PASSWORD ");
        // A null master id falls back to the user's own id, matching the salt used by HashPassword
        // in ChangeUserPassword.
        _sb.AppendLine("       , ISNULL(GU_MASTER_ID, @pUserId) ");
        _sb.AppendLine("  FROM   GUI_USERS   ");
        _sb.AppendLine(" WHERE   GU_USER_ID = @pUserId");

        using (_sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {

            // Get results
            if (!_reader.Read())
            {
              return false;
            }

            _password = _reader.GetSqlBytes(0).Buffer;
            _master_id = _reader.GetInt32(1);
          }

          // A leading 0x00 marks a hash written by HashPassword (version 0). Any other first byte
          // is treated as a legacy plain-text password.
          if (_password[0] == 0x00)
          {
            _compared = ComparePassword(HashPassword(_master_id, Password), _password);

            // This is for admin account migration from BRALAVIA2294
            if (!_compared && _master_id == 0)
            {
              // For master id 0, a failed first try sets m_is_super_user and hashes again. Because
              // CleanExtraCharsFromTrackdata now upper-cases, this matches a hash that was made
              // from the upper-cased password.
              m_is_super_user = true;
              _compared = ComparePassword(HashPassword(_master_id, Password), _password);
            }

            return _compared;
          }

          // In a previous version we stored the password without hashing it,
          // and also user passwords is not in upper case, so is more safe to use a manual comparation withuot ToUpper.
          // Old passowrds could contains 0x00 at the end of the string, they should be removed.
          {
            // The legacy bytes are decoded with the system default encoding and cut at the first
            // NUL. PasswordEquals then compares them after the same cleaning applied to the input.
            String _stored_password = System.Text.Encoding.Default.GetString(_password);
            _stored_password = _stored_password.Split('\0')[0];

            return PasswordEquals(Password, _stored_password);
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and reported as a failed verification, never rethrown.
        Log.Exception(_ex);
      }

      return false;
    } // VerifyCurrentPassword

    /// <summary>
    /// Returns true when Password matches the current password or any of the five history entries
    /// for UserId. It also returns true when the user row is missing or an exception occurs, so
    /// CheckPasswordRules rejects the password in those cases.
    /// </summary>
    public Boolean PasswordRecentlyUsed(Int32 UserId,
                                        String Password, 
                                        SqlTransaction SqlTrx)
    {
      try
      {
        String _pass_not_hashed;
        Byte[] _p;
        String _password_to_look;
        Boolean _equals;
        StringBuilder _sb;

        // Cleaned once for the plain-text comparisons below. HashPassword does its own cleaning
        // for the hashed comparisons.
        _password_to_look = CleanExtraCharsFromTrackdata(Password);

        Byte[] _password;

        // Get data from database
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   GU_PASSWORD    ");
        _sb.AppendLine("       , GU_PASSWORD_H1 ");
        _sb.AppendLine("       , GU_PASSWORD_H2 ");
        _sb.AppendLine("       , GU_PASSWORD_H3 ");
        _sb.AppendLine("       , GU_PASSWORD_H4 ");
        _sb.AppendLine("       , GU_PASSWORD_H5 ");
        _sb.AppendLine("       , ISNULL(GU_MASTER_ID, @pUserId) ");
        _sb.AppendLine("  FROM   GUI_USERS      ");
        _sb.AppendLine(" WHERE   GU_USER_ID = @pUserId");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {

            // Get results
            if (!_reader.Read())
            {
              return true;
            }

            // Columns 0..5 are GU_PASSWORD and H1..H5, so index MAX_PASSWOD_HISTORY_CONST + 1 = 6
            // is the master id column, which is used as the hash salt.
            _password = HashPassword(_reader.GetInt32(MAX_PASSWOD_HISTORY_CONST + 1), Password);

            // The inclusive bound visits all six password columns. NULL or empty entries are
            // skipped.
            for (int _idx_password = 0; _idx_password <= MAX_PASSWOD_HISTORY_CONST; _idx_password++)
            {
              if (_reader.IsDBNull(_idx_password))
              {
                continue;
              }
              _p = _reader.GetSqlBytes(_idx_password).Buffer;

              if (_p == null)
              {
                continue;
              }
              // Legacy plain-text entries are compared without regard to case, after the NUL
              // terminator is stripped.
              if (_p[0] != (byte)0x00)
              {
                _pass_not_hashed = System.Text.Encoding.Default.GetString(_p);
                _pass_not_hashed = _pass_not_hashed.Split('\0')[0]; // remove \0
                if (_pass_not_hashed.ToUpper() == _password_to_look.ToUpper())
                {
                  return true;
                }
                continue;
              }

              // Hashed entries must match byte for byte. ComparePassword also requires both arrays
              // to be 40 bytes long.
              _equals = ComparePassword(_password, _p);
              if (_equals)
              {
                return true;
              }
            }
          }
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only from the catch block, so a failure counts as "recently used".
      return true;
    } // PasswordRecentlyUsed

    /// <summary>
    /// Also clears GU_PWD_CHG_REQ, which marks a user-driven change that satisfies a pending change
    /// request.
    /// </summary>
    public Boolean ChangeUserPassword(Int32 UserId,
                                      String Password, 
                                      SqlTransaction Trx)
    {
      return ChangeUserPassword(UserId, Password, true, Trx);
    } // ChangeUserPassword

    /// <summary>
    /// Writes the new password and shifts the history, but leaves GU_PWD_CHG_REQ as it is.
    /// </summary>
    public Boolean SetUserPassword(Int32 UserId,
                                   String Password,
                                   SqlTransaction Trx)
    {
      return ChangeUserPassword(UserId, Password, false, Trx);
    } // SetUserPassword

    /// <summary>
    /// Looks up the salt (the master id, or UserId when that is null), hashes the password, and in
    /// a single UPDATE stores the hash and shifts the history down one slot. Returns true only when
    /// exactly one row changed.
    /// </summary>
    private Boolean ChangeUserPassword(Int32 UserId,
                                      String Password,
                                      Boolean ResetChangeRequired,
                                      SqlTransaction Trx)
    {
      StringBuilder _sql_sb;
      Byte[] _password;

      try
      {
        Int32 _master_id;
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT ISNULL(GU_MASTER_ID, @pUserId) FROM GUI_USERS WHERE GU_USER_ID = @pUserId", Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          // When no row matches, ExecuteScalar returns null and the Int32 unboxing throws. The
          // catch then logs the error and the method returns false.
          _master_id = (Int32)_sql_cmd.ExecuteScalar();
        }

        _password = HashPassword(_master_id, Password);

        _sql_sb = new StringBuilder();
        _sql_sb.AppendLine("UPDATE   GUI_USERS");
        _sql_sb.AppendLine("   SET   GU_PASSWORD     = @pPassword     ");
        // In SQL Server every right-hand side reads the row as it was before the update, so each
        // slot receives its old neighbour. The old H5 is discarded.
        _sql_sb.AppendLine("       , GU_PASSWORD_H1  = GU_PASSWORD    ");
        _sql_sb.AppendLine("       , GU_PASSWORD_H2  = GU_PASSWORD_H1 ");
        _sql_sb.AppendLine("       , GU_PASSWORD_H3  = GU_PASSWORD_H2 ");
        _sql_sb.AppendLine("       , GU_PASSWORD_H4  = GU_PASSWORD_H3 ");
        _sql_sb.AppendLine("       , GU_PASSWORD_H5  = GU_PASSWORD_H4 ");
        _sql_sb.AppendLine("       , GU_LAST_CHANGED = GETDATE()      ");
        // @pReset = 1 clears the change-required flag. Otherwise the flag keeps its value.
        _sql_sb.AppendLine("       , GU_PWD_CHG_REQ  = CASE WHEN (@pReset = 1) THEN 0 ELSE GU_PWD_CHG_REQ END ");
        _sql_sb.AppendLine(" WHERE   GU_USER_ID      = @pUserId      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _sql_cmd.Parameters.Add("@pPassword", SqlDbType.Binary, 40).Value = _password;
          _sql_cmd.Parameters.Add("@pReset", SqlDbType.Bit).Value = ResetChangeRequired;

          // Zero rows or more than one row both end in false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ChangeUserPassword

    /// <summary>
    /// The only login-name rule is the minimum length, and it applies only when rules are enabled.
    /// </summary>
    public Boolean CheckLoginRules(String UserName)
    {
      if (!this.RulesEnabled)
      {
        return true;
      }

      if (UserName.Length < this.MinLoginLength)
      {
        return false;
      }

      return true;
    } // CheckLoginRules

    /// <summary>
    /// Null and empty both become "". In legacy mode with rules off the password is upper-cased,
    /// and otherwise it is returned unchanged.
    /// </summary>
    public String ParsePassword(String Password)
    {
      // No password stored
      if (String.IsNullOrEmpty(Password))
      {
        return "";
      }

      if (!this.RulesEnabled && this.OldRulesEnabled)
      {
        return Password.ToUpper();
      }

      return Password;
    } // ParsePassword

    /// <summary>
    /// Both sides are cleaned first, and an empty result on either side never matches. For example,
    /// with rules off "abc" equals "ABC", but with rules on it does not.
    /// </summary>
    public Boolean PasswordEquals(String Password1,
                                  String Password2)
    {
      String _pass1;
      String _pass2;

      _pass1 = CleanExtraCharsFromTrackdata(Password1);
      _pass2 = CleanExtraCharsFromTrackdata(Password2);

      if (String.IsNullOrEmpty(_pass1) || String.IsNullOrEmpty(_pass2))
      {
        return false;
      }

      if (RulesEnabled)
      {
        return _pass1 == _pass2;
      }
      else
      {
        return _pass1.ToUpper() == _pass2.ToUpper();
      }
    } // PasswordEquals

    /// <summary>
    /// Builds the multi-line explanation shown when a password is refused. It lists only the rules
    /// that the current settings enforce.
    /// </summary>
    public String MessagePasswordPolicyInvalid()
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_LINE_0"));
      _sb.AppendLine("");

      // In disabled mode only the header, the disabled notice and the history rule are shown,
      // matching the two checks CheckPasswordRules still runs.
      if (!this.RulesEnabled)
      {
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_DISABLE_LINE_1"));
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_HISTORY"));

        return _sb.ToString();
      }

      _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_MIN_LONG", 
                     this.MinPasswordLength));

      // Each character-class line appears only when its minimum is above zero, since a zero
      // minimum never rejects anything.
      if (this.MinPasswordDigits > 0)
      {
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_MIN_NUM", 
                       this.MinPasswordDigits));
      }

      if (this.MinPasswordLowerCase > 0)
      {
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_MIN_LOW_CASE_CHARS", 
                       this.MinPasswordLowerCase));
      }

      if (this.MinPasswordUpperCase > 0)
      {
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_MIN_UP_CASE_CHARS", 
                       this.MinPasswordUpperCase));
      }

      if (this.MinPasswordSpecialCase > 0)
      {
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_MIN_SPECIAL_CHARS", 
                       this.MinPasswordSpecialCase));
      }

      _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_USER_CONTAINED"));
      _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_COMPUTER_CONTAINED"));
      _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_BEGIN_END_WHITE_SPACE"));
      _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_HISTORY"));

      return _sb.ToString();
      
    } // MessagePasswordPolicyInvalid

    /// <summary>
    /// Reuses the minimum-length resource, filled with MinLoginLength, and adds it only when rules
    /// are enabled.
    /// </summary>
    public String MessageUsernamePolicyInvalid()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(Resource.String("STR_USERNAME_POLICY_LINE_0"));
      _sb.AppendLine("");

      if (this.RulesEnabled)
      {
        _sb.AppendLine(Resource.String("STR_PASSWORD_POLICY_ENABLE_MIN_LONG", 
                       this.MinLoginLength));
      }

      return _sb.ToString();
    }

    /// <summary>
    /// Puts the policy back to its defaults with rules off, then re-reads MaxLoginAttempts, just as
    /// the constructor does. m_old_rules_enabled and m_is_super_user are left unchanged.
    /// </summary>
    public void DisableRule()
    {
      // Password rule by default
      m_rules_enabled = false;
      m_max_login_attempts = DEFAULT_LOGIN_ATTEMPTS;
      m_min_password_length = DEFAULT_PASSWOD_LENGTH;
      m_min_digit = DEFAULT_COUNT_OF_DIGITS;
      m_min_lower_case = DEFAULT_COUNT_OF_LOWERCASE;
      m_min_upper_case = DEFAULT_COUNT_OF_UPPERCASE;
      m_min_special_case = DEFAULT_COUNT_OF_SPECIAL_CHARACTER;
      m_max_password_history = DEFAULT_COUNT_OF_PASSWORD_HISTORY;
      m_min_login_length = DEFAULT_LOGIN_LENGTH;
      m_change_in_n_days = DEFAULT_CHANGE_PASSWORD_IN_N_DAYS;
      m_max_days_without_login = DEFAULT_COUNT_OF_DAYS_WITHOUT_LOGIN;

      Int32 _tmp_int;

      if (Int32.TryParse(GeneralParam.Value("User", "MaxLoginAttempts"), out _tmp_int))
      {
        m_max_login_attempts = _tmp_int;
      }
    } // DisableRule

    /// <summary>
    /// Null becomes "". A 22-character value of the form "%" + 20 digits + "_" is reduced to its 20
    /// digits. Any other value is upper-cased in super-user or legacy mode and otherwise returned
    /// unchanged.
    /// </summary>
    private String CleanExtraCharsFromTrackdata(String Password)
    {
      UInt64 _track_number;
      String _aux;

      // Password is null
      if (Password == null)
      {
        return "";
      }

      // - The NIP must completely be comprised of numbers (The total length shall be 20 numbers).
      // - it shall be preceded by the “%” and followed by the “_” sign to differentiate itself from a login.
      if (Password.Length == 22 && Password.StartsWith("%") && Password.EndsWith("_"))
      {
        // Example: "%00000000000000012345_" gives "00000000000000012345", which parses to 12345
        // and pads back to the same text, so that text is returned.
        _aux = Password.Substring(1, Password.Length - 2);
        if (UInt64.TryParse(_aux, out _track_number))
        {
          // Format sequence number 20 digits using '0' if needed
          if (_track_number.ToString().PadLeft(20, '0') == _aux)
          {
            // The round-trip test rejects text that UInt64.TryParse accepts but that is not
            // exactly 20 digits, such as a sign or surrounding spaces. A 20-digit value above
            // UInt64.MaxValue fails to parse and falls through.
            return _aux;
          }
        }
      }

      // Upper-casing happens only after the card check, so 20-digit card values keep their exact
      // form.
      if (this.m_is_super_user || (!RulesEnabled && OldRulesEnabled))
      {
        Password = (Password.ToUpper());
      }

      return Password;
    } // CleanExtraCharsFromTrackdata

    /// <summary>
    /// Produces the 40-byte stored form. Byte 0 is the version marker 0x00, bytes 1..32 are the
    /// SHA256 digest, and bytes 33..39 stay zero.
    /// </summary>
    private Byte[] HashPassword(Int32 UserId, 
                                String Password)
    {
      Password = CleanExtraCharsFromTrackdata(Password);

      // Chars 1..40: SHA256 of master user id and password
      System.Security.Cryptography.SHA256 _sha = System.Security.Cryptography.SHA256.Create();
      // The salt is the decimal text of the id, placed directly in front of the cleaned password.
      // For example, id 7 and "abc" hash the UTF-8 bytes of "7abc".
      Byte[] _src_pwd = Encoding.UTF8.GetBytes(UserId.ToString() + Password);
      Byte[] _dst_pwd = _sha.ComputeHash(_src_pwd);

      // The array is sized to 40 to match the Binary(40) parameter in ChangeUserPassword and the
      // length required by ComparePassword.
      _src_pwd = new Byte[40];
      Int32 _idx = 0;

      // Char 0: hash version xx xx xx hash
      _src_pwd[_idx++] = (Byte)0x0; // Hash version 0: SHA256 
      for (int _idx_byte = 0; _idx_byte < _dst_pwd.Length; _idx_byte++)
      {
        _src_pwd[_idx++] = _dst_pwd[_idx_byte];
      }

      // Return byte array
      return _src_pwd;
    } // HashPassword

    /// <summary>
    /// Byte-by-byte equality of two stored-form hashes.
    /// </summary>
    private static bool ComparePassword(byte[] Pwd1,
                                        byte[] Pwd2)
    {
      if (Pwd1.Length != Pwd2.Length)
      {
        return false;
      }

      // Only 40-byte values count as hashes. Any other length, even if both arrays share it, never
      // compares equal.
      if (Pwd1.Length != 40)
      {
        return false;
      }

      // Returns at the first differing byte.
      for (Int32 _index = 0; _index < Pwd1.Length; _index++)
      {
        if (Pwd1[_index] != Pwd2[_index])
        {
          return false;
        }
      }

      return true;
    } // ComparePassword
  }
}
