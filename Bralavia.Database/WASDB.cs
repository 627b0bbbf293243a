/*
 * Gives one static entry point to a client's SQL Server database and keeps connection state in
 * static fields. Init first logs in with a fixed public account and loads DB_VERSION and DB_USERS
 * into a shared DataSet. ConnectAs then builds a pooled connection string for a chosen user by
 * decrypting that user's stored password, and it must run after Init because it reads the DataSet
 * and the server names. ConnectAs also starts two background threads: one polls the server clock
 * and connection state and raises OnStatusChanged, and the other keeps an APPLICATIONS row
 * current. Connection, Reconnect and TRANSACTION hand out connections built from that string.
 * SetPasswords changes the server logins and re-encrypts the stored copies, and ValidateDbVersion
 * steps the schema build id upward inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Threading;
using System.Data;
using System.Security.Cryptography;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Forms; 
using WELVOLIA.Common;

namespace Bralavia.Database
{
  /// <summary>
  /// Provides database access for a Client Database.
  /// </summary>
  public static class WASDB
  {
    /// <summary>
    /// Handler for the OnStatusChanged event.
    /// </summary>
    public delegate void StatusChangedHandler();

    /// <summary>
    /// Raised when the connection state or the data source changes.
    /// </summary>
    public static event StatusChangedHandler OnStatusChanged;

    /// <summary>
    /// Build id that ValidateDbVersion upgrades toward; a database reporting a higher build id
    /// fails validation.
    /// </summary>
    private static int expected_db_version = 100;
    /// <summary>
    /// Last DB_COMMON_BUILD_ID read by ValidateDbVersion and exposed through CommonBuildId; it
    /// stays 0 until validation has run.
    /// </summary>
    private static int found_db_version = 0;
    /// <summary>
    /// Set by Init; BuildConnectionString uses it for the user name suffix, the catalog name and
    /// the password decryption key and IV.
    /// </summary>
    private static int client_id;
    /// <summary>
    /// Set by ConnectAs and read by Connection for every connection it hands out, so callers get
    /// the user last passed to ConnectAs.
    /// </summary>
    private static string m_connection_string;
    /// <summary>
    /// Primary data source; it is also the only server that sp_password is sent to when both names
    /// are equal.
    /// </summary>
    private static string server_1;
    /// <summary>
    /// Failover partner used in every pooled connection string; SetPasswords compares it with
    /// server_1 as a plain string.
    /// </summary>
    private static string server_2;
    /// <summary>
    /// Filled by Init with two result sets: table 0 holds DB_VERSION rows (newest first) and table
    /// 1 holds DB_USERS rows. BuildConnectionString refuses to continue unless exactly two tables
    /// are present.
    /// </summary>
    private static DataSet ds;
    private static ReaderWriterLock db_lock;

    /// <summary>
    /// Written to APPLICATIONS by the version thread; the exact app_name value also switches on GUI
    /// login tracking, session checks and cashier clock sync.
    /// </summary>
    private static string app_name = "UNKNOWN";
    private static string app_version = "00.000";
    /// <summary>
    /// Reported as APP_LOGIN_NAME; SetUserLoggedIn and SetUserLoggedOff switch it between a user
    /// name and "&lt;None&gt;".
    /// </summary>
    private static string login_name = "<None>";

    /// <summary>
    /// Pass counter used by ApplicationVersionThread to space out session checks.
    /// </summary>
    private static int m_times_to_update = 0;

    /// <summary>
    /// Makes ConnectAs start the worker threads once; later calls only replace the connection
    /// string, which the running threads pick up on their next pass.
    /// </summary>
    private static bool m_threads_started = false;

    /// <summary>
    /// Local clock minus server clock, refreshed by ConnectionThread on each successful poll.
    /// </summary>
    private static TimeSpan m_timespan = new TimeSpan (0);
    /// <summary>
    /// Gets the DB server DateTime.
    /// </summary>
    public static DateTime Now
    {
      get
      {
        // Subtracting the offset turns local time into server time. For example, local 12:00:02
        // with a 2 s offset gives 12:00:00. Before the first poll the offset is zero, so plain
        // local time is returned.
        return DateTime.Now.Subtract (m_timespan);
      } // get
    } // Now

    /// <summary>
    /// Changed only by ConnectionThread, and only when it sees a different source; "" means no
    /// source has been seen yet.
    /// </summary>
    private static string m_data_source = "";
    /// <summary>
    /// Starts as Connecting, so the first poll always counts as a change and fires OnStatusChanged.
    /// </summary>
    private static ConnectionState m_conn_state = ConnectionState.Connecting;

    /// <summary>
    /// Gets connection state
    /// </summary>
    public static ConnectionState ConnectionState
    {
      get
      {
        return m_conn_state;
      } // get
    } // ConnectionState

    /// <summary>
    /// Gets data source
    /// </summary>
    public static string DataSource
    {
      get
      {
        return m_data_source;
      } // get
    } // DataSource

    /// <summary>
    /// True only after Init has filled the DataSet over an open connection; it is reset to false at
    /// the start of every Init.
    /// </summary>
    private static bool db_initialized = false;

    private static string db_catalog = "";

    /// <summary>
    /// Gets or sets DatabaseCatalog.
    /// </summary>
    public static string DatabaseCatalog
    {
      get
      {
        return db_catalog;
      } // get
      // Only changes the reported name; connection strings are built from client_id and do not
      // read this field.
      set
      {
        db_catalog = value;
      } // set
    } // DatabaseCatalog

    /// <summary>
    /// Gets ClientId.
    /// </summary>
    public static int ClientId
    {
      get
      {
        // Reads the newest DB_VERSION row loaded by Init, not the client_id field; it throws if
        // Init did not fill table 0.
        return (int)ds.Tables[0].Rows[0]["db_client_id"];
      } // get
    }// ClientId

    /// <summary>
    /// Last result of GetDatabaseVersion, returned again when the DB_VERSION query fails.
    /// </summary>
    private static string m_db_version = "00.000.000";

    /// <summary>
    /// Get database version
    /// </summary>
    /// <returns>String with database version</returns>
    public static String GetDatabaseVersion ()
    {
      // Builds "client.release.interface" from two queries, each on a new connection from
      // Connection, so ConnectAs must have set the connection string first. For example,
      // DB_CLIENT_ID 5, DB_RELEASE_ID 12 and an interface release of 3 give "5.012.003".
      SqlConnection _sql_conn;
      String _sql_txt;
      DataSet _ds = null;
      _sql_conn = null;
      String _version_pre = "";
      String _version_last = "";
      
      //Try to read version interface version incase db_version 
      _sql_txt = "";
      _sql_txt += "SELECT * FROM DB_VERSION_INTERFACE_3GS ORDER BY DB_UPDATED DESC ";
      try
      {
        _sql_conn = Connection ();
        _ds = new DataSet ();
        (new SqlDataAdapter (_sql_txt, _sql_conn)).Fill (_ds);
        // Only the newest row's release id is used; a missing table, no rows or a NULL value falls
        // back to "000".
        _version_pre = ((Int32)_ds.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString ("000");
      }
      catch
      {
        _version_pre = "000";
      }
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Close ();
          _sql_conn = null;
        }
      }

      _sql_txt = "";
      _sql_txt += "SELECT * FROM DB_VERSION ORDER BY DB_UPDATED DESC ";
      try
      {
        _sql_conn = Connection ();
        _ds = new DataSet ();
        (new SqlDataAdapter (_sql_txt, _sql_conn)).Fill (_ds);
        // The client id is not padded but the release id is padded to three digits, and the
        // interface part found above is appended last.
        _version_last = ((Int32)_ds.Tables[0].Rows[0]["DB_CLIENT_ID"]).ToString () +
                  "." + ((Int32)_ds.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString ("000")
                  + "." + _version_pre;
      }
      catch
      {
        // On any failure the previous version string is kept; before any success this is
        // "00.000.000".
        _version_last = m_db_version;
      }
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Close ();
          _sql_conn = null;
        }
      }
      m_db_version = _version_last;

      return _version_last;
    }// GetDatabaseVersion

    /// <summary>
    /// Return Db common build_id version
    /// </summary>
    public static Int32 CommonBuildId
    {
      get
      {
        return found_db_version;
      }
    } // CommonBuildId

    /// <summary>
    /// Returns if DB server was initialized
    /// </summary>
    public static Boolean Initialized
    {
      get
      {
        return db_initialized;
      }
    } // Initialized

    /// <summary>
    /// Stores the servers and loads the version and user tables into a fresh DataSet. A failure is
    /// only logged: Initialized stays false and later calls that read ds will exit or throw.
    /// </summary>
    public static void Init (int ClientId, string DbServer1, string DbServer2)
    {
      // Store values
      client_id = ClientId;
      server_1 = DbServer1;
      server_2 = DbServer2;

      db_initialized = false;

      // Each call replaces the DataSet, which drops any user rows changed by an earlier
      // SetPasswords.
      ds = new DataSet ();
      db_lock = new ReaderWriterLock ();

      SqlConnectionStringBuilder sql_conn_build = new SqlConnectionStringBuilder ();

      // Seconds to wait for the login; the bootstrap connection is not pooled.
      sql_conn_build.ConnectTimeout = 30;
      sql_conn_build.DataSource = server_1;
      sql_conn_build.FailoverPartner = server_2;

      // The catalog is the client id padded to three digits, so client 7 gives WGDB_007.
      sql_conn_build.InitialCatalog = "WGDB_" + ClientId.ToString ("000");

      sql_conn_build.IntegratedSecurity = false;
      sql_conn_build.Pooling = false;
      sql_conn_build.AsynchronousProcessing = true;

      db_catalog = sql_conn_build.InitialCatalog;

      // When initialized, set db_initialized to true
      // Used to detect if DB was initialized.

      #region SELECT db_version and db_users tables

      sql_conn_build.UserID = "WGPUBLIC_" + ClientId.ToString ("000");
      // Both the login and its password end with the three-digit client id.
      sql_conn_build.Password = "PASSWORD_PLACEHOLDER_" + ClientId.ToString ("000");

      SqlConnection _sql_conn;
      String _sql_txt;

      _sql_txt = "";
      _sql_txt += "SELECT * FROM DB_VERSION ORDER BY db_updated DESC";
      // Two statements in one batch yield two tables in ds, and their order matters because table
      // 1 is read as DB_USERS everywhere else.
      _sql_txt += "; SELECT * FROM DB_USERS";

      try
      {
        _sql_conn = new SqlConnection (sql_conn_build.ConnectionString);
        _sql_conn.Open ();
        (new SqlDataAdapter (_sql_txt, _sql_conn)).Fill (ds);
        // Confirms that the fill ran on an open connection before marking the database
        // initialized.
        if (_sql_conn.State == ConnectionState.Open)
        {
          db_initialized = true;
        }
        _sql_conn.Close ();
      }
      catch (Exception ex)
      {
        // Exceptions are not rethrown, so callers must check Initialized.
        Logger.Log.Exception (ex);
      }

      #endregion
    } // Init

    /// <summary>
    /// The values are read again on every version-thread pass, so a change takes effect on the next
    /// update of APPLICATIONS.
    /// </summary>
    public static void SetApplication (string AppName, string AppVersion)
    {
      app_name = AppName;
      app_version = AppVersion;
    } // SetApplication

    public static void SetUserLoggedIn (Int32 UserId, String UserName, String ComputerName)
    {
      // Only the application named exactly "BralaviaGUI" also records the session through
      // Users_Database.
      login_name = UserName;
      if (app_name == "BralaviaGUI")
      {
        Users_Database.SetUserLoggedIn (UserId, UserName, ComputerName);
      }
    }

    public static void SetUserLoggedOff ()
    {
      // Resets the reported login to the same "<None>" value used before any login.
      login_name = "<None>";
      if (app_name == "BralaviaGUI")
      {
        Users_Database.SetUserLoggedOff (Users_Database.EXIT_CODE.LOGGED_OUT);
      }
    }

    /// <summary>
    /// Returns a Key for encryption/decryption of user passwords
    /// </summary>
    /// <param name="ClientId"> DB Client Id</param>
    /// <returns>Key</returns>
    private static byte[] Key (Int32 ClientId)
    {
      // Derives the TripleDES key from a fixed prefix plus the client id padded to eight digits,
      // then adds each byte's index to its value. The byte cast drops any carry, so sums above 255
      // wrap around.
      String Data;
      byte[] Bytes;
      Data = "KEY_HERE" + ClientId.ToString ("00000000");
      Bytes = (new System.Text.UTF8Encoding ()).GetBytes (Data);
      for (int idx = 0; idx < Bytes.Length; idx++)
      {
        Bytes[idx] = (byte)(Bytes[idx] + idx);
      }
      return Bytes;
    }

    /// <summary>
    /// Returns a Crypted Initialization Vector (i.e. another key) for encryption/decryption of user passwords
    /// </summary>
    /// <param name="ClientId"> DB Client Id</param>
    /// <returns>Crypted Initialization Vector</returns>
    private static byte[] VI (Int32 ClientId)
    {
      // Builds the IV the same way without the prefix. Client 7 gives "00000007", and shifting by
      // index turns its bytes into 0x30 through 0x36 followed by 0x3E. The result is eight bytes,
      // one TripleDES block.
      String Data;
      byte[] Bytes;
      Data = ClientId.ToString ("00000000");
      Bytes = (new System.Text.UTF8Encoding ()).GetBytes (Data);
      for (int idx = 0; idx < Bytes.Length; idx++)
      {
        Bytes[idx] = (byte)(Bytes[idx] + idx);
      }
      return Bytes;
    }


    /// <summary>
    /// Returns a decrypted password from a 40 bytes string
    /// </summary>
    /// <param name="ClientId">DB Client Id</param>
    /// <param name="CryptedPassword">Password encrypted</param>
    /// <returns>Decrypted password</returns>
    private static String DecryptUserPassword (Int32 ClientId, Byte[] CryptedPassword)
    {
      TripleDES DESCryptoProvider;
      Byte[] Key = WASDB.Key (ClientId);
      Byte[] InitVector = WASDB.VI (ClientId);
      System.IO.MemoryStream EncrDataStream;
      CryptoStream DecrDataStream;
      Byte[] PlainBytes = new Byte[40];

      // Read-only stream over the stored cipher bytes.
      EncrDataStream = new System.IO.MemoryStream (CryptedPassword, 0, CryptedPassword.Length, false);
      DESCryptoProvider = new TripleDESCryptoServiceProvider ();

      // Uses the provider's default mode and padding, which must match EncryptUserPassword because
      // both create the provider the same way.
      DecrDataStream = new CryptoStream (EncrDataStream, DESCryptoProvider.CreateDecryptor (Key, InitVector), CryptoStreamMode.Read);

      // The decrypted block holds a length byte, the UTF-8 password and random filler.
      DecrDataStream.Read (PlainBytes, 0, PlainBytes.Length);

      DecrDataStream.Close ();
      EncrDataStream.Close ();

      // Byte 0 gives the password length. For example, a first byte of 5 decodes bytes 1 to 5, and
      // the filler after them is ignored.
      return (new System.Text.UTF8Encoding ()).GetString (PlainBytes, 1, PlainBytes[0]); 
    } // DecryptUserPassword

    /// <summary>
    /// Returns a 40 character string containing an encrypted password from a plain text password
    /// </summary>
    /// <param name="ClientId">DB Client Id</param>
    /// <param name="Password">Plain text password</param>
    /// <returns>40 character string containing the encrypted password</returns>
    private static Byte[] EncryptUserPassword (Int32 ClientId, String Password)
    {
      // 39 plain bytes fill 40 cipher bytes exactly, because the default PKCS7 padding adds one
      // byte to reach a multiple of the 8-byte block.
      Byte[] PlainBytes = new Byte[39];          // To avoid recognizing patterns
      Byte[] CipherBytes = new Byte[40];

      // Filler comes from a Random seeded with the client id, so the same password and client
      // always produce the same cipher bytes.
      new Random (ClientId).NextBytes (PlainBytes);
      // A single length byte followed by the UTF-8 bytes means the password must fit in 38 bytes;
      // a longer one makes CopyTo throw.
      PlainBytes[0] = (Byte)System.Text.Encoding.UTF8.GetBytes (Password).Length;

      System.Text.Encoding.UTF8.GetBytes (Password).CopyTo (PlainBytes, 1);

      Byte[] Key = WASDB.Key (ClientId);
      Byte[] InitVector = WASDB.VI (ClientId);

      TripleDES DESCryptoProvider = new TripleDESCryptoServiceProvider ();

      // Non-expandable stream over the fixed 40-byte array, so the ciphertext is written straight
      // into CipherBytes.
      System.IO.MemoryStream EncrDataStream = new System.IO.MemoryStream (CipherBytes, 0, CipherBytes.Length, true);
      CryptoStream DecrDataStream = new CryptoStream (EncrDataStream, DESCryptoProvider.CreateEncryptor (Key, InitVector), CryptoStreamMode.Write);

      DecrDataStream.Write (PlainBytes, 0, PlainBytes.Length);

      // Closing the CryptoStream flushes the final padded block into CipherBytes, so it must close
      // before the memory stream and before the return.
      DecrDataStream.Close ();
      EncrDataStream.Close ();

      return CipherBytes; 
    } // EncryptUserPassword
    
    /// <summary>
    /// Sets 3GS Database users passwords. Passwords are changed in Database server and in local DataSet
    /// </summary>
    /// <param name="ClientId">Client Id</param>
    /// <param name="OldWgRootPwd">Old WgRoot password</param>
    /// <param name="NewWgRootPwd">New WgRoot password</param>
    /// <param name="OldWgGuiPwd">Old WgGui password</param>
    /// <param name="NewWgGuiPwd">New WgGui password</param>
    public static void SetPasswords (Int32 ClientId, 
                                     String OldWgRootPwd, 
                                     String NewWgRootPwd, 
                                     String OldWgGuiPwd, 
                                     String NewWgGuiPwd)
    {
      String UserName;
      DataRow User;
      DataRow[] DbUser;
      SqlCommandBuilder CmdBuilder;
      SqlCommand Cmd;
      SqlConnection Conn;
      String ConnString;
      SqlConnectionStringBuilder ConnBuilder;
      SqlTransaction trx;

      // Starts empty so that a failure before the first login name is set still produces a
      // message.
      UserName = "";

      #region Change Db Server Password
      // Change Db Server password: connect to Db Server and call sp_password
      try
      {
        // Integrated Windows security without a catalog, so sp_password runs with the Windows
        // account's server rights.
        ConnBuilder = new SqlConnectionStringBuilder ();
        ConnBuilder.ConnectTimeout = 30;
        ConnBuilder.DataSource = server_1;
        ConnBuilder.IntegratedSecurity = true;
        ConnString = ConnBuilder.ConnectionString;

        Conn = new SqlConnection (ConnString);
        Conn.Open ();

        // For example, client 7 gives login wgroot_007.
        UserName = "wgroot_" + ClientId.ToString ("000");

        Cmd = new SqlCommand ("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
        // A null password is sent as an empty string.
        Cmd.Parameters.Add ("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? "";
        Cmd.Parameters.Add ("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? "";
        Cmd.Parameters.Add ("@pLoginName", SqlDbType.NVarChar, 128).Value = UserName;
        Cmd.Connection = Conn;
        Cmd.ExecuteNonQuery ();

        Conn.Close ();
      }
      catch (Exception Ex)
      {
        // Each step throws with the login and server, which stops all later steps; changes already
        // made on earlier servers stay in place.
        throw new Exception (UserName + " password not changed (Server: " + server_1 + "). " + Ex.Message);
      }

      // Equal names mean one server, so its login is changed only once.
      if (server_1 != server_2)
      {
        try
        {
          ConnBuilder = new SqlConnectionStringBuilder ();
          ConnBuilder.ConnectTimeout = 30;
          ConnBuilder.DataSource = server_2;
          ConnBuilder.IntegratedSecurity = true;
          ConnString = ConnBuilder.ConnectionString;

          Conn = new SqlConnection (ConnString);
          Conn.Open ();

          UserName = "wgroot_" + ClientId.ToString ("000");

          Cmd = new SqlCommand ("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
          Cmd.Parameters.Add ("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? "";
          Cmd.Parameters.Add ("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? "";
          Cmd.Parameters.Add ("@pLoginName", SqlDbType.NVarChar, 128).Value = UserName;
          Cmd.Connection = Conn;
          Cmd.ExecuteNonQuery ();

          Conn.Close ();
        }
        catch (Exception Ex)
        {
          throw new Exception (UserName + " password not changed (Server: " + server_2 + "). " + Ex.Message);
        }
      }

      // The same pattern is repeated for the GUI login, first on server_1.
      try
      {
        ConnBuilder = new SqlConnectionStringBuilder ();
        ConnBuilder.ConnectTimeout = 30;
        ConnBuilder.DataSource = server_1;
        ConnBuilder.IntegratedSecurity = true;
        ConnString = ConnBuilder.ConnectionString;

        Conn = new SqlConnection (ConnString);
        Conn.Open ();

        UserName = "wggui_" + ClientId.ToString ("000");

        Cmd = new SqlCommand ("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
        Cmd.Parameters.Add ("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? "";
        Cmd.Parameters.Add ("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? "";
        Cmd.Parameters.Add ("@pLoginName", SqlDbType.NVarChar, 128).Value = UserName;
        Cmd.Connection = Conn;
        Cmd.ExecuteNonQuery ();

        Conn.Close ();
      }
      catch (Exception Ex)
      {
        throw new Exception (UserName + " password not changed (Server: " + server_1 + "). " + Ex.Message);
      }

      // The GUI login is changed on the partner only when it is a different server.
      if (server_1 != server_2)
      {
        try
        {
          ConnBuilder = new SqlConnectionStringBuilder ();
          ConnBuilder.ConnectTimeout = 30;
          ConnBuilder.DataSource = server_2;
          ConnBuilder.IntegratedSecurity = true;
          ConnString = ConnBuilder.ConnectionString;

          Conn = new SqlConnection (ConnString);
          Conn.Open ();

          UserName = "wggui_" + ClientId.ToString ("000");

          Cmd = new SqlCommand ("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
          Cmd.Parameters.Add ("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? "";
          Cmd.Parameters.Add ("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? "";
          Cmd.Parameters.Add ("@pLoginName", SqlDbType.NVarChar, 128).Value = UserName;
          Cmd.Connection = Conn;
          Cmd.ExecuteNonQuery ();

          Conn.Close ();
        }
        catch (Exception Ex)
        {
          throw new Exception (UserName + " password not changed (Server: " + server_2 + "). " + Ex.Message);
        }
      }
      #endregion

      #region Check that there are records for Db Server Users and Wg_Gui Users
      UserName = "wgroot_" + ClientId.ToString ("000");

      // Looks up the root user's stored row. The user name is built only from a fixed prefix and
      // digits, so it is safe inside the quoted filter.
      DbUser = ds.Tables[1].Select ("du_username = '" + UserName + "'");
      if (DbUser.Length == 0)
      {
        User = ds.Tables[1].NewRow ();

        User["du_username"] = UserName;
        // A placeholder 40-byte value lets the new row be added with Added state; the encrypted
        // password replaces it below, and Update then inserts the row.
        User["du_password"] = new Byte[40];

        ds.Tables[1].Rows.Add (User);
      }

      UserName = "wggui_" + ClientId.ToString ("000");

      // Repeats the same existence check for the GUI login.
      DbUser = ds.Tables[1].Select ("du_username = '" + UserName + "'");
      if (DbUser.Length == 0)
      {
        User = ds.Tables[1].NewRow ();

        User["du_username"] = UserName;
        User["du_password"] = new Byte[40];

        ds.Tables[1].Rows.Add (User);
      }
      #endregion

      #region Change Db_Users records data
      UserName = "wgroot_" + ClientId.ToString ("000");
      DbUser = ds.Tables[1].Select ("du_username = '" + UserName + "'");
      // Updates only when exactly one row matches; the new cipher bytes mark the row as Modified
      // for the adapter.
      if (DbUser.Length == 1)
      {
        User = DbUser[0];

        User["du_password"] = WASDB.EncryptUserPassword (ClientId, NewWgRootPwd);
      }

      UserName = "wggui_" + ClientId.ToString ("000");
      DbUser = ds.Tables[1].Select ("du_username = '" + UserName + "'");
      if (DbUser.Length == 1)
      {
        User = DbUser[0];

        User["du_password"] = WASDB.EncryptUserPassword (ClientId, NewWgGuiPwd);
      }
      #endregion

      #region Save Db_Users table in Db Server
      try
      {
        ConnBuilder = new SqlConnectionStringBuilder ();
        ConnBuilder.ConnectTimeout = 30;
        ConnBuilder.DataSource = server_1;
        ConnBuilder.FailoverPartner = server_2;
        ConnBuilder.InitialCatalog = "WGDB_" + ClientId.ToString ("000");
        ConnBuilder.IntegratedSecurity = false;
        ConnBuilder.UserID = "wgroot_" + ClientId.ToString ("000");
        // Logs in as root with the new password, so this works only after the server-side change
        // above has succeeded.
        ConnBuilder.Password = NewWgRootPwd;


        ConnString = ConnBuilder.ConnectionString;

        Conn = new SqlConnection (ConnString);

        SqlDataAdapter DataAdap = new SqlDataAdapter ();

        Cmd = new SqlCommand ("SELECT * FROM DB_USERS");
        Cmd.Connection = Conn;
        DataAdap.SelectCommand = Cmd;

        // The command builder derives INSERT and UPDATE from the SELECT, which requires DB_USERS
        // to return a key column.
        CmdBuilder = new SqlCommandBuilder (DataAdap);

        DataAdap.InsertCommand = CmdBuilder.GetInsertCommand ();
        DataAdap.UpdateCommand = CmdBuilder.GetUpdateCommand ();


        Conn.Open ();

        // Commands run on a connection with a pending transaction must have that transaction
        // assigned, so both generated commands are bound to it.
        trx = Conn.BeginTransaction ();

        DataAdap.InsertCommand.Connection = Conn;
        DataAdap.UpdateCommand.Connection = Conn;

        DataAdap.InsertCommand.Transaction = trx;
        DataAdap.UpdateCommand.Transaction = trx;

        // Sends only Added and Modified rows of table 1, and by default the adapter accepts the
        // changes afterwards.
        DataAdap.Update (ds.Tables[1]);

        trx.Commit ();

        Conn.Close ();
      }
      catch (Exception Ex)
      {
        // An error before Commit leaves the server logins changed but the stored passwords
        // unchanged.
        throw new Exception ("Passwords not updated: " + Ex.Message);
      }
      #endregion

    } // SetPasswords

    private static String BuildConnectionString (String UserBaseName)
    {
      String UserName;
      DataRow[] Users;
      String ConnectionString;
      Byte[] EncryptedPassword;

      SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder ();


      // Without both tables (a failed Init) the process logs, waits 5 s and exits, so the return
      // after Exit is not reached.
      if (ds.Tables.Count != 2)
      {
        Logger.Log.Message ("Table Users Not Read");
        Thread.Sleep (5000);
        System.Environment.Exit (0);

        return "";
      }

      // For example, "WGROOT" with client 7 gives "WGROOT_007". DataTable string comparison is
      // case-insensitive by default, so it matches the "wgroot_007" rows written by SetPasswords.
      UserName = UserBaseName + "_" + client_id.ToString ("000");
      Users = ds.Tables[1].Select ("du_username = '" + UserName + "'");


      // An unknown user also ends the process after a 5 s pause.
      if (Users == null || Users.Length == 0)
      {
        Logger.Log.Message ("Table Users, User Not Found: " + UserName);
        Thread.Sleep (5000);
        System.Environment.Exit (0);

        return "";
      }

      // Takes the first matching row's encrypted bytes; a DBNull value would make this cast throw.
      EncryptedPassword = (Byte[])Users[0]["du_password"];

      sb.ConnectTimeout = 30;
      sb.DataSource = server_1;
      sb.FailoverPartner = server_2;

      sb.InitialCatalog = "WGDB_" + client_id.ToString ("000");

      sb.IntegratedSecurity = false;
      sb.UserID = UserName;
      sb.Password = WASDB.DecryptUserPassword (client_id, EncryptedPassword);
      // Unlike the bootstrap connection in Init, this one is pooled with 10 to 500 connections.
      sb.Pooling = true;
      sb.AsynchronousProcessing = true;
      sb.MaxPoolSize = 500;
      sb.MinPoolSize = 10;
      sb.ConnectTimeout = 30;

      ConnectionString = sb.ConnectionString;

      return ConnectionString;
    }

    /// <summary>
    /// Remove blanks and returns of a sql command
    /// </summary>
    /// <param name="Cmd">Command to downsize</param>
    /// <returns>The same command with a shortened text</returns>
    public static SqlCommand DownsizeCommandText (SqlCommand Cmd)
    {
      // Renames parameters to short @pN aliases and squeezes whitespace out of the SQL text. The
      // same command object is changed in place and returned.
      String cmd_to_execute = Cmd.CommandText;
      int idx;
      int last_len;

      if (Cmd.Parameters.Count > 0)
      {
        Object[] parameters = new Object[Cmd.Parameters.Count];
        for (idx = 0; idx < Cmd.Parameters.Count; idx++)
        {
          SqlParameter _param = Cmd.Parameters[idx];
          // The alias comes from the parameter's position in the collection, so the third
          // parameter becomes @p3.
          string _param_alias = "@p" + ((idx + 1).ToString());
          // Prefixing the name length padded to five digits makes the sort order by length first,
          // then by name.
          parameters[idx] = _param.ParameterName.Length.ToString ("00000") + " " + _param.ParameterName + " " + _param_alias;
        }

        Array.Sort (parameters);

        // Walks from the longest name down, so a name such as @pDate2 is replaced before @pDate,
        // which is a prefix of it.
        for (idx = parameters.Length - 1; idx > 0; idx--)
        {
          String[] _fds = ((String)parameters[idx]).Split (new String[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          cmd_to_execute = cmd_to_execute.Replace (_fds[1], _fds[2]);
          // Renames the parameter object so it keeps matching the text just rewritten.
          Cmd.Parameters[_fds[1]].ParameterName = _fds[2];
        }
      }

      // Only CRLF pairs are removed here.
      cmd_to_execute = cmd_to_execute.Replace ("\r\n", "");

      last_len = -1;
      // Repeats until a pass leaves the length unchanged. For example, "a    ,  b" becomes "a  ,
      // b", then "a ,b", then "a,b", and the next pass changes nothing.
      while (last_len != cmd_to_execute.Length)
      {
        last_len = cmd_to_execute.Length;
        cmd_to_execute = cmd_to_execute.Replace ("  ", " ");
        cmd_to_execute = cmd_to_execute.Replace (" ,", ",");
        cmd_to_execute = cmd_to_execute.Replace (", ", ",");
        cmd_to_execute = cmd_to_execute.Replace (" )", ")");
        cmd_to_execute = cmd_to_execute.Replace ("( ", "(");
      }
      cmd_to_execute = cmd_to_execute.Trim ();

      Cmd.CommandText = cmd_to_execute;

      return Cmd;
    } // DownsizeCommandText

    #region TIMESOURCE

    /// <summary>
    /// Connect as username according connection string in service configuration
    /// </summary>
    /// <param name="UserBaseName">Base name of the database user</param>
    public static void ConnectAs (String UserBaseName)
    {
      // Only the exact name "WGROOT" triggers schema validation; a failure logs, waits 5 s and
      // ends the process.
      if (UserBaseName == "WGROOT" && !ValidateDbVersion ())
      {
        Logger.Log.Error ("Database version could not be validated. Application will stop");
        Logger.Log.Error ("Stopping ...");
        Logger.Log.Error ("");

        Thread.Sleep (5000);

        System.Environment.Exit (0);

        return;
      }

      m_connection_string = BuildConnectionString (UserBaseName);

      // The worker threads already read m_connection_string on each pass, so they are not
      // restarted.
      if (m_threads_started)
      {
        return;
      }
      m_threads_started = true;

      Thread thread = new Thread (new ThreadStart (ConnectionThread));
      // Background threads do not keep the process alive; their endless loops end when the process
      // exits.
      thread.IsBackground = true;
      thread.Start ();

      Thread thread_application_version = new Thread (new ThreadStart (ApplicationVersionThread));
      thread_application_version.IsBackground = true;
      thread_application_version.Start ();
    } // ConnectAs

    /// <summary>
    /// Close SQL connection
    /// </summary>
    /// <param name="SqlConn">Sql Connection</param>
    public static void Close (SqlConnection SqlConn)
    {
      // Ignores null, swallows Close errors and always disposes the connection.
      if (SqlConn == null)
      {
        return;
      }

      try
      {
        SqlConn.Close ();
      }
      catch
      {
      }

      SqlConn.Dispose ();
    } // Close

    /// <summary>
    /// Commit an SQLTransaction
    /// </summary>
    /// <param name="SqlTrx">Sql Transaction</param>
    public static void CommitTransaction (SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        return;
      }

      try
      {
        // A failed commit still disposes the transaction, and the bare throw rethrows the original
        // exception with its stack.
        SqlTrx.Commit ();
      }
      catch
      {
        SqlTrx.Dispose ();
        throw;
      }

      SqlTrx.Dispose ();

    } // CommitTransaction

    /// <summary>
    /// Rollback an SQLTransaction
    /// </summary>
    /// <param name="SqlTrx">Sql Transaction</param>
    public static void RollbackTransaction (SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        return;
      }

      try
      {
        // Rollback errors are swallowed, so this can be called on a transaction that is already
        // finished or broken.
        SqlTrx.Rollback ();
      }
      catch
      {
      }

      SqlTrx.Dispose ();
    } // RollbackTransaction

    /// <summary>
    /// Returns an SqlConnection opened
    /// </summary>
    /// <returns>SqlConnection: Open SQL connection</returns>
    public static SqlConnection Connection ()
    {
      // Makes up to two attempts. A failed first attempt clears the pool and retries; a failed
      // second attempt returns the unopened connection. Callers must check State before using the
      // result.
      int max_conn_tries = 2;

      for (int idx = 0; idx < max_conn_tries; idx++)
      {
        try
        {
          SqlConnection _sql_conn = new SqlConnection (m_connection_string);

          if (_sql_conn == null)
          {
            continue;
          }

          try
          {
            // Open failures are swallowed here, and the State check below decides the outcome.
            _sql_conn.Open ();
          }
          catch
          {
          }

          if (_sql_conn.State == ConnectionState.Open)
          {
            return _sql_conn;
          }

          Logger.Log.Message ("*");
          Logger.Log.Message ("* Connection State: " + _sql_conn.State.ToString () + " -> Connection Pool cleared.");
          Logger.Log.Message ("*");

          // Clears this connection string's pool so the next attempt opens a new physical
          // connection rather than reusing a broken one.
          SqlConnection.ClearPool (_sql_conn);

          // On the second attempt the closed connection is returned instead of retrying again.
          if (idx >= 1)
          {
            Logger.Log.Error ("Unable to return an open connection.");
            return _sql_conn;
          }

          try
          {
            _sql_conn.Close ();
          }
          catch
          {
          }

          _sql_conn.Dispose ();
          _sql_conn = null;
        }
        catch (Exception ex)
        {
          Logger.Log.Exception (ex);
        }
      }

      // Reached only when both attempts threw, for example from the constructor on a malformed
      // connection string.
      Logger.Log.Error("Unable to return an open connection after " + max_conn_tries.ToString() + " tries.");

      return new SqlConnection (m_connection_string);
    }

    private static Boolean IsConnected(SqlConnection SqlConn)
    {
      if (SqlConn == null)
      {
        return false;
      }
      if (SqlConn.State != ConnectionState.Open)
      {
        return false;
      }

      try
      {
        // A SELECT 1 round trip catches a connection that still reports Open but can no longer
        // reach the server.
        using (SqlCommand _sql_command = SqlConn.CreateCommand())
        {
          _sql_command.CommandText = "SELECT 1";
          _sql_command.ExecuteScalar();

          return true;
        }
      }
      catch
      {
        return false;
      }
    }
    public static SqlConnection Reconnect(SqlConnection SqlConn)
    {
      // The caller must use the returned object, because a dead connection is disposed and a
      // different one is returned.
      if (IsConnected(SqlConn))
      {
        return SqlConn;
      }

      if (SqlConn != null)
      {
        try
        {
          SqlConn.Close();
        }
        catch
        {
        }

        SqlConn.Dispose();
        SqlConn = null;
      }

      return Connection();
    }
    /// <summary>
    /// Periodically updates the application record in the database.
    /// </summary>
    private static void ApplicationVersionThread ()
    {
      // Starts at 0 so the first update runs immediately, then waits 1 s after a failure and 3 s
      // after a success.
      int _sleep;

      _sleep = 0;

      while (true)
      {
        Thread.Sleep (_sleep);

        _sleep = 1000;

        try
        {
          using (SqlConnection _sql_conn = Connection ())
          {
            if (_sql_conn.State != ConnectionState.Open)
            {
              // The continue still disposes the connection through the using block before the next
              // 1 s sleep.
              continue;
            }

            UpdateApplicationVersionRecord (_sql_conn);

            _sleep = 3000;

            // For "BralaviaASGUI" the counter rises on each successful pass, and
            // CheckCurrentSession runs when it exceeds 1. Starting from 0, the first check happens
            // on the third pass and then on every second pass.
            if (app_name == "BralaviaASGUI")
            {
               if (m_times_to_update > 1)
               {
                  Users_Database.CheckCurrentSession (app_name);
                  m_times_to_update = 0;
               }
               m_times_to_update++;
            }
         } // using
       }
        catch
        {
      } // catch
      } // while
    } // ApplicationVersionThread

    /// <summary>
    /// Thread to check database connection with user defined.
    /// </summary>
    private static void ConnectionThread ()
    {
      // Local copies are compared with the shared fields at the end of each pass, so subscribers
      // are told only about changes.
      ConnectionState _conn_state;
      // Declared outside the loop, so a failed poll keeps the last data source and only the state
      // change is reported.
      String _data_source = "";
      String _database = "";

      DateTime _server_datetime;
      Int32 _last_ticks;

      _conn_state = ConnectionState.Connecting;

      Logger.Log.Message ("DATABASE ==> INITIAL STATUS: CONNECTING ...");

      _server_datetime = DateTime.MinValue;

      int _sleep = 0;
      // Starts 15 minutes in the past so that the first successful poll goes straight into the
      // clock sync check.
      _last_ticks = Environment.TickCount - 15 * 60 * 1000;

      while (true)
      {
        Thread.Sleep (_sleep);

        _sleep = 1000;

        // Reset on every pass; only a successful GETDATE sets it from the connection.
        _conn_state = ConnectionState.Connecting;

        //Connect

        try
        {
          using (SqlConnection _sql_conn = Connection ())
          {
            using (SqlCommand _sql_command = _sql_conn.CreateCommand ())
            {
              _sql_command.CommandText = "SELECT GETDATE()";
              try
              {
                // If Connection handed back a closed connection, this throws; the inner catch
                // leaves the state as Connecting, which becomes Closed below.
                _server_datetime = (DateTime)_sql_command.ExecuteScalar ();
                // Stores local minus server time for Now. For example, server 12:00:00 with local
                // 12:00:02 gives a 2 s offset.
                m_timespan = DateTime.Now.Subtract (_server_datetime);

                _conn_state = _sql_conn.State;
                _data_source = _sql_conn.DataSource;
                _database = _sql_conn.Database;

                // Runs the sync check once the elapsed count from GetElapsedTicks reaches 900000,
                // which is 15 minutes of TickCount milliseconds.
                if (Utilities.Tools.GetElapsedTicks (_last_ticks) >= (15 * 60 * 1000))
                {
                  _last_ticks = Environment.TickCount;

                  try
                  {
                    // DB connection and setting OK. Synchronize system datetime on cashier.
                    if (app_name == "CASHIER")
                    {
                      Win32SystemTime _local_time;
                      Boolean _service_is_running;

                      _local_time = Win32SystemTime.Create (_server_datetime);

                      using (System.Security.Principal.WindowsIdentity _identity = System.Security.Principal.WindowsIdentity.GetCurrent ())
                      {
                        // Sets the machine clock only for the "CASHIER" application, and only when
                        // the process runs in the Administrator role.
                        _service_is_running = new System.Security.Principal.WindowsPrincipal (_identity).IsInRole (System.Security.Principal.WindowsBuiltInRole.Administrator);
                      }

                      if (_service_is_running)
                      {
                        // Uses the server time read on this pass, converted through
                        // Win32SystemTime.
                        if (!Win32SystemTime.SetLocalTime (ref _local_time))
                        {
                          Logger.Log.Error ("Win32SystemTime.SetLocalTime failed!");
                        }
                      }
                    }
                  }
                  catch
                  {
                  }
                }
              }
              catch
              {
              } // catch
            } // using


            // Close connection
            if (_sql_conn != null)
            {
              try
              {
                _sql_conn.Close ();
              }
              catch
              {
              }
            }
          } // using
        }
        catch
        {
        } // catch

        // Any state other than Open becomes Closed, so after the first pass subscribers only see
        // Open or Closed.
        if (_conn_state != ConnectionState.Open)
        {
          _conn_state = ConnectionState.Closed;
        }

        // A data source change with the same state also counts, as when the failover partner takes
        // over.
        if (_conn_state != m_conn_state || _data_source != m_data_source)
        {
          if (m_data_source != _data_source)
          {
            // The fail-over line is written only when a previous source existed; on the first
            // connection m_data_source is still "".
            if (m_data_source != "")
            {
              Logger.Log.Message ("*");
              Logger.Log.Message ("* FAIL OVER: " + m_data_source);
            }
            Logger.Log.Message ("*");
            Logger.Log.Message ("* Connected to DataSource: " + _data_source + " (" + _database + ")");
            Logger.Log.Message ("*");
          }

          m_data_source = _data_source;
          m_conn_state = _conn_state;

          Logger.Log.Message ("DATABASE ==> CHANGE STATUS: " + m_conn_state.ToString ().ToUpper ());
          Logger.Log.Message ("");

          // The event is raised on this background thread and handler exceptions are swallowed; a
          // Windows Forms handler has to marshal to its UI thread itself.
          if (OnStatusChanged != null)
          {
            try
            {
              OnStatusChanged ();
            }
            catch
            {
            }
          }
        }

        // Polls every 3 s while open and every 1 s otherwise.
        if (m_conn_state == ConnectionState.Open)
        {
          _sleep = 3000;
        }

      }  // While
    }


    /// <summary>
    /// Do database Transaction
    /// </summary>
    /// <param name="Function">Function that will be executed in the transaction</param>
    public static Boolean TRANSACTION (DbFunction Function)
    {
      // Commits only when Function returns true. It returns false without calling Function when no
      // open connection or transaction can be obtained.
      SqlConnection sql_conn = null;
      SqlTransaction sql_trx = null;

      try
      {
        sql_conn = Connection ();
        if (sql_conn == null)
        {
          return false;
        }

        if (sql_conn.State != ConnectionState.Open)
        {
          return false;
        }

        sql_trx = sql_conn.BeginTransaction ();
        if (sql_trx == null)
        {
          return false;
        }

        // Function receives the live transaction and must run its commands on it; returning false
        // leaves the work for the rollback below.
        if (Function (sql_trx))
        {
          sql_trx.Commit ();
          return true;
        }

        return false;
      }
      catch (Exception e)
      {
        Logger.Log.Exception (e);
        return false;
      }
      finally
      {
        if (sql_trx != null)
        {
          // After a commit the transaction's Connection is null, so only uncommitted work (a false
          // result or an exception) is rolled back.
          if (sql_trx.Connection != null)
          {
            try
            {
              sql_trx.Rollback ();
            }
            catch
            {
            }
          }

          sql_trx.Dispose ();
          sql_trx = null;
        }

        if (sql_conn != null)
        {
          try
          {
            sql_conn.Close ();
          }
          catch
          {
          }

          sql_conn.Dispose ();
          sql_conn = null;
        }
      }
    } // TRANSACTION

    #endregion

    #region DB Update Versions

    /// <summary>
    /// Validates Db version
    /// </summary>
    /// <returns>True if the database has the expected version</returns>
    private static Boolean ValidateDbVersion ()
    {
      // Ensures the found/expected message is logged only once, even across several upgrade steps.
      Boolean first_time = true;
      string connection_string;

      connection_string = BuildConnectionString ("WGROOT");

      SqlConnection _sql_conn = new SqlConnection (connection_string);
      if (_sql_conn == null)
      {
        return false;
      }

      SqlTransaction _sql_trx = null;
      try
      {
        _sql_conn.Open ();

        if (_sql_conn.State != ConnectionState.Open)
        {
          Logger.Log.Error ("Unable to open connection for user: WGROOT");

          return false;
        }

        // Every version bump and upgrade script runs in this single transaction, so either all of
        // them commit or none do.
        _sql_trx = _sql_conn.BeginTransaction ();

        while (true)
        {
          String _sql_txt;
          Int32 _local_build_id;
          Int32 _rows;

          _sql_txt = "SELECT DB_COMMON_BUILD_ID FROM DB_VERSION";
          // Reads the first row's build id; an empty table or NULL makes the cast throw, which is
          // logged and returns false.
          _local_build_id = (Int32)new SqlCommand (_sql_txt, _sql_trx.Connection, _sql_trx).ExecuteScalar ();

          found_db_version = _local_build_id;

          // Commits all steps applied so far once the target is reached.
          if (_local_build_id == WASDB.expected_db_version)
          {
            _sql_trx.Commit ();
            return true;
          }

          // A database newer than this code is rejected and nothing is changed.
          if (_local_build_id > WASDB.expected_db_version)
          {
            Logger.Log.Error ("DB Version Found/Expected mismatch: " + _local_build_id.ToString () + "/" + WASDB.expected_db_version.ToString ());

            _sql_trx.Rollback ();
            return false;
          }

          if (first_time)
          {
            first_time = false;
            Logger.Log.Message ("DB Version Found/Expected: " + _local_build_id.ToString () + "/" + WASDB.expected_db_version.ToString ());
            Logger.Log.Message ("Updating ...");
          }

          _sql_txt = "";
          _sql_txt += " UPDATE   DB_VERSION ";
          _sql_txt += "    SET   DB_COMMON_BUILD_ID = @p1 + 1 ";
          _sql_txt += "        , DB_UPDATED         = GETDATE () ";
          // The WHERE on the old value makes the bump apply only to a row that still holds the
          // value just read.
          _sql_txt += "  WHERE   DB_COMMON_BUILD_ID = @p1 ";

          SqlCommand _cmd = new SqlCommand (_sql_txt, _sql_trx.Connection, _sql_trx);
          _cmd.Parameters.Add ("@p1", SqlDbType.Int, 4, "DB_COMMON_BUILD_ID").Value = _local_build_id;
          _rows = _cmd.ExecuteNonQuery ();
          // When the count is not exactly one, the loop re-reads the build id instead of running a
          // script.
          if (_rows == 1)
          {
            Logger.Log.Message ("Updating DB to version: " + (_local_build_id + 1).ToString ());

            // For example, build id 1 is bumped to 2, then Update(1, 2) runs its script, and the
            // next pass re-reads 2. A step with no script returns false, which breaks the loop and
            // rolls back every bump.
            if (!WASDB.Update (_local_build_id, _local_build_id + 1, _sql_trx))
            {
              break;
            }

            continue;
          }
        }

        _sql_trx.Rollback ();

        return false;
      }
      catch (Exception ex)
      {
        Logger.Log.Exception (ex);

        return false;
      }
      finally
      {
        if (_sql_trx != null)
        {
          // Commit and Rollback clear the transaction's Connection, so only a transaction still
          // pending after an exception is rolled back here.
          if (_sql_trx.Connection != null)
          {
            _sql_trx.Rollback ();
          }
        }

        if (_sql_conn != null)
        {
          _sql_conn.Close ();
        }
      }
    } // ValidateDbVersion

    /// <summary>
    /// Updates Db structure
    /// </summary>
    /// <param name="OldDbVersion">Current version</param>
    /// <param name="NewDbVersion">Target version</param>
    /// <param name="SqlTrx">Sql Transaction</param>
    /// <returns>True if the update succeeded</returns>
    private static Boolean Update (Int32 OldDbVersion, Int32 NewDbVersion, SqlTransaction SqlTrx)
    {
      try
      {
        // Accepts only single-step upgrades; Update(1, 3), for example, returns false.
        if (OldDbVersion != NewDbVersion - 1)
        {
          return false;
        }

        // Only versions with a case here can be upgraded; any other old version returns false.
        switch (OldDbVersion)
        {
          case 1:
            return Update_0001_to_0002 (SqlTrx);

          case 100:
            return Update_0100_to_0101 (SqlTrx);
        }

        return false;
      }
      catch (Exception ex)
      {
        Logger.Log.Exception (ex);
        return false;
      }
    } // Update

    #region UPDATE SCRIPTS

    /// <summary>
    /// Update database from version 0001 to 0002. Add "Play" parameters.
    /// </summary>
    /// <param name="SqlTrx">Sql Transaction</param>
    /// <returns>True if the update succeeded</returns>
    static private Boolean Update_0001_to_0002 (SqlTransaction SqlTrx)
    {
      StringBuilder _string_builder;

      _string_builder = new StringBuilder ();

      // Four INSERT statements run as one batch; the parameter values are stored as text.
      _string_builder.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'MinimumPlayers',        '2' );     ");
      _string_builder.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'WaitForMinimumPlayers', '1000' );  ");
      _string_builder.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'ActivityTimeout',       '10000' ); ");
      _string_builder.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'ActivityDueToCardIn',   '0' );     ");

      SqlCommand _cmd = new SqlCommand (_string_builder.ToString (), SqlTrx.Connection, SqlTrx);
      try
      {
        // The batch's affected-row count is the sum over the four INSERTs, so anything other than
        // 4 fails and the caller rolls back.
        if (_cmd.ExecuteNonQuery () != 4) { return false; }
      }
      catch (Exception _ex)
      {
        Logger.Log.Exception (_ex);

        return false;
      }

      return true;
    } // Update_0001_to_0002

    /// <summary>
    /// Update database from version 0100 to 0101. Modifies c2_jackpot_parameters table.
    /// </summary>
    /// <param name="SqlTrx">Sql Transaction</param>
    /// <returns>True if the update succeeded</returns>
    private static Boolean Update_0100_to_0101 (SqlTransaction SqlTrx)
    {
      StringBuilder _string_builder;

      _string_builder = new StringBuilder ();

      // Adds the new columns with defaults, so existing rows get values for the NOT NULL columns.
      _string_builder.AppendLine ("ALTER TABLE dbo.c2_jackpot_parameters ADD\t");
      _string_builder.AppendLine ("\tc2jp_block_mode int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_block_mode DEFAULT ((0)),\t");
      _string_builder.AppendLine ("\tc2jp_block_interval int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_block_interval DEFAULT ((300)),\t");
      _string_builder.AppendLine ("\tc2jp_animation_interval int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_animation_interval DEFAULT ((15)),\t");
      _string_builder.AppendLine ("\tc2jp_recent_interval int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_recent_interval DEFAULT ((3600)),\t");
      _string_builder.AppendLine ("\tc2jp_promo_message1 varchar(MAX) NULL,\t");
      _string_builder.AppendLine ("\tc2jp_promo_message2 varchar(MAX) NULL,\t");
      _string_builder.AppendLine ("\tc2jp_promo_message3 varchar(MAX) NULL,\t");
      _string_builder.AppendLine ("\tc2jp_block_min_amount money NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_block_min_amount DEFAULT ((0))\t;");
      _string_builder.AppendLine (" INSERT INTO [dbo].[general_params] ([gp_group_key], [gp_subject_key], [gp_key_value] ) VALUES ('Class II','Severity','0') ;");

      SqlCommand _cmd = new SqlCommand (_string_builder.ToString (), SqlTrx.Connection, SqlTrx);
      try
      {
        // The ALTER adds no affected rows, so the expected count of 1 comes from the single
        // INSERT.
        if (_cmd.ExecuteNonQuery () != 1) { return false; }
      }
      catch (Exception _ex)
      {
        Logger.Log.Exception (_ex);

        return false;
      }

      return true;
    } // Update_0100_to_0101


    #endregion

    #endregion

    private static void UpdateApplicationVersionRecord (SqlConnection Conn)
    {
      String _sql_txt;
      String _sql_txt_insert;
      SqlCommand _cmd;

      String _login_name;
      String _os_user_name;
      String _ip_address;

      try
      {
        _os_user_name = System.Environment.UserName;
        // An empty OS user name is stored as "Unknown".
        if (_os_user_name == "")
        {
          _os_user_name = "Unknown";
        }

        _ip_address = DNSUtility.GetFirstIP ().ToString();

        // Matches the row by application name and machine; if the subquery finds more than one row
        // it raises a SqlException, which is logged as a warning below.
        _sql_txt = "UPDATE   APPLICATIONS " +
                     "   SET   APP_IP_ADDRESS  = @pIPAdress " +
                         ", APP_OS_USERNAME = @pOSUserName " +
                         ", APP_LOGIN_NAME  = @pLoginName " +
                         ", APP_VERSION     = @pVersion " +
                         ", APP_LAST_ACCESS = GETDATE () " +
                     " WHERE   APP_ID = ( SELECT   APP_ID " +
                                        "   FROM   APPLICATIONS " +
                                        "  WHERE   APP_NAME        = @pApplication " +
                                        "    AND   APP_MACHINE     = @pMachine " +
                                        " ) ";
        _sql_txt_insert = "INSERT INTO APPLICATIONS " +
                          "        ( APP_IP_ADDRESS " +
                          "        , APP_OS_USERNAME " +
                          "        , APP_LOGIN_NAME " +
                          "        , APP_VERSION " +
                          "        , APP_LAST_ACCESS " +
                          "        , APP_NAME " +
                          "        , APP_MACHINE " +
                          "        , APP_ALIAS " +
                          "        )  VALUES ( @pIPAdress " +
                          "        , @pOSUserName " +
                          "        , @pLoginName " +
                          "        , @pVersion " +
                          "        , GETDATE () " +
                          "        , @pApplication " +
                          "        , @pMachine " +
                          "        , @pAlias " +
                          "        ) ";

        _login_name = login_name;

        // One parameter set serves both statements; @pAlias is used only by the INSERT.
        _cmd = new SqlCommand (_sql_txt);
        _cmd.Connection = Conn;
        _cmd.Parameters.Add ("@pApplication", SqlDbType.NVarChar, 50).Value = app_name;
        _cmd.Parameters.Add ("@pVersion", SqlDbType.NVarChar, 50).Value = app_version;
        _cmd.Parameters.Add ("@pIPAdress", SqlDbType.NVarChar, 50).Value = _ip_address;
        _cmd.Parameters.Add ("@pOSUserName", SqlDbType.NVarChar, 50).Value = _os_user_name;
        _cmd.Parameters.Add ("@pLoginName", SqlDbType.NVarChar, 50).Value = _login_name;
        _cmd.Parameters.Add ("@pMachine", SqlDbType.NVarChar, 50).Value = System.Environment.MachineName;
        _cmd.Parameters.Add ("@pAlias", SqlDbType.NVarChar, 50).Value = System.Environment.MachineName;

        // Exactly one updated row means the record exists; otherwise a new row is inserted with
        // the machine name as alias.
        if (_cmd.ExecuteNonQuery () == 1)
        {
          return;
        }

        _cmd.CommandText = _sql_txt_insert;

        _cmd.ExecuteNonQuery ();
      }
      catch (System.Data.SqlClient.SqlException _ex)
      {
        // SqlClient reports a timeout as number -2; timeouts are not logged, and the next pass
        // simply tries again.
        if (_ex.Number != -2)
        {
          Logger.Log.Warning (" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Logger.Log.Exception (_ex);
      }
    } // UpdateApplicationVersionRecord

    /// <summary>
    /// Returns a copy of the command whose parameters are declared as local variables.
    /// </summary>
    /// <param name="SqlCmd">Source command</param>
    /// <returns>Command with variable declarations prepended</returns>
    public static SqlCommand ParametersToVariables (SqlCommand SqlCmd)
    {
      // A command without parameters is returned as is, not cloned.
      if (SqlCmd.Parameters.Count == 0)
      {
        return SqlCmd;
      }

      SqlCommand SqlCmd2;
      String DeclaresVar;
      String SetsVar;
      String ParamNameNew;

      DeclaresVar = "";
      SetsVar = "";

      SqlCmd2 = SqlCmd.Clone ();

      foreach (System.Data.SqlClient.SqlParameter SqlPrm in SqlCmd2.Parameters)
      {
        // For example, @pId of type Int produces "DECLARE @pId AS Int" and "SET @pId = @pId_X",
        // and the parameter itself is renamed @pId_X. The SQL body can then keep using @pId as a
        // local variable.
        ParamNameNew = SqlPrm.ParameterName + "_X";

        DeclaresVar += "DECLARE " + SqlPrm.ParameterName + " AS " + WASDB.SqlParameterType (SqlPrm.SqlDbType) + System.Environment.NewLine;
        SetsVar += "SET " + SqlPrm.ParameterName + " = " + ParamNameNew + System.Environment.NewLine;

        SqlPrm.ParameterName = ParamNameNew;
      }

      // Declarations come first, then the assignments, then the original text.
      SqlCmd2.CommandText = DeclaresVar + System.Environment.NewLine + SetsVar + System.Environment.NewLine + SqlCmd2.CommandText;

      return SqlCmd2;
    } // ParametersToVariables

    /// <summary>
    /// Returns the SQL type name of a supported parameter type.
    /// </summary>
    /// <param name="SqlDbType">Parameter type</param>
    /// <returns>SQL type name</returns>
    private static String SqlParameterType (SqlDbType SqlDbType)
    {
      switch (SqlDbType)
      {
        case SqlDbType.BigInt:
        case SqlDbType.DateTime:
        case SqlDbType.Int:

          // The enum name is used as the T-SQL type name, which works for BigInt, DateTime and
          // Int.
          return SqlDbType.ToString ();
      }

      // Any other type throws, which stops ParametersToVariables partway through.
      throw new Exception ("ParametersToVariables: Can't convert sql parameter type: " + SqlDbType.ToString ());
    } // SqlParameterType

    /// <summary>
    /// Checks whether any drive of the SQL Server has 1024 MB or less of free space.
    /// </summary>
    /// <param name="LowLevelDisk">True when a drive is low on space</param>
    /// <returns>True if the check could be done</returns>
    private static Boolean CheckSqlServerFreeDiskSpace(out Boolean LowLevelDisk)
    {
      // Returns true when the check ran and false when any step failed; LowLevelDisk is meaningful
      // only on a true result.
      LowLevelDisk = false;

      try
      {
        using (SqlConnection _sql_conn = Connection())
        {
          // xp_fixeddrives returns one row per drive, with the free megabytes in column 1.
          using (SqlCommand _sql_cmd = new SqlCommand("EXEC MASTER.dbo.xp_fixeddrives", _sql_conn))
          {
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                if (!_sql_reader.IsDBNull(1))
                {
                  // Stops at the first drive with 1024 MB or less; a drive with 900 MB free, for
                  // example, sets LowLevelDisk.
                  if (_sql_reader.GetInt32(1) <= 1024)
                  {
                    LowLevelDisk = true;
                    return true;
                  }
                }
              }

              return true;
            }
          }
        }
      }
      catch
      {
      }

      // Reached when the connection was not open or the procedure failed, since those errors are
      // swallowed above.
      return false;
    } // CheckSqlServerFreeDiskSpace
  }
}
