/*
 * Static gateway to a client's SQL Server database. Init reads the version and user tables through
 * a fixed public login. ConnectAs can validate and upgrade the schema, then builds a pooled
 * connection string from a decrypted stored password and starts two background threads. Callers
 * get connections from Connection or Reconnect, or run work in TRANSACTION, which commits only
 * when their delegate returns true. One thread polls the server to track connection state,
 * failover and the clock offset behind Now; the other keeps this machine's APPLICATIONS row
 * current. Init must run before ConnectAs, and ConnectAs before Connection, because each relies on
 * static state stored by the step before.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Threading;

namespace WELVOLIA.Common
{
  /// <summary>
  /// All state lives in static fields, so a process works against one client database and one
  /// server pair at a time.
  /// </summary>
  public static class WASDB
  {
    #region Members

    /// <summary>
    /// Client number from Init; BuildConnectionString formats it as three digits to form the
    /// catalog and login names.
    /// </summary>
    static int client_id;
    /// <summary>
    /// Primary server; used as DataSource in every connection string built here.
    /// </summary>
    static String server_1;
    /// <summary>
    /// Failover partner for pooled connections; SetPasswords also changes the logins here when it
    /// differs from server_1.
    /// </summary>
    static String server_2;
    /// <summary>
    /// Filled by Init with two tables: Tables[0] holds DB_VERSION rows (newest first) and Tables[1]
    /// holds DB_USERS. ClientId, SetPasswords and BuildConnectionString index into these positions
    /// directly.
    /// </summary>
    static DataSet ds;
    /// <summary>
    /// Created fresh by each call to Init.
    /// </summary>
    static ReaderWriterLock db_lock;

    // CurrentLevel = 100
    static int expected_db_version = 100;
    /// <summary>
    /// Last DB_COMMON_BUILD_ID read by ValidateDbVersion; exposed through CommonBuildId and stays 0
    /// until a WGROOT ConnectAs runs the check.
    /// </summary>
    static int found_db_version = 0;

    // Server Time = Now () - m_timespan
    static TimeSpan m_timespan = new TimeSpan ();

    /// <summary>
    /// Compared against fixed names to decide whether to sync the local clock, record user login
    /// state or check the current session; set through SetApplication.
    /// </summary>
    static String app_name = "UNKNOWN";
    /// <summary>
    /// Written to APP_VERSION by UpdateApplicationVersionRecord.
    /// </summary>
    static String app_version = "00.000";
    /// <summary>
    /// Reset to "&lt;None&gt;" by SetUserLoggedOff and written to APP_LOGIN_NAME on each
    /// application record update.
    /// </summary>
    static String login_name = "<None>";
    /// <summary>
    /// Counts successful application-record cycles between session checks in
    /// ApplicationVersionThread.
    /// </summary>
    static int m_times_to_update = 0;

    /// <summary>
    /// 900000 ms is 15 minutes between clock synchronisations in ConnectionThread.
    /// </summary>
    const int WIN_CLOCK_CHECKING_INTERVAL_MILLISECONDS = 900000;

    #endregion // Members

    #region Properties

    /// <summary>
    /// Raised from the ConnectionThread background thread, not the caller's thread, whenever state
    /// or data source changes; exceptions thrown by handlers are swallowed.
    /// </summary>
    public static event StatusChangedHandler OnStatusChanged;
    public delegate void StatusChangedHandler ();

    // Server Time
    public static DateTime Now
    {
      get
      {
        // m_timespan is local minus server time, so subtracting it from the local clock yields the
        // server's clock. It stays zero until ConnectionThread completes its first query.
        return DateTime.Now.Subtract (m_timespan);
      }
    }

    /// <summary>
    /// Server name reported by the last successful poll; empty until the first one, which
    /// ConnectionThread uses to tell a first connection from a failover.
    /// </summary>
    static String m_data_source = "";
    /// <summary>
    /// Starts as Connecting and is afterwards only Open or Closed, because ConnectionThread folds
    /// every other state into Closed.
    /// </summary>
    static ConnectionState m_conn_state = ConnectionState.Connecting;

    public static ConnectionState ConnectionState
    {
      get
      {
        return m_conn_state;
      }
    }
    public static String DataSource
    {
      get
      {
        return m_data_source;
      }
    }

    static Boolean db_initialized = false;
    static String db_catalog = "";

    /// <summary>
    /// Database Catalog used in the current connection
    /// </summary>
    public static String DatabaseCatalog
    {
      get
      {
        return db_catalog;
      }
      set
      {
        db_catalog = value;
      }
    }

    /// <summary>
    /// ClientID of the database connected
    /// </summary>
    public static Int32 ClientId
    {
      get
      {
        // Reads the first DB_VERSION row loaded by Init, the most recent one because of ORDER BY
        // db_updated DESC; throws if Init did not load any rows.
        return (Int32)ds.Tables[0].Rows[0]["db_client_id"];
      }
    }

    /// <summary>
    /// Cached result of the last successful GetDatabaseVersion; returned again when the DB_VERSION
    /// query fails.
    /// </summary>
    static String m_db_version = "00.000.000";
    /// <summary>
    /// Builds "client.release.interfaceRelease" from two tables, opening a separate connection for
    /// each. For client 7, release 12 and interface release 5 the result is "7.012.005". Requires
    /// ConnectAs to have set the connection string used by Connection.
    /// </summary>
    public static String GetDatabaseVersion ()
    {
      SqlConnection _db_conn;
      String _str_sql;
      DataSet _ds;

      _db_conn = null;

      String _release;
      String _full_version;

      _release = "";
      _full_version = "";

      _str_sql = "";
      _str_sql += "SELECT   * ";
      _str_sql += "  FROM   DB_VERSION_INTERFACE_3GS ";
      _str_sql += " ORDER   BY DB_UPDATED DESC ";

      try
      {
        // Connection may hand back a connection that is not open; Fill then throws and the catch
        // supplies the default release.
        _db_conn = WASDB.Connection ();

        _ds = new DataSet ();

        new SqlDataAdapter (_str_sql, _db_conn).Fill (_ds);

        // Only the newest interface row matters; ToString("000") pads the release, so 5 becomes
        // "005".
        _release = ((Int32)_ds.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString ("000");
      }
      catch
      {
        // A missing table or empty result still yields a three-digit release, so the version
        // string keeps its shape.
        _release = "000";
      }
      finally
      {
        if (_db_conn != null)
        {
          _db_conn.Close ();
          _db_conn = null;
        }
      }

      _str_sql = "";
      _str_sql += "SELECT   * ";
      _str_sql += "  FROM   DB_VERSION ";
      _str_sql += " ORDER   BY DB_UPDATED DESC ";

      try
      {
        _db_conn = WASDB.Connection ();

        _ds = new DataSet ();

        new SqlDataAdapter (_str_sql, _db_conn).Fill (_ds);

        // Client id is not padded while release ids are, so client 7 and release 12 give "7.012."
        // before the interface release.
        _full_version = ((Int32)_ds.Tables[0].Rows[0]["DB_CLIENT_ID"]).ToString ()
                      + "."
                      + ((Int32)_ds.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString ("000")
                      + "."
                      + _release;
      }
      catch
      {
        // On failure the previous cached value is returned, initially "00.000.000", rather than a
        // partial string.
        _full_version = m_db_version;
      }
      finally
      {
        if (_db_conn != null)
        {
          _db_conn.Close ();
          _db_conn = null;
        }
      }

      m_db_version = _full_version;

      return _full_version;

    }

    public static int CommonBuildId
    {
      get
      {
        return found_db_version;
      }
    }

    public static Boolean Initialized
    {
      get
      {
        return db_initialized;
      }
    }

    #endregion // Properties

    #region Public Methods

    /// <summary>
    /// Init the main environment params 
    /// </summary>
    public static void Init (int ClientId, String DbServer1, String DbServer2)
    {
      // Each call resets db_initialized and replaces the cached DataSet and lock, so a failed
      // re-Init leaves Initialized false.
      client_id = ClientId;
      server_1 = DbServer1;
      server_2 = DbServer2;
      db_initialized = false;

      WASDB.ds = new DataSet ();

      // Create a new ReaderWriter lock.
      WASDB.db_lock = new ReaderWriterLock ();

      SqlConnectionStringBuilder _conn_sb = new SqlConnectionStringBuilder ();
      _conn_sb.ConnectTimeout = 30;
      _conn_sb.DataSource = server_1;
      _conn_sb.FailoverPartner = server_2;
      // Catalog name is the client number padded to three digits, e.g. client 7 gives WGDB_007.
      _conn_sb.InitialCatalog = "WGDB_" + ClientId.ToString ("000");
      _conn_sb.IntegratedSecurity = false;
      // This bootstrap connection is used once and closed, so it is kept out of the pool that
      // later pooled connections use.
      _conn_sb.Pooling = false;
      _conn_sb.AsynchronousProcessing = true;

      db_catalog = _conn_sb.InitialCatalog;

      // Fixed per-client login that can read DB_USERS before any stored password has been
      // decrypted.
      _conn_sb.UserID = "WGPUBLIC_" + ClientId.ToString ("000");
      _conn_sb.Password = "PUBLIC_PASSWORD_PLACEHOLDER_" + ClientId.ToString ("000");

      SqlConnection _sql_conn;

      string _str_sql;
      _str_sql = "";
      _str_sql += "SELECT * FROM DB_VERSION ORDER BY db_updated DESC";
      // Two result sets in one batch: Fill maps them to Tables[0] and Tables[1] in this order,
      // which BuildConnectionString checks by counting tables.
      _str_sql += "; SELECT * FROM DB_USERS";

      try
      {
        _sql_conn = new SqlConnection (_conn_sb.ConnectionString);
        _sql_conn.Open ();

        new SqlDataAdapter (_str_sql, _sql_conn).Fill (WASDB.ds);

        if (_sql_conn.State == ConnectionState.Open)
        {
          // Initialized becomes true only after both reads succeeded; any exception is logged and
          // leaves it false.
          db_initialized = true;
        }
        _sql_conn.Close ();
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

    }

    /// <summary>
    /// Call before ConnectAs so the background threads report the right name and version from the
    /// start.
    /// </summary>
    public static void SetApplication (String AppName, String AppVersion)
    {
      WASDB.app_name = AppName;
      WASDB.app_version = AppVersion;
    }

    public static void SetUserLoggedIn (Int32 UserId, String UserName, String ComputerName)
    {
      WASDB.login_name = UserName;

      // Login state is forwarded to Users only for one specific application name; other
      // applications only update login_name for the APPLICATIONS record.
      if (WASDB.app_name == "BralaviaGUI")
      {
        Users.SetUserLoggedIn (UserId, UserName, ComputerName);
      }

    } // SetUserLoggedIn

    public static void SetUserLoggedOff ()
    {
      WASDB.login_name = "<None>";

      if (WASDB.app_name == "BralaviaGUI")
      {
        Users.SetUserLoggedOff (Users.EXIT_CODE.LOGGED_OUT);
      }

    } // SetUserLoggedOff

    /// <summary>
    /// Derives the TripleDES key from the client id: the 8-character prefix plus 8 padded digits
    /// gives 16 UTF-8 bytes, a valid two-key length, and each byte is then raised by its index.
    /// </summary>
    static Byte[] Key (int ClientId)
    {
      String _str_key;
      Byte[] _crypt_key;

      _str_key = "KEY_XXX_" + ClientId.ToString ("00000000");
      _crypt_key = System.Text.Encoding.UTF8.GetBytes (_str_key);
      for (int _idx = 0; _idx < _crypt_key.Length; _idx++)
      {
        _crypt_key[_idx] = (byte)(_crypt_key[_idx] + _idx);
      }

      return _crypt_key;
    }

    /// <summary>
    /// Derives the 8-byte IV from the zero-padded client id. For client 7, "00000007" becomes bytes
    /// 0x30, 0x31, 0x32 and so on, each raised by its position, with the last digit '7' (0x37) plus
    /// 7 giving 0x3E.
    /// </summary>
    static Byte[] VI (int ClientId)
    {
      String _str_iv;
      Byte[] _crypt_iv;

      _str_iv = ClientId.ToString ("00000000");
      _crypt_iv = System.Text.Encoding.UTF8.GetBytes (_str_iv);
      for (int _idx = 0; _idx < _crypt_iv.Length; _idx++)
      {
        _crypt_iv[_idx] = (byte)(_crypt_iv[_idx] + _idx);
      }

      return _crypt_iv;
    }

    /// <summary>
    /// Reverses EncryptUserPassword. It decrypts up to 40 bytes, treats the first clear byte as the
    /// UTF-8 length and decodes that many bytes after it, so the random tail is dropped. Key and IV
    /// depend only on ClientId, so the same client id must be used on both sides.
    /// </summary>
    private static String DecryptUserPassword (int ClientId, Byte[] CryptedPassword)
    {
      Byte[] _crypt_key, _crypt_iv;
      TripleDES _tripleDes;
      MemoryStream _memory_str;
      CryptoStream _crypto_str;
      Byte[] _clear_password;

      _crypt_key = WASDB.Key (ClientId);
      _crypt_iv = WASDB.VI (ClientId);

      _tripleDes = new TripleDESCryptoServiceProvider ();
      _memory_str = new MemoryStream (CryptedPassword, 0, CryptedPassword.Length, false);
      _crypto_str = new CryptoStream (_memory_str, _tripleDes.CreateDecryptor (_crypt_key, _crypt_iv), CryptoStreamMode.Read);

      _clear_password = new Byte[40];
      // A single Read is relied on to return all 39 clear bytes of the 40-byte ciphertext.
      _crypto_str.Read (_clear_password, 0, _clear_password.Length);
      _crypto_str.Close ();
      _memory_str.Close ();

      return System.Text.Encoding.UTF8.GetString (_clear_password, 1, (int)_clear_password[0]);
    }

    /// <summary>
    /// Produces a fixed 40-byte value: a 39-byte buffer holds a length byte, the UTF-8 password and
    /// random filler, and TripleDES padding rounds 39 up to the next 8-byte block, 40. A password
    /// longer than 38 UTF-8 bytes does not fit and the encoding call throws.
    /// </summary>
    private static Byte[] EncryptUserPassword (int ClientId, String Password)
    {
      Byte[] _crypt_key, _crypt_iv;
      TripleDES _tripleDes;
      MemoryStream _memory_str;
      CryptoStream _crypto_str;
      Byte[] _buffer_password;
      Byte[] _crypto_password;

      _buffer_password = new Byte[39];
      _crypto_password = new Byte[40];
      using (RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider ())
      {
        // Random filler after the password keeps ciphertexts of equal passwords from matching.
        _rng.GetBytes (_buffer_password);
      }
      // The length prefix is what DecryptUserPassword uses to cut the password out of the padded
      // buffer.
      _buffer_password[0] = (Byte)System.Text.Encoding.UTF8.GetByteCount (Password);
      System.Text.Encoding.UTF8.GetBytes (Password, 0, Password.Length, _buffer_password, 1);

      _crypt_key = WASDB.Key (ClientId);
      _crypt_iv = WASDB.VI (ClientId);

      _tripleDes = new TripleDESCryptoServiceProvider ();
      _memory_str = new MemoryStream (_crypto_password, 0, _crypto_password.Length, true);
      _crypto_str = new CryptoStream (_memory_str, _tripleDes.CreateEncryptor (_crypt_key, _crypt_iv), CryptoStreamMode.Write);

      _crypto_str.Write (_buffer_password, 0, _buffer_password.Length);
      // Closing the CryptoStream flushes the final padded block into _crypto_password; returning
      // before this would leave the last block unwritten.
      _crypto_str.Close ();
      _memory_str.Close ();

      return _crypto_password;
    }

    /// <summary>
    /// Changes the root and GUI logins with Windows authentication on server_1 and, if different,
    /// server_2, then stores both new passwords encrypted in DB_USERS. Requires Init, because it
    /// edits the cached Tables[1]. Each step throws with the failing user and server; changes
    /// already made on earlier steps remain.
    /// </summary>
    public static void SetPasswords (int ClientId, String OldWgRootPwd, String NewWgRootPwd, String OldWgGuiPwd, String NewWgGuiPwd)
    {
      DataRow _dr;
      DataRow[] _drows;
      SqlConnectionStringBuilder _conn_sb;
      SqlCommandBuilder _cmd_builder;
      SqlCommand _sql_cmd;
      SqlTransaction _trx;
      SqlConnection _conn;
      String _user;


      _user = "";

      //// WgRoot
      try
      {
        _conn_sb = new SqlConnectionStringBuilder ();
        _conn_sb.ConnectTimeout = 30;
        _conn_sb.DataSource = server_1;
        _conn_sb.IntegratedSecurity = true;

        _conn = new SqlConnection (_conn_sb.ConnectionString);
        _conn.Open ();

        _user = "wgroot_" + ClientId.ToString ("000");
        // sp_password with an explicit login changes that login's password; parameters keep the
        // password text out of the SQL string.
        _sql_cmd = new SqlCommand ("EXEC sp_password @pOld, @pNew, @pUser");
        // Null passwords are sent as empty strings.
        _sql_cmd.Parameters.Add ("@pOld", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? "";
        _sql_cmd.Parameters.Add ("@pNew", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? "";
        _sql_cmd.Parameters.Add ("@pUser", SqlDbType.NVarChar, 128).Value = _user;
        _sql_cmd.Connection = _conn;

        _sql_cmd.ExecuteNonQuery ();

        _conn.Close ();
      }
      catch (Exception _ex)
      {
        throw new Exception (_user + " password not changed (Server: " + server_1 + "). " + _ex.Message);
      }

      // Try change de same password on the second server 
      if (server_1 != server_2)
      {
        try
        {
          _conn_sb = new SqlConnectionStringBuilder ();
          _conn_sb.ConnectTimeout = 30;
          _conn_sb.DataSource = server_2;
          _conn_sb.IntegratedSecurity = true;

          _conn = new SqlConnection (_conn_sb.ConnectionString);
          _conn.Open ();

          _user = "wgroot_" + ClientId.ToString ("000");
          _sql_cmd = new SqlCommand ("EXEC sp_password @pOld, @pNew, @pUser");
          _sql_cmd.Parameters.Add ("@pOld", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? "";
          _sql_cmd.Parameters.Add ("@pNew", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? "";
          _sql_cmd.Parameters.Add ("@pUser", SqlDbType.NVarChar, 128).Value = _user;
          _sql_cmd.Connection = _conn;

          _sql_cmd.ExecuteNonQuery ();

          _conn.Close ();
        }
        catch (Exception _ex)
        {
          throw new Exception (_user + " password not changed (Server: " + server_2 + "). " + _ex.Message);
        }
      }

      //// WgGui
      try
      {
        _conn_sb = new SqlConnectionStringBuilder ();
        _conn_sb.ConnectTimeout = 30;
        _conn_sb.DataSource = server_1;
        _conn_sb.IntegratedSecurity = true;

        _conn = new SqlConnection (_conn_sb.ConnectionString);
        _conn.Open ();

        _user = "wggui_" + ClientId.ToString ("000");
        _sql_cmd = new SqlCommand ("EXEC sp_password @pOld, @pNew, @pUser");
        _sql_cmd.Parameters.Add ("@pOld", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? "";
        _sql_cmd.Parameters.Add ("@pNew", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? "";
        _sql_cmd.Parameters.Add ("@pUser", SqlDbType.NVarChar, 128).Value = _user;
        _sql_cmd.Connection = _conn;

        _sql_cmd.ExecuteNonQuery ();

        _conn.Close ();
      }
      catch (Exception _ex)
      {
        throw new Exception (_user + " password not changed (Server: " + server_1 + "). " + _ex.Message);
      }

      // Try change de same password on the second server 
      if (server_1 != server_2)
      {
        try
        {
          _conn_sb = new SqlConnectionStringBuilder ();
          _conn_sb.ConnectTimeout = 30;
          _conn_sb.DataSource = server_2;
          _conn_sb.IntegratedSecurity = true;

          _conn = new SqlConnection (_conn_sb.ConnectionString);
          _conn.Open ();

          _user = "wggui_" + ClientId.ToString ("000");
          _sql_cmd = new SqlCommand ("EXEC sp_password @pOld, @pNew, @pUser");
          _sql_cmd.Parameters.Add ("@pOld", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? "";
          _sql_cmd.Parameters.Add ("@pNew", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? "";
          _sql_cmd.Parameters.Add ("@pUser", SqlDbType.NVarChar, 128).Value = _user;
          _sql_cmd.Connection = _conn;

          _sql_cmd.ExecuteNonQuery ();

          _conn.Close ();
        }
        catch (Exception _ex)
        {
          throw new Exception (_user + " password not changed (Server: " + server_2 + "). " + _ex.Message);
        }
      }

      // Adds any missing user row with a 40-byte zero placeholder, so the following Select finds
      // exactly one row to overwrite.
      _user = "wgroot_" + ClientId.ToString ("000");
      _drows = WASDB.ds.Tables[1].Select ("du_username = '" + _user + "'");
      if (_drows.Length == 0)
      {
        _dr = WASDB.ds.Tables[1].NewRow ();
        _dr["du_username"] = _user;
        _dr["du_password"] = new Byte[40];
        WASDB.ds.Tables[1].Rows.Add (_dr);
      }

      _user = "wggui_" + ClientId.ToString ("000");
      _drows = WASDB.ds.Tables[1].Select ("du_username = '" + _user + "'");
      if (_drows.Length == 0)
      {
        _dr = WASDB.ds.Tables[1].NewRow ();
        _dr["du_username"] = _user;
        _dr["du_password"] = new Byte[40];
        WASDB.ds.Tables[1].Rows.Add (_dr);
      }

      _user = "wgroot_" + ClientId.ToString ("000");
      _drows = WASDB.ds.Tables[1].Select ("du_username = '" + _user + "'");
      // Only a single match is updated; duplicate rows for the same user would leave the password
      // unchanged.
      if (_drows.Length == 1)
      {
        _dr = _drows[0];
        _dr["du_password"] = EncryptUserPassword (ClientId, NewWgRootPwd);
      }

      _user = "wggui_" + ClientId.ToString ("000");
      _drows = WASDB.ds.Tables[1].Select ("du_username = '" + _user + "'");
      if (_drows.Length == 1)
      {
        _dr = _drows[0];
        _dr["du_password"] = EncryptUserPassword (ClientId, NewWgGuiPwd);
      }

      // Connects as the root login with its new password, which only works because the login was
      // changed above. The command builder generates the INSERT and UPDATE commands for the rows
      // added or changed in the cached table, and all of them run in one transaction.
      try
      {
        _conn_sb = new SqlConnectionStringBuilder ();
        _conn_sb.ConnectTimeout = 30;
        _conn_sb.DataSource = server_1;
        _conn_sb.FailoverPartner = server_2;
        _conn_sb.InitialCatalog = "WGDB_" + ClientId.ToString ("000");
        _conn_sb.IntegratedSecurity = false;
        _conn_sb.UserID = "wgroot_" + ClientId.ToString ("000");
        _conn_sb.Password = NewWgRootPwd;

        _conn = new SqlConnection (_conn_sb.ConnectionString);

        SqlDataAdapter _sql_adap = new SqlDataAdapter ();
        _sql_cmd = new SqlCommand ("SELECT * FROM DB_USERS");
        _sql_cmd.Connection = _conn;
        _sql_adap.SelectCommand = _sql_cmd;
        _cmd_builder = new SqlCommandBuilder (_sql_adap);
        _sql_adap.InsertCommand = _cmd_builder.GetInsertCommand ();
        _sql_adap.UpdateCommand = _cmd_builder.GetUpdateCommand ();
        _conn.Open ();
        _trx = _conn.BeginTransaction ();
        _sql_adap.InsertCommand.Connection = _conn;
        _sql_adap.UpdateCommand.Connection = _conn;
        _sql_adap.InsertCommand.Transaction = _trx;
        _sql_adap.UpdateCommand.Transaction = _trx;
        _sql_adap.Update (WASDB.ds.Tables[1]);
        _trx.Commit ();

        _conn.Close ();
      }
      catch (Exception _ex)
      {
        throw new Exception ("Passwords not updated: " + _ex.Message);
      }
    }

    /// <summary>
    /// Returns a pooled connection string for the login UserBaseName plus the padded client id,
    /// using the password decrypted from the DB_USERS row cached by Init. If the users table was
    /// not loaded or the user is missing, it logs, waits five seconds and ends the process.
    /// </summary>
    private static String BuildConnectionString (String UserBaseName)
    {
      if (WASDB.ds.Tables.Count != 2)
      {
        // Error al acceder a base de datos
        Log.Message ("Table Users Not Read");
        System.Threading.Thread.Sleep (5000);
        Environment.Exit (0);

        return "";
      }

      DataRow[] _drows;
      String _user;

      // For "WGROOT" and client 7 this looks up "WGROOT_007"; the DataTable filter is
      // case-insensitive by default, so stored lower-case names also match.
      _user = UserBaseName + "_" + client_id.ToString ("000");
      _drows = WASDB.ds.Tables[1].Select ("du_username = '" + _user + "'");
      if (_drows == null || _drows.Length == 0)
      {
        // Error al acceder a base de datos
        Log.Message ("Table Users, User Not Found: " + _user);
        System.Threading.Thread.Sleep (5000);
        Environment.Exit (0);

        return "";
      }

      Byte[] _password = (Byte[])_drows[0]["du_password"];

      SqlConnectionStringBuilder _sql_sb = new SqlConnectionStringBuilder ();
      _sql_sb.ConnectTimeout = 30;        // Time to wait for connection open
      _sql_sb.DataSource = server_1;
      _sql_sb.FailoverPartner = server_2;
      _sql_sb.InitialCatalog = "WGDB_" + client_id.ToString ("000");
      _sql_sb.IntegratedSecurity = false;
      _sql_sb.UserID = _user;
      _sql_sb.Password = DecryptUserPassword (client_id, _password);
      _sql_sb.Pooling = true;
      _sql_sb.AsynchronousProcessing = true;
      _sql_sb.MaxPoolSize = 500;          // MaxPoolSize (default = 100)
      _sql_sb.MinPoolSize = 10;           // MinPoolSize (default = 0)
      _sql_sb.ConnectTimeout = 30;        // Time to wait to get a connection from Pool

      return _sql_sb.ConnectionString;

    }

    public static SqlCommand DownsizeCommandText (SqlCommand Cmd)
    {
      String _cmd_text;
      int _cmd_text_length;

      _cmd_text = Cmd.CommandText;

      if (Cmd.Parameters.Count > 0)
      {
        //
        // Make temporary array and sort parameters as larger variable names first
        //

        Object[] _params_array = new Object[Cmd.Parameters.Count];
        String _param;
        for (int _idx = 0; _idx < Cmd.Parameters.Count; _idx++)
        {
          SqlParameter _SqlParameter;
          String _new_parameter_name;

          _SqlParameter = Cmd.Parameters[_idx];
          _new_parameter_name = "@p" + (_idx + 1).ToString ();
          // Prefixing the zero-padded name length makes the sort order by length first. For @Id
          // and @IdType the entries are "00003 @Id @p1" and "00007 @IdType @p2".
          _param = _SqlParameter.ParameterName.Length.ToString ("00000") + " " + _SqlParameter.ParameterName + " " + _new_parameter_name;
          _params_array[_idx] = _param;
        }
        Array.Sort (_params_array);

        // To avoid sub index overlap, we rename without first parameter.
        for (int _idx = _params_array.Length - 1; _idx > 0; _idx--)
        {
          String[] _params;
          String _old_parameter_name;
          String _new_parameter_name;

          _params = ((String)_params_array[_idx]).Split (new String[] { " " }, StringSplitOptions.RemoveEmptyEntries);

          _old_parameter_name = _params[1];
          _new_parameter_name = _params[2];

          // Plain text replacement: any occurrence of the old name in the text, including inside
          // literals, is changed as well.
          _cmd_text = _cmd_text.Replace (_old_parameter_name, _new_parameter_name);
          Cmd.Parameters[_old_parameter_name].ParameterName = _new_parameter_name;
        }
      }

      _cmd_text = _cmd_text.Replace ("\r\n", "");

      _cmd_text_length = 0;
      // Repeats until a pass removes nothing, because one pass turns four spaces into two, not
      // one.
      while (_cmd_text_length != _cmd_text.Length)
      {
        _cmd_text_length = _cmd_text.Length;

        _cmd_text = _cmd_text.Replace ("  ", " ");
        _cmd_text = _cmd_text.Replace (" ,", ",");
        _cmd_text = _cmd_text.Replace (", ", ",");
        _cmd_text = _cmd_text.Replace (" )", ")");
        _cmd_text = _cmd_text.Replace ("( ", "(");
      }

      _cmd_text = _cmd_text.Trim ();

      Cmd.CommandText = _cmd_text;

      return Cmd;
    }

    /// <summary>
    /// Entry point after Init and SetApplication. For WGROOT it first validates or upgrades the
    /// schema and ends the process if that fails. It then stores the connection string used by
    /// Connection and starts the connection-monitor and application-record threads as background
    /// threads that do not keep the process alive.
    /// </summary>
    public static void ConnectAs (String UserBaseName)
    {
      if (UserBaseName == "WGROOT" && !ValidateDbVersion ())
      {
        Log.Error ("Database version could not be validated. Application will stop");
        Log.Error ("Stopping ...");
        Log.Error ("");
        Thread.Sleep (5000);
        System.Environment.Exit (0);
        return;
      }

      // Must be set before the threads start, because both call Connection immediately.
      m_connection_string = BuildConnectionString (UserBaseName);

      Thread connection_thread = new Thread (ConnectionThread);
      connection_thread.IsBackground = true;
      connection_thread.Start ();

      Thread app_version_thread = new Thread (ApplicationVersionThread);
      app_version_thread.IsBackground = true;
      app_version_thread.Start ();
    }

    private static String m_connection_string;

    /// <summary>
    /// Closes and disposes a connection; errors on Close are ignored and a null argument does
    /// nothing.
    /// </summary>
    public static void Close (SqlConnection SqlConn)
    {
      if (SqlConn == null)
      {
        return;
      }

      try
      {
        SqlConn.Close ();
      }
      catch { ;}

      SqlConn.Dispose ();
    }

    /// <summary>
    /// Commits and disposes; if the commit fails the transaction is still disposed and the
    /// exception is rethrown to the caller.
    /// </summary>
    public static void CommitTransaction (SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        return;
      }

      try
      {
        SqlTrx.Commit ();
      }
      catch
      {
        SqlTrx.Dispose ();
        throw;
      }

      SqlTrx.Dispose ();
    }

    /// <summary>
    /// Rollback errors are swallowed, so this can be used in cleanup paths where the transaction
    /// may already be finished.
    /// </summary>
    public static void RollbackTransaction (SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        return;
      }

      try
      {
        SqlTrx.Rollback ();
      }
      catch { ;}

      SqlTrx.Dispose ();
    }

    const int MAX_CONNECTION_TIME = 2;  // Number of tries.
    /// <summary>
    /// Tries twice to open a connection from the pooled string, clearing the pool after a failed
    /// open so stale pooled connections are discarded. Callers must check State, because on the
    /// last attempt, or after repeated exceptions, a connection that is not open is returned
    /// instead of null.
    /// </summary>
    public static SqlConnection Connection ()
    {
      SqlConnection _sql_conn;

      for (int _i = 0; _i < MAX_CONNECTION_TIME; ++_i)
      {
        try
        {
          _sql_conn = new SqlConnection (m_connection_string);
          if (_sql_conn != null)
          {
            // Open failures are ignored here; the state check below decides whether to retry.
            try { _sql_conn.Open (); }
            catch { ;}

            if (_sql_conn.State == ConnectionState.Open)
            {
              return _sql_conn;
            }

            Log.Message ("*");
            Log.Message ("* Connection State: " + _sql_conn.State.ToString () + " -> Connection Pool cleared.");
            Log.Message ("*");

            SqlConnection.ClearPool (_sql_conn);

            // For last connection, is better to return connected than null.
            if (_i == MAX_CONNECTION_TIME - 1)
            {
              Log.Error ("Unable to return an open connection.");
              return _sql_conn;
            }

            try
            {
              _sql_conn.Close ();
            }
            catch { }

            _sql_conn.Dispose ();
            _sql_conn = null;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception (_ex);
        }
      } // for _i...

      Log.Error ("Unable to return an open connection after " + MAX_CONNECTION_TIME.ToString () + " tries.");

      // Return a closed connection.
      return new SqlConnection (m_connection_string);

    } // Connection

    /// <summary>
    /// A connection counts as live only if it is open and a trivial query round-trips, which
    /// catches connections that report Open after the server went away.
    /// </summary>
    private static Boolean IsConnected (SqlConnection SqlConn)
    {
      if (SqlConn == null)
      {
        return false;
      }

      // If connection is closed return false.
      if (SqlConn.State != ConnectionState.Open)
      {
        return false;
      }

      try
      {
        // Check connection really works executing simple query.
        using (SqlCommand _sql_cmd = SqlConn.CreateCommand ())
        {
          _sql_cmd.CommandText = "SELECT 1";
          _sql_cmd.ExecuteScalar ();

          return true;
        }
      }
      catch
      {
        return false;
      }
    } // IsConnected

    /// <summary>
    /// Returns the same connection while it still answers, otherwise disposes it and returns a new
    /// one from Connection. Callers must use the returned reference, which may be a different
    /// object that is not open.
    /// </summary>
    public static SqlConnection Reconnect (SqlConnection SqlConn)
    {
      if (IsConnected (SqlConn))
      {
        return SqlConn;
      }

      //If connection was opened and for any reason is not valid try to close it.
      if (SqlConn != null)
      {
        try
        {
          SqlConn.Close ();
        }
        catch { }

        SqlConn.Dispose ();
        SqlConn = null;
      }

      return Connection ();

    } // Reconnect

    /// <summary>
    /// Loops forever on a background thread: the first pass runs at once, it retries after 1 second
    /// while the database is unreachable and repeats every 3 seconds after a successful update.
    /// Every exception is swallowed so the loop never ends.
    /// </summary>
    private static void ApplicationVersionThread ()
    {
      int _millisecondsTimeout = 0;

      // Update application version information on database
      while (true)
      {
        Thread.Sleep (_millisecondsTimeout);
        _millisecondsTimeout = 1000;

        try
        {
          using (SqlConnection _sql_conn = WASDB.Connection ())
          {
            if (_sql_conn.State != ConnectionState.Open)
            {
              // continue still reaches the sleep at the top, so an unopened connection is retried
              // after 1 second.
              continue;
            }
            UpdateApplicationVersionRecord (_sql_conn);
            _millisecondsTimeout = 3000;
            if (WASDB.app_name == "BralaviaASGUI")
            {
              // For one application name the session check runs every other successful cycle: the
              // counter goes 0→1, 1→2, then at 2 it checks and resets, so checks fall on the 3rd,
              // 5th, 7th cycle and so on.
              if (m_times_to_update > 1)
              {
                Users.CheckCurrentSession (WASDB.app_name);
                m_times_to_update = 0;
              }

              m_times_to_update = m_times_to_update + 1;
            }

          }
        }
        catch
        {
        }

      }// while(true)
    }// _ApplicationVersionThread

    /// <summary>
    /// Polls the server forever on a background thread, every 1 second while closed and every 3
    /// seconds while open. Each poll reads the server time to refresh the Now offset, records the
    /// data source reached, resyncs the local clock every 15 minutes for one application name, and
    /// publishes state changes with a log entry and OnStatusChanged.
    /// </summary>
    private static void ConnectionThread ()
    {
      ConnectionState _curr_state;
      String _curr_data_source;
      String _curr_database;

      _curr_data_source = "";
      _curr_database = "";
      _curr_state = ConnectionState.Connecting;

      Log.Message ("DATABASE ==> INITIAL STATUS: CONNECTING ...");

      int _millisecondsTimeout = 0;
      DateTime _server_time;
      int _check_clock_time;

      // Starting one interval in the past makes the first successful poll perform the clock check
      // at once.
      _check_clock_time = Environment.TickCount - WIN_CLOCK_CHECKING_INTERVAL_MILLISECONDS;
      while (true)
      {
        Thread.Sleep (_millisecondsTimeout);
        _millisecondsTimeout = 1000;

        // Reset on every pass so any failure below ends up reported as Closed.
        _curr_state = ConnectionState.Connecting;
        try
        {
          using (SqlConnection _sql_conn = WASDB.Connection ())
          {
            using (SqlCommand _sql_cmd = _sql_conn.CreateCommand ())
            {
              _sql_cmd.CommandText = "SELECT GETDATE()";
              try
              {
                _server_time = (DateTime)_sql_cmd.ExecuteScalar ();
                // Example: local 10:00:05 and server 10:00:00 give +5 s, so Now subtracts 5 s from
                // the local clock.
                m_timespan = DateTime.Now.Subtract (_server_time);

                // The connection can have been open by the connection pooling.
                _curr_state = _sql_conn.State;
                // DataSource reflects the server actually reached, so a change here after a
                // previous value means the failover partner took over.
                _curr_data_source = _sql_conn.DataSource;
                _curr_database = _sql_conn.Database;

                // Is necessary check Windows clock from time to time?
                if (Misc.GetElapsedTicks (_check_clock_time) >= WIN_CLOCK_CHECKING_INTERVAL_MILLISECONDS)
                {
                  _check_clock_time = Environment.TickCount;

                  // Synchronize computer clock with database server one.
                  try
                  {
                    // Only Cashier
                    if (app_name == "CASHIER")
                    {
                      Win32SystemTime _sys_time;
                      _sys_time = Win32SystemTime.Create (_server_time);
                      if (Win32SystemTime.SetLocalTime (ref _sys_time) == false)
                      {
                        Log.Error ("Win32SystemTime.SetLocalTime failed!");
                      }
                    }
                  }
                  catch
                  { ;}

                } // If

              }
              catch { ;}
            }

            if (_sql_conn != null)
            {
              try
              {
                _sql_conn.Close ();
              }
              catch { ;}
            }
          }
        }
        catch { ;}

        // Only Open or Closed are published, so subscribers never see Connecting after startup.
        if (_curr_state != ConnectionState.Open)
        {
          _curr_state = ConnectionState.Closed;
        }

        if (_curr_state != WASDB.m_conn_state
          || _curr_data_source != WASDB.m_data_source)
        {
          if (WASDB.m_data_source != _curr_data_source)
          {
            // An empty previous source means this is the first connection, which is logged without
            // the failover line.
            if (WASDB.m_data_source != "")
            {
              Log.Message ("*");
              Log.Message ("* FAIL OVER: " + WASDB.m_data_source);
            }

            Log.Message ("*");
            Log.Message ("* Connected to DataSource: " + _curr_data_source
              + " (" + _curr_database + ")");
            Log.Message ("*");
          }

          WASDB.m_data_source = _curr_data_source;
          WASDB.m_conn_state = _curr_state;

          Log.Message ("DATABASE ==> CHANGE STATUS: " + WASDB.m_conn_state.ToString ().ToUpper ());
          Log.Message ("");

          try
          {
            if (OnStatusChanged != null)
            {
              OnStatusChanged ();
            }
          }
          catch { ;}
        }

        if (WASDB.m_conn_state == System.Data.ConnectionState.Open)
        {
          _millisecondsTimeout = 3000;
        }
      }
    } // _ConnectionThread

    /// <summary>
    /// Runs Function inside a new transaction on a fresh connection. It returns true only when
    /// Function returns true and the commit succeeds; a false result, a connection that is not
    /// open, or any exception returns false and the work is rolled back. The connection is always
    /// closed and disposed.
    /// </summary>
    public static Boolean TRANSACTION (DbFunction Function)
    {
      SqlConnection _sql_conn = null;
      SqlTransaction _trx = null;

      try
      {
        _sql_conn = WASDB.Connection ();


        if (_sql_conn == null)
        {
          return false;
        }

        if (_sql_conn.State != ConnectionState.Open)
        {
          return false;
        }

        _trx = _sql_conn.BeginTransaction ();

        if (_trx == null)
        {
          return false;
        }

        // Function must use the given transaction's connection for its commands; returning false
        // leaves the rollback to the finally block.
        if (Function (_trx))
        {
          _trx.Commit ();
          return true;
        }

        return false;

      }
      catch (Exception ex)
      {
        Log.Exception (ex);

        return false;
      }
      finally
      {
        if (_trx != null)
        {
          // A committed transaction no longer has a connection, so this rolls back only work that
          // was not committed.
          if (_trx.Connection != null)
          {
            try
            {
              _trx.Rollback ();
            }
            catch { ;}
          }
          _trx.Dispose ();
          _trx = null;
        }
        if (_sql_conn != null)
        {
          try
          {
            _sql_conn.Close ();
          }
          catch { ;}

          _sql_conn.Dispose ();
          _sql_conn = null;
        }
      }

    } // TRANSACTION

    /// <summary>
    /// Reads DB_COMMON_BUILD_ID as root inside one transaction. Equal to expected commits and
    /// returns true; greater returns false. Lower bumps the id by one and runs the matching upgrade
    /// step, repeating until the expected version is reached or a step fails. A failure rolls
    /// everything back, including earlier steps in the same run.
    /// </summary>
    private static bool ValidateDbVersion ()
    {
      SqlConnection _sql_conn;
      SqlTransaction _trx;
      SqlCommand _sql_cmd;
      String _sql_conn_string;

      // BuildConnectionString ends the process if the cached users table lacks the root login.
      _sql_conn_string = BuildConnectionString ("WGROOT");

      _sql_conn = new SqlConnection (_sql_conn_string);

      if (_sql_conn == null)
      {
        return false;
      }

      _trx = null;

      try
      {
        _sql_conn.Open ();

        if (_sql_conn == null || _sql_conn.State != ConnectionState.Open)
        {
          Log.Error ("Unable to open connection for user: WGROOT");

          return false;
        }

        _trx = _sql_conn.BeginTransaction ();

        int _actual;
        Boolean _first_loop;

        _first_loop = true;

        while (true)
        {
          _sql_cmd = new SqlCommand ("SELECT DB_COMMON_BUILD_ID FROM DB_VERSION", _trx.Connection, _trx);
          _actual = (int)_sql_cmd.ExecuteScalar ();

          // Stored even when the check fails, so CommonBuildId shows what the database reported.
          found_db_version = _actual;

          // Equal
          if (_actual == expected_db_version)
          {
            _trx.Commit ();

            return true;
          }

          // Database version is greater than expected!
          if (_actual > expected_db_version)
          {
            Log.Error ("DB Version Found/Expected mismatch: " + _actual + "/" + expected_db_version);
            _trx.Rollback ();

            return false;
          }

          if (_first_loop)
          {
            _first_loop = false;
            Log.Message ("DB Version Found/Expected: " + _actual + "/" + expected_db_version);
            Log.Message ("Updating ...");
          }

          String _sql_text;

          _sql_text = "";
          _sql_text += " UPDATE   DB_VERSION ";
          _sql_text += "    SET   DB_COMMON_BUILD_ID = @p1 + 1 ";
          _sql_text += "        , DB_UPDATED         = GETDATE () ";
          // The WHERE on the value just read makes the bump apply only if nobody else changed it;
          // when zero rows match, the loop reads the version again without running a step.
          _sql_text += "  WHERE   DB_COMMON_BUILD_ID = @p1 ";

          _sql_cmd = new SqlCommand (_sql_text, _trx.Connection, _trx);
          _sql_cmd.Parameters.Add ("@p1", SqlDbType.Int, 4, "DB_COMMON_BUILD_ID").Value = _actual;

          if (_sql_cmd.ExecuteNonQuery () == 1)
          {
            Log.Message ("Updating DB to version: " + (_actual + 1));

            // Runs under the same transaction as the bump, so a failing step undoes the version
            // change too.
            if (!Update (_actual, _actual + 1, _trx))
            {
              break;
            }
          }
        } // while

        _trx.Rollback ();

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
        return false;
      }
      finally
      {
        if (_trx != null)
        {
          if (_trx.Connection != null)
          {
            _trx.Rollback ();
          }
        }
        if (_sql_conn != null)
        {
          _sql_conn.Close ();
        }
      }
    }

    /// <summary>
    /// Dispatches a single-step upgrade by source version and refuses any jump larger than one.
    /// Versions without a case return false, which stops ValidateDbVersion and rolls back.
    /// </summary>
    static Boolean Update (int OldDbVersion, int NewDbVersion, SqlTransaction SqlTrx)
    {
      Boolean _db_is_ok;

      try
      {
        _db_is_ok = false;

        if (OldDbVersion != NewDbVersion - 1)
        {
          return false;
        }

        switch (OldDbVersion)
        {
          case 1:
            _db_is_ok = Update_0001_to_0002 (SqlTrx);

            return _db_is_ok;

          case 100:
            _db_is_ok = Update_0100_to_0101 (SqlTrx);

            return _db_is_ok;
          default:
            return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);

        return false;
      }

    }

    /// <summary>
    /// Adds four GENERAL_PARAMS rows in one batch; ExecuteNonQuery sums the rows affected by all
    /// statements, so anything other than 4 counts as failure.
    /// </summary>
    private static Boolean Update_0001_to_0002 (SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder ();

      _sb.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'MinimumPlayers',        '2' );     ");
      _sb.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'WaitForMinimumPlayers', '1000' );  ");
      _sb.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'ActivityTimeout',       '10000' ); ");
      _sb.AppendLine ("INSERT INTO GENERAL_PARAMS ( GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE ) VALUES ( 'Play', 'ActivityDueToCardIn',   '0' );     ");

      SqlCommand _cmd = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx);

      try
      {
        if (_cmd.ExecuteNonQuery () != 4)
        {
          // Nothing inserted
          return false;
        }
        else
        {
          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);

        return false;
      }
    } // Update_0001_to_0002

    /// <summary>
    /// Adds the Class II jackpot columns with defaults and one GENERAL_PARAMS row in a single batch
    /// inside the upgrade transaction.
    /// </summary>
    private static Boolean Update_0100_to_0101 (SqlTransaction SqlTrx)
    {
      // Class II Parameters
      StringBuilder _sb = new StringBuilder ();

      _sb.AppendLine ("ALTER TABLE dbo.c2_jackpot_parameters ADD\t");
      _sb.AppendLine ("\tc2jp_block_mode int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_block_mode DEFAULT ((0)),\t");
      _sb.AppendLine ("\tc2jp_block_interval int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_block_interval DEFAULT ((300)),\t");
      _sb.AppendLine ("\tc2jp_animation_interval int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_animation_interval DEFAULT ((15)),\t");
      _sb.AppendLine ("\tc2jp_recent_interval int NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_recent_interval DEFAULT ((3600)),\t");
      _sb.AppendLine ("\tc2jp_promo_message1 varchar(MAX) NULL,\t");
      _sb.AppendLine ("\tc2jp_promo_message2 varchar(MAX) NULL,\t");
      _sb.AppendLine ("\tc2jp_promo_message3 varchar(MAX) NULL,\t");
      _sb.AppendLine ("\tc2jp_block_min_amount money NOT NULL CONSTRAINT DF_c2_jackpot_parameters_c2jp_block_min_amount DEFAULT ((0))\t;");
      _sb.AppendLine (" INSERT INTO [dbo].[general_params] ([gp_group_key], [gp_subject_key], [gp_key_value] ) VALUES ('Class II','Severity','0') ;");

      SqlCommand _cmd = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx);

      try
      {
        // Success requires ExecuteNonQuery to report exactly one affected row for the whole batch.
        if (_cmd.ExecuteNonQuery () != 1)
        {
          // Nothing inserted
          return false;
        }
        else
        {
          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);

        return false;
      }
    } // Update_0100_to_0101

    /// <summary>
    /// Upserts this machine's row in APPLICATIONS, keyed by application name and machine name, with
    /// the IP, OS user, login name, version and last-access time. It tries UPDATE first and falls
    /// back to INSERT when no single row was updated. Errors are logged, except timeouts.
    /// </summary>
    private static void UpdateApplicationVersionRecord (SqlConnection Conn)
    {
      String _sql_insert;
      String _sql_update;
      String _os_user_name;
      String _ip_address;

      SqlCommand _sql_cmd;

      try
      {
        _os_user_name = Environment.UserName;
        if (_os_user_name == "")
        {
          _os_user_name = "Unknown";
        }

        _ip_address = DNSUtility.GetFirstIP ().ToString ();
        _sql_update = ""
                    + "UPDATE   APPLICATIONS "
                    + "   SET   APP_IP_ADDRESS  = @pIPAdress "
                    + "       , APP_OS_USERNAME = @pOSUserName "
                    + "       , APP_LOGIN_NAME  = @pLoginName "
                    + "       , APP_VERSION     = @pVersion "
                    + "       , APP_LAST_ACCESS = GETDATE () "
                    + " WHERE   APP_ID = ( SELECT   APP_ID "
                    + "                      FROM   APPLICATIONS "
                    + "                     WHERE   APP_NAME        = @pApplication "
                    + "                       AND   APP_MACHINE     = @pMachine "
                    + "                  )";

        _sql_insert = "INSERT INTO APPLICATIONS "
                    + "        ( APP_IP_ADDRESS "
                    + "        , APP_OS_USERNAME "
                    + "        , APP_LOGIN_NAME "
                    + "        , APP_VERSION "
                    + "        , APP_LAST_ACCESS "
                    + "        , APP_NAME "
                    + "        , APP_MACHINE "
                    + "        , APP_ALIAS "
                    + "        ) "
                    + " VALUES ( @pIPAdress "
                    + "        , @pOSUserName "
                    + "        , @pLoginName "
                    + "        , @pVersion "
                    + "        , GETDATE () "
                    + "        , @pApplication "
                    + "        , @pMachine "
                    + "        , @pAlias "
                    + "     )" ;

        _sql_cmd = new SqlCommand (_sql_update);
        _sql_cmd.Connection = Conn;

        _sql_cmd.Parameters.Add ("@pApplication", SqlDbType.NVarChar, 50).Value = app_name;
        _sql_cmd.Parameters.Add ("@pVersion", SqlDbType.NVarChar, 50).Value = app_version;
        _sql_cmd.Parameters.Add ("@pIPAdress", SqlDbType.NVarChar, 50).Value = _ip_address;
        _sql_cmd.Parameters.Add ("@pOSUserName", SqlDbType.NVarChar, 50).Value = _os_user_name;
        _sql_cmd.Parameters.Add ("@pLoginName", SqlDbType.NVarChar, 50).Value = login_name;
        _sql_cmd.Parameters.Add ("@pMachine", SqlDbType.NVarChar, 50).Value = Environment.MachineName;
        // The alias is set to the machine name and is written only when the row is first inserted.
        _sql_cmd.Parameters.Add ("@pAlias", SqlDbType.NVarChar, 50).Value = Environment.MachineName;

        // Exactly one updated row means the record already existed; zero rows falls through to the
        // insert using the same parameters.
        if (_sql_cmd.ExecuteNonQuery () == 1)
        { return; }

        _sql_cmd.CommandText = _sql_insert;
        _sql_cmd.ExecuteNonQuery ();
      }
      catch (SqlException _sql_ex)
      {
        // -2: Timeout Expired.
        if (_sql_ex.Number != -2)
        {
          Log.Warning (" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }
    } // UpdateApplicationVersionRecord

    public static SqlCommand ParametersToVariables (SqlCommand SqlCmd)
    {
      if (SqlCmd.Parameters.Count == 0)
      {
        return SqlCmd;
      }

      SqlCommand _sql_cmd;
      String _declare;
      String _set;

      _declare = "";
      _set = "";

      _sql_cmd = SqlCmd.Clone ();

      foreach (SqlParameter _sql_param in _sql_cmd.Parameters)
      {
        String _new_param;

        _new_param = _sql_param.ParameterName + "_X";
        _declare += "DECLARE " + _sql_param.ParameterName + " AS " + SqlParameterType (_sql_param.SqlDbType) + Environment.NewLine;
        _set += "SET " + _sql_param.ParameterName + " = " + _new_param + Environment.NewLine;

        // Change param name
        _sql_param.ParameterName = _new_param;
      }

      _sql_cmd.CommandText = _declare + Environment.NewLine + _set + Environment.NewLine + _sql_cmd.CommandText;

      return _sql_cmd;
    } // ParametersToVariables

    /// <summary>
    /// Maps only BigInt, DateTime and Int, whose enum names are also valid T-SQL type names; any
    /// other type throws.
    /// </summary>
    private static String SqlParameterType (SqlDbType SqlDbType)
    {
      switch (SqlDbType)
      {
        case SqlDbType.BigInt:
        case SqlDbType.DateTime:
        case SqlDbType.Int:
          return SqlDbType.ToString ();

        default:
          break;
      }

      throw new Exception ("ParametersToVariables: Can't convert sql parameter type: " + SqlDbType.ToString ());
    }

    /// <summary>
    /// Runs xp_fixeddrives, whose second column is free megabytes per drive, and sets LowLevelDisk
    /// when any drive has 1024 MB or less. Returns true when the query completed and false on any
    /// error, in which case LowLevelDisk stays false.
    /// </summary>
    private static Boolean CheckSqlServerFreeDiskSpace (out Boolean LowLevelDisk)
    {
      LowLevelDisk = false;

      try
      {
        Int32 _free_space;

        using (SqlConnection _sql_conn = WASDB.Connection ())
        {
          using (SqlCommand _sql_cmd = new SqlCommand ("EXEC MASTER.dbo.xp_fixeddrives", _sql_conn))
          {
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader ())
            {
              while (_sql_reader.Read ())
              {
                // Drives reporting NULL free space are skipped rather than treated as full.
                if (!_sql_reader.IsDBNull (1))
                {
                  _free_space = _sql_reader.GetInt32 (1);
                  if (_free_space <= 1024)
                  {
                    LowLevelDisk = true;

                    return true;
                  } // if (_free_space <= 1024)

                } // if (!_sql_reader.IsDBNull(1))

              } // while (_sql_reader.Read ())

              return true;

            } // using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader ())

          } // using (SqlCommand _sql_cmd = new SqlCommand("EXEC MASTER.dbo.xp_fixeddrives", _sql_conn))

        } // using

      }
      catch { }

      return false;

    } // CheckSqlServerFreeDiskSpace

    #endregion // Public Methods

  } // class WASDB 

} // namespace WELVOLIA.Common
