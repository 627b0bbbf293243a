/*
 * Keeps the session of the single user logged in to this process in one shared UserActionData and
 * writes it to that user's GUI_USERS row. Login, logoff and SetLastAction change the shared data
 * under a lock on that object and raise its generation counter; saving copies it under the lock
 * and runs the UPDATE outside it, then records the saved generation. Login and logoff save at
 * once, while SetLastAction only marks the data as changed until SaveUserActivity() runs, as
 * CheckCurrentSession does. CheckCurrentSession also checks the general and alarms-screen timeouts
 * and raises AutoLogout when one has run out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using Bralavia.Utilities;
using WELVOLIA.Common;

namespace Bralavia.Database
{
  // The session of the user logged in to this process, kept in GUI_USERS: login, logout, last action
  // and the session timeout check.
  public static class Users_Database
  {
    /// <summary>
    /// Written as an integer to GU_EXIT_CODE; a login sets ABRUPT, so a row keeps ABRUPT until a
    /// logoff stores another code.
    /// </summary>
    public enum EXIT_CODE
    {
      NOTLOGIN = -2,      // User is not logged
      ABRUPT = -1,
      LOGGED_OUT = 0,
      EXPIRED = 1,
    }

    public const Int32 DEFAULT_TIME_OUT_GUI = 60;
    public const Int32 DEFAULT_TIME_OUT_ALARMS = 60;

    /// <summary>
    /// With no subscriber, OnAutoLogout does nothing and an expired session is only saved, not
    /// ended.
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

    // Current user 
    private static UserActionData m_action_data = new UserActionData();

    /// <summary>
    /// Generation counters let a save tell whether anything changed since the last commit: Changed
    /// is true while the two differ. Its methods lock the same object that Users_Database locks, so
    /// calling them inside those locks re-enters the monitor and does not block.
    /// </summary>
    internal class UserActionData
    {
      public UserActionData()
      {
      }

      // Represents logical time
      internal Int64 m_generation_id;
      internal Int64 m_saved_generation_id;

      // User information
      internal Boolean m_user_logged;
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
          // A shallow copy, so the snapshot is not touched by later changes to the shared data;
          // its fields are values and strings.
          return (UserActionData)MemberwiseClone();
        }
      } // Copy

    }; // UserActionData

    [Serializable]
    public class UserLoggedData
    {
      public string LogonComputer { get; set; }
      public DateTime LastActivity { get; set; }
      public EXIT_CODE ExitCode { get; set; }
      public bool IsLogged { get; set; }
    } // UserLoggedData

    /// <summary>
    /// Does nothing when the generation already saved equals the current one, so calling it often
    /// costs no database round trip.
    /// </summary>
    public static void SaveUserActivity()
    {
      UserActionData _data;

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
    /// Updates the row of UAD's user id and commits; it returns false when no exception is thrown
    /// but the UPDATE touches other than exactly one row, for example with the initial user id -1,
    /// or the commit fails, and logs and returns false on any exception. The saved generation goes
    /// on the shared data, not on UAD: if a change came in after the snapshot was taken, the
    /// current generation is already higher, so Changed stays true and the next save writes it.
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

          // After a logoff m_user_logged is false, so GU_LOGGED_IN is cleared to NULL.
          _sql_command.Parameters.Add("@pLastLoggedIn", SqlDbType.DateTime).Value = UAD.m_user_logged ? (Object)UAD.m_logged_in : DBNull.Value;
          _sql_command.Parameters.Add("@pLogonComputer", SqlDbType.NVarChar, 50).Value = String.IsNullOrEmpty(UAD.m_logon_computer) ? DBNull.Value : (Object)UAD.m_logon_computer.ToUpper();

          // A last activity left at DateTime.MinValue means no action was recorded, and both
          // action columns are written as NULL. Otherwise the action and form are joined, for
          // example "Login" and "BralaviaGUI" give "Login - BralaviaGUI".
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

          // The same serialized object feeds both XML columns; only the column chosen by the flags
          // above is written.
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

          if (_db_trx.ExecuteNonQuery(_sql_command) != 1)
          {
            return false;
          }

          if (!_db_trx.Commit())
          {
            return false;
          }

          // Marks only the generation this snapshot carried as saved.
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

    /// <summary>
    /// Sets the last action to "Login" with the application name of GuiId as its form, so a login
    /// from BralaviaGUI or CASHIER also rewrites that application's XML login column.
    /// </summary>
    public static void SetUserLoggedIn(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName)
    {
      UserActionData _data;
      DateTime _now;

      _now = WGDB.Now;

      lock (m_action_data)
      {
        m_action_data.m_user_logged = true;
        m_action_data.m_current_user_id = UserId;
        m_action_data.m_current_username = UserName;
        m_action_data.m_logon_computer = ComputerName;
        m_action_data.m_logged_in = _now;
        m_action_data.m_gui_id = GuiId;
        m_action_data.m_app_name = WGDB.GetApplicationFromEnumGui(GuiId);
        // ABRUPT stays until a logoff replaces it, so a session that ends without SetUserLoggedOff
        // is stored as abrupt.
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
    /// Unlike the overload that takes a GUI id, it clears the action and form and leaves the GUI id
    /// and application name as they were. The saved action becomes " - " and neither XML login
    /// column is written.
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

    /// <summary>
    /// Always clears the logged flag and stores the exit code, then fills in the last action by
    /// code before saving.
    /// </summary>
    public static void SetUserLoggedOff(EXIT_CODE ExitCode)
    {
      DateTime _now;
      UserActionData _data;

      _now = WGDB.Now;

      lock (m_action_data)
      {
        m_action_data.m_user_logged = false;
        m_action_data.m_exit_code = ExitCode;
        switch (ExitCode)
        {
          case EXIT_CODE.LOGGED_OUT:
            m_action_data.m_last_activity = _now;
            m_action_data.m_last_action = "Logout";
            m_action_data.m_last_action_form = m_action_data.m_app_name;
            break;
          // The last activity is kept, so the stored time is that of the last real action and not
          // the moment the timeout was noticed.
          case EXIT_CODE.EXPIRED:
            m_action_data.m_last_action = "Timeout";
            m_action_data.m_last_action_form = m_action_data.m_app_name;
            break;
          // Returns inside the lock without raising the generation, so this change is not saved
          // until a later change raises it.
          case EXIT_CODE.NOTLOGIN:
            return;
          default:
            break;
        }
        m_action_data.m_generation_id++;

        // Take a snapshot of the data
        _data = m_action_data.Copy();
      }

      // Save the change
      SaveUserActivity(_data);

    } // SetUserLoggedOff
    /// <summary>
    /// Ignored while no user is logged in. A null or empty Form keeps the previous form, and
    /// nothing is written here; the next SaveUserActivity() does that.
    /// </summary>
    public static void SetLastAction(String Action, String Form)
    {
      DateTime _now;

      _now = WGDB.Now;

      lock (m_action_data)
      {
        if (!m_action_data.m_user_logged)
        {
          return;
        }

        m_action_data.m_last_activity = _now;
        m_action_data.m_last_action = Action;
        if (!String.IsNullOrEmpty(Form))
        {
          m_action_data.m_last_action_form = Form;
        }
        m_action_data.m_generation_id++;
      }
    } // SetLastAction

    /// <summary>
    /// If the AutoLogout handler throws, the process ends with exit code 0 rather than continuing
    /// with an expired session. The session is saved whether or not it expired, and the alarms
    /// timeout is checked only while a form named "frm_alarms" is open.
    /// </summary>
    public static void CheckCurrentSession(String Application)
    {
      String _message;
      String _title;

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
    /// Any value other than "0" after trimming, an empty one included, leaves automatic logout on.
    /// BralaviaGUI, BralaviaMultiSiteGUI and BralaviaDrawGUI read the GUI parameter; every other
    /// application name reads the Cashier one.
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
    /// Same rule as UserSessionAutoLogoutEnabled, for the alarms-screen parameters.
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

      // A long loss of the database connection counts as expiry even when no user is logged in.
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
          // The constant 60 is passed as Elapse, so 60 seconds are added to the idle time measured
          // in IsExpired.
          _expired = IsExpired(Application, _last_activity, DEFAULT_TIME_OUT_GUI);
        }
      }

      if (_expired)
      {
        Title = GetNLS("STR_USER_SESSION");
        // Message is empty at this point, so the text shown is a line break followed by the
        // restart text.
        Message = Message + "\n" + GetNLS("STR_ACTION_RESTART");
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

      Boolean _expired = false;

      // Check the alarms screen timeout.
      lock (m_action_data)
      {
        _user_logged = m_action_data.m_user_logged;
        _last_activity = m_action_data.m_last_activity;
      }

      if (_user_logged) // In WGGUI: It is not logged yet => Session is not expired
      {
        // Unlike the general check, no extra seconds are added here and a lost database connection
        // is not considered.
        _expired = IsAlarmsExpired(Application, _last_activity, 0);
      }

      if (_expired)
      {
        Title = GetNLS("STR_USER_SESSION");
        Message = Message + "\n" + GetNLS("STR_ACTION_RESTART");

        return true;
      }

      return false;
    } // AlarmsSessionExpired

    /// <summary>
    /// Idle time is now minus (LastAction minus Elapse seconds), that is the time since LastAction
    /// plus Elapse. For example, with a 10-minute parameter, a last action at 10:00:00 and Elapse
    /// 60, at 10:09:01 the result is 9:01 plus 1:00, which is 10:01 and over the limit. A value
    /// that does not parse as an integer gives 60 minutes, and 0 expires as soon as any time has
    /// passed.
    /// </summary>
    private static Boolean IsExpired(string Application, DateTime LastAction, Int16 Elapse)
    {
      TimeSpan _timeout;
      Int32 _timeout_minutes;

      string _parameter;

      _parameter = "SessionTimeOut.Cashier";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _parameter = "SessionTimeOut.GUI";
      }

      // The Override parameters read by UserSessionAutoLogoutEnabled are not consulted here.
      if (!Int32.TryParse(Misc.ReadGeneralParams("User", _parameter), out _timeout_minutes))
      {
        _timeout_minutes = DEFAULT_TIME_OUT_GUI;
      }

      _timeout = new TimeSpan(0, _timeout_minutes, 0);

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
      // Same calculation as IsExpired, reading the Alarms parameters and falling back to
      // DEFAULT_TIME_OUT_ALARMS.
      TimeSpan _timeout;
      Int32 _timeout_minutes;
      string _parameter;

      _parameter = "SessionTimeOut.Cashier.Alarms";

      if (Application == "BralaviaGUI" || Application == "BralaviaMultiSiteGUI" || Application == "BralaviaDrawGUI")
      {
        _parameter = "SessionTimeOut.GUI.Alarms";
      }
      if (!Int32.TryParse(Misc.ReadGeneralParams("User", _parameter), out _timeout_minutes))
      {
        _timeout_minutes = DEFAULT_TIME_OUT_ALARMS;
      }

      _timeout = new TimeSpan(0, _timeout_minutes, 0);

      if (WGDB.Now.Subtract(LastAction.Subtract(new TimeSpan(0, 0, Elapse))) > _timeout)
      {
        return true;
      }

      return false;
    } // IsAlarmsExpired

    /// <summary>
    /// Looks the key up with Resource.String.
    /// </summary>
    private static String GetNLS(String Key)
    {
      return Resource.String(Key);
    } // GetNLS
  } // Users_Database
}
