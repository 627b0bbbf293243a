/*
 * Authenticates users against the GUI_USERS table and picks a LoginStatus for each attempt.
 * LoginUser opens one DB_TRX and loads the user row into a UserInfo through GetUserInfoInDb. It
 * then verifies the password through PasswordPolicy and runs the block, validity window, session,
 * permission and password-age checks in that order, stopping at the first that fails. Wrong
 * passwords update the failure counter or block the account inside the same transaction, which is
 * committed once a status is chosen, and the result is then audited and, for some statuses, raised
 * as an alarm. IsValidUser repeats the non-password checks for a known user id, and the MobileBank
 * region adds a password change and lookups by user id or mobile bank account.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class UserLogin
  {
    /// <summary>
    /// Number of consecutive wrong passwords that blocks an account in LoginUser; blocking happens
    /// each time the running count reaches a multiple of this value.
    /// </summary>
    public const Int32 MAX_FAILURES = 3;
    public const Int32 MIN_PASSWORD_LENGTH = 1;
    public const Int32 MAX_PASSWORD_LENGTH = 15;
    public const Int32 MIN_USERNAME_LENGTH = 1;
    public const Int32 MAX_USERNAME_LENGTH = 10;

    /// <summary>
    /// Outcome of LoginUser and IsValidUser; the three OK values mean the credentials and checks
    /// passed, and the others name the first check that failed.
    /// </summary>
    public enum LoginStatus
    {
      ERROR = 0,
      OK = 1,
      USER_NOT_EXISTS = 2,
      WRONG_PASSWORD = 3,
      WRONG_PASSWORD_USER_HAS_BEEN_BLOCKED = 4,
      WRONG_PASSWORD_USER_IS_BLOCKED = 5,
      WRONG_PASSWORD_SUPER_USER = 6,
      USER_BLOCKED = 7,
      ILLEGAL_ACCESS = 8,
      SESION_OPENED = 9,
      NOT_PERMISSIONS = 10,
      OK_PASSWORD_EXPIRED = 11,
      OK_PASSWORD_CHANGE_REQ = 12
    }

    /// <summary>
    /// Result of ChangeUserPassword, which only ever returns OK or DB_ERROR.
    /// </summary>
    public enum ChangePasswordStatus
    {
      ERROR = 0,
      OK = 1,
      WRONG_PASSWORD = 3,
      DB_ERROR = 4,
      PASSWORD_ERROR = 5
    }

    /// <summary>
    /// PWD_CHANGE_REQUESTED is derived from PWD_CHANGE_REQUIRED, so it evaluates to 2.
    /// </summary>
    public enum PasswordChange
    {
      PWD_NO_CHANGE = 0,
      PWD_CHANGE_REQUIRED = 1,
      PWD_CHANGE_REQUESTED = PWD_CHANGE_REQUIRED + 1
    };

    public enum CommonForm
    {
      FORM_LOGIN_GUI = 10001,
      FORM_LOGIN_MOBI_BANK = 684,
      FORM_LOGIN_CASHIER = 0


    };

    /// <summary>
    /// Snapshot of one GUI_USERS row, filled by GetUserInfoInDb or GetUserIfExistInDb and then read
    /// by the check methods; a new instance leaves user_id at 0, so a row that fails to load
    /// reports id 0.
    /// </summary>
    public class UserInfo
    {
      public int user_id;
      /// <summary>
      /// Treated as bit flags: DisableUser ORs in 2, and any nonzero value counts as blocked.
      /// </summary>
      public int block_reason;
      public DateTime not_valid_before;
      public DateTime not_valid_after;
      public DateTime last_changed;
      public DateTime password_exp;
      public DateTime current_date;
      /// <summary>
      /// Whole days from not_valid_before to password_exp; 0 when the column is null, and 0 turns
      /// off both password-age checks.
      /// </summary>
      public int password_exp_days;
      /// <summary>
      /// The failure counter as read from the database; LoginUser increments this copy in memory
      /// before deciding whether to block.
      /// </summary>
      public int login_failures;
      public int profile_id;
      public bool psw_chg_req;
      public string user_name;
      public string full_name;
    }

    /// <summary>
    /// Loads the row whose GU_USERNAME matches into the caller's UserInfo and returns true; returns
    /// false when no row matches or when anything throws, so LoginUser reports a database error as
    /// USER_NOT_EXISTS.
    /// </summary>
    public static bool GetUserInfoInDb(string UserName, UserInfo UserInfo, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   GU_USER_ID                    ");
        _sb.AppendLine("        , GU_BLOCK_REASON               ");
        _sb.AppendLine("        , ISNULL(GU_LOGIN_FAILURES, 0)  ");
        _sb.AppendLine("        , GU_NOT_VALID_BEFORE           ");
        _sb.AppendLine("        , GU_NOT_VALID_AFTER            ");
        _sb.AppendLine("        , GU_LAST_CHANGED               ");
        _sb.AppendLine("        , GU_PASSWORD_EXP               ");
        _sb.AppendLine("        , GU_PROFILE_ID                 ");
        _sb.AppendLine("        , GU_PWD_CHG_REQ                ");
        _sb.AppendLine("        , GU_USERNAME                   ");
        _sb.AppendLine("        , GU_FULL_NAME                  ");
        _sb.AppendLine("   FROM   GUI_USERS                     ");
        _sb.AppendLine("  WHERE   GU_USERNAME = @pUserName      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
        {

          // The command runs on the caller's transaction, so reads see uncommitted changes made
          // earlier in the same DB_TRX.
          _cmd.Connection = SqlTrx.Connection;
          _cmd.Transaction = SqlTrx;
          _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = UserName;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read; the result is taken from whichever row the server
            // returns first.
            if (!_reader.Read())
            {
              // Wrong UserName
              return false;
            }

            // Columns are read by position, so the order here must match the SELECT list above and
            // the same mapping in GetUserIfExistInDb.
            UserInfo.user_id = _reader.GetInt32(0);
            UserInfo.block_reason = _reader.GetInt32(1);
            UserInfo.login_failures = _reader.GetInt32(2);
            UserInfo.not_valid_before = _reader.GetDateTime(3);
            // A null end date is replaced with one day after now, so the validity window check in
            // CheckIllegalAccess passes.
            UserInfo.not_valid_after = _reader.IsDBNull(4) ? WGDB.Now.AddDays(1) : _reader.GetDateTime(4);
            // A null last-change date is treated as just now, making the password age zero.
            UserInfo.last_changed = _reader.IsDBNull(5) ? WGDB.Now : _reader.GetDateTime(5);

            if (_reader.IsDBNull(6))
            {
              UserInfo.password_exp = WGDB.Now;
              UserInfo.password_exp_days = 0;
            }
            else
            {
              UserInfo.password_exp = _reader.GetDateTime(6);
              // TimeSpan.Days truncates: a password_exp 30.8 days after not_valid_before gives
              // password_exp_days 30.
              UserInfo.password_exp_days = UserInfo.password_exp.Subtract(UserInfo.not_valid_before).Days;
            }

            UserInfo.profile_id = _reader.GetInt32(7);
            // current_date is captured at load time; CheckPasswordExpiration uses it rather than
            // the clock.
            UserInfo.current_date = WGDB.Now;
            UserInfo.psw_chg_req = _reader.GetBoolean(8);
            UserInfo.user_name = _reader.GetString(9);
            UserInfo.full_name = _reader.IsDBNull(10) ? String.Empty : _reader.GetString(10);
          }

        } // using
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Compares both strings after upper-casing them, so letter case is ignored; a null argument
    /// throws.
    /// </summary>
    public static Boolean CheckPassword(String Password, String AccountPwd)
    {
      return (AccountPwd.ToUpper() == Password.ToUpper());
    }

    /// <summary>
    /// Blocks the user by setting bit 2 in GU_BLOCK_REASON, keeping any bits already set, and
    /// zeroes the failure counter so counting restarts if the block is lifted. Errors are logged
    /// and swallowed, so the caller cannot tell whether the update ran.
    /// </summary>
    public static void DisableUser(Int32 UserId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   GUI_USERS ");
        _sb.AppendLine("    SET   GU_BLOCK_REASON   = GU_BLOCK_REASON | " + 2);
        _sb.AppendLine("        , GU_LOGIN_FAILURES = 0 ");
        _sb.AppendLine("  WHERE   GU_USER_ID = @pUserId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
        {
          _cmd.Connection = SqlTrx.Connection;
          _cmd.Transaction = SqlTrx;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    /// <summary>
    /// Zeroes the failure counter after a successful login; errors are logged and not reported to
    /// the caller.
    /// </summary>
    public static void ResetLoginFailures(Int32 UserId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   GUI_USERS ");
        _sb.AppendLine("    SET   GU_LOGIN_FAILURES = 0 ");
        _sb.AppendLine("  WHERE   GU_USER_ID        = @pUserId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
        {
          _cmd.Connection = SqlTrx.Connection;
          _cmd.Transaction = SqlTrx;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    /// <summary>
    /// Adds one to the stored counter, treating a null counter as 0; errors are logged and not
    /// reported.
    /// </summary>
    public static void IncreaseLoginFailures(Int32 UserId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   GUI_USERS ");
        _sb.AppendLine("    SET   GU_LOGIN_FAILURES = ISNULL(GU_LOGIN_FAILURES, 0) + 1 ");
        _sb.AppendLine("  WHERE   GU_USER_ID        = @pUserId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
        {
          _cmd.Connection = SqlTrx.Connection;
          _cmd.Transaction = SqlTrx;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    /// <summary>
    /// Returns false when the current time is outside the user's validity window or the password is
    /// at least password_exp_days old. For example, with password_exp_days 30, a password last
    /// changed 30.2 days ago gives TotalDays 30.2, which fails; with password_exp_days 0 the age
    /// test is skipped.
    /// </summary>
    public static Boolean CheckIllegalAccess(UserInfo UserInfo)
    {
      TimeSpan _ts;
      double _seconds_diff;

      _ts = WGDB.Now.Subtract(UserInfo.not_valid_before);
      // Despite its name, _seconds_diff holds fractional days, and only its sign or its size in
      // days is tested.
      _seconds_diff = _ts.TotalDays;

      if (_seconds_diff < 0)
      {
        return false;
      }

      // A not_valid_after equal to the current moment still passes, because only a negative
      // difference fails.
      _ts = UserInfo.not_valid_after.Subtract(WGDB.Now);
      _seconds_diff = _ts.TotalDays;

      if (_seconds_diff < 0)
      {
        return false;
      }

      _ts = WGDB.Now.Subtract(UserInfo.last_changed);
      _seconds_diff = _ts.TotalDays;

      if (UserInfo.password_exp_days > 0 && _seconds_diff >= UserInfo.password_exp_days)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns false only when the session lookup reports CLOSED for a nonzero user; the lookup
    /// uses this machine's name.
    /// </summary>
    public static Boolean CheckSession(Int32 UserId, ENUM_GUI GuiId)
    {
      Users.USER_SESSION_STATE _state;
      string _username;
      string _machine;

      _username = "";
      _machine = "";

      if (GuiId == ENUM_GUI.CASHIER)
      {
        _state = Users.GetStateUserSession("CASHIER", UserId, Environment.MachineName, out _username, out _machine);
      }
      else if (GuiId == ENUM_GUI.BRALAVIA_GUI || GuiId == ENUM_GUI.MOBIBANK)
      {
        // MobiBank sessions are looked up under the same name as the BralaviaGUI.
        _state = Users.GetStateUserSession("BralaviaGUI", UserId, Environment.MachineName, out _username, out _machine);
      }
      else
      {
        _state = Users.USER_SESSION_STATE.OPENED;
      }

      // Only a CLOSED state returns false; user id 0 always passes, and any GUI other than
      // cashier, BralaviaGUI or MobiBank is treated as OPENED and passes.
      if (_state == Users.USER_SESSION_STATE.CLOSED && UserId != 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Looks up the profile's read permission on the login form of the given GUI. A missing row or
    /// a false permission denies access to any user except id 0, which is let through; any
    /// exception denies access.
    /// </summary>
    public static Boolean CheckPermissions(Int32 UserId, Int32 ProfileId, ENUM_GUI GuiId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Object _read_permission;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   GPF_READ_PERM ");
        _sb.AppendLine("   FROM   GUI_PROFILE_FORMS ");
        _sb.AppendLine("  WHERE   GPF_PROFILE_ID = @pProfileId ");
        _sb.AppendLine("    AND   GPF_GUI_ID     = @pGuiId ");
        _sb.AppendLine("    AND   GPF_FORM_ID    = @pFormId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pProfileId", SqlDbType.Int).Value = ProfileId;

          // MobiBank is checked against the BralaviaGUI profile rows, so its GUI parameter is added
          // in the MobiBank branch instead.
          if (GuiId != ENUM_GUI.MOBIBANK)
          {
            _cmd.Parameters.Add("@pGuiId", SqlDbType.Int).Value = (Int32)GuiId;
          }

          if (GuiId == ENUM_GUI.CASHIER)
          {
            _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = UserLogin.CommonForm.FORM_LOGIN_CASHIER;
          }
          else if (GuiId == ENUM_GUI.BRALAVIA_GUI)
          {
            _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = UserLogin.CommonForm.FORM_LOGIN_GUI;
          }
          else if (GuiId == ENUM_GUI.MOBIBANK)
          {
            // MobiBank supplies the BralaviaGUI id here, since @pGuiId was not added above for it,
            // and looks for its own login form id.
            _cmd.Parameters.Add("@pGuiId", SqlDbType.Int).Value = ENUM_GUI.BRALAVIA_GUI;
            _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = UserLogin.CommonForm.FORM_LOGIN_MOBI_BANK;
          }
          else if (UserId != 0)
          {
            // Unknown GUI
            return false;
          }

          // ExecuteScalar returns null when no row matches, which is the missing-permission case
          // handled below.
          _read_permission = _cmd.ExecuteScalar();

          // There isn't permission to show the active form
          if (_read_permission == null)
          {
            if (UserId != 0)
            {
              return false;
            }
          }
          else
          {
            if (!(Boolean)_read_permission)
            {
              if (UserId != 0)
              {
                return false;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns true when the password is at least password_exp_days old, counted in whole days from
    /// midnight of current_date. With password_exp_days 30 and a last change 29.6 days before that
    /// midnight, Days is 29 and the password is not expired. User id 0 and password_exp_days 0
    /// always give false.
    /// </summary>
    public static Boolean CheckPasswordExpiration(UserInfo UserInfo)
    {
      TimeSpan _ts;
      int _days_diff;

      if (UserInfo.user_id != 0)
      {
        _ts = UserInfo.current_date.Date.Subtract(UserInfo.last_changed);
        _days_diff = _ts.Days;

        if (UserInfo.password_exp_days > 0 && _days_diff >= UserInfo.password_exp_days)
        {
          return true;
        }
      }
      else
      {
        return false;
      }

      return false;
    }

    /// <summary>
    /// Runs a full login and returns its status; AccountId receives the loaded user id, -1 when the
    /// user is not found, or 0 if loading never filled the row. All database writes share one
    /// transaction that is committed after any status is chosen, but not if an exception is thrown;
    /// audit and alarm run after it.
    /// </summary>
    public static UserLogin.LoginStatus LoginUser(String UserName, String Password, ENUM_GUI GuiId, out int AccountId)
    {
      UserLogin.UserInfo _user_info = new UserInfo();
      UserLogin.LoginStatus _result;
      AlarmCode _alarm_code;
      PasswordPolicy _password_policy;
      int _login_logout;
      String _audit_description;
      // Audit error code: stays 5000 for every status except a fresh block, which adds 106 to give
      // 5106.
      int _error_code = 5000;

      _alarm_code = AlarmCode.Unknown;
      _audit_description = "";
      _login_logout = (int)AuditCode.LOGIN;
      _result = UserLogin.LoginStatus.ERROR;

      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          if (!GetUserInfoInDb(UserName, _user_info, _sql_trx.SqlTransaction))
          {
            _result = UserLogin.LoginStatus.USER_NOT_EXISTS;
          }
          else
          {
            _password_policy = new PasswordPolicy();
            // The password is verified through PasswordPolicy, not CheckPassword, and runs inside
            // the same transaction.
            if (!_password_policy.VerifyCurrentPassword(_user_info.user_id, Password, _sql_trx.SqlTransaction))
            {
              // User id 0 is never counted or blocked; a wrong password only reports
              // WRONG_PASSWORD_SUPER_USER and raises an alarm.
              if (_user_info.user_id == 0)
              {
                _result = UserLogin.LoginStatus.WRONG_PASSWORD_SUPER_USER;
              }
              else if (_user_info.block_reason == 0)
              {
                // Counting happens only for unblocked users; a blocked user with a wrong password
                // is reported without touching the counter.
                _user_info.login_failures++;

                // The incremented count decides the outcome: stored 2 becomes 3, a multiple of 3,
                // so the user is blocked and DisableUser resets the counter to 0. Stored 0 becomes
                // 1, so the stored counter is raised to 1 and WRONG_PASSWORD is returned.
                if (_user_info.login_failures >= UserLogin.MAX_FAILURES && _user_info.login_failures % UserLogin.MAX_FAILURES == 0)
                {
                  DisableUser(_user_info.user_id, _sql_trx.SqlTransaction);

                  _result = UserLogin.LoginStatus.WRONG_PASSWORD_USER_HAS_BEEN_BLOCKED;
                }
                else
                {
                  IncreaseLoginFailures(_user_info.user_id, _sql_trx.SqlTransaction);

                  _result = UserLogin.LoginStatus.WRONG_PASSWORD;
                }
              }
              else
              {
                _result = UserLogin.LoginStatus.WRONG_PASSWORD_USER_IS_BLOCKED;
              }
            }
            else
            {
              // With a correct password, the checks run in this order and the first failure
              // decides the status; the failure counter is left unchanged on any of them.
              if (_user_info.block_reason > 0)
              {
                _result = UserLogin.LoginStatus.USER_BLOCKED;
              }
              else if (!CheckIllegalAccess(_user_info))
              {
                _result = UserLogin.LoginStatus.ILLEGAL_ACCESS;
              }
              else if (!CheckSession(_user_info.user_id, GuiId))
              {
                _result = UserLogin.LoginStatus.SESION_OPENED;
              }
              else if (!CheckPermissions(_user_info.user_id, _user_info.profile_id, GuiId, _sql_trx.SqlTransaction))
              {
                _result = UserLogin.LoginStatus.NOT_PERMISSIONS;
              }
              else
              {
                // The counter is reset before the password-change and expiry checks, so both
                // OK_PASSWORD statuses also clear earlier failures.
                ResetLoginFailures(_user_info.user_id, _sql_trx.SqlTransaction);

                // An explicit change request takes priority over expiry.
                if (_user_info.psw_chg_req)
                {
                  _result = UserLogin.LoginStatus.OK_PASSWORD_CHANGE_REQ;
                }
                else if (!CheckPasswordExpiration(_user_info))
                {
                  _result = UserLogin.LoginStatus.OK;
                }
                else
                {
                  _result = UserLogin.LoginStatus.OK_PASSWORD_EXPIRED;
                }
              }
            }
          }

          // Reached only when nothing above threw, so failure counting, blocking and the reset are
          // committed together.
          _sql_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        // Runs on success and on exception, so AccountId is always assigned before the out
        // parameter is used.
        AccountId = _user_info.user_id;

        switch (_result)
        {

          case UserLogin.LoginStatus.USER_NOT_EXISTS:
            AccountId = -1;
            break;

          case UserLogin.LoginStatus.WRONG_PASSWORD_USER_HAS_BEEN_BLOCKED:
            _error_code += 106;
            _alarm_code = AlarmCode.User_MaxLoginAttemps;
            break;

          case UserLogin.LoginStatus.ERROR:
          case UserLogin.LoginStatus.OK:
          case UserLogin.LoginStatus.WRONG_PASSWORD_USER_IS_BLOCKED:
          case UserLogin.LoginStatus.WRONG_PASSWORD_SUPER_USER:
          case UserLogin.LoginStatus.USER_BLOCKED:
          case UserLogin.LoginStatus.ILLEGAL_ACCESS:
          case UserLogin.LoginStatus.SESION_OPENED:
          case UserLogin.LoginStatus.NOT_PERMISSIONS:
          case UserLogin.LoginStatus.OK_PASSWORD_EXPIRED:
          case UserLogin.LoginStatus.WRONG_PASSWORD:
          case UserLogin.LoginStatus.OK_PASSWORD_CHANGE_REQ:
            break;
        }
      }

      // It's no log for mobibank GUI
      if (GuiId != ENUM_GUI.MOBIBANK)
      {
        // Audit runs after the transaction, outside the try block, so an exception thrown here
        // reaches the caller.
        Auditor.Audit(GuiId, AccountId, UserName, Environment.MachineName
                                  , _login_logout, _error_code, "", "", "", "", "");
      }

      // Only these five statuses raise an alarm; its alarm code is Unknown except for a fresh
      // block, and its description is always empty.
      switch (_result)
      {
        case UserLogin.LoginStatus.WRONG_PASSWORD_SUPER_USER:
        case UserLogin.LoginStatus.NOT_PERMISSIONS:
        case UserLogin.LoginStatus.WRONG_PASSWORD_USER_HAS_BEEN_BLOCKED:
        case UserLogin.LoginStatus.ILLEGAL_ACCESS:
        case UserLogin.LoginStatus.SESION_OPENED:
          Alarm.Register(AlarmSourceCode.User, (Int64)GuiId, UserName + "@" + Environment.MachineName, _alarm_code, _audit_description);
          break;
      }

      return _result;
    }
    
    #region MobileBank
    /// <summary>
    /// Delegates to PasswordPolicy on the caller's transaction; any false result is reported as
    /// DB_ERROR, and WRONG_PASSWORD or PASSWORD_ERROR are never returned here.
    /// </summary>
    public static ChangePasswordStatus ChangeUserPassword(int UserId, String Password
                                                        , SqlTransaction Trx)
    {
      PasswordPolicy _password_Policy = new PasswordPolicy();
      if (_password_Policy.ChangeUserPassword(UserId, Password, Trx))
      {
        return ChangePasswordStatus.OK;
      } 

      return ChangePasswordStatus.DB_ERROR;
    }

    // PURPOSE: Validate Input User and Result return setup
    public static LoginStatus IsValidUser(Int32 AccountId, ENUM_GUI GuiId)
    {
      // Unlike LoginUser, this path checks no password and no session, never changes the failure
      // counter, and audits every GUI including MobiBank.
      UserInfo _user_info = new UserInfo();
      LoginStatus _result;
      AlarmCode _alarm_code;
      int _login_logout;
      String _audit_description;
      int _error_code = 5000;

      _alarm_code = AlarmCode.Unknown;
      _audit_description = "";
      _login_logout = 4;
      _result = LoginStatus.ERROR;

      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          // A database error while loading is also reported as USER_NOT_EXISTS, since the loader
          // returns false for both.
          if (!GetUserIfExistInDb(AccountId, _user_info, _sql_trx.SqlTransaction))
          {
            _result = LoginStatus.USER_NOT_EXISTS;
          }
          else
          {
            if (_user_info.block_reason > 0)
            {
              _result = LoginStatus.USER_BLOCKED;
            }
            else if (!CheckIllegalAccess(_user_info))
            {
              _result = LoginStatus.ILLEGAL_ACCESS;
            }
            else if (!CheckPermissions(_user_info.user_id, _user_info.profile_id, GuiId, _sql_trx.SqlTransaction))
            {
              _result = LoginStatus.NOT_PERMISSIONS;
            }
            else if (_user_info.psw_chg_req) // Check for password change request
            {
              _result = LoginStatus.OK_PASSWORD_CHANGE_REQ;
            }
            else if (!CheckPasswordExpiration(_user_info))
            {
              _result = LoginStatus.OK;
            }
            else
            {
              _result = LoginStatus.OK_PASSWORD_EXPIRED;
            }
          }
          // The transaction only reads here, so committing changes no data.
          _sql_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {

        switch (_result)
        {
          case LoginStatus.USER_NOT_EXISTS:
            // This only changes the local copy of the parameter, so the audit below records -1 for
            // an unknown user.
            AccountId = -1;
            break;

          case LoginStatus.WRONG_PASSWORD_USER_HAS_BEEN_BLOCKED:
            _error_code += 106;
            _alarm_code = AlarmCode.User_MaxLoginAttemps;
            break;

          case LoginStatus.ERROR:
          case LoginStatus.OK:
          case LoginStatus.WRONG_PASSWORD_USER_IS_BLOCKED:
          case LoginStatus.WRONG_PASSWORD_SUPER_USER:
          case LoginStatus.USER_BLOCKED:
          case LoginStatus.ILLEGAL_ACCESS:
          case LoginStatus.SESION_OPENED:
          case LoginStatus.NOT_PERMISSIONS:
          case LoginStatus.OK_PASSWORD_EXPIRED:
          case LoginStatus.WRONG_PASSWORD:
          case LoginStatus.OK_PASSWORD_CHANGE_REQ:
            break;
        }
      }

      // The audit uses the loaded user_name, which is null when no row was found.
      Auditor.Audit(GuiId, AccountId, _user_info.user_name, Environment.MachineName
                                , _login_logout, _error_code, "", "", "", "", "");

      switch (_result)
      {
        case LoginStatus.WRONG_PASSWORD_SUPER_USER:
        case LoginStatus.NOT_PERMISSIONS:
        case LoginStatus.WRONG_PASSWORD_USER_HAS_BEEN_BLOCKED:
        case LoginStatus.ILLEGAL_ACCESS:
        case LoginStatus.SESION_OPENED:
          Alarm.Register(AlarmSourceCode.User, (Int64)GuiId, _user_info.user_name + "@" + Environment.MachineName, _alarm_code, _audit_description);
          break;
      }

      return _result;
    }

    /// <summary>
    /// Same loader as GetUserInfoInDb but keyed by GU_USER_ID; the column order and null handling
    /// must stay identical so both paths give the check methods equal input.
    /// </summary>
    public static Boolean GetUserIfExistInDb(Int32 AccountId, UserInfo UserInfo, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   GU_USER_ID                    ");
        _sb.AppendLine("        , GU_BLOCK_REASON               ");
        _sb.AppendLine("        , ISNULL(GU_LOGIN_FAILURES, 0)  ");
        _sb.AppendLine("        , GU_NOT_VALID_BEFORE           ");
        _sb.AppendLine("        , GU_NOT_VALID_AFTER            ");
        _sb.AppendLine("        , GU_LAST_CHANGED               ");
        _sb.AppendLine("        , GU_PASSWORD_EXP               ");
        _sb.AppendLine("        , GU_PROFILE_ID                 ");
        _sb.AppendLine("        , GU_PWD_CHG_REQ                ");
        _sb.AppendLine("        , GU_USERNAME                   ");
        _sb.AppendLine("        , GU_FULL_NAME                  ");
        _sb.AppendLine("   FROM   GUI_USERS                     ");
        _sb.AppendLine("  WHERE   GU_USER_ID = @pAccountId      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
        {
          _cmd.Connection = SqlTrx.Connection;
          _cmd.Transaction = SqlTrx;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.Int).Value = AccountId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row means the id is unknown; a thrown exception also returns false, via the catch
            // below.
            if (!_reader.Read())
            {
              // Wrong UserId
              return false;
            }

            UserInfo.user_id = _reader.GetInt32(0);
            UserInfo.block_reason = _reader.GetInt32(1);
            UserInfo.login_failures = _reader.GetInt32(2);
            UserInfo.not_valid_before = _reader.GetDateTime(3);
            UserInfo.not_valid_after = _reader.IsDBNull(4) ? WGDB.Now.AddDays(1) : _reader.GetDateTime(4);
            UserInfo.last_changed = _reader.IsDBNull(5) ? WGDB.Now : _reader.GetDateTime(5);

            if (_reader.IsDBNull(6))
            {
              UserInfo.password_exp = WGDB.Now;
              UserInfo.password_exp_days = 0;
            }
            else
            {
              UserInfo.password_exp = _reader.GetDateTime(6);
              UserInfo.password_exp_days = UserInfo.password_exp.Subtract(UserInfo.not_valid_before).Days;
            }

            UserInfo.profile_id = _reader.GetInt32(7);
            UserInfo.current_date = WGDB.Now;
            UserInfo.psw_chg_req = _reader.GetBoolean(8);
            UserInfo.user_name = _reader.GetString(9);
            UserInfo.full_name = _reader.IsDBNull(10) ? String.Empty : _reader.GetString(10);

          }
        } // using
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Finds the GUI user linked to a mobile bank account and fills only user_id, user_name and
    /// full_name, leaving every other UserInfo field at its default. It opens its own DB_TRX and
    /// does not commit it, so it only reads.
    /// </summary>
    public static Boolean GetUserIfExistInDbByMobileBankId(Int64 BankId, UserInfo UserInfo)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   GU_USER_ID, GU_USERNAME, GU_FULL_NAME, MB_ACCOUNT_TYPE, MB_HOLDER_NAME                    ");
        _sb.AppendLine("   FROM   GUI_USERS                     ");
        // The inner join means accounts with no linked GUI user return no row and the method
        // returns false.
        _sb.AppendLine(" INNER JOIN   MOBILE_BANKS MB ON  MB_USER_ID  =  GU_USER_ID ");
        _sb.AppendLine("  WHERE   MB.MB_ACCOUNT_ID = @pBankId      ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pBankId", SqlDbType.BigInt).Value = BankId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                // Wrong BankId
                return false;
              }

              UserInfo.user_id = _reader.GetInt32(0);
              UserInfo.user_name = _reader.GetString(1);
              // full_name is taken from MB_HOLDER_NAME at position 4, not from GU_FULL_NAME, and a
              // null holder name becomes an empty string.
              UserInfo.full_name = _reader.IsDBNull(4) ? String.Empty : _reader.GetString(4);

            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }
    #endregion
  } // UserLogin



}
