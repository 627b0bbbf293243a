/*
 * Tracks the session of the user logged into the running application in one shared in-memory
 * record, mirrors it to the GUI_USERS table, and decides whether a user's stored session is open,
 * ended abruptly or expired. Login, logoff and timeout calls change the shared UserActionData
 * under its lock, bump its generation counter, and save a copy outside the lock; a save that
 * commits records the copy's generation so later saves skip unchanged data. CheckCurrentSession
 * compares the last activity with the configured timeouts, raises AutoLogout, and saves any
 * pending change. GetStateUserSession reads either the shared columns or a per-application XML
 * snapshot to classify a stored session and build its message. Init may run once, since its
 * dictionary adds throw on repeated keys; without it, texts come from Resource.String, and users
 * idle too long can be blocked and audited.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Threading;
using System.Transactions;
using System.Xml;
using WELVOLIA.Common.Utilities;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Core.Crypto;

namespace WELVOLIA.Common
{
  public class Users
  {
    private static ReaderWriterLock  m_user_lock = new ReaderWriterLock();
    /// <summary>
    /// Holds the current session in the single static instance m_action_data. Writers bump
    /// m_generation_id on every change, SetSaved records which generation reached the database, and
    /// Changed reports whether a newer one is pending. Its methods lock on the instance itself, the
    /// same object callers already lock on, which works because Monitor locks are reentrant.
    /// </summary>
    internal class  UserActionData
    {
      /// <summary>
      /// Stays -1 until SetUserLoggedIn, or an EXPIRED logoff given a user id, sets a user.
      /// </summary>
      internal Int32 m_current_user_id = -1;
      internal String m_current_username = "";
      internal String m_logon_computer = "";
      internal DateTime m_logged_in = DateTime.MinValue;
      /// <summary>
      /// Generation counters start equal, so a fresh record reports no change; m_generation_id
      /// grows with each change and m_saved_generation_id holds the generation of the last
      /// committed save.
      /// </summary>
      internal Int64 m_generation_id = 0;
      internal Int64 m_saved_generation_id = 0;
      /// <summary>
      /// Stays ABRUPT from login until a logoff sets another code, so a process that ends without
      /// logging off leaves ABRUPT stored in the database.
      /// </summary>
      internal Users.EXIT_CODE m_exit_code = Users.EXIT_CODE.ABRUPT;
      internal DateTime m_last_activity = DateTime.MinValue;
      internal String m_last_action = "";
      internal String m_last_action_form = "";
      internal Boolean m_user_logged = false;
      internal ENUM_GUI m_gui_id = ENUM_GUI.NONE;
      internal String m_app_name = "";


      /// <summary>
      /// Called after a commit with the generation of the copy that was written. If another change
      /// bumped m_generation_id in the meantime, the two stay different and the next
      /// SaveUserActivity writes again.
      /// </summary>
      internal void SetSaved(Int64 SavedId)
      {
        lock (this)
        {
          m_saved_generation_id = SavedId;
        }
      }

      internal Boolean Changed()
      {
        lock (this)
        {
          return m_saved_generation_id != m_generation_id;
        }
      }

      /// <summary>
      /// Shallow copy; every field is a value type, an enum or an immutable string, so the copy
      /// does not change with later updates and can be saved outside the lock.
      /// </summary>
      internal UserActionData Copy()
      {
        lock (this)
        {
          return (UserActionData)this.MemberwiseClone();
        }
      }
    }

    /// <summary>
    /// Result of GetStateUserSession: CLOSED for no open session, OPENED when another computer
    /// holds it, OWN when this computer holds it, UNEXPECTED when this computer's session ended
    /// without a logoff, EXPIRED when the timeout passed or the stored exit code is EXPIRED.
    /// </summary>
    public enum USER_SESSION_STATE
    {
      OPENED       = 0,
      CLOSED       = 1,
      EXPIRED      = 2,
      OWN          = 3,
      UNEXPECTED   = 4
    }

    /// <summary>
    /// Written to GU_EXIT_CODE as an int and read back with GetInt16. Passing NOTLOGIN to
    /// SetUserLoggedOff returns without auditing or saving.
    /// </summary>
    public enum EXIT_CODE: int
    {
      NOTLOGIN     = -2,
      ABRUPT       = -1,
      LOGGED_OUT   =  0,
      EXPIRED      =  1
    }

    /// <summary>
    /// Per-application session snapshot that SaveUserActivity serializes to XML into
    /// GU_GUI_LAST_LOGIN or GU_CASHIER_LAST_LOGIN and GetActivityUserByApplication reads back.
    /// </summary>
    [Serializable]
    public class UserLoggedData
    {
      private DateTime m_last_activity;

      public String LogonComputer { set; get; }
      /// <summary>
      /// String form of the private timestamp, written as yyyy-MM-ddTHH:mm:ss, so fractional
      /// seconds are lost on a round trip. The setter parses with AssumeLocal, so a string without
      /// an offset counts as local time; an unparsable value throws FormatException.
      /// </summary>
      public String LastActivity
      {
        set
        {
          m_last_activity = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AssumeLocal);
        }
        get
        {
          return m_last_activity.ToString("yyyy-MM-ddTHH:mm:ss");
        }
      }

      /// <summary>
      /// Code uses these two methods to read and write the full DateTime, bypassing the string
      /// form.
      /// </summary>
      public DateTime GetLastActivity() 
      { 
        return m_last_activity;
      }

      public void SetLastActivity(DateTime dt)
      {
        m_last_activity = dt;
      }

      public Users.EXIT_CODE ExitCode { set; get; }
      public Boolean IsLogged { set; get; }
      
    }

    /// <summary>
    /// The one session record for the process; lock it before reading or changing fields, and hand
    /// a Copy to slow work such as database writes.
    /// </summary>
    private static UserActionData m_action_data = new UserActionData();

    /// <summary>
    /// Localized texts filled by Init; while it is empty, GetNLS falls back to Resource.String.
    /// </summary>
    private static Dictionary<String, String> m_nls = new Dictionary<String, String>();

    private const  int MIN_PASSWORD_LENGHT_CONST                = 4;
    private const  int MAX_PASSWORD_LENGTH_CONST                = 15;
    private const  int MIN_LOGIN_LENGTH_CONST                   = 4;
    private const  int MAX_LOGIN_LENGTH_CONST                   = 15;
    private const  int MIN_PASSWORD_DIGITS_CONST                = 0;
    private const  int MAX_PASSWORD_DIGITS_CONST                = 15;
    private const  int MIN_PASSWORD_LOWERCASE_CONST             = 0;
    private const  int MAX_PASSWORD_LOWERCASE_CONST             = 15;
    private const  int MIN_PASSWORD_UPPERCASE_CONST             = 0;
    private const  int MAX_PASSWORD_UPPERCASE_CONST             = 15;
    private const  int MIN_PASSWORD_SPECIALCHARACTER_CONST      = 0;
    private const  int MAX_PASSWORD_SPECIALCHARACTER_CONST      = 15;
    private const  int MIN_LOGIN_ATTEMPTS_CONST                 = 1;
    private const  int MAX_LOGIN_ATTEMPTS_CONST                 = 2147483647;
    private const  int MIN_PASSWORD_HISTORY_CONST               = 0;
    private const  int MAX_PASSWOD_HISTORY_CONST                = 5;
    private const  int MIN_CHANGE_PASS_N_DAYS                   = 0;
    private const  int MAX_CHANGE_PASS_N_DAYS                   = 2147483647;

    private const  int DEFAULT_PASSWOD_LENGTH                   = 6;
    private const  int DEFAULT_LOGIN_LENGTH                     = 6;
    private const  int DEFAULT_COUNT_OF_DIGITS                  = 2;
    private const  int DEFAULT_COUNT_OF_LOWERCASE               = 2;
    private const  int DEFAULT_COUNT_OF_UPPERCASE               = 2;
    private const  int DEFAULT_COUNT_OF_SPECIAL_CHARACTER       = 0;
    private const  int DEFAULT_COUNT_OF_LOGIN_ATTEMPT           = 3;
    private const  int DEFAULT_COUNT_OF_PASSWORD_HISTORY        = 5;
    private const  int DEFAULT_CHANGE_PASSWORD_IN_N_DAYS        = 0;
    private const  int DEFAULT_LOGIN_ATTEMPTS                   = 3;

    public const int MIN_DAYS_WITHOUT_LOGIN_CONST               = 0;
    /// <summary>
    /// Upper bound that ReadMaxDaysWithoutLogin clamps the configured day count to.
    /// </summary>
    public const int MAX_DAYS_WITHOUT_LOGIN_CONST               = 99;
    public const int DEFAULT_COUNT_OF_DAYS_WITHOUT_LOGIN        = 24;

    public const int MIN_TIMEOUT_GUI                            = 5;
    public const int MAX_TIMEOUT_GUI                            = 60;
    public const int MIN_TIMEOUT_CAJERO                         = 5;
    public const int MAX_TIMEOUT_CAJERO                         = 60;

    /// <summary>
    /// DEFAULT_TIME_OUT_CASHIER is the fallback in IsExpired for both the cashier and the GUI key
    /// when the setting is not an integer; DEFAULT_TIME_OUT_ALARMS is the fallback in
    /// IsAlarmsExpired.
    /// </summary>
    public const int DEFAULT_TIME_OUT_GUI                       = 60;
    public const int DEFAULT_TIME_OUT_ALARMS                    = 60;
    public const int DEFAULT_TIME_OUT_CASHIER                   = 60;

    //
    // Events
    //
    public delegate void AutoLogoutEventHandler(String Title, String Message);
    /// <summary>
    /// Raised by CheckCurrentSession when the session or alarms window times out; handlers run on
    /// the caller's thread, and an exception from them makes CheckCurrentSession end the process.
    /// </summary>
    public static event AutoLogoutEventHandler AutoLogout;

    //
    // Methods
    //
    public static void OnAutoLogout(String Title, String Message)
    {
      // With no subscriber the event is null; the check avoids a NullReferenceException, and the
      // timeout then has no effect beyond the save that follows in CheckCurrentSession.
      if (AutoLogout != null)
      {
        AutoLogout(Title, Message);
      }
    }

    /// <summary>
    /// Stores the localized session texts under their parameter names. Dictionary.Add throws
    /// ArgumentException for a key already present, so a second call fails at the first Add and the
    /// first set of texts stays.
    /// </summary>
    public static void Init(String STR_LAST_ACTION,
                            String STR_SESSION_MACHINE,
                            String STR_SESSION_STR1,
                            String STR_SESSION_STR2,
                            String STR_SESSION_STR3,
                            String STR_SESSION_STR4,
                            String STR_SESSION_STR5,
                            String STR_USER_SESSION,
                            String STR_ACTION_OPEN,
                            String STR_ACTION_CLOSE,
                            String STR_ACTION_CONTINUE,
                            String STR_ACTION_RESTART,
                            String STR_SESSION_USER,
                            String STR_SESSION_DATE,
                            String STR_SESSION_SESSION)
    {
      m_nls.Add("STR_LAST_ACTION", STR_LAST_ACTION);
      m_nls.Add("STR_SESSION_MACHINE", STR_SESSION_MACHINE);
      m_nls.Add("STR_SESSION_STR1", STR_SESSION_STR1);
      m_nls.Add("STR_SESSION_STR2", STR_SESSION_STR2);
      m_nls.Add("STR_SESSION_STR3", STR_SESSION_STR3);
      m_nls.Add("STR_SESSION_STR4", STR_SESSION_STR4);
      m_nls.Add("STR_SESSION_STR5", STR_SESSION_STR5);
      m_nls.Add("STR_USER_SESSION", STR_USER_SESSION);
      m_nls.Add("STR_ACTION_OPEN", STR_ACTION_OPEN);
      m_nls.Add("STR_ACTION_CLOSE", STR_ACTION_CLOSE);
      m_nls.Add("STR_ACTION_CONTINUE", STR_ACTION_CONTINUE);
      m_nls.Add("STR_ACTION_RESTART", STR_ACTION_RESTART);
      m_nls.Add("STR_SESSION_USER", STR_SESSION_USER);
      m_nls.Add("STR_SESSION_DATE", STR_SESSION_DATE);
      m_nls.Add("STR_SESSION_SESSION", STR_SESSION_SESSION);
    }

    /// <summary>
    /// Overload that opens its own DB_TRX just for the read; nothing is committed.
    /// </summary>
    public static Boolean GetActivityUser(Int32 UserId,
                                          out Boolean HasActivity,
                                          out String UserName,
                                          out DateTime LoggedIn,
                                          out String LogonComputer,
                                          out DateTime LastActivity,
                                          out TimeSpan WithoutActivity,
                                          out String LastAction,
                                          out Users.EXIT_CODE ExitCode)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetActivityUser(UserId, _db_trx.SqlTransaction, out HasActivity, out UserName, out LoggedIn,
                               out LogonComputer, out LastActivity, out WithoutActivity, out LastAction, out ExitCode);
      }
    }

    /// <summary>
    /// Reads the shared session columns of one GUI_USERS row. The outputs get defaults first, so a
    /// missing row still returns true with HasActivity false, ExitCode ABRUPT and WithoutActivity
    /// TimeSpan.MinValue; only a failed query returns false.
    /// </summary>
    public static Boolean GetActivityUser(Int32 UserId,
                                          SqlTransaction SqlTrx,
                                          out Boolean HasActivity,
                                          out String UserName,
                                          out DateTime LoggedIn,
                                          out String LogonComputer,
                                          out DateTime LastActivity,
                                          out TimeSpan WithoutActivity,
                                          out String LastAction,
                                          out Users.EXIT_CODE ExitCode)
    {
      StringBuilder _sb;


      //
      // Get Last activity
      //

      _sb = new StringBuilder();

      _sb.Append(" SELECT   GU_LOGGED_IN ");
      _sb.Append("        , GU_LOGON_COMPUTER ");
      _sb.Append("        , GU_LAST_ACTIVITY ");
      _sb.Append("        , GU_LAST_ACTION ");
      _sb.Append("        , GU_EXIT_CODE ");
      _sb.Append("        , GU_USERNAME ");
      _sb.Append(" FROM     GUI_USERS  ");
      _sb.Append(" WHERE    GU_USER_ID = @pUserId ");

      HasActivity = false;
      LoggedIn = DateTime.MinValue;
      LogonComputer = "";
      LastActivity = DateTime.MinValue;
      WithoutActivity = TimeSpan.MinValue;
      LastAction = "";
      ExitCode = Users.EXIT_CODE.ABRUPT;
      UserName = "";

      // The command joins the caller's transaction, so SqlTrx must be open and still have its
      // connection.
      SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx);
      _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

      try
      {
        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            if (!_sql_reader.IsDBNull(0))
            {
              // HasActivity means a login time is stored; GetStateUserSession uses it as the
              // logged-in flag.
              HasActivity = true;
              LoggedIn = _sql_reader.GetDateTime(0);
            }

            if (!_sql_reader.IsDBNull(1))
            {
              // Upper-cased so GetStateUserSession can compare it with the upper-cased computer
              // name of the caller.
              LogonComputer = _sql_reader.GetString(1).ToUpper();
            }
            // The username is read without a null check; a NULL here throws, and the catch below
            // returns false.
            UserName = _sql_reader.GetString(5);
            if (!_sql_reader.IsDBNull(2))
            {
              // Idle time measured against the database clock; e.g. last activity 10:00 and
              // WGDB.Now 10:25 give 25 minutes.
              WithoutActivity = WGDB.Now.Subtract(_sql_reader.GetDateTime(2));
              LastActivity = _sql_reader.GetDateTime(2);
            }

            if (!_sql_reader.IsDBNull(3))
            {
              LastAction = _sql_reader.GetString(3);
            }

            if (!_sql_reader.IsDBNull(4))
            {
              // The column is read as a 16-bit value and cast to EXIT_CODE; a number outside the
              // enum is kept as is.
              ExitCode = (EXIT_CODE)_sql_reader.GetInt16(4);
            }
            _sql_reader.Close();
          }
        }



      }
      catch (Exception _ex)
      {
        Log.Error("GetActivityUser. Failed to read values in the DB. Username:" + UserId.ToString() + "\nException:" + _ex.Message);
        return false;
      }

      return true;
    } // GetActivityUser


    /// <summary>
    /// Overload with its own DB_TRX, for callers without a transaction.
    /// </summary>
    public static Users.USER_SESSION_STATE GetStateUserSession(String Application, Int32 UserId, String LogonComputer, out String Message, out String Title)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetStateUserSession(Application, UserId, LogonComputer, out Message, out Title, _db_trx.SqlTransaction);
      }

    }

    /// <summary>
    /// Classifies the stored session of UserId against a login from LogonComputer and builds the
    /// message and title to show. DbTransaction must be a SqlTransaction, since it is cast for the
    /// reads. The checks run in a fixed order: timeout first, then same computer, then stored exit
    /// code.
    /// </summary>
    public static Users.USER_SESSION_STATE GetStateUserSession(String Application, Int32 UserId, String LogonComputer, out String Message, out String Title, IDbTransaction DbTransaction)
    {
      bool _is_logged;
      string _cashier_name;
      string _logged_computer;
      DateTime _logged_in;
      DateTime _last_activity;
      TimeSpan _without_activity;
      string _last_action;
      string _aux_message;
      string _session_message;
      Users.UserLoggedData _gui_cashier_info;
      Users.UserLoggedData _cajero_user_info;
      Users.EXIT_CODE _exit_code;

      Message = "";
      Title = "";
      _logged_computer = "";
      _last_activity = DateTime.MinValue;
      _aux_message = "";
      _session_message = "";
      _exit_code = Users.EXIT_CODE.ABRUPT;

      Title = Users.GetNLS("STR_USER_SESSION");
      _is_logged = false;

      // User id 0 counts as having no session: CLOSED, an empty message, and the title already
      // set.
      if (UserId == 0)
      {
        return Users.USER_SESSION_STATE.CLOSED;
      }

      // Cashier and BralaviaGUI read their own stored snapshot; any other application reads the
      // shared user row, where a non-null login time counts as logged in.
      if (Application == "CASHIER")
      {
        Users.GetActivityUserByApplication(UserId, (SqlTransaction)DbTransaction, out _cashier_name, out _gui_cashier_info, out _cajero_user_info);

        if (_cajero_user_info != null)
        {
          _is_logged = _cajero_user_info.IsLogged;
          _exit_code = _cajero_user_info.ExitCode;
          _last_activity = _cajero_user_info.GetLastActivity();
          _logged_computer = _cajero_user_info.LogonComputer;
        }
      }
      else if(Application == "BralaviaGUI")
      {
        // Every branch fills _cashier_name with the username, which the details block below shows.
        Users.GetActivityUserByApplication(UserId, (SqlTransaction)DbTransaction, out _cashier_name, out _gui_cashier_info, out _cajero_user_info);
        if (_gui_cashier_info != null)
        {
          _is_logged = _gui_cashier_info.IsLogged;
          _exit_code = _gui_cashier_info.ExitCode;
          _last_activity = _gui_cashier_info.GetLastActivity();
          _logged_computer = _gui_cashier_info.LogonComputer;
        }
      }
      else
      {
        Users.GetActivityUser(UserId, (SqlTransaction)DbTransaction, out _is_logged, out _cashier_name, out _logged_in, out _logged_computer, out _last_activity, out _without_activity, out _last_action, out _exit_code);
      }

      // Details block appended to most messages: date of last activity, user name and computer
      // alias. With no stored activity the date is DateTime.MinValue.
      _session_message = _session_message + "\n\n" + Users.GetNLS("STR_SESSION_SESSION") + ":";
      _session_message += String.Format("\n\n{0} {1}", Users.GetNLS("STR_SESSION_DATE") + ":", Format.CustomFormatDateTime(_last_activity, true));
      _session_message += String.Format("\n{0} {1}", Users.GetNLS("STR_SESSION_USER") + ":", _cashier_name);
      _session_message += String.Format("\n{0} {1}", Users.GetNLS("STR_SESSION_MACHINE") + ":", Computer.Alias(_logged_computer));

      WELVOLIA.CommonA.Misc.WriteLog("[USER STATE] Last session was closed: " + _exit_code, Log.Type.DEBUG);

      if (_is_logged)
      {
        // Elapse 0 applies the full configured timeout; e.g. with a 30 minute setting and last
        // activity 45 minutes ago, the session is EXPIRED even though it is still marked logged
        // in.
        if (IsExpired(Application, _last_activity, 0))
        {
          Users.GetMessageExitCode(Users.EXIT_CODE.EXPIRED, out Message, out Title);
          Message = Message + _session_message;

          return Users.USER_SESSION_STATE.EXPIRED;
        }

        // Stored computer names are upper-cased when saved or read, so the caller's name is
        // upper-cased to match; LogonComputer must not be null here.
        if (LogonComputer.ToUpper() == _logged_computer)
        {
          // ABRUPT is the code set at login, so still finding it means this computer's last
          // session ended without a logoff.
          if (_exit_code == Users.EXIT_CODE.ABRUPT)
          {
            Message = Message + Users.GetNLS("STR_SESSION_STR5");
            Message = Message + _session_message;

            return Users.USER_SESSION_STATE.UNEXPECTED;
          }
          
          return Users.USER_SESSION_STATE.OWN;
        }

        // Another computer holds the session: a stored EXPIRED code reports EXPIRED, any other
        // code reports OPENED with the open-session texts.
        switch (_exit_code)
        {
          case Users.EXIT_CODE.EXPIRED:
            Users.GetMessageExitCode(_exit_code, out _aux_message, out Title);
            Message = Message + _aux_message;
            Message = Message + _session_message;

            return Users.USER_SESSION_STATE.EXPIRED;

          default:
            Message = Users.GetNLS("STR_SESSION_STR1");
            Message = Message + _session_message;
            Message = Message + "\n\n" + Users.GetNLS("STR_SESSION_STR4");

            return Users.USER_SESSION_STATE.OPENED;
        }

      }
      else
      {
        // Not logged in: only a stored EXPIRED code produces a message; any other code gives
        // CLOSED with an empty message.
        switch (_exit_code)
        {
          case Users.EXIT_CODE.EXPIRED:
            Users.GetMessageExitCode(_exit_code, out _aux_message, out Title);
            Message = Message + _aux_message;
            Message = Message + _session_message;

            return Users.USER_SESSION_STATE.EXPIRED;

          default:
            return Users.USER_SESSION_STATE.CLOSED;
        }

      }

    } // GetStateUserSession


    /// <summary>
    /// Writes the shared record only when its generation differs from the last saved one. The copy
    /// is taken inside the lock and written after leaving it, so the lock is not held during the
    /// database call.
    /// </summary>
    public static void SaveUserActivity()
    {
      UserActionData UAD;

      lock (m_action_data)
      {
        if (!m_action_data.Changed())
        {
          return;
        }

        UAD = m_action_data.Copy();
      }

      SaveUserActivity(UAD);
    }

    /// <summary>
    /// Builds one UPDATE from the snapshot and returns true only when exactly one row changed and
    /// the commit succeeded; exceptions are logged and give false. On false nothing is marked
    /// saved, so Changed stays true and a later call tries again.
    /// </summary>
    private static bool SaveUserActivity(UserActionData UAD)
    {
      Boolean _is_login;
      Boolean _is_logout;
      SqlCommand _sql_command;
      StringBuilder _sql_sb;
      UserLoggedData _log;

      try
      {
        // Login, Logout and Timeout from BralaviaGUI rewrite the GUI XML snapshot, the same
        // actions from CASHIER rewrite the cashier snapshot, and other actions leave both columns
        // untouched.
        _is_login = (UAD.m_last_action_form == "BralaviaGUI" && (UAD.m_last_action == "Login" || UAD.m_last_action == "Logout" || UAD.m_last_action == "Timeout"));
        _is_logout = (UAD.m_last_action_form == "CASHIER" && (UAD.m_last_action == "Login" || UAD.m_last_action == "Logout" || UAD.m_last_action == "Timeout"));

        using(DB_TRX _db_trx = new DB_TRX())
        {

          _sql_sb = new StringBuilder();
          _sql_sb.AppendLine("UPDATE   GUI_USERS                                                       ");
          _sql_sb.AppendLine("   SET   GU_LOGGED_IN          = @pLastLoggedIn                          ");
          _sql_sb.AppendLine("       , GU_LOGON_COMPUTER     = @pLogonComputer                         ");
          // ISNULL keeps the stored activity and action whenever null parameters are passed below.
          _sql_sb.AppendLine("       , GU_LAST_ACTIVITY      = ISNULL(@pLastActivity, GU_LAST_ACTIVITY)");
          _sql_sb.AppendLine("       , GU_LAST_ACTION        = ISNULL(@pLastAction, GU_LAST_ACTION)    ");
          _sql_sb.AppendLine("       , GU_EXIT_CODE          = @pExitCode                              ");
        
          if (_is_login)
          {
            _sql_sb.AppendLine("       , GU_GUI_LAST_LOGIN     = @pGUILogin");
          }
          if (_is_logout)
          {
            _sql_sb.AppendLine("       , GU_CASHIER_LAST_LOGIN = @pCashierLogin");
          }
          _sql_sb.AppendLine(" WHERE   GU_USER_ID            = @pUserId");

          _sql_command = new SqlCommand(_sql_sb.ToString());
          // Logoff clears the login time to NULL, which GetActivityUser reads as HasActivity
          // false.
          _sql_command.Parameters.Add("@pLastLoggedIn", SqlDbType.DateTime).Value = UAD.m_user_logged ? (Object)UAD.m_logged_in : DBNull.Value;
          _sql_command.Parameters.Add("@pLogonComputer", SqlDbType.NVarChar, 50).Value = String.IsNullOrEmpty(UAD.m_logon_computer) ? (Object)DBNull.Value : UAD.m_logon_computer.ToUpper();

          // An EXPIRED exit or an unset activity keeps the stored last activity, so the row keeps
          // the time the user went idle instead of the logoff time. Otherwise the action is stored
          // as action and form, e.g. "Login - BralaviaGUI".
          if (UAD.m_last_activity != DateTime.MinValue && UAD.m_exit_code != EXIT_CODE.EXPIRED)
          {
            _sql_command.Parameters.Add("@pLastAction", SqlDbType.NVarChar, 50).Value = UAD.m_last_action + " - " + UAD.m_last_action_form;
            _sql_command.Parameters.Add("@pLastActivity", SqlDbType.DateTime).Value = UAD.m_last_activity;
          }
          else
          {
            _sql_command.Parameters.Add("@pLastAction", SqlDbType.NVarChar, 50).Value = DBNull.Value;
            _sql_command.Parameters.Add("@pLastActivity", SqlDbType.DateTime).Value = DBNull.Value;
          }
          _sql_command.Parameters.Add("@pExitCode", SqlDbType.Int).Value = UAD.m_exit_code;
          _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UAD.m_current_user_id;

          // Snapshot for the XML column; it carries the in-memory last activity even when the
          // shared column keeps its older value.
          _log = new UserLoggedData();
          _log.LogonComputer = UAD.m_logon_computer.ToUpper();
          _log.ExitCode = UAD.m_exit_code;
          _log.IsLogged = UAD.m_user_logged;
          _log.SetLastActivity(UAD.m_last_activity);

          if (_is_login)
          {
            _sql_command.Parameters.Add("@pGUILogin", SqlDbType.Xml).Value = new SqlXml(XmlReader.Create(new System.IO.StringReader(XmlSerializationHelper.Serialize(_log))));
          }
          if (_is_logout)
          {
            _sql_command.Parameters.Add("@pCashierLogin", SqlDbType.Xml).Value = new SqlXml(XmlReader.Create(new System.IO.StringReader(XmlSerializationHelper.Serialize(_log))));
          }

          // Exactly one updated row is required; with zero rows, as for an unknown user id, or
          // with more, no commit is made and false is returned.
          if (_db_trx.ExecuteNonQuery(_sql_command) == 1)
          {
            if (_db_trx.Commit())
            {
              // Marks the copy's generation, not the current one, so changes made after the copy
              // remain pending.
              m_action_data.SetSaved(UAD.m_generation_id);
              
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Starts a session: fills the shared record, sets exit code ABRUPT until a logoff replaces it,
    /// stamps login and activity with the database clock, and saves at once.
    /// </summary>
    public static void SetUserLoggedIn(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName)
    {
      DateTime now;
      UserActionData UAD;

      now = WGDB.Now;

      lock (m_action_data)
      {
        m_action_data.m_user_logged = true;
        m_action_data.m_current_user_id = UserId;
        m_action_data.m_current_username = UserName;
        m_action_data.m_logon_computer = ComputerName;
        m_action_data.m_logged_in = now;
        m_action_data.m_gui_id = GuiId;
        m_action_data.m_app_name = WGDB.GetApplicationFromEnumGui(GuiId);

        m_action_data.m_exit_code = EXIT_CODE.ABRUPT;
        m_action_data.m_last_activity = m_action_data.m_logged_in;
        m_action_data.m_last_action = "Login";
        m_action_data.m_last_action_form = m_action_data.m_app_name;
        // Bumped inside the lock so Changed reports the new state and the save below writes it.
        m_action_data.m_generation_id++;

        UAD = m_action_data.Copy();
      }

      // Saved outside the lock; if this save fails, the next SaveUserActivity call retries it.
      SaveUserActivity(UAD);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Save the last action (form) of the user 
    //
    //  PARAMS:
    //      - INPUT:
    //          - UserId: Identifier of the user in DB.
    //          - LastAction: Last Action (Form)
    //
    public static void SetUserActivity(Int32 UserId, String LastAction)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        SetUserActivity(UserId, LastAction, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Writes activity straight to GUI_USERS without touching the shared record, and commits the
    /// given transaction itself, so the caller's transaction ends here. Errors are logged and not
    /// rethrown.
    /// </summary>
    public static void SetUserActivity(Int32 UserId, String LastAction, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE   GUI_USERS");
        _sb.AppendLine("   SET   GU_LAST_ACTIVITY  = @pLastActivity");
        _sb.AppendLine("       , GU_LAST_ACTION    = @pLastAction");
        _sb.AppendLine(" WHERE   GU_USER_ID        = @pUserId");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), ((SqlTransaction)DbTransaction).Connection, (SqlTransaction)DbTransaction))
        {
          _cmd.Parameters.Add("@pLastActivity", SqlDbType.DateTime).Value = WGDB.Now;
          _cmd.Parameters.Add("@pLastAction", SqlDbType.NVarChar, 50).Value = LastAction;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _cmd.ExecuteNonQuery();
        }

        DbTransaction.Commit();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // SetUserActivity

    /// <summary>
    /// Ends the session in memory, audits it and saves it. The optional user id, name and computer
    /// are applied only for EXPIRED, so a timeout can be recorded for a user other than the one in
    /// memory.
    /// </summary>
    public static void SetUserLoggedOff(EXIT_CODE ExitCode, Int32 user_id = -1, String user_name = "", String computer_name = "")
    {
      UserActionData UAD;
      DateTime now;

      now = WGDB.Now;

      lock (m_action_data)
      {
        // Set before the switch, but NOTLOGIN returns inside the lock without bumping the
        // generation, so this call neither audits nor saves that change.
        m_action_data.m_user_logged = false;
        m_action_data.m_exit_code = ExitCode;

        switch (ExitCode)
        {
          case EXIT_CODE.LOGGED_OUT:
            m_action_data.m_last_activity = now;
            m_action_data.m_last_action = "Logout";
            m_action_data.m_last_action_form = m_action_data.m_app_name;
            break;

          // EXPIRED keeps m_last_activity as it is, so the saved row keeps the time the user went
          // idle.
          case EXIT_CODE.EXPIRED:
            m_action_data.m_last_action = "Timeout";
            if (user_id != -1)
            {
              m_action_data.m_current_user_id = user_id;
            }
            if (!String.IsNullOrEmpty(user_name))
            {
              m_action_data.m_current_username = user_name;
            }
            if (!String.IsNullOrEmpty(computer_name))
            {
              m_action_data.m_logon_computer = computer_name;
            }
            m_action_data.m_last_action_form = m_action_data.m_app_name;
            break;

          case EXIT_CODE.NOTLOGIN:
            return;

          // Other codes, such as ABRUPT, stamp the current time as last activity without setting
          // an action.
          default:
            m_action_data.m_last_activity = now;
            break;
        }

        m_action_data.m_generation_id++;
        UAD = m_action_data.Copy();
      }

      // Auditing runs before the save and does not depend on its result.
      AuditLogout(ExitCode, UAD);
      SaveUserActivity(UAD);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Set the last action(From) of the user.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Action: last action made
    //          - Form: action's window
    //
    public static void SetLastAction(String Action, String Form)
    {
      Users_Database.SetLastAction(Action, Form);
    } //SetLastAction

    /// <summary>
    /// Writes an audit entry only for LOGGED_OUT and EXPIRED, each with its own message code; other
    /// exit codes are not audited.
    /// </summary>
    private static void AuditLogout(EXIT_CODE ExitCode, UserActionData UAD)
    {
      switch (ExitCode)
      {
        case EXIT_CODE.LOGGED_OUT:
          Auditor.Audit(UAD.m_gui_id, UAD.m_current_user_id, UAD.m_current_username,
                        UAD.m_logon_computer, 4, 5424,
                        "", "", "", "", "");
          break;

        case EXIT_CODE.EXPIRED:
          Auditor.Audit(UAD.m_gui_id, UAD.m_current_user_id, UAD.m_current_username,
                        UAD.m_logon_computer, 4, 5560,
                        "", "", "", "", "");
          break;
      }
    }

    /// <summary>
    /// The three GUI applications read the GUI override key and every other application reads the
    /// cashier key; any trimmed value other than "0" turns auto logout on.
    /// </summary>
    public static Boolean UserSessionAutoLogoutEnabled(String Application)
    {
      String _gp_key;

      _gp_key = "SessionTimeOut.Cashier.Override";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _gp_key = "SessionTimeOut.GUI.Override";
      }

      return Misc.ReadGeneralParams("User", _gp_key).Trim() != "0";
    }

    /// <summary>
    /// Same rule as UserSessionAutoLogoutEnabled, applied to the alarms window keys.
    /// </summary>
    public static Boolean UserSessionAutoLogoutAlarmsEnabled(String Application)
    {
      String _gp_key;

      _gp_key = "SessionTimeOut.Cashier.Alarms.Override";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _gp_key = "SessionTimeOut.GUI.Alarms.Override";
      }

      return Misc.ReadGeneralParams("User", _gp_key).Trim() != "0";
    }

    /// <summary>
    /// Decides whether CheckCurrentSession must log out. A long disconnection counts as expired
    /// without looking at the user; otherwise only a logged-in user can expire.
    /// </summary>
    private static Boolean UserSessionExpired(String Application, out String Message, out String Title)
    {
      Boolean _is_logged;
      DateTime _last_activity;

      Message = "";
      Title = "";
      _last_activity = DateTime.MinValue;

      // No time sync after format computer or time zone change.
      // => No check.
      // - User need call some action to restart check
      //
      Boolean _session_expired = WGDB.DisconnectedForLongTime();
      if (!_session_expired)
      {
        lock (m_action_data)
        {
          _is_logged = m_action_data.m_user_logged;
          _last_activity = m_action_data.m_last_activity;
        }

        if (_is_logged)
        {
          // Elapse 60 makes this check fire one minute before the configured timeout.
          _session_expired = Users.IsExpired(Application, _last_activity, 60);
        }
      }

      if (_session_expired)
      {
        Title = Users.GetNLS("STR_USER_SESSION");
        // The message is a newline followed by the restart text.
        Message = Message + "\n" + Users.GetNLS("STR_ACTION_RESTART");
      }

      return _session_expired;
    }

    /// <summary>
    /// Alarms window timeout check; unlike UserSessionExpired it has no disconnection test and no
    /// early minute.
    /// </summary>
    private static Boolean AlarmsSessionExpired(String Application, out String Message, out String Title)
    {
      Boolean _is_logged;
      Boolean _session_expired;
      DateTime _last_activity;

      Message = "";
      Title = "";
      _session_expired = false;
      _last_activity = DateTime.MinValue;
      
      lock (m_action_data)
      {
        _is_logged = m_action_data.m_user_logged;
        _last_activity = m_action_data.m_last_activity;
      }

      if (_is_logged)
      {
        _session_expired = Users.IsAlarmsExpired(Application, _last_activity, 0);
      }

      if (_session_expired)
      {
        Title = Users.GetNLS("STR_USER_SESSION");
        Message = Message + "\n" + Users.GetNLS("STR_ACTION_RESTART");
      }

      return _session_expired;
    }


    /// <summary>
    /// Maps a stored exit code to its explanation text; codes other than ABRUPT and EXPIRED give an
    /// empty message, and the title is always the session title.
    /// </summary>
    private static void GetMessageExitCode(Users.EXIT_CODE ExitCode, out String Message, out String Title)
    {
      Message = "";
      Title = Users.GetNLS("STR_USER_SESSION");

      switch (ExitCode)
      {
        case Users.EXIT_CODE.ABRUPT:
          Message = Users.GetNLS("STR_SESSION_STR2");

          break;

        case Users.EXIT_CODE.EXPIRED:
          Message = Users.GetNLS("STR_SESSION_STR3");

          break;

        default:
          Message = "";

          break;
      }
    }

    /// <summary>
    /// Returns true when the time since LastAction, moved back by Elapse seconds, is greater than
    /// the configured minutes. Example: a 30 minute setting, Elapse 0, last action 09:00 and now
    /// 09:30 give a span of exactly 30 minutes, which is not greater, so not expired; at 09:30:01
    /// it is.
    /// </summary>
    private static Boolean IsExpired(String Application, DateTime LastAction, Int16 Elapse)
    {
      Int32 _minutes;
      TimeSpan _max;
      TimeSpan _span;
      DateTime _now;
      String _gp_key;

      _gp_key = "SessionTimeOut.Cashier";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _gp_key = "SessionTimeOut.GUI";
      }

      // A missing or non-numeric setting falls back to 60 minutes for both keys.
      if (!Int32.TryParse(Misc.ReadGeneralParams("User", _gp_key), out _minutes))
      {
        _minutes = Users.DEFAULT_TIME_OUT_CASHIER;
      }

      // A setting of zero minutes makes any positive idle time count as expired.
      _max = new TimeSpan(0, _minutes, 0);

      _now = WGDB.Now;

      // Elapse seconds are subtracted from the last action, so the span grows by that much; e.g. a
      // 60 minute timeout with Elapse 60 expires one minute earlier. A UTC LastAction is converted
      // to local time before comparing with the database clock.
      _span = _now.Subtract((LastAction.Kind == DateTimeKind.Utc ? LastAction.ToLocalTime() : LastAction).Subtract(new TimeSpan(0, 0, Elapse)));
      
      // Diagnostic output only; it does not change the result.
      Log.Message("LastAction: " + LastAction);
      Log.Message("LastAction.ToUniversalTime(): " + LastAction.ToLocalTime());
      Log.Message("WGDB.Now: " + WGDB.Now);
      Log.Message("WGDB.Now.ToLocalTime(): " + WGDB.Now.ToLocalTime());

      if (_span > _max)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Same as IsExpired for the alarms keys, except that LastAction is used without UTC conversion
    /// and the fallback is DEFAULT_TIME_OUT_ALARMS.
    /// </summary>
    private static Boolean IsAlarmsExpired(String Application, DateTime LastAction, Int16 Elapse)
    {
      Int32 _minutes;
      TimeSpan _max;
      TimeSpan _span;
      String _gp_key;

      _gp_key = "SessionTimeOut.Cashier.Alarms";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _gp_key = "SessionTimeOut.GUI.Alarms";
      }

      if (!Int32.TryParse(Misc.ReadGeneralParams("User", _gp_key), out _minutes))
      {
        _minutes = Users.DEFAULT_TIME_OUT_ALARMS;
      }

      _max = new TimeSpan(0, _minutes, 0);
      _span = WGDB.Now.Subtract(LastAction.Subtract(new TimeSpan(0, 0, Elapse)));

      if (_span > _max)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Once Init has filled the dictionary, a key missing from it throws KeyNotFoundException
    /// instead of falling back to Resource.String.
    /// </summary>
    private static String GetNLS(String Key)
    {
      if (m_nls.Count == 0)
      {
        return Resource.String(Key);
      }

      return m_nls[Key];
    }

    //------------------------------------------------------------------------------
    // PURPOSE: check current logged user, using time out.
    //
    //  PARAMS:
    //      - INPUT: 
    //          - Application: application name
    //
    // RETURNS:
    //      - VOID
    //
    public static void CheckCurrentSession(String Application)
    {
      String Message, Title;

      // If a handler throws, the process exits with code 0 instead of continuing.
      if (Users.UserSessionExpired(Application, out Message, out Title))
      {
        try
        {

          Users.OnAutoLogout(Title, Message);
        }
        catch (Exception _ex)
        {
          Log.Message("Exception OnAutoLogout. Exit anyway!");
          Log.Exception(_ex);
          Environment.Exit(0);
        }
      }
      // Runs on each check, whether or not the session expired, so any pending change, such as one
      // from an earlier failed save, is written here.
      SaveUserActivity();


      // The alarms timeout is checked only while a form named frm_alarms is open, once for each
      // such form.
      foreach (System.Windows.Forms.Form _form in System.Windows.Forms.Application.OpenForms)
      {
        if (_form.Name.Trim() == "frm_alarms" && Users.AlarmsSessionExpired(Application, out Message, out Title))
        {
          try
          {
            Users.OnAutoLogout(Title, Message);
          }
          catch (Exception _ex)
          {
            Log.Message("Exception OnAutoLogout. Exit anyway!");
            Log.Exception(_ex);
            Environment.Exit(0);
          }
        }
      }
    } // CheckCurrentSession

    //------------------------------------------------------------------------------
    // PURPOSE: Get the username and timestamp of last user logged user
    //
    //  PARAMS:
    //      - INPUT:
    //          - UserId: id of the user to evaluate
    //
    //      - OUTPUT:
    //          - UserName: username of the user
    //          - GUI_UserLoggedData: last session information of this user in gui
    //          - Cashier_UserLoggedData: last session information of this user in cashier
    //
    // RETURNS:
    //      - True if the query was successful (independently, that exists or not user)
    //      - False if exists any exception
    //
    private static Boolean GetActivityUserByApplication(Int32 UserId, 
                                                        SqlTransaction SqlTrx, 
                                                        out String UserName, 
                                                        out Users.UserLoggedData GUI_UserLoggedData,
                                                        out Users.UserLoggedData Cashier_UserLoggedData)
    {
      StringBuilder _sb;

      //
      // Get Last activity
      //

      _sb = new StringBuilder();

      _sb.Append("SELECT    GU_USERNAME           ");
      _sb.Append("        , GU_GUI_LAST_LOGIN     ");
      _sb.Append("        , GU_CASHIER_LAST_LOGIN ");
      _sb.Append("  FROM    GUI_USERS             ");
      _sb.Append(" WHERE    GU_USER_ID = @pUserId ");

      // Snapshots stay null when the row is missing or the column is NULL; GetStateUserSession
      // then keeps its defaults, not logged in with ABRUPT.
      GUI_UserLoggedData = null;
      Cashier_UserLoggedData = null;
      UserName = "";


      SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx);
      _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

      Log.Message("[USERS] GetActivityUser ID:" + UserId.ToString());
      try
      {
        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            UserName = _sql_reader.GetString(0);
            if (!_sql_reader.IsDBNull(1))
            {
               // The XML column is read through its string form and deserialized into
               // UserLoggedData; any exception from this ends in the catch below and returns
               // false.
               GUI_UserLoggedData = XmlSerializationHelper.Deserialize<UserLoggedData>(_sql_reader[1].ToString());
            }
            if (!_sql_reader.IsDBNull(2))
            {
              Cashier_UserLoggedData = XmlSerializationHelper.Deserialize<UserLoggedData>(_sql_reader[2].ToString());
              Log.Message("[USERS] GetActivityUser. Username:" + UserName);
              Log.Message("[USERS] GetActivityUser. ExitCode:" + Cashier_UserLoggedData.ExitCode);
              Log.Message("[USERS] GetActivityUser. IsLogged:" + Cashier_UserLoggedData.IsLogged.ToString());
              Log.Message("[USERS] GetActivityUser. LastActivity:" + Cashier_UserLoggedData.GetLastActivity());
              Log.Message("[USERS] GetActivityUser. LogonComputer:" + Cashier_UserLoggedData.LogonComputer);
            }
            _sql_reader.Close();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("GetActivityUser. Failed to read values in the DB. Username:" + UserId.ToString() + "\nException:" + _ex.Message);
        return false;
      }

      return true;
    } // GetActivityUserByApplication

    /// <summary>
    /// Reads the username and password bytes of the first GUI_USERS row whose user type is 5. The
    /// outputs start as an empty string and an empty array, so a missing row returns true with
    /// them.
    /// </summary>
    public static Boolean GetUserInfo(Int32 UserId,
                                      SqlTransaction SqlTrx,
                                      out String UserName,
                                      out byte[] Password)
    {
      StringBuilder _sb;

      UserName = String.Empty;
      Password = new byte[] { };

      _sb = new StringBuilder();

      _sb.Append("SELECT    GU_USERNAME                ");
      _sb.Append("        , GU_PASSWORD                ");
      _sb.Append("  FROM    GUI_USERS                  ");
      _sb.Append(" WHERE    GU_USER_TYPE = @pUserType  ");

      SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx);
      _sql_cmd.Parameters.Add("@pUserType", SqlDbType.Int).Value = 5;

      try
      {
        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            UserName = _sql_reader.GetString(0);
            Password = _sql_reader.GetSqlBytes(1).Buffer;
            _sql_reader.Close();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("GetUserInfo. Failed to read values in the DB. Username:" + UserId.ToString() + "\nException:" + _ex.Message);
        return false;
      }

      return true;
    } // GetUserInfo

    /// <summary>
    /// A value of 0 turns the check off and is returned unchanged; other values are clamped to 0
    /// through 99, e.g. 150 gives 99 and -5 gives 0.
    /// </summary>
    public static void ReadMaxDaysWithoutLogin(out Int32 InactivityDays)
    {
      InactivityDays = GeneralParam.GetInt32("User", "MaxDaysWithoutLogin", 0);

      if (InactivityDays == 0)
      {
        return;
      }

      InactivityDays = Math.Min(MAX_DAYS_WITHOUT_LOGIN_CONST, Math.Max(0, InactivityDays));
    } // ReadMaxDaysWithoutLogin

    /// <summary>
    /// Blocks ordinary users idle since a cutoff and returns in BlockedUsers the id and name of
    /// each user actually blocked, for AuditBlockedInactiveUsers. Candidates are selected first,
    /// then each one is updated in its own transaction.
    /// </summary>
    public static Boolean BlockInactiveUsers(Int32 InactivityDays, out DataTable BlockedUsers)
    {
      StringBuilder _sb;

      BlockedUsers = new DataTable();

      _sb = new StringBuilder();
      StringBuilder _sb_where = new StringBuilder();

      try
      {
        // Skip if param is zero
        if (InactivityDays == 0)
        {
          // Zero days turns blocking off: true with an empty table.
          return true;
        }

        // The cutoff counts back from today's opening time; e.g. 24 days before an opening of
        // today 08:00 gives 08:00 twenty-four days earlier, and users with no activity or older
        // activity qualify.
        DateTime _inactivity_date = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(-InactivityDays);

        _sb.AppendLine("      SELECT   GU_USER_ID                            ");
        _sb.AppendLine("             , GU_USERNAME                           ");
        _sb.AppendLine("        FROM	 GUI_USERS                             ");
        _sb.AppendLine("       WHERE                                         ");

        // Shared filter, reused by the UPDATE: ordinary user type, no block reason, no master,
        // idle since the cutoff, and inside the validity window.
        _sb_where.AppendLine("         GU_USER_TYPE    = @pUserType          ");
        _sb_where.AppendLine("   AND   GU_BLOCK_REASON = @pBlockReasonNone   ");
        _sb_where.AppendLine("   AND   GU_MASTER_ID IS NULL                  ");
        _sb_where.AppendLine("   AND (    GU_LAST_ACTIVITY IS NULL           ");
        _sb_where.AppendLine("         OR GU_LAST_ACTIVITY < @pInactiveDate  ");
        _sb_where.AppendLine("        )                                      ");
        _sb_where.AppendLine("   AND   GU_NOT_VALID_BEFORE < GETDATE()       ");
        _sb_where.AppendLine("   AND (                                       ");
        _sb_where.AppendLine(" 	  	      GU_NOT_VALID_AFTER  > GETDATE()    ");
        _sb_where.AppendLine("         OR GU_NOT_VALID_AFTER IS NULL         ");
        _sb_where.AppendLine("        )                                      ");

        _sb.AppendLine(_sb_where.ToString());

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
          {
            _cmd.Parameters.Add("@pInactiveDate", SqlDbType.DateTime).Value = _inactivity_date;
            _cmd.Parameters.Add("@pUserType", SqlDbType.Int).Value = GU_USER_TYPE.USER;
            _cmd.Parameters.Add("@pBlockReasonNone", SqlDbType.Int).Value = GUI_USER_BLOCK_REASON.NONE;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              // No accounts found
              if (_db_trx.Fill(_sql_da, BlockedUsers) == 0)
              {
                // No candidates: nothing to block, true with an empty table.
                return true;
              }
            }
          }
        }

        // Inactivity query
        _sb = new StringBuilder();
        // The OR adds the inactivity reason to any bits already set; the repeated filter means a
        // user who became active or was blocked after the SELECT is left unchanged.
        _sb.AppendLine("UPDATE   GUI_USERS                                          ");
        _sb.AppendLine("   SET   GU_BLOCK_REASON = GU_BLOCK_REASON | @pBlockReason  ");
        _sb.AppendLine(" WHERE   GU_USER_ID = @pUserId                              ");
        _sb.AppendLine("   AND   " + _sb_where.ToString());

        foreach (DataRow _row in BlockedUsers.Rows)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
            {
              _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _row[0];
              _cmd.Parameters.Add("@pUserType", SqlDbType.Int).Value = GU_USER_TYPE.USER;
              _cmd.Parameters.Add("@pBlockReasonNone", SqlDbType.Int).Value = GUI_USER_BLOCK_REASON.NONE;
              _cmd.Parameters.Add("@pInactiveDate", SqlDbType.DateTime).Value = _inactivity_date;
              _cmd.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = GUI_USER_BLOCK_REASON.USER_INACTIVE_DAYS;

              // Inactivity query returns zero
              if (_db_trx.ExecuteNonQuery(_cmd) == 0)
              {
                // Rows that were not updated are marked deleted, and AcceptChanges below removes
                // them, so the table lists only users really blocked.
                _row.Delete();
              }

              // Each user commits on its own; if a later user throws, earlier blocks stay
              // committed and the method returns false.
              _db_trx.Commit();
            }
          }
        }

        BlockedUsers.AcceptChanges();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // BlockInactiveUsers

    /// <summary>
    /// Writes one audit entry per blocked user, passing the day count as text. The &amp;&amp;
    /// short-circuits, so after the first audit that returns false the remaining rows are skipped
    /// and false is returned; an exception also gives false.
    /// </summary>
    public static Boolean AuditBlockedInactiveUsers(Int32 InactivityDays, DataTable BlockAccounts)
    {
      try
      {
        Boolean _status = true;

        foreach (DataRow _row in BlockAccounts.Rows)
        {
          // Column 0 must hold the user id and column 1 the username, as selected by
          // BlockInactiveUsers.
          _status = _status && Auditor.Audit(ENUM_GUI.USER_CONFIGURATION, (Int32)_row[0], (String)_row[1],
             Environment.MachineName, 4, 5459,
             InactivityDays.ToString(), "", "", "", "");
        }

        return _status;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AuditBlockedInactiveUsers
  } // Users
} // WELVOLIA.Common
