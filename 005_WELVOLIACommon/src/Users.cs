/*
 * Tracks which operator is logged into a hall application and stores that session state in the
 * GUI_USERS table. Login, logoff and action calls update one shared in-memory UserActionData
 * record under its lock, and each change bumps a generation counter. SaveUserActivity copies the
 * record and writes the copy, so the database is only touched when something is still unsaved.
 * GetStateUserSession reads the stored row, or for CASHIER and BralaviaGUI their own XML login
 * column, to classify the session a new login would meet. CheckCurrentSession raises AutoLogout on
 * timeouts and flushes pending activity, and the inactive-user routines block and audit users with
 * no recent login.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading;
using System.Xml;
using System.IO;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Defines methods/properties for managing a gaming hall's operators.
  /// </summary>
  public class Users
  {
    #region Constants

    /// <summary>
    /// Length bounds for passwords and logins; the MIN/MAX pairs below give the allowed range for
    /// each password rule count.
    /// </summary>
    private const Int32 MIN_PASSWORD_LENGHT_CONST = 4;
    private const Int32 MAX_PASSWORD_LENGTH_CONST = 15;

    private const Int32 MIN_LOGIN_LENGTH_CONST = 4;
    private const Int32 MAX_LOGIN_LENGTH_CONST = 15;

    private const Int32 MIN_PASSWORD_DIGITS_CONST = 0;
    private const Int32 MAX_PASSWORD_DIGITS_CONST = 15;

    private const Int32 MIN_PASSWORD_LOWERCASE_CONST = 0;
    private const Int32 MAX_PASSWORD_LOWERCASE_CONST = 15;

    private const Int32 MIN_PASSWORD_UPPERCASE_CONST = 0;
    private const Int32 MAX_PASSWORD_UPPERCASE_CONST = 15;

    private const Int32 MIN_PASSWORD_SPECIALCHARACTER_CONST = 0;
    private const Int32 MAX_PASSWORD_SPECIALCHARACTER_CONST = 15;

    private const Int32 MIN_LOGIN_ATTEMPTS_CONST = 1;
    /// <summary>
    /// Equal to Int32.MaxValue, so the attempt count has no practical upper limit.
    /// </summary>
    private const Int32 MAX_LOGIN_ATTEMPTS_CONST = 2147483647;

    private const Int32 MIN_PASSWORD_HISTORY_CONST = 0;
    private const Int32 MAX_PASSWOD_HISTORY_CONST = 5;

    private const Int32 MIN_CHANGE_PASS_N_DAYS = 0;
    /// <summary>
    /// Equal to Int32.MaxValue, so the day count has no practical upper limit.
    /// </summary>
    private const Int32 MAX_CHANGE_PASS_N_DAYS = 2147483647;


    /// <summary>
    /// Default policy values; each one lies inside the matching MIN/MAX range above, for example a
    /// password length of 6 within 4..15 and a history of 5 within 0..5.
    /// </summary>
    private const Int32 DEFAULT_PASSWOD_LENGTH = 6;
    private const Int32 DEFAULT_LOGIN_LENGTH = 6;

    private const Int32 DEFAULT_COUNT_OF_DIGITS = 2;
    private const Int32 DEFAULT_COUNT_OF_LOWERCASE = 2;
    private const Int32 DEFAULT_COUNT_OF_UPPERCASE = 2;
    private const Int32 DEFAULT_COUNT_OF_SPECIAL_CHARACTER = 0;
    private const Int32 DEFAULT_COUNT_OF_LOGIN_ATTEMPT = 3;
    private const Int32 DEFAULT_COUNT_OF_PASSWORD_HISTORY = 5;
    private const Int32 DEFAULT_CHANGE_PASSWORD_IN_N_DAYS = 0;

    private const Int32 DEFAULT_LOGIN_ATTEMPTS = 3;
    /// <summary>
    /// Bounds for the MaxDaysWithoutLogin general parameter; ReadMaxDaysWithoutLogin clamps
    /// configured values to MAX_DAYS_WITHOUT_LOGIN_CONST.
    /// </summary>
    public const Int32 MIN_DAYS_WITHOUT_LOGIN_CONST = 0;
    public const Int32 MAX_DAYS_WITHOUT_LOGIN_CONST = 99;
    public const Int32 DEFAULT_COUNT_OF_DAYS_WITHOUT_LOGIN = 24;

    public const Int32 MIN_TIMEOUT_GUI = 5;
    public const Int32 MAX_TIMEOUT_GUI = 60;
    public const Int32 MIN_TIMEOUT_CAJERO = 5;
    public const Int32 MAX_TIMEOUT_CAJERO = 60;

    /// <summary>
    /// DEFAULT_TIME_OUT_GUI is the minutes fallback in IsExpired when SessionTimeOut.* does not
    /// parse, and UserSessionExpired also passes it to IsExpired as an Elapse of 60 seconds;
    /// DEFAULT_TIME_OUT_ALARMS is the fallback in IsAlarmsExpired.
    /// </summary>
    public const Int32 DEFAULT_TIME_OUT_GUI = 60;
    public const Int32 DEFAULT_TIME_OUT_ALARMS = 60;
    public const Int32 DEFAULT_TIME_OUT_CASHIER = 60;

    #endregion // Constants

    #region Public Enums

    /// <summary>
    /// Stored in GU_EXIT_CODE to record how the last session ended. SetUserLoggedIn writes ABRUPT,
    /// so a session that ends without SetUserLoggedOff keeps ABRUPT, which GetStateUserSession
    /// reports as UNEXPECTED on the same computer. NOTLOGIN makes SetUserLoggedOff return without
    /// saving.
    /// </summary>
    public enum EXIT_CODE
    {
      NOTLOGIN = -2,      // User is not logged
      ABRUPT = -1,
      LOGGED_OUT = 0,
      EXPIRED = 1,
    }

    #endregion

    #region Enums

    /// <summary>
    /// Result of GetStateUserSession: OWN means an active stored session on the same computer whose
    /// exit code is not ABRUPT, and UNEXPECTED means the same computer with an ABRUPT exit code.
    /// </summary>
    public enum USER_SESSION_STATE
    {
      OPENED = 0,
      CLOSED = 1,
      EXPIRED = 2,
      OWN = 3,
      UNEXPECTED = 4
    }

    #endregion

    /// <summary>
    /// Raised through OnAutoLogout with a localized title and message when CheckCurrentSession
    /// finds the user or alarms session expired. With no subscriber nothing happens, and the
    /// session is not closed here.
    /// </summary>
    public delegate void AutoLogoutEventHandler(string Title, string Message);                    // Check Session control
    public static event AutoLogoutEventHandler AutoLogout;
    public static void OnAutoLogout(string Title, string Message)
    {
      // Check Session control
      if (AutoLogout != null)
      {
        AutoLogout(Title, Message);
      }
    } // OnAutoLogout
   
    //------------------------------------------------------------------------------
    // PURPOSE : Initializes User Sessions
    // 
    //  PARAMS :
    //      - INPUT : Several strings needed for some messages 
    //                Some are used for showing messages to the user
    //                They are passed here because WELVOLIA.Common is reentrant
    //                
    //      - OUTPUT : None
    //
    // RETURNS :
    //      - None
    public static void Init(string STR_LAST_ACTION,
                            string STR_SESSION_MACHINE,
                            string STR_SESSION_STR1,
                            string STR_SESSION_STR2,
                            string STR_SESSION_STR3,
                            string STR_SESSION_STR4,
                            string STR_SESSION_STR5,
                            string STR_USER_SESSION,
                            string STR_ACTION_OPEN,
                            string STR_ACTION_CLOSE,
                            string STR_ACTION_CONTINUE,
                            string STR_ACTION_RESTART,
                            string STR_SESSION_USER,
                            string STR_SESSION_DATE,
                            string STR_SESSION_SESSION)
    {
      // Keys must match those looked up by GetNLS. Dictionary.Add throws on a duplicate key, so a
      // second Init call fails on its first key. Once any entry exists, GetNLS stops falling back
      // to Resource.String.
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
    } // Init

    //------------------------------------------------------------------------------
    // PURPOSE : Returns the last user's activity and status
    // 
    //  PARAMS :
    //      - INPUT : UserId
    //                
    //      - OUTPUT : HasActivity
    //                 UserName
    //                 LoggedIn
    //                 LogonComputer
    //                 LastActivity
    //                 WithOutActivity
    //                 LastAction
    //                 ExitCode
    //
    // RETURNS :
    //      - true: Correct result from Database
    //      - false: Error accessing Database
    public static Boolean GetActivityUser(Int32 UserId, out Boolean HasActivity,
                                          out String UserName, out DateTime LoggedIn,
                                          out String LogonComputer,
                                          out DateTime LastActivity, out TimeSpan WithoutActivity,
                                          out String LastAction, out EXIT_CODE ExitCode)
    {
      // Opens a DB_TRX only for this read and delegates to the transactional overload; nothing is
      // written, so no commit is made.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Get last user's activity
        return GetActivityUser(UserId, _db_trx.SqlTransaction, out HasActivity, out UserName, out LoggedIn, out LogonComputer, out LastActivity, out WithoutActivity, out LastAction, out ExitCode);
      }
    } // GetActivityUser

    //------------------------------------------------------------------------------
    // PURPOSE : Returns the last user's activity and status
    // 
    //  PARAMS :
    //      - INPUT : UserId
    //                SqlTrx
    //                
    //      - OUTPUT : HasActivity
    //                 LoggedIn
    //                 LogonComputer
    //                 LastActivity
    //                 WithOutActivity
    //                 LastAction
    //                 ExitCode
    //
    // RETURNS :
    //      - true: Correct result from Database
    //      - false: Error accessing Database
    public static Boolean GetActivityUser(Int32 UserId, SqlTransaction SqlTrx, out Boolean HasActivity,
                                          out string UserName, out DateTime LoggedIn, out String LogonComputer,
                                          out DateTime LastActivity, out TimeSpan WithoutActivity,
                                          out String LastAction, out EXIT_CODE ExitCode)
    {
      // Reads a single GUI_USERS row inside the caller's transaction, and the command runs on
      // SqlTrx.Connection, so that transaction must still be open.
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.Append(" SELECT   GU_LOGGED_IN ");
      _sb.Append("        , GU_LOGON_COMPUTER ");
      _sb.Append("        , GU_LAST_ACTIVITY ");
      _sb.Append("        , GU_LAST_ACTION ");
      _sb.Append("        , GU_EXIT_CODE ");
      _sb.Append("        , GU_USERNAME ");
      _sb.Append(" FROM     GUI_USERS  ");
      _sb.Append(" WHERE    GU_USER_ID = @pUserId ");

      // These defaults are returned when no row matches or a column is NULL: no activity, empty
      // strings, MinValue dates and ABRUPT. The method still returns true when the id has no row.
      HasActivity = false;
      LoggedIn = DateTime.MinValue;
      LogonComputer = "";
      LastActivity = DateTime.MinValue;
      WithoutActivity = TimeSpan.MinValue;
      LastAction = "";
      ExitCode = EXIT_CODE.ABRUPT;
      UserName = "";

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

        try
        {
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // HasActivity follows GU_LOGGED_IN being non-NULL. SaveUserActivity writes NULL
              // there whenever the user is not logged, so a value here marks a session the
              // database still sees as open.
              if (!_sql_reader.IsDBNull(0))
              {
                HasActivity = true;
                LoggedIn = _sql_reader.GetDateTime(0);
              }

              if (!_sql_reader.IsDBNull(1))
              {
                // Upper-cased so GetStateUserSession can compare it with the upper-cased name of
                // the calling computer.
                LogonComputer = _sql_reader.GetString(1).ToUpper();
              }
              UserName = _sql_reader.GetString(5);

              if (!_sql_reader.IsDBNull(2))
              {
                // Idle time is measured against WGDB.Now; for example, a last activity of 10:00
                // read at 10:25 gives 25 minutes.
                WithoutActivity = WGDB.Now.Subtract(_sql_reader.GetDateTime(2));
                LastActivity = _sql_reader.GetDateTime(2);
              }

              if (!_sql_reader.IsDBNull(3))
              {
                LastAction = _sql_reader.GetString(3);
              }

              if (!_sql_reader.IsDBNull(4))
              {
                // The stored code is read as a 16-bit integer and cast straight to EXIT_CODE, with
                // no check that it is a defined member.
                ExitCode = (EXIT_CODE)_sql_reader.GetInt16(4);
              }

              _sql_reader.Close();
            }
          }
        }
        catch (Exception _ex)
        {
          // Any read failure is logged with the id and reported as false; the out values keep the
          // defaults set above.
          Log.Error("GetActivityUser. Failed to read values in the DB." + " Username:" + UserId.ToString() +
                                                                   "\nException:" + _ex.Message);

          return false;
        }
      }

      return true;
    } // GetActivityUser


    //------------------------------------------------------------------------------
    // PURPOSE : Returns the state of the user Session
    // 
    //  PARAMS :
    //      - INPUT : UserId
    //                LogonComputer
    //                
    //      - OUTPUT : Message
    //                 Title
    //
    // RETURNS :
    //      - OPENED
    //      - CLOSED
    //      - EXPIRED
    //      - OWN
    public static USER_SESSION_STATE GetStateUserSession(String Application, Int32 UserId, String LogonComputer, out String Message, out String Title)
    {
      Boolean _act_user_activity;
      string _user_name;
      DateTime _user_logged_in;
      string _user_logon_computer;
      string _user_last_action;
      DateTime _user_last_activity;
      TimeSpan _user_without_activity;
      EXIT_CODE _user_exit_code;

      DateTime _act_last_activity;
      String _act_user_computer;
      EXIT_CODE _act_exit_code;

      Users.UserLoggedData _logged_data;
      Users.UserLoggedData _logged_data_GUI;
      Users.UserLoggedData _logged_data_Cashier;

      String _message_exit;
      String _msg_session_info;

      Message = "";
      Title = "";
      // Title starts as the session caption. Branches that call GetMessageExitCode set it again to
      // the same caption.
      Title = GetNLS("STR_USER_SESSION");

      _act_user_activity = false;
      _act_exit_code = EXIT_CODE.ABRUPT;
      _act_last_activity = DateTime.MinValue;
      _act_user_computer = "";

      // Id 0 is treated as no user and returns CLOSED without opening a transaction.
      if (UserId == 0)
      {
        return USER_SESSION_STATE.CLOSED;
      }

      using (DB_TRX _db_trx = new DB_TRX())
      {
        // CASHIER and BralaviaGUI read their own XML login column, so a session open in one
        // application does not block the other. Every other application reads the shared columns
        // instead.
        if (Application == "CASHIER")
        {
          GetActivityUserByApplication(UserId, _db_trx.SqlTransaction, out _user_name, out _logged_data_GUI, out _logged_data_Cashier);
          _logged_data = _logged_data_Cashier;
        }
        else if (Application == "BralaviaGUI")
        {
          GetActivityUserByApplication(UserId, _db_trx.SqlTransaction, out _user_name, out _logged_data_GUI, out _logged_data_Cashier);
          _logged_data = _logged_data_GUI;
        }
        else
        {
          // Get Activity current user
          GetActivityUser(UserId, _db_trx.SqlTransaction, out _act_user_activity, out _user_name, out _user_logged_in, out _user_logon_computer, out _user_last_activity, out _user_without_activity, out _user_last_action, out _user_exit_code);

          // Results from the shared columns are wrapped in a UserLoggedData so that every
          // application continues through the same decision code below.
          _logged_data = new Users.UserLoggedData();

          if (_user_logon_computer != null)
            _logged_data.LogonComputer = _user_logon_computer;

          _logged_data.LastActivity = _user_last_activity;

          _logged_data.ExitCode = _user_exit_code;

          _logged_data.IsLogged = _act_user_activity;
        }

        // A NULL XML column leaves _logged_data null. The _act_ defaults then mean not active with
        // ABRUPT, which ends in CLOSED.
        if (_logged_data != null)
        {
          _act_user_activity = _logged_data.IsLogged;
          _act_exit_code = _logged_data.ExitCode;
          _act_last_activity = _logged_data.LastActivity;
          _act_user_computer = _logged_data.LogonComputer;
        }

        // This block, holding the last activity date, the user name and the machine alias, is
        // appended to every result that carries a message. The date comes from the chosen source,
        // for example the cashier XML when Application is CASHIER.
        _msg_session_info = "\n\n"
                  + GetNLS("STR_SESSION_SESSION") + ":";

        _msg_session_info += string.Format("\n\n{0} {1}", GetNLS("STR_SESSION_DATE") + ":", Format.CustomFormatDateTime(_act_last_activity, true));

        _msg_session_info += string.Format("\n{0} {1}", GetNLS("STR_SESSION_USER") + ":", _user_name);

        _msg_session_info += string.Format("\n{0} {1}", GetNLS("STR_SESSION_MACHINE") + ":", Computer.Alias(_act_user_computer));

        // Logged for every non-zero id, whichever state is returned afterwards.
        Misc.WriteLog("[USER STATE] Last session was closed: " + _act_exit_code, Log.Type.Message);


        // Session exists
        if (_act_user_activity)
        {
          // Session has expired
          if (IsExpired(Application, _act_last_activity, 0))
          {
            // Expiry of an active session takes precedence over every other check, whichever
            // computer holds the session. Elapse 0 means the configured timeout applies without
            // adjustment.
            GetMessageExitCode(EXIT_CODE.EXPIRED, out Message, out Title);

            Message = Message + _msg_session_info;

            return USER_SESSION_STATE.EXPIRED;
          }

          // Own session
          if (LogonComputer.ToUpper() == _act_user_computer)
          {
            // Session ended abruptly
            if (_act_exit_code == EXIT_CODE.ABRUPT)
            {
              // ABRUPT on the same computer means the previous run ended without SetUserLoggedOff.
              // The message is STR_SESSION_STR5 followed by the session info.
              Message = Message + GetNLS("STR_SESSION_STR5");
              Message = Message + _msg_session_info;

              return USER_SESSION_STATE.UNEXPECTED;
            }
            else
            {
              // Same computer with a LOGGED_OUT, EXPIRED or other non-ABRUPT code; no message is
              // set.
              return USER_SESSION_STATE.OWN;
            }
          }
          else  // Session from another computer
          {
            // Last session ended because it has expired
            if (_act_exit_code == EXIT_CODE.EXPIRED)
            {
              // Another computer whose last exit was EXPIRED is reported as expired, using the
              // STR_SESSION_STR3 text from GetMessageExitCode.
              GetMessageExitCode(_act_exit_code, out _message_exit, out Title);

              Message = Message + _message_exit;
              Message = Message + _msg_session_info;

              return USER_SESSION_STATE.EXPIRED;
            }
            else // Last session is still open
            {
              // Any other code on another computer counts as a live session. The message starts
              // with STR_SESSION_STR1, adds the session info and ends with STR_SESSION_STR4.
              Message = GetNLS("STR_SESSION_STR1");     // There is a session opened
              Message = Message + _msg_session_info;
              Message = Message + "\n\n" + GetNLS("STR_SESSION_STR4"); // Please close

              return USER_SESSION_STATE.OPENED;
            }
          }
        }   // Session does not exist
        else
        {
          // With no open session, only a recorded EXPIRED exit produces a message; LOGGED_OUT,
          // ABRUPT and NOTLOGIN all give CLOSED.
          if (_act_exit_code == EXIT_CODE.EXPIRED)
          {
            GetMessageExitCode(_act_exit_code, out _message_exit, out Title);

            Message = Message + _message_exit;
            Message = Message + _msg_session_info;

            return USER_SESSION_STATE.EXPIRED;
          }
          else
          {
            return USER_SESSION_STATE.CLOSED;
          }
        }
      }

    } // GetStateUserSession


    //------------------------------------------------------------------------------
    // PURPOSE : Updates the current user's activity in the GUI_USERS table.
    // 
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    //
    // RETURNS :
    //      - void
    public static void SaveUserActivity()
    {
      UserActionData _data;

      // The shared record is locked only long enough to test and copy it, so the database write
      // runs without holding the lock. Nothing is written when the last generation has already
      // been saved.
      lock (m_action_data)
      {
        if (!m_action_data.Changed())
        {
          return;
        }

        // Take a snapshot of the data
        _data = m_action_data.Copy();
      }

      // Save the snapshot
      SaveUserActivity(_data);
    } // SaveUserActivity

    /// <summary>
    /// Writes one snapshot to the user's GUI_USERS row in its own transaction and, after the
    /// commit, marks that snapshot's generation as saved. Returns false when the update does not
    /// affect exactly one row, the commit fails or anything throws. The record then stays Changed,
    /// so the next parameterless SaveUserActivity call writes it again.
    /// </summary>
    private static Boolean SaveUserActivity(UserActionData UAD)
    {
      try
      {
        SqlCommand _sql_command;
        StringBuilder _str_bld;
        // The per-application XML login column is rewritten only for Login, Logout and Timeout
        // coming from BralaviaGUI or CASHIER. Ordinary actions update only the shared columns.
        Boolean _modify_application_login = (UAD.m_last_action_form == "BralaviaGUI" && 
                                             (UAD.m_last_action == "Login" || UAD.m_last_action == "Logout" || UAD.m_last_action == "Timeout"));
        Boolean _modify_cashier_login = (UAD.m_last_action_form == "CASHIER" &&
                                         (UAD.m_last_action == "Login" || UAD.m_last_action == "Logout" || UAD.m_last_action == "Timeout"));
        
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _str_bld = new StringBuilder();

          _str_bld.AppendLine("UPDATE   GUI_USERS");
          _str_bld.AppendLine("   SET   GU_LOGGED_IN          = @pLastLoggedIn");
          _str_bld.AppendLine("       , GU_LOGON_COMPUTER     = @pLogonComputer");
          _str_bld.AppendLine("       , GU_LAST_ACTIVITY      = @pLastActivity");
          _str_bld.AppendLine("       , GU_LAST_ACTION        = @pLastAction");
          _str_bld.AppendLine("       , GU_EXIT_CODE          = @pExitCode");
          // The optional SET clauses depend on the two flags above, so the matching @pGUILogin and
          // @pCashierLogin parameters further down must be added under exactly the same
          // conditions.
          if (_modify_application_login)
          {
            _str_bld.AppendLine("       , GU_GUI_LAST_LOGIN     = @pGUILogin");
          }
          if (_modify_cashier_login)
          {
            _str_bld.AppendLine("       , GU_CASHIER_LAST_LOGIN = @pCashierLogin");
          }
          _str_bld.AppendLine(" WHERE   GU_USER_ID            = @pUserId");

          _sql_command = new SqlCommand(_str_bld.ToString());

          // GU_LOGGED_IN is NULL whenever the user is not logged, and GetActivityUser derives
          // HasActivity from that.
          _sql_command.Parameters.Add("@pLastLoggedIn", SqlDbType.DateTime).Value = UAD.m_user_logged ? (Object)UAD.m_logged_in : DBNull.Value;
          // A null or empty computer name is stored as NULL; any other name is upper-cased.
          _sql_command.Parameters.Add("@pLogonComputer", SqlDbType.NVarChar, 50).Value = String.IsNullOrEmpty(UAD.m_logon_computer) ? DBNull.Value : (Object)UAD.m_logon_computer.ToUpper();

          // With no recorded activity, both the action text and its time are cleared. Otherwise
          // the action is stored as action and form, for example "Login - CASHIER".
          if (UAD.m_last_activity != DateTime.MinValue)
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

          // The same UserLoggedData, built from the snapshot, is serialized into whichever XML
          // column is updated, and GetActivityUserByApplication reads it back.
          UserLoggedData _gui_logged_data = new UserLoggedData();
          _gui_logged_data.LastActivity = UAD.m_last_activity;
          _gui_logged_data.LogonComputer = UAD.m_logon_computer.ToUpper();
          _gui_logged_data.ExitCode = UAD.m_exit_code;
          _gui_logged_data.IsLogged = UAD.m_user_logged;

          if (_modify_application_login)
          {
            _sql_command.Parameters.Add("@pGUILogin", SqlDbType.Xml).Value = new SqlXml(XmlReader.Create(new StringReader(XmlSerializationHelper.Serialize(_gui_logged_data))));
          }
          if (_modify_cashier_login)
          {
            _sql_command.Parameters.Add("@pCashierLogin", SqlDbType.Xml).Value = new SqlXml(XmlReader.Create(new StringReader(XmlSerializationHelper.Serialize(_gui_logged_data))));
          }

          // Any count other than one, for example an id with no row, counts as failure, and the
          // transaction is left uncommitted.
          if (_db_trx.ExecuteNonQuery(_sql_command) != 1)
          {
            return false;
          }

          if (!_db_trx.Commit())
          {
            return false;
          }

          // Records the snapshot's generation, not the live one, so changes made after the copy
          // keep Changed() true until they are saved as well. Example: the snapshot is taken at
          // generation 7, SetLastAction raises the record to 8 meanwhile, and SetSaved(7) leaves 7
          // != 8.
          m_action_data.SetSaved(UAD.m_generation_id);
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SaveUserActivity

    //------------------------------------------------------------------------------
    // PURPOSE : Sets the current user as logged in.
    // 
    //  PARAMS :
    //      - INPUT : 
    //                GuiId: Application in which login will be produced
    //                UserId: The id of the user logged in
    //                UserName: The name of the user logged in
    //                ComputerName: The computer name of the computer that logged the user in
    //
    //      - OUTPUT :
    //
    // RETURNS :
    //      - void
    //
    // NOTES :
    public static void SetUserLoggedIn(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName)
    {
      UserActionData _data;
      DateTime _now;

      _now = WGDB.Now;

      // All fields change under one lock with a single generation bump, so a concurrent
      // SaveUserActivity copies either the old state or the complete new login. ABRUPT and "Login"
      // make the stored row show an open session, and only SetUserLoggedOff changes that exit
      // code.
      lock (m_action_data)
      {
        m_action_data.m_user_logged = true;
        m_action_data.m_current_user_id = UserId;
        m_action_data.m_current_username = UserName;
        m_action_data.m_logon_computer = ComputerName;
        m_action_data.m_logged_in = _now;
        m_action_data.m_gui_id = GuiId;
        // The application name also becomes the last action form. SaveUserActivity uses that form
        // to decide whether the BralaviaGUI or the CASHIER XML login column is rewritten.
        m_action_data.m_app_name = WGDB.GetApplicationFromEnumGui(GuiId);
        m_action_data.m_exit_code = EXIT_CODE.ABRUPT;
        m_action_data.m_last_activity = m_action_data.m_logged_in;
        m_action_data.m_last_action = "Login";
        m_action_data.m_last_action_form = m_action_data.m_app_name;
        m_action_data.m_generation_id++;

        // Take a snapshot of the data
        _data = m_action_data.Copy();
      }

      // Save the change
      SaveUserActivity(_data);

    } // SetUserLoggedIn

    /// <summary>
    /// Variant without a GUI id. It takes the time from WASDB.Now, leaves m_gui_id and m_app_name
    /// unchanged, and clears the action and form, so the save stores " - " as the last action and
    /// never touches the XML login columns.
    /// </summary>
    public static void SetUserLoggedIn(Int32 UserId, String UserName, String ComputerName)
    {
      UserActionData _data;
      DateTime _now;

      _now = WASDB.Now;

      lock (m_action_data)
      {
        m_action_data.m_user_logged = true;
        m_action_data.m_current_user_id = UserId;
        m_action_data.m_current_username = UserName;
        m_action_data.m_logon_computer = ComputerName;
        m_action_data.m_logged_in = _now;
        m_action_data.m_exit_code = EXIT_CODE.ABRUPT;
        m_action_data.m_last_activity = m_action_data.m_logged_in;
        m_action_data.m_last_action = "";
        m_action_data.m_last_action_form = "";
        m_action_data.m_generation_id++;

        // Take a snapshot of the data
        _data = m_action_data.Copy();
      }

      // Save the change
      SaveUserActivity(_data);

    } // SetUserLoggedIn

    //------------------------------------------------------------------------------
    // PURPOSE : Updates the last time the user performs an action
    // 
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    public static void SetUserActivity(Int32 UserId, String LastAction)
    {
      // Writes directly to the database, bypassing the in-memory record and its generation
      // counter, so it neither creates nor clears pending changes and does not need a logged user.
      // The affected row count and the commit result are ignored; exceptions are only logged.
      SqlCommand _sql_command;
      StringBuilder _str_bld;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _str_bld = new StringBuilder();

          _str_bld.AppendLine("UPDATE   GUI_USERS");
          _str_bld.AppendLine("   SET   GU_LAST_ACTIVITY  = @pLastActivity");
          _str_bld.AppendLine("       , GU_LAST_ACTION    = @pLastAction");
          _str_bld.AppendLine(" WHERE   GU_USER_ID        = @pUserId");

          _sql_command = new SqlCommand(_str_bld.ToString());

          _sql_command.Parameters.Add("@pLastActivity", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_command.Parameters.Add("@pLastAction", SqlDbType.NVarChar, 50).Value = LastAction;
          _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _db_trx.ExecuteNonQuery(_sql_command);

          _db_trx.Commit();

        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // SetUserActivity

    //------------------------------------------------------------------------------
    // PURPOSE : Sets the current user as logged off.
    // 
    //  PARAMS :
    //      - INPUT :
    //          - ExitCode
    //
    //      - OUTPUT :
    //
    // RETURNS :
    //      - void
    //
    // NOTES :
    public static void SetUserLoggedOff(EXIT_CODE ExitCode)
    {
      DateTime _now;
      UserActionData _data;

      _now = WGDB.Now;

      lock (m_action_data)
      {
        m_action_data.m_user_logged = false;
        m_action_data.m_exit_code = ExitCode;
        // LOGGED_OUT stamps the current time, while EXPIRED keeps the last activity time, so the
        // row shows when the user went idle. ABRUPT and other codes only clear the logged flag and
        // store the code.
        switch (ExitCode)
        {
          case EXIT_CODE.LOGGED_OUT:
            m_action_data.m_last_activity = _now;
            m_action_data.m_last_action = "Logout";
            m_action_data.m_last_action_form = m_action_data.m_app_name;
            break;
          case EXIT_CODE.EXPIRED:
            m_action_data.m_last_action = "Timeout";
            m_action_data.m_last_action_form = m_action_data.m_app_name;
            break;
          // Returns before the generation bump, so nothing is audited or saved, although
          // m_user_logged and m_exit_code have already changed in memory.
          case EXIT_CODE.NOTLOGIN:
            return;
          default:
            break;
        }
        m_action_data.m_generation_id++;

        // Take a snapshot of the data
        _data = m_action_data.Copy();
      }

      // Audit the change
      AuditLogout(ExitCode, _data);

      // Save the change
      SaveUserActivity(_data);

    } // SetUserLoggedOff
    //------------------------------------------------------------------------------
    // PURPOSE : Updates the last time the user performs an action
    // 
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    public static void SetLastAction(String Action, String Form)
    {
      DateTime _now;

      _now = WGDB.Now;

      // Only memory is updated; the change reaches the database on the next SaveUserActivity, for
      // example from CheckCurrentSession. Calls made while no user is logged are ignored.
      lock (m_action_data)
      {
        if (!m_action_data.m_user_logged)
        {
          return;
        }

        m_action_data.m_last_activity = _now;
        m_action_data.m_last_action = Action;
        // An empty form keeps the previous form, so the stored text becomes the new action
        // followed by the last known form.
        if (!String.IsNullOrEmpty(Form))
        {
          m_action_data.m_last_action_form = Form;
        }
        m_action_data.m_generation_id++;
      }
    } // SetLastAction

    //------------------------------------------------------------------------------
    // PURPOSE : Auditor
    // 
    //  PARAMS :
    //          - Exit_Code
    //          - UAD
    //
    // RETURNS :
    //      - void
    private static void AuditLogout(EXIT_CODE ExitCode, UserActionData UAD)
    {
      // Only LOGGED_OUT and EXPIRED produce an audit entry, each with its own code; other exit
      // codes write nothing. The values come from the snapshot, so they match what is saved next.
      switch (ExitCode)
      {
        case EXIT_CODE.LOGGED_OUT:
          Auditor.Audit(UAD.m_gui_id, UAD.m_current_user_id, UAD.m_current_username, UAD.m_logon_computer, 4, 5424, "", "", "", "", "");
          break;
        case EXIT_CODE.EXPIRED:
          Auditor.Audit(UAD.m_gui_id, UAD.m_current_user_id, UAD.m_current_username, UAD.m_logon_computer, 4, 5560, "", "", "", "", "");
          break;

      }
    } // AuditLogout

    #region " Structs "

    /// <summary>
    /// Mutable record of the current user's session, shared by all the static methods. Callers lock
    /// the instance itself and its helpers lock this, which is the same monitor, so nesting them
    /// does not deadlock.
    /// </summary>
    internal class UserActionData
    {
      public UserActionData()
      {
      }

      // Represents logical time
      internal Int64 m_generation_id;
      /// <summary>
      /// Generation of the last snapshot written successfully. Both counters start at 0, so a fresh
      /// record reports no change until something bumps m_generation_id.
      /// </summary>
      internal Int64 m_saved_generation_id;

      // User information
      internal Boolean m_user_logged;
      /// <summary>
      /// Stays -1 until a login sets the id.
      /// </summary>
      internal Int32 m_current_user_id = -1;
      internal String m_current_username = "";
      internal String m_logon_computer = "";
      internal DateTime m_logged_in = DateTime.MinValue;

      // Action information
      internal EXIT_CODE m_exit_code = EXIT_CODE.ABRUPT;
      internal DateTime m_last_activity = DateTime.MinValue;
      internal String m_last_action = "";
      internal String m_last_action_form = "";

      // GUI Id
      internal ENUM_GUI m_gui_id;
      /// <summary>
      /// Set only by the ENUM_GUI overload of SetUserLoggedIn, and used as the form name for Login,
      /// Logout and Timeout actions.
      /// </summary>
      internal String m_app_name;

      // Set current save-time
      internal void SetSaved(Int64 SavedId)
      {
        lock (this)
        {
          m_saved_generation_id = SavedId;
        }
      } // SetSaved

      // Check if current data has been saved
      internal Boolean Changed()
      {
        lock (this)
        {
          return (m_saved_generation_id != m_generation_id);
        }
      } // Changed

      // Create a copy of the current object
      internal UserActionData Copy()
      {
        lock (this)
        {
          // A shallow copy is enough: the strings are immutable, so later assignments on the live
          // record do not alter the snapshot.
          return (UserActionData)MemberwiseClone();
        }
      } // Copy

    }; // UserActionData


    /// <summary>
    /// Per-application login state written as XML to GU_GUI_LAST_LOGIN or GU_CASHIER_LAST_LOGIN. It
    /// carries the four values GetStateUserSession otherwise reads from the shared columns.
    /// </summary>
    [Serializable]
    public class UserLoggedData
    {
      public string LogonComputer { get; set; }
      public DateTime LastActivity { get; set; }
      public EXIT_CODE ExitCode { get; set; }
      public bool IsLogged { get; set; }
    } // UserLoggedData

    #endregion  // " Structs "

    #region " Members "

    // Used to lock the alarms/counters/users data
    private static ReaderWriterLock m_user_lock = new ReaderWriterLock();

    // Current user 
    private static UserActionData m_action_data = new UserActionData();

    /// <summary>
    /// Localized strings filled by Init; while it is empty, GetNLS uses Resource.String.
    /// </summary>
    private static Dictionary<String, String> m_nls = new Dictionary<string, string>();

    #endregion // " Members "

    #region " Session Control "

    //------------------------------------------------------------------------------
    // PURPOSE : CheckSession for a timeout session expired
    // 
    //  PARAMS :
    //      - INPUT : Application
    //                
    //      - OUTPUT : None
    //
    // RETURNS :None
    //------------------------------------------------------------------------------

    public static void CheckCurrentSession(String Application)
    {
      String _message;
      String _title;

      // An expired session raises AutoLogout. If a handler throws, the process exits with code 0
      // rather than keep running in an expired state. Pending activity is saved afterwards whether
      // or not the session expired.
      if (UserSessionExpired(Application, out _message, out _title))
      {
        try
        {
          OnAutoLogout(_title, _message);
        }
        catch (Exception _ex)
        {
          Log.Message("Exception OnAutoLogout. Exit anyway!");
          Log.Exception(_ex);
          Environment.Exit(0);
        }
      }

      // Save session
      SaveUserActivity();

      // Check if there is an open Alarms form.
      foreach (Form _form in System.Windows.Forms.Application.OpenForms)
      {
        // The alarms timeout is checked only while a form named frm_alarms is open, once for each
        // such form. It uses its own parameters and runs after the save.
        if (_form.Name.Trim() == "frm_alarms")
        {
          if (AlarmsSessionExpired(Application, out _message, out _title))
          {
            try
            {
              OnAutoLogout(_title, _message);
            }
            catch (Exception _ex)
            {
              Log.Message("Exception OnAutoLogout. Exit anyway!");
              Log.Exception(_ex);
              Environment.Exit(0);
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads the Override flag from the User group: the GUI parameter for the three Bralavia GUI
    /// applications and the cashier parameter for any other name. Any value other than "0" after
    /// trimming enables auto logout.
    /// </summary>
    public static bool UserSessionAutoLogoutEnabled(string Application)
    {
      string _parameter;

      _parameter = "SessionTimeOut.Cashier.Override";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _parameter = "SessionTimeOut.GUI.Override";
      }

      return Misc.ReadGeneralParams("User", _parameter).Trim() != "0";
    }

    /// <summary>
    /// Same choice of parameter as UserSessionAutoLogoutEnabled, but for the alarms override; any
    /// value other than "0" enables it.
    /// </summary>
    public static bool UserSessionAutoLogoutAlarmsEnabled(string Application)
    {
      string _parameter;

      _parameter = "SessionTimeOut.Cashier.Alarms.Override";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _parameter = "SessionTimeOut.GUI.Alarms.Override";
      }

      return Misc.ReadGeneralParams("User", _parameter).Trim() != "0";
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Return true if session has expired.
    // 
    //  PARAMS :
    //      - INPUT : Application
    //                
    //      - OUTPUT : Message
    //                 Title
    //
    // RETURNS :
    //      - true: Session expired
    //      - false: Session is not epired
    private static Boolean UserSessionExpired(String Application, out String Message, out String Title)
    {
      DateTime _last_activity;
      Boolean _user_logged;
      Boolean _expired;

      Message = "";
      Title = "";

      // A long database disconnection counts as expiry even when nobody is logged in.
      _expired = WGDB.DisconnectedForLongTime();

      if (!_expired)
      {
        lock (m_action_data)
        {
          _user_logged = m_action_data.m_user_logged;
          _last_activity = m_action_data.m_last_activity;
        }

        if (_user_logged) // In WGGUI: It is not logged yet => Session is not expired
        {
          // Passing DEFAULT_TIME_OUT_GUI as Elapse makes the last activity count 60 seconds older.
          // With a 15-minute timeout and last activity at 10:00, the session is expired from just
          // after 10:14.
          _expired = IsExpired(Application, _last_activity, Users.DEFAULT_TIME_OUT_GUI);
        }
      }

      if (_expired)
      {
        Title = Users.GetNLS("STR_USER_SESSION");
        Message = Message + "\n" + Users.GetNLS("STR_ACTION_RESTART");
      }

      return _expired;
    } // UserSessionExpired

    //------------------------------------------------------------------------------
    // PURPOSE : Return true if alarms/warning session has expired.
    // 
    //  PARAMS :
    //      - INPUT : Application
    //                
    //      - OUTPUT : Message
    //                 Title
    //
    // RETURNS :
    //      - true: Session expired
    //      - false: Session is not epired
    private static Boolean AlarmsSessionExpired(String Application, out String Message, out String Title)
    {
      DateTime _last_activity;
      Boolean _user_logged;

      Message = "";
      Title = "";

      // Unlike UserSessionExpired, a database disconnection is ignored here, and Elapse is 0, so
      // the alarms timeout applies unchanged.
      Boolean _expired = false;

      // Check the alarms screen timeout.
      lock (m_action_data)
      {
        _user_logged = m_action_data.m_user_logged;
        _last_activity = m_action_data.m_last_activity;
      }

      if (_user_logged) // In WGGUI: It is not logged yet => Session is not expired
      {
        _expired = IsAlarmsExpired(Application, _last_activity, 0);
      }

      if (_expired)
      {
        Title = Users.GetNLS("STR_USER_SESSION");
        Message = Message + "\n" + Users.GetNLS("STR_ACTION_RESTART");

        return true;
      }

      return false;
    } // AlarmsSessionExpired


    //------------------------------------------------------------------------------
    // PURPOSE : Get message and title to exit code
    // 
    //  PARAMS :
    //      - INPUT : ExitCode
    //          
    //      - OUTPUT : Message
    //                 Title
    //
    // RETURNS :
    //      - None
    private static void GetMessageExitCode(EXIT_CODE ExitCode, out String Message, out String Title)
    {
      // ABRUPT and EXPIRED map to their session texts; any other code returns an empty message
      // with the standard title.
      Message = "";
      Title = Users.GetNLS("STR_USER_SESSION");

      switch (ExitCode)
      {
        case EXIT_CODE.ABRUPT:        // Session ended due to an abrupt closure
          Message = Users.GetNLS("STR_SESSION_STR2");
          break;
        case EXIT_CODE.EXPIRED:       // Session ended because it has expired
          Message = Users.GetNLS("STR_SESSION_STR3");
          break;
        default:
          Message = "";
          break;
      }
    } // GetMessageExitCode

    //------------------------------------------------------------------------------
    // PURPOSE : Indicates whether the session has expired
    // 
    //  PARAMS :
    //      - INPUT : Application
    //                LastAction
    //                Elapse
    //      - OUTPUT : 
    //
    // RETURNS :
    //      - true: Session expired
    //      - false: Session is not epired
    private static Boolean IsExpired(string Application, DateTime LastAction, Int16 Elapse)
    {
      TimeSpan _timeout;
      Int32 _timeout_minutes;

      string _parameter;

      // The timeout in minutes comes from SessionTimeOut.GUI for the three Bralavia GUI
      // applications and from SessionTimeOut.Cashier otherwise. When the value does not parse, it
      // falls back to DEFAULT_TIME_OUT_GUI.
      _parameter = "SessionTimeOut.Cashier";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _parameter = "SessionTimeOut.GUI";
      }

      if (!Int32.TryParse(Misc.ReadGeneralParams("User", _parameter), out _timeout_minutes))
      {
        _timeout_minutes = Users.DEFAULT_TIME_OUT_GUI;
      }

      _timeout = new TimeSpan(0, _timeout_minutes, 0);

      // Elapse seconds are subtracted from the last action before measuring, so a positive Elapse
      // makes expiry come that much earlier. The comparison is strict: with a 15-minute timeout,
      // Elapse 0 and last action 10:00, the session is not expired at exactly 10:15:00 but is at
      // 10:15:01.
      if (WGDB.Now.Subtract(LastAction.Subtract(new TimeSpan(0, 0, Elapse))) > _timeout)
      {
        return true;
      }

      return false;
    } // IsExpired


    //------------------------------------------------------------------------------
    // PURPOSE :Indicates whether the alarms have expired
    // 
    //  PARAMS :
    //      - INPUT : Application
    //                LastAction
    //                Elapse
    //      - OUTPUT : 
    //
    // RETURNS :
    //      - true: Alarms expired
    //      - false: Alarms is not epired
    private static Boolean IsAlarmsExpired(string Application, DateTime LastAction, Int16 Elapse)
    {
      TimeSpan _timeout;
      Int32 _timeout_minutes;
      string _parameter;

      // Same calculation as IsExpired, but with the Alarms parameters and DEFAULT_TIME_OUT_ALARMS
      // as the fallback.
      _parameter = "SessionTimeOut.Cashier.Alarms";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _parameter = "SessionTimeOut.GUI.Alarms";
      }
      if (!Int32.TryParse(Misc.ReadGeneralParams("User", _parameter), out _timeout_minutes))
      {
        _timeout_minutes = Users.DEFAULT_TIME_OUT_ALARMS;
      }

      _timeout = new TimeSpan(0, _timeout_minutes, 0);

      if (WGDB.Now.Subtract(LastAction.Subtract(new TimeSpan(0, 0, Elapse))) > _timeout)
      {
        return true;
      }

      return false;
    } // IsAlarmsExpired

    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE : Localization
    // 
    //  PARAMS :
    //      - INPUT : Key
    //                
    //      - OUTPUT : None
    //
    // RETURNS :
    //         String with translation
    private static String GetNLS(String Key)
    {
      // Until Init adds any string, every key goes to Resource.String. After that only the
      // dictionary is used, so a key that Init did not add throws KeyNotFoundException.
      if (m_nls.Count == 0)
      {
        return Resource.String(Key);
      }

      return m_nls[Key];
    }

    /// <summary>
    /// Reads the user name and both XML login columns in the caller's transaction, and deserializes
    /// each non-NULL column into a UserLoggedData. A NULL column leaves its output null, and a
    /// missing row leaves both null with an empty name. Read failures are logged and return false.
    /// </summary>
    private static Boolean GetActivityUserByApplication(Int32 UserId, SqlTransaction SqlTrx, out String UserName, out Users.UserLoggedData GUI_UserLoggedData, out Users.UserLoggedData Cashier_UserLoggedData)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.Append("SELECT    GU_USERNAME           ");
      _sb.Append("        , GU_GUI_LAST_LOGIN     ");
      _sb.Append("        , GU_CASHIER_LAST_LOGIN ");
      _sb.Append("  FROM    GUI_USERS             ");
      _sb.Append(" WHERE    GU_USER_ID = @pUserId ");

      GUI_UserLoggedData = null;
      Cashier_UserLoggedData = null;
      UserName = "";

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

        try
        {
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              UserName = _sql_reader.GetString(0);
              if (!_sql_reader.IsDBNull(1))
              {
                GUI_UserLoggedData = XmlSerializationHelper.Deserialize<Users.UserLoggedData>(_sql_reader[1].ToString());
              }
              if (!_sql_reader.IsDBNull(2))
              {
                Cashier_UserLoggedData = XmlSerializationHelper.Deserialize<Users.UserLoggedData>(_sql_reader[2].ToString());
              }

              _sql_reader.Close();
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Error("GetActivityUser. Failed to read values in the DB." + " Username:" + UserId.ToString() +
                                                                   "\nException:" + _ex.Message);

          return false;
        }
      }

      return true;
    }

    #region InactiveUsers

    /// <summary>
    /// Zero, which is also the default passed to GetInt32, disables blocking and is returned
    /// unchanged. Other values are clamped to 0..MAX_DAYS_WITHOUT_LOGIN_CONST: 150 becomes 99, and
    /// -5 becomes 0, which BlockInactiveUsers also treats as disabled.
    /// </summary>
    public static void ReadMaxDaysWithoutLogin(out Int32 InactivityDays)
    {
      InactivityDays = GeneralParam.GetInt32("User", "MaxDaysWithoutLogin", 0);

      if (InactivityDays == 0)
      {
        return;
      }

      InactivityDays = Math.Min(MAX_DAYS_WITHOUT_LOGIN_CONST, Math.Max(0, InactivityDays));
    }

    /// <summary>
    /// Finds USER-type accounts that are unblocked, have no master id and are currently valid, and
    /// whose last activity is NULL or older than the limit; each one is then blocked in its own
    /// transaction. On return BlockedUsers holds only the users this call actually blocked, and it
    /// is empty when the day count is 0 or nobody qualifies. Returns false only when an exception
    /// was caught.
    /// </summary>
    public static Boolean BlockInactiveUsers(Int32 InactivityDays, out DataTable BlockedUsers)
    {
      DateTime _blocked_limit;
      StringBuilder _sb;
      StringBuilder _sb_where;

      BlockedUsers = new DataTable();
      _sb = new StringBuilder();
      _sb_where = new StringBuilder();

      try
      {
        if (InactivityDays == 0)
        {
          return true;
        }

        // The cut-off counts back from today's opening time: with 30 days and an opening at 08:00,
        // activity before 08:00 thirty days earlier makes a user inactive.
        _blocked_limit = Misc.TodayOpening().AddDays(-InactivityDays);

        _sb.AppendLine("      SELECT   GU_USER_ID                            ");
        _sb.AppendLine("             , GU_USERNAME                           ");
        _sb.AppendLine("        FROM	 GUI_USERS                             ");
        _sb.AppendLine("       WHERE                                         ");

        // The conditions are kept in a separate builder so that the UPDATE below repeats exactly
        // the same filter.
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
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
          {
            _sql_command.Parameters.Add("@pInactiveDate", SqlDbType.DateTime).Value = _blocked_limit;
            _sql_command.Parameters.Add("@pUserType", SqlDbType.Int).Value = (Int32)GU_USER_TYPE.USER;
            _sql_command.Parameters.Add("@pBlockReasonNone", SqlDbType.Int).Value = (Int32)GUI_USER_BLOCK_REASON.NONE;

            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
            {
              if (_db_trx.Fill(_sql_adapter, BlockedUsers) == 0)
              {
                return true;    // There are no inactive users
              }
            }
          }
        }

        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE   GUI_USERS                                          ");
        // The inactivity reason is OR-ed into GU_BLOCK_REASON as a bit. The repeated conditions
        // make the update skip any user who logged in, was blocked or stopped qualifying after the
        // SELECT.
        _sb.AppendLine("   SET   GU_BLOCK_REASON = GU_BLOCK_REASON | @pBlockReason  ");
        _sb.AppendLine(" WHERE   GU_USER_ID = @pUserId                              ");
        _sb.AppendLine("   AND   " + _sb_where.ToString());

        // Block one by one to detect concurrences
        foreach (DataRow _row in BlockedUsers.Rows)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
            {
              _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = _row["GU_USER_ID"];
              _sql_command.Parameters.Add("@pUserType", SqlDbType.Int).Value = (Int32)GU_USER_TYPE.USER;
              _sql_command.Parameters.Add("@pBlockReasonNone", SqlDbType.Int).Value = (Int32)GUI_USER_BLOCK_REASON.NONE;
              _sql_command.Parameters.Add("@pInactiveDate", SqlDbType.DateTime).Value = _blocked_limit;
              _sql_command.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = (Int32)GUI_USER_BLOCK_REASON.INACTIVITY;

              // Zero rows means the user no longer met the conditions when updated, so the row is
              // marked deleted and is not reported. The transaction is committed either way.
              if (_db_trx.ExecuteNonQuery(_sql_command) == 0)
              {
                _row.Delete();
              }

              _db_trx.Commit();

            }
          }
        }

        // AcceptChanges removes the rows marked deleted, leaving only the users blocked by this
        // call.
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
    /// Writes one audit entry per row under BRALAVIA_GUI, with this machine's name and the day
    /// count as the first detail. The table needs GU_USER_ID and GU_USERNAME columns, as filled by
    /// BlockInactiveUsers.
    /// </summary>
    public static Boolean AuditBlockedInactiveUsers(Int32 InactivityDays, DataTable BlockAccounts)
    {
      try
      {
        Boolean _result;

        _result = true;

        foreach (DataRow _row in BlockAccounts.Rows)
        {
          // Because && short-circuits, once an Audit call returns false the remaining rows are not
          // audited and the result stays false; an exception also gives false.
          _result = _result && Auditor.Audit(ENUM_GUI.BRALAVIA_GUI, (Int32)_row["GU_USER_ID"], (String)_row["GU_USERNAME"],
                                                 Environment.MachineName, 4, 5459, InactivityDays.ToString(), "", "", "", "");
        }

        return _result;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AuditBlockedInactiveUsers

    #endregion

  } //Users
}
