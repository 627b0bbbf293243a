/*
 * Manages one process-wide SQL Server connection for a single client database. Init probes the
 * configured servers with a per-client public login. ConnectAs then switches to a named database
 * user, whose password it reads encrypted from DB_USERS and decrypts with a TripleDES key derived
 * from the client id, and starts two worker threads that loop forever. The connection thread keeps
 * the published ConnectionState, the active data source and the local-to-database clock offset
 * current, and raises the status events. The version thread checks the user session and refreshes
 * this machine's APPLICATIONS row, registering a disconnection alarm when one is pending.
 * Connection and TRANSACTION open new connections only while the connection thread reports Open;
 * the remaining helpers change and script passwords, read general and multi-site settings and
 * rewrite command text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using WELVOLIA.Common;
using Microsoft.Win32;

namespace WELVOLIA.Common
{
  /// <summary>
  /// All members are static, so every caller in the process shares one client id, one server pair,
  /// one database user and one pair of worker threads; Init and ConnectAs fill that shared state.
  /// </summary>
  public static class WGDB
  {
    /// <summary>
    /// Values produced by GetMultiSiteStatus: NOT_MEMBER when the Site.MultiSiteMember parameter is
    /// false, otherwise one of the member values. UNKNOWN is the starting value the connection
    /// thread compares against before its first check.
    /// </summary>
    public enum MULTISITE_STATUS
    {
      UNKNOWN          = 0,
      NOT_MEMBER       = 1, // OUT
      MEMBER           = 20,
      MEMBER_CONNECTED = 21, // 20 + 1
      MEMBER_NOT_CONNECTED = 22, // 20 + 2
    }

    /// <summary>
    /// Raised on the connection thread rather than the subscriber's thread, so handlers that touch
    /// Windows Forms controls have to marshal the call themselves.
    /// </summary>
    public delegate void StatusChangedHandler();
    /// <summary>
    /// Receives the previous and the new status; on the first change after start-up OldStatus is
    /// UNKNOWN.
    /// </summary>
    public delegate void MulitSiteStatusChangedHandler (WGDB.MULTISITE_STATUS OldStatus, WGDB.MULTISITE_STATUS NewStatus);

    /// <summary>
    /// Provides notification of new statuses.
    /// </summary>
    public static event StatusChangedHandler OnStatusChanged;
    /// <summary>
    /// With no subscriber, the connection thread skips the periodic multi-site query altogether.
    /// </summary>
    public static event MulitSiteStatusChangedHandler OnMultiSiteStatusChanged;

    /// <summary>
    /// Client number set by Init; formatted with three digits it names the catalog and the database
    /// logins, so client 7 uses catalog WGDB_007.
    /// </summary>
    static Int32 m_client_id;
    /// <summary>
    /// Named-user connection string used by Connection; built by ConnectAs, set to null by
    /// TestConnection when opening fails, and rebuilt on the next test.
    /// </summary>
    static String m_connection_string;
    /// <summary>
    /// Principal and failover server names; InternalConnectionString rewrites them through ref
    /// parameters so they name the server actually reached first and its partner.
    /// </summary>
    static String m_server_1;
    static String m_server_2;
    /// <summary>
    /// Base database user name without the client suffix; empty until ConnectAs, which throws if it
    /// is already set.
    /// </summary>
    static String m_username;
    /// <summary>
    /// Local clock minus database clock, refreshed by the connection thread and subtracted in Now.
    /// </summary>
    static TimeSpan m_timespan = new TimeSpan();
    static String m_app_name = "";
    static String m_app_version = "";
    /// <summary>
    /// Interactive login name written to APP_LOGIN_NAME in the APPLICATIONS row; "&lt;None&gt;"
    /// while nobody is logged in.
    /// </summary>
    static String m_login_name = "<None>";

    /// <summary>
    /// Working data set of SetPasswords; DB_USERS is loaded into its second table and the first
    /// table stays empty.
    /// </summary>
    static DataSet ds = new DataSet();

    static ReaderWriterLock m_wwp_stats_lock = new ReaderWriterLock();
    static WWP_Stats m_wwp_stats = new WWP_Stats();

    /// <summary>
    /// Server name reported by the last successful TestConnection; a different name while the state
    /// stays Open is logged as a fail over.
    /// </summary>
    static String m_data_source = "";
    /// <summary>
    /// Published state: Connecting until the connection thread finishes its first pass, afterwards
    /// only Open or Closed.
    /// </summary>
    static ConnectionState m_conn_state = ConnectionState.Connecting;
    /// <summary>
    /// Time at which the version thread first found the connection not open; DateTime.MinValue
    /// means no disconnection alarm is pending.
    /// </summary>
    static DateTime m_db_connection_error = DateTime.MinValue;
    /// <summary>
    /// Tick count at the start of the current outage, read by DisconnectedForLongTime.
    /// </summary>
    static int m_tick_disconnected = Misc.GetTickCount();

    /// <summary>
    /// Set by Init or by a successful TestConnection; Init resets it to false before probing.
    /// </summary>
    static bool db_initialized = false;
    /// <summary>
    /// Last version text read by GetDatabaseVersion, returned again when the DB_VERSION query
    /// fails.
    /// </summary>
    static String m_db_version = "00.000.000";

    /// <summary>
    /// Internal clock, synchronized with DB time
    /// </summary>
    public static DateTime Now
    {
      get
      {
        // Example: with the local clock at 10:00:05 and the database at 10:00:00 the offset is 5
        // seconds, so Now reports database time. Before the first refresh the offset is zero and
        // Now equals the local clock.
        return DateTime.Now.Subtract(m_timespan);
      }
    }

    public static DateTime MinDate
    {
      get
      {
        return new DateTime(2007, 01, 01, 0, 0, 0);
      }
    }

    /// <summary>
    /// Get the ConnectionState
    /// </summary>
    public static ConnectionState ConnectionState
    {
      get
      {
        return m_conn_state;
      }
    }

    public static string DataSource
    {
      get
      {
        String _data_source;
        Int32 _pos;

        // Remove "tcp:" section.
        _data_source = m_data_source;
        // Strips a protocol prefix up to the first colon, then everything from the first comma,
        // then anything from a later colon, and trims. Example: "tcp:SRV01,1433" becomes
        // "SRV01,1433" and then "SRV01"; a name with neither colon nor comma is only trimmed.
        _pos = _data_source.IndexOf(":");
        if (_pos >= 0)
        {
          _data_source = _data_source.Substring(Math.Min(_pos + 1, _data_source.Length));
        }
        // Remove ",{port}" section.
        _pos = _data_source.IndexOf(",");
        if (_pos >= 0)
        {
          _data_source = _data_source.Substring(0, _pos);
        }
        // Remove "\{instance_name}" section.
        _pos = _data_source.IndexOf(":");
        if (_pos >= 0)
        {
          _data_source = _data_source.Substring(0, _pos);
        }

        _data_source = _data_source.Trim();

        return _data_source;
      }
    }

    /// <summary>
    /// Get database version
    /// </summary>
    public static string GetDatabaseVersion()
    {
      // Builds "client.release.interface" from the newest DB_VERSION row and the newest
      // DB_VERSION_INTERFACE_3GS row, each ordered by DB_UPDATED descending. Example: client id
      // 12, release 5 and interface release 7 give "12.005.007". A failed interface read makes the
      // last part "000"; a failed main read returns the cached version instead.
      SqlConnection _sql_conn;
      String _sql_str;
      DataSet _ds = null;
      _sql_conn = null;
      String _release_id;
      String _version;


      _sql_str = "";
      _sql_str += "SELECT * ";
      _sql_str += "FROM DB_VERSION_INTERFACE_3GS ";
      _sql_str += "ORDER BY DB_UPDATED DESC ";

      try
      {
        // Connection never returns null; when not connected it hands back an unopened connection
        // without a connection string, Fill fails on it and the catch supplies the fallback value.
        _sql_conn = WGDB.Connection();

        _ds = new DataSet();
        new SqlDataAdapter(_sql_str, _sql_conn).Fill(_ds);

        // Row 0 is the most recent update because of the ORDER BY; an empty table throws and falls
        // into the catch.
        _release_id = ((Int32)_ds.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString("000");
      }
      catch
      {
        _release_id = "000";
      }
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Close();
          _sql_conn = null;
        }
      }

      _sql_str = "";
      _sql_str += "SELECT * ";
      _sql_str += "FROM DB_VERSION ";
      _sql_str += "ORDER BY DB_UPDATED DESC ";

      try
      {
        _sql_conn = WGDB.Connection();

        _ds = new DataSet();
        new SqlDataAdapter(_sql_str, _sql_conn).Fill(_ds);

        // The client id is printed without padding while both release numbers are padded to three
        // digits.
        _version = ((Int32)_ds.Tables[0].Rows[0]["DB_CLIENT_ID"]).ToString() + "."
                 + ((Int32)_ds.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString("000") + "."
                 + _release_id;
      }
      catch
      {
        _version = m_db_version;
      }
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Close();
          _sql_conn = null;
        }
      }

      m_db_version = _version;

      return _version;
    } // GetDatabaseVersion

    public static Boolean Initialized
    {
      get
      {
        return db_initialized;
      }
    }

    /// <summary>
    /// Validate a connection string
    /// </summary>
    /// <param name="ClientId"></param>
    /// <param name="DataSource"></param>
    /// <param name="FailoverPartner"></param>
    /// <param name="UserName"></param>
    /// <returns></returns>
    static SqlConnectionStringBuilder TryInternalConnectionString(Int32 ClientId, String DataSource, String FailoverPartner, String UserName)
    {
      // Two-stage probe: it first connects to DataSource with the per-client public login and no
      // pooling and, when UserName is given, reads that user's encrypted password from DB_USERS
      // and returns a pooled builder for the named user. It returns null when DataSource is empty,
      // the password row is missing or anything throws, which lets InternalConnectionString try
      // the other server.
      try
      {
        if (String.IsNullOrEmpty(DataSource))
        {
          return null;
        }

        SqlConnectionStringBuilder _scs;
        Byte[] _bin_pwd;
        String _app_name;

        // Application name reported to the server: the registered name plus version, or the
        // executable's file name when no name is set, then the machine name in brackets, all
        // upper-cased. Example: name "Cashier", version "x" and machine "HOST" give "CASHIER X
        // [HOST]".
        if (!String.IsNullOrEmpty(m_app_name))
        {
          _app_name = m_app_name;
          if (!String.IsNullOrEmpty(m_app_version))
          {
            _app_name += " " + m_app_version;
          }
        }
        else
        {
          _app_name = System.IO.Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);
        }
        _app_name = _app_name + " [" + System.Environment.MachineName + "]";
      
        _app_name = _app_name.ToUpperInvariant();

        _scs = new SqlConnectionStringBuilder();
        _scs.ConnectTimeout      = 30;
        _scs.DataSource = DataSource;
        if (!String.IsNullOrEmpty(FailoverPartner))
        {
          _scs.FailoverPartner = FailoverPartner;
        }
        // The client id picks both the catalog and the public login, so client 7 uses catalog
        // WGDB_007 with login WGPUBLIC_007.
        _scs.InitialCatalog      = "WGDB_" + ClientId.ToString("000");
        _scs.IntegratedSecurity  = false;
        // The probe uses a single unpooled connection; pooled settings are applied only after the
        // named user has been resolved.
        _scs.Pooling             = false;
        _scs.MinPoolSize         = 0;
        _scs.MaxPoolSize         = 1;
        _scs.AsynchronousProcessing = false;
        _scs.UserID              = "WGPUBLIC_" + ClientId.ToString("000");
        _scs.Password            = "<PUBLIC_DB_PASSWORD_PREFIX>" + ClientId.ToString("000");
        _scs.ApplicationName     = _app_name;
        _scs.CurrentLanguage     = "us_english";

        using (SqlConnection _conn = new SqlConnection(_scs.ConnectionString))
        {
          _conn.Open();

          try
          {
            // When the driver ended up on the failover partner, the roles are swapped in the
            // builder so the returned DataSource names the server actually reached and the
            // caller's ref parameters follow it.
            if (_conn.DataSource == FailoverPartner)
            {
              _scs.DataSource = FailoverPartner;
              _scs.FailoverPartner = DataSource;
            }

            // With no user name the public-login builder, still unpooled, is the result; Init
            // relies on this path.
            if (String.IsNullOrEmpty(UserName))
            {
              return _scs;
            }

            using (SqlCommand _cmd = new SqlCommand("SELECT DU_PASSWORD FROM DB_USERS WHERE DU_USERNAME = @pUserName", _conn))
            {
              // DB_USERS keys carry the client suffix, so base name "WGROOT" with client 7 looks
              // up "WGROOT_007".
              _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = UserName + "_" + ClientId.ToString("000");

              // ExecuteScalar yields null when no row matches; a DBNull value fails the cast and
              // is logged by the outer catch.
              _bin_pwd = (Byte[])_cmd.ExecuteScalar();
              if (_bin_pwd == null)
              {
                Log.Warning("DBUSER password not available");

                return null;
              }
            }
          }
          finally
          {
            _conn.Close();
            SqlConnection.ClearPool(_conn);
          }
        }

        // Switches the builder to the named login with the decrypted password and enables pooling
        // of up to 500 connections with asynchronous processing; these are the settings Connection
        // later uses.
        _scs.UserID   = UserName + "_" + ClientId.ToString("000");
        _scs.Password = DecryptUserPassword(ClientId, _bin_pwd);
        _scs.Pooling  = true;
        _scs.MinPoolSize = 0;
        _scs.MaxPoolSize = 500;
        _scs.AsynchronousProcessing = true;

        return _scs;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    }

    /// <summary>
    /// Internal connection string builder
    /// </summary>
    /// <param name="ClientId"></param>
    /// <param name="DbServer1"></param>
    /// <param name="DbServer2"></param>
    /// <param name="UserName"></param>
    /// <returns></returns>
    static public String InternalConnectionString(Int32 ClientId, ref String DbServer1, ref String DbServer2, String UserName)
    {
      String _connection_string;

      try
      {
        String[] _data_sources;
        String[] _failover_partners;
        SqlConnectionStringBuilder _connection_string_builder;
        Boolean _build_mirror;

        // An empty first server is replaced by the second, so ("", "B") becomes ("B", null) and a
        // single attempt is made; when both are empty the result is null.
        if (String.IsNullOrEmpty(DbServer1))
        {
          DbServer1 = DbServer2;
          DbServer2 = null;
        }

        if (String.IsNullOrEmpty(DbServer1))
        {
          return null;
        }

        // Mirroring is used only for two different names; identical names collapse to one attempt
        // without a failover partner.
        _build_mirror = !String.IsNullOrEmpty(DbServer2) && DbServer1 != DbServer2;

        if (_build_mirror)
        {
          // Each attempt pairs one server with the other as partner: first server1 with partner
          // server2, then server2 with partner server1, so the second server is tried as principal
          // when the first cannot be reached.
          _data_sources = new String[2] { DbServer1, DbServer2 /* PRIMARY / MIRROR */ };
          _failover_partners = new String[2] { DbServer2, DbServer1 /* MIRROR / PRINCIPAL */ };
        }
        else
        {
          _data_sources = new String[1] { DbServer1 };
          _failover_partners = new String[1] { null };
        }

        for (Int32 _idx = 0; _idx < _data_sources.Length; ++_idx)
        {
          _connection_string = null;

          if (_build_mirror)
          {
            _connection_string = _failover_partners[_idx];
          }

          _connection_string_builder = TryInternalConnectionString(ClientId, _data_sources[_idx], _connection_string, UserName);
          // On success the ref parameters are overwritten with the builder's view, which
          // TryInternalConnectionString swaps when the partner answered, so later calls start with
          // the live server.
          if (_connection_string_builder != null)
          {
            //
            // Connection with UserName successful!
            //
            DbServer1 = _connection_string_builder.DataSource;
            DbServer2 = _connection_string_builder.FailoverPartner;

            return _connection_string_builder.ConnectionString;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // InternalConnectionString

    /// <summary>
    /// Initialize database with provided client ID
    /// </summary>
    /// <param name="ClientId"></param>
    static public void Init(Int32 ClientId, String DbServer1, String DbServer2)
    {
      // Stores the client and servers, clears the user name and probes with the public login;
      // Initialized becomes true only if that connection opens. Failures are logged and leave
      // Initialized false, and the ref call can reorder m_server_1 and m_server_2.
      m_client_id = ClientId;
      m_server_1 = DbServer1;
      m_server_2 = DbServer2;

      db_initialized = false;

      // Clearing the user name is what allows ConnectAs to be called again after a new Init.
      m_username = String.Empty;

      try
      {
        String _conn_str;

        _conn_str = InternalConnectionString(ClientId, ref m_server_1, ref m_server_2, "");
        if (String.IsNullOrEmpty(_conn_str))
        {
          return;
        }

        using (SqlConnection _sql_conn = new SqlConnection(_conn_str))
        {

          _sql_conn.Open();
          if (_sql_conn.State == ConnectionState.Open)
          {
            db_initialized = true;
          }
          _sql_conn.Close();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    static public void SetApplication(String AppName, String AppVersion)
    {
      // Has to run before Init or ConnectAs for the name and version to appear in the connection's
      // application name; the name also selects the session handling keyed on the four GUI names
      // and the clock update reserved for "CASHIER".
      m_app_name = AppName;
      m_app_version = AppVersion;
    }

    static public void SetUserLoggedIn(Int32 UserId, String UserName, String ComputerName)
    {
      // The login name is stored for every application; only the four GUI application names also
      // register the session through Users, with the ENUM_GUI mapped from the application name.
      m_login_name = UserName;

      switch (m_app_name)
      {
        case "CASHIER":
        case "BralaviaGUI":
        case "BralaviaMultiSiteGUI":
        case "BralaviaDrawGUI":
          WELVOLIA.Common.Users.SetUserLoggedIn(GetEnumGuiFromApplication(m_app_name), UserId, UserName, ComputerName);
          break;
        default:
          //., Nothing to do
          break;
      }
    }

    static public ENUM_GUI GetEnumGuiFromApplication(string AppName)
    {
      // Names are matched exactly and case-sensitively; any other name, including an empty one,
      // maps to GUI_SETUP.
      switch (AppName)
      {
        case "CASHIER":
          return ENUM_GUI.CASHIER;

        case "BralaviaGUI":
          return ENUM_GUI.BRALAVIA_GUI;

        case "BralaviaMultiSiteGUI":
          return ENUM_GUI.MULTISITE_GUI;

        case "BralaviaDrawGUI":
          return ENUM_GUI.CASHDESK_DRAWS_GUI;

        case "Bralavia.ExternalCashier":
          return ENUM_GUI.EXTERNAL_CASHIER;

        default:
          //., Nothing to do
          break;
      }

      return ENUM_GUI.GUI_SETUP;
    } // GetEnumGuiFromApplication

    static public Boolean IsExternalApplication()
    {
      // True only when the registered application name maps to EXTERNAL_CASHIER.
      return (GetEnumGuiFromApplication(m_app_name) == ENUM_GUI.EXTERNAL_CASHIER);
    } 

    static public String GetApplicationFromEnumGui(ENUM_GUI EnumGui)
    {
      // Inverse of GetEnumGuiFromApplication for four values only; EXTERNAL_CASHIER, GUI_SETUP and
      // any other value give "<UNKNOWN>".
      switch (EnumGui)
      {
        case ENUM_GUI.CASHIER:
          return "CASHIER";

        case ENUM_GUI.BRALAVIA_GUI:
          return "BralaviaGUI";

        case ENUM_GUI.MULTISITE_GUI:
          return "BralaviaMultiSiteGUI";

        case ENUM_GUI.CASHDESK_DRAWS_GUI:
          return "BralaviaDrawGUI";

        default:
          //., Nothing to do
          break;
      }

      return "<UNKNOWN>";
    } // GetApplicationFromEnumGui

    static public void SetUserLoggedOff()
    {
      // Resets the stored login name to the start-up text and, for the four GUI applications, ends
      // the session with exit code LOGGED_OUT.
      m_login_name = "<None>";

      switch (m_app_name)
      {
        case "CASHIER":
        case "BralaviaGUI":
        case "BralaviaMultiSiteGUI":
        case "BralaviaDrawGUI":
          WELVOLIA.Common.Users.SetUserLoggedOff(WELVOLIA.Common.Users.EXIT_CODE.LOGGED_OUT);
          break;
        default:
          //., Nothing to do
          break;

      }
    }

    // PURPOSE: Encrypt / Decrypt behaivor;
    //                  
    //  PARAMS:
    //      - INPUT:
    //          - ClientId
    //          
    //      - OUTPUT:
    //          - Key
    //          - VI
    //
    // RETURNS:
    //
    //   NOTES:
    //
    private static byte[] Key (int ClientId)
    {
      string _key;
      byte[] _bt_key;

      // The key text is a literal prefix followed by the client id padded to eight digits; each
      // UTF-8 byte then has its index added, wrapping modulo 256 through the byte cast.
      // EncryptUserPassword and DecryptUserPassword both depend on this exact derivation, so
      // changing it makes stored passwords unreadable.
      _key = "<DBKEY>_" + ClientId.ToString("00000000");

      _bt_key = System.Text.Encoding.UTF8.GetBytes(_key);
      for (int i = 0; i < _bt_key.Length; i++)
      {
        _bt_key[i] = (byte)(_bt_key[i] + i);
      }

      return _bt_key;
    } // Key

    private static byte[] VI (int ClientId)
    {
      string _v_i;
      byte[] _bt_iv;

      // Eight digit characters give an eight-byte vector, the TripleDES block size. Example:
      // client 12 gives "00000012", whose bytes become 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x37
      // and 0x39 after adding each index.
      _v_i = ClientId.ToString("00000000");

      _bt_iv = System.Text.Encoding.UTF8.GetBytes(_v_i);
      for (int i = 0; i < _bt_iv.Length; i++)
      {
        _bt_iv[i] = (byte)(_bt_iv[i] + i);
      }

      return _bt_iv;
    } // VI

    //-----------------------------------------------------
    private static string DecryptUserPassword (int ClientId, byte[] CryptedPassword)
    {
      byte[] _key, _iv;


      // The 40 stored bytes are five TripleDES blocks; with the default PKCS7 padding removed they
      // give back the 39-byte buffer built by EncryptUserPassword, so a 40-byte read buffer covers
      // it.
      _key = Key(ClientId);
      _iv = VI(ClientId);

      TripleDES _tdes = new TripleDESCryptoServiceProvider();
      MemoryStream _ms_dec = new MemoryStream(CryptedPassword, 0, CryptedPassword.Length, false);
      CryptoStream _dec = new CryptoStream(_ms_dec, _tdes.CreateDecryptor(_key, _iv), CryptoStreamMode.Read);
      byte[] _buffer_pass = new byte[40];

      _dec.Read(_buffer_pass, 0, _buffer_pass.Length);

      _dec.Close();

      _ms_dec.Close();

      // First byte is the length of password: pass = buffer[1..buf[0]];
      
      return System.Text.Encoding.UTF8.GetString (_buffer_pass, 1, _buffer_pass[0]);
    }

    private static byte[] EncryptUserPassword (int ClientId, String Password)
    {
      byte[] _buffer_pass;
      byte[] _crypted_pass;

      byte[] _key, _iv;

      // The layout is one length byte, the UTF-8 password, then filler up to 39 bytes; PKCS7
      // padding takes 39 bytes to exactly 40 ciphertext bytes, matching both the output array and
      // the binary(40) column. A password longer than 38 UTF-8 bytes does not fit, and GetBytes
      // throws.
      _buffer_pass = new byte[39];
      _crypted_pass = new byte[40];

      //Random buffer
      Random _rnd = new Random(ClientId);
      // The filler comes from a generator seeded with the client id, so the same client and
      // password always produce the same 40 bytes.
      _rnd.NextBytes(_buffer_pass);

      _buffer_pass[0] = (byte)System.Text.Encoding.UTF8.GetByteCount(Password);
      System.Text.Encoding.UTF8.GetBytes(Password, 0, Password.Length, _buffer_pass, 1);

      _key = Key(ClientId);
      _iv = VI(ClientId);

      TripleDES _tdes = new TripleDESCryptoServiceProvider();
      // The stream is bound to the fixed 40-byte array and cannot grow; Close flushes the final
      // padded block before the array is returned.
      MemoryStream _ms_enc = new MemoryStream(_crypted_pass, 0, _crypted_pass.Length, true);
      CryptoStream _enc = new CryptoStream(_ms_enc, _tdes.CreateEncryptor(_key, _iv), CryptoStreamMode.Write);

      _enc.Write(_buffer_pass, 0, _buffer_pass.Length);
      _enc.Close();

      _ms_enc.Close();

      return _crypted_pass;
    } // EncryptUserPassword

    /// <summary>
    /// Change the password ClientId fo DB_USERS
    /// </summary>
    /// <param name="ClientId"></param>
    /// <param name="OldWgRootPwd"></param>
    /// <param name="NewWgRootPwd"></param>
    /// <param name="OldWgGuiPwd"></param>
    /// <param name="NewWgGuiPwd"></param>
    static public void SetPasswords(Int32 ClientId, 
                                    String OldWgRootPwd, String NewWgRootPwd,
                                    String OldWgGuiPwd, String NewWgGuiPwd)
    {
      // Works in a fixed order: the root login password on the first server, then on the second if
      // its name differs, then the GUI login on each, then the encrypted copies in DB_USERS.
      // Server-level steps use Windows authentication without choosing a database. Any failure
      // throws with the login and server in the message, and steps already completed are not
      // undone.
      DataRow[] _rows;
      DataRow _row;
      String _conn_str;
      SqlCommandBuilder _sql_command_builder;
      SqlCommand _sql_cmd;
      SqlConnection _conn;
      String _username;
      SqlTransaction _trx;

      _username = "";

      // Change database password.
      try
      {
        _conn_str = new SqlConnectionStringBuilder
        {
          ConnectTimeout      = 30,
          DataSource          = m_server_1,
          IntegratedSecurity  = true
        }.ConnectionString;

        _conn = new SqlConnection(_conn_str);
        _conn.Open();

        _username = "wgroot_" + ClientId.ToString("000");

        // sp_password takes the old password, the new one and the login name; null passwords are
        // sent as empty strings.
        _sql_cmd = new SqlCommand("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
        _sql_cmd.Parameters.Add("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? String.Empty;
        _sql_cmd.Parameters.Add("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? String.Empty;
        _sql_cmd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 128).Value = _username;
        _sql_cmd.Connection = _conn;
        _sql_cmd.ExecuteNonQuery();

        _conn.Close();
      }
      catch (Exception _ex)
      {
        throw new Exception(_username + " password not changed (Server: "
                            + m_server_1 + "). " + _ex.Message);
      }

      // The second server gets the same change so that the mirror partner accepts the new password
      // after a fail over.
      if (m_server_1 != m_server_2)
      {
        // Change database password.
        try
        {
          _conn_str = new SqlConnectionStringBuilder
          {
            ConnectTimeout      = 30,
            DataSource          = m_server_2,
            IntegratedSecurity  = true
          }.ConnectionString;

          _conn = new SqlConnection(_conn_str);
          _conn.Open();

          _username = "wgroot_" + ClientId.ToString("000");

          _sql_cmd = new SqlCommand("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
          _sql_cmd.Parameters.Add("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? String.Empty;
          _sql_cmd.Parameters.Add("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? String.Empty;
          _sql_cmd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 128).Value = _username;
          _sql_cmd.Connection = _conn;
          _sql_cmd.ExecuteNonQuery();

          _conn.Close();
        }
        catch (Exception _ex)
        {
          throw new Exception(_username + " password not changed (Server: "
                            + m_server_2 + "). " + _ex.Message);
        }

      }
      // End of changing database password.


      // Change database password.
      try
      {
        _conn_str = new SqlConnectionStringBuilder
        {

          ConnectTimeout      = 30,
          DataSource          = m_server_1,
          IntegratedSecurity  = true
        }.ConnectionString;

        _conn = new SqlConnection(_conn_str);
        _conn.Open();

        _username = "wggui_" + ClientId.ToString("000");

        _sql_cmd = new SqlCommand("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
        _sql_cmd.Parameters.Add("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? String.Empty;
        _sql_cmd.Parameters.Add("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? String.Empty;
        _sql_cmd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 128).Value = _username;
        _sql_cmd.Connection = _conn;
        _sql_cmd.ExecuteNonQuery();

        _conn.Close();
      }
      catch (Exception _ex)
      {
        throw new Exception(_username + " password not changed (Server: "
                            + m_server_1 + "). " + _ex.Message);
      }

      if (m_server_1 != m_server_2)
      {
        // Change database password.
        try
        {
          _conn_str = new SqlConnectionStringBuilder
          {
            ConnectTimeout      = 30,
            DataSource          = m_server_2,
            IntegratedSecurity  = true
          }.ConnectionString;

          _conn = new SqlConnection(_conn_str);
          _conn.Open();

          _username = "wggui_" + ClientId.ToString("000");

          _sql_cmd = new SqlCommand("EXEC sp_password @pOldPassword, @pNewPassword, @pLoginName");
          _sql_cmd.Parameters.Add("@pOldPassword", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? String.Empty;
          _sql_cmd.Parameters.Add("@pNewPassword", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? String.Empty;
          _sql_cmd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 128).Value = _username;
          _sql_cmd.Connection = _conn;
          _sql_cmd.ExecuteNonQuery();

          _conn.Close();
        }
        catch (Exception _ex)
        {
          throw new Exception(_username + " password not changed (Server: "
                            + m_server_2 + "). " + _ex.Message);
        }
      }
      // End of changing database password.


      // Get DataSet with all users
      try
      {
        // Reads DB_USERS as the root login with its new password, against the first server with
        // the second as failover partner.
        _conn_str = new SqlConnectionStringBuilder
        {
          ConnectTimeout      = 30,
          DataSource          = m_server_1,
          FailoverPartner     = m_server_2,
          InitialCatalog      = "WGDB_" + ClientId.ToString("000"),
          IntegratedSecurity  = false,
          UserID              = "wgroot_" + ClientId.ToString("000"),
          Password            = NewWgRootPwd
        }.ConnectionString;

        using (_conn = new SqlConnection(_conn_str))
        {
          // The class-level ds is replaced on every call; table 0 stays empty and DB_USERS fills
          // table 1.
          ds = new DataSet();
          ds.Tables.Add();
          ds.Tables.Add();
          new SqlDataAdapter("SELECT * FROM DB_USERS", _conn).Fill(ds.Tables[1]);
        }
      }
      catch (Exception _ex)
      {
        throw new Exception("Passwords not updated: " + _ex.Message);
      }

      // Missing root or GUI rows are added with 40 zero bytes first, so the pass below finds a row
      // for each login; a login matched more than once is left unchanged there.
      _username = "wgroot_" + ClientId.ToString("000");
      _rows = ds.Tables[1].Select("du_username = '" + _username + "'");
      if (_rows.Length == 0)
      {
        _row = ds.Tables[1].NewRow();
        _row["du_username"] = _username;
        _row["du_password"] = new byte[40];
        ds.Tables[1].Rows.Add(_row);
      }

      _username = "wggui_" + ClientId.ToString("000");
      _rows = ds.Tables[1].Select("du_username = '" + _username + "'");
      if (_rows.Length == 0)
      {
        _row = ds.Tables[1].NewRow();
        _row["du_username"] = _username;
        _row["du_password"] = new byte[40];
        ds.Tables[1].Rows.Add(_row);
      }

      // Each password is stored encrypted with the client-derived key, the format
      // TryInternalConnectionString decrypts at connect time.
      _username = "wgroot_" + ClientId.ToString("000");
      _rows = ds.Tables[1].Select("du_username = '" + _username + "'");
      if (_rows.Length == 1)
      {
        _row = _rows[0];
        _row["du_password"] = EncryptUserPassword(ClientId, NewWgRootPwd);
      }

      _username = "wggui_" + ClientId.ToString("000");
      _rows = ds.Tables[1].Select("du_username = '" + _username + "'");
      if (_rows.Length == 1)
      {
        _row = _rows[0];
        _row["du_password"] = EncryptUserPassword(ClientId, NewWgGuiPwd);
      }

      try
      {
        // The insert and update commands are generated from SELECT * FROM DB_USERS, which needs a
        // primary key or unique column for the update command; both share one transaction so new
        // rows and changed passwords commit together.
        _conn_str = new SqlConnectionStringBuilder
        {
          ConnectTimeout      = 30,
          DataSource          = m_server_1,
          FailoverPartner     = m_server_2,
          InitialCatalog      = "WGDB_" + ClientId.ToString("000"),
          IntegratedSecurity  = false,
          UserID              = "wgroot_" + ClientId.ToString("000"),
          Password            = NewWgRootPwd
        }.ConnectionString;

        _conn = new SqlConnection(_conn_str);

        // Update DataSet
        SqlDataAdapter SqlDa = new SqlDataAdapter();

        _sql_cmd = new SqlCommand("SELECT * FROM DB_USERS");
        _sql_cmd.Connection = _conn;
        SqlDa.SelectCommand = _sql_cmd;

        _sql_command_builder = new SqlCommandBuilder(SqlDa);

        SqlDa.InsertCommand = _sql_command_builder.GetInsertCommand();
        SqlDa.UpdateCommand = _sql_command_builder.GetUpdateCommand();

        _conn.Open();

        _trx = _conn.BeginTransaction();
        {
          SqlDa.InsertCommand.Connection = _conn;
          SqlDa.UpdateCommand.Connection = _conn;

          SqlDa.InsertCommand.Transaction = _trx;
          SqlDa.UpdateCommand.Transaction = _trx;

          // Update issues an INSERT for each added row and an UPDATE for each changed row of table
          // 1; unchanged rows produce no statement.
          SqlDa.Update(ds.Tables[1]);

          _trx.Commit();
        }

        _conn.Close();

      }
      catch (Exception _ex)
      {
        throw new Exception("Passwords not updated: " + _ex.Message);
      }
    } // SetPassword

    /// <summary>
    /// Generate a script that will replace DB_USERS.
    /// </summary>
    /// <param name="ClientId"></param>
    /// <param name="RootPwd"></param>
    /// <param name="GuiPwd"></param>
    /// <param name="Script"></param>
    /// <returns></returns>
    static public Boolean GenerateScript(Int32 ClientId, String RootPwd, String GuiPwd, out StringBuilder Script, SqlTransaction Trx)
    {
      // Produces a script that re-creates the two DB_USERS rows with each password as a hex binary
      // literal. It inserts the encrypted rows within the caller's transaction, reads each stored
      // value back as "0x" plus upper-case hex, and substitutes names and literals into the
      // template. The inserts remain in Trx, so the caller decides whether they are kept; after an
      // exception Script is emptied and false is returned.
      StringBuilder _aux_script;

      String _gui_pass;
      String _root_pass;
      String _gui_username;
      String _root_username;

      _aux_script = new StringBuilder();
      Script = new StringBuilder();

      try
      {
        // The #...# markers are replaced at the end; GO is a batch separator for script tools such
        // as sqlcmd, not something SqlCommand understands.
        Script.AppendLine("INSERT INTO [dbo].[db_users]");
        Script.AppendLine("           ([du_username] ");
        Script.AppendLine("           ,[du_password]) ");
        Script.AppendLine("     VALUES ");
        Script.AppendLine("           ('#wggui#' ");
        Script.AppendLine("           ,cast(#wggui_pass# as binary(40)) ) ");
        Script.AppendLine("GO ");
        Script.AppendLine("INSERT INTO [dbo].[db_users] ");
        Script.AppendLine("           ([du_username] ");
        Script.AppendLine("           ,[du_password]) ");
        Script.AppendLine("     VALUES ");
        Script.AppendLine("           ('#wgroot#' ");
        Script.AppendLine("           ,cast(#wgroot_pass# as binary(40)) ) ");
        Script.AppendLine("GO ");


        // Update Passwords in DB_USERS
        _gui_username = "wggui_" + ClientId.ToString("000");
        _root_username = "wgroot_" + ClientId.ToString("000");

        _aux_script.AppendLine("INSERT INTO db_users (du_username,du_password) VALUES(@pUserName,@pPassWord);");
        // With a zero prefix flag fn_varbintohexsubstring returns hex digits without "0x", so the
        // query prepends it; a 40-byte value yields "0x" followed by 80 hex digits.
        _aux_script.AppendLine("SELECT '0x' + UPPER(sys.fn_varbintohexsubstring(0,du_password,1,0)) FROM db_users where du_username = @pUserName ");

        // Same method as in db_transaction modul
        using (SqlCommand _cmd = new SqlCommand(_aux_script.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = _root_username;
          _cmd.Parameters.Add("@pPassWord", SqlDbType.Binary, 40).Value = EncryptUserPassword(ClientId, RootPwd);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // When no row is read back the method returns false with Script still holding the
            // unreplaced template.
            if (!_reader.Read())
            {
              return false;
            }
            _root_pass = _reader.GetString(0);
          } // using
        } // using

        using (SqlCommand _cmd = new SqlCommand(_aux_script.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = _gui_username;
          _cmd.Parameters.Add("@pPassWord", SqlDbType.Binary, 40).Value = EncryptUserPassword(ClientId, GuiPwd);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }
            _gui_pass = _reader.GetString(0);
          } // using
        } // using


        // Each marker is replaced everywhere it occurs; the password markers become unquoted hex
        // literals inside the cast to binary(40).
        Script.Replace("#wgroot#", _root_username);
        Script.Replace("#wgroot_pass#", _root_pass);
        Script.Replace("#wggui#", _gui_username);
        Script.Replace("#wggui_pass#", _gui_pass);
        return true;
      }
      catch
      {
        Script = new StringBuilder();
      }
      return false;

    } // GenerateScript


    /// <summary>
    /// Gets a connection string
    /// </summary>
    /// <returns></returns>
    static public String ConnectionString()
    {
      // Rebuilds the string instead of returning m_connection_string, so every call probes the
      // servers again and can reorder m_server_1 and m_server_2.
      return InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, m_username);
    }
    /// <summary>
    /// Initialize and connect to the database with the provided name
    /// </summary>
    /// <param name="UserBaseName"></param>
    static public void ConnectAs(String UserBaseName)
    {
      // Avoid threading mixing and prevent two threads connect as the same thing
      if (!String.IsNullOrEmpty(m_username))
      {
        // ConnectAs is single-use: once a user name is set it throws, and only Init clears it
        // again.
        throw new Exception("UserName already set!");
      }

      // If the named user cannot be resolved, m_connection_string is null at this point;
      // TestConnection retries building it on each pass of the connection thread.
      m_username = UserBaseName;

      // Get connection string with DB user and password so the Connection method can be used...
      m_connection_string = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, m_username);

      //
      // Initialize and start database connection thread
      // 
      {
        // Connection hands out nothing until this thread has published Open, because it checks the
        // state only this thread sets.
        Thread _thread = new Thread(ConnectionThread);
        _thread.Name = "ConnectionThread";
        _thread.Start();
      }

      //
      // Initialize application version control thread
      {
        // Keeps the session check and the APPLICATIONS row current; it does nothing with the
        // database until the state becomes Open.
        Thread _thread = new Thread(ApplicationVersionThread);
        _thread.Name = "ApplicationVersionThread";
        _thread.Start();
      }

    } // ConnectAs

    /// <summary>
    /// Close safely a SqlConnection
    /// </summary>
    /// <param name="SqlConn"></param>
    static public void Close(SqlConnection SqlConn)
    {
      // A null connection is ignored; errors from Close are swallowed but the connection is always
      // disposed.
      if (SqlConn == null)
      {
        return;
      }

      try
      {
        SqlConn.Close();
      }
      catch
      {
      }
      SqlConn.Dispose();
    }

    static public void CommitTransaction(SqlTransaction SqlTrx)
    {
      // The transaction is disposed even if Commit throws, and that exception still reaches the
      // caller, unlike RollbackTransaction, which swallows errors.
      if (SqlTrx == null)
      {
        return;
       }
       try
       {
         SqlTrx.Commit();
       }
       finally
       {
         SqlTrx.Dispose();
       }
    }
    static public void RollbackTransaction(SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        return;
      }
      // Rollback errors, for example on a transaction that already completed, are swallowed before
      // disposing.
      try
      {
        SqlTrx.Rollback();
      }
      catch
      {
      }
      SqlTrx.Dispose();
    }

    /// <summary>
    /// Creates and return a valid connection to the database
    /// </summary>
    /// <returns></returns>
    static public SqlConnection Connection()
    {
      // Never returns null: while the connection thread reports Open and a connection string
      // exists, it returns a newly opened connection. Otherwise, or if opening fails, it logs,
      // waits one second and returns an unopened SqlConnection, so callers have to check State as
      // TRANSACTION does.
      SqlConnection _sql_conn;

      _sql_conn = null;

      try
      {
        if (ConnectionState == ConnectionState.Open)
        {
          string _conn_str = m_connection_string;
          // Use a copy of the connection string to prevent possible concurrency problems.
          if (_conn_str != null && _conn_str != "")
          {
            _sql_conn = new SqlConnection(_conn_str);
            _sql_conn.Open();

            return _sql_conn;
          }
        }
      }
      catch
      {
      }

      if (_sql_conn != null)
      {
        try
        {
          _sql_conn.Dispose();
        }
        catch
        {
        }
      }

      Log.Error("Not connected to Database --> Unable to return an opened connection.");

      Thread.Sleep(1000);

      return new SqlConnection();
    }

    /// <summary>
    /// Test connection to database
    /// </summary>
    /// <param name="DataSource"></param>
    /// <param name="DataBase"></param>
    /// <returns></returns>
    static public ConnectionState TestConnection(out String DataSource, out String DataBase)
    {
      // Opens and closes one connection with the named-user string and reports Open or Closed. A
      // missing string is rebuilt first; a failed open clears both the string and the pool, so the
      // next call rebuilds it and may land on the other server. Success also sets Initialized.
      DataSource = String.Empty;
      DataBase = String.Empty;

      try
      {
        if (String.IsNullOrEmpty(m_connection_string))
        {
          // Re-generate connection string with DB user and password so the Connection method can be used...
          m_connection_string = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, m_username);
          if (String.IsNullOrEmpty(m_connection_string))
          {
            Log.Error("NOT CONNECTED TO DATABASE.");

            return ConnectionState.Closed;
          }
        }

        using (SqlConnection _conn_str = new SqlConnection(m_connection_string))
        {
          try
          {
            _conn_str.Open();

            if (_conn_str.State == ConnectionState.Open)
            {
              // The out values are filled only on success and stay empty strings otherwise; the
              // connection thread relies on that to keep the last known server.
              DataSource = _conn_str.DataSource;
              DataBase = _conn_str.Database;

              try
              {
                _conn_str.Close();
              }
              catch
              {
              }

              db_initialized = true;

              return ConnectionState.Open;
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
          
          // Clearing the cached string makes the next call run InternalConnectionString again,
          // which retries both servers in order.
          m_connection_string = null;

          SqlConnection.ClearPool(_conn_str);

          Log.Message("*");
          Log.Message("* Connection State: " + _conn_str.State + " -> Connection Pool cleared.");
          Log.Message("*");
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return ConnectionState.Closed;
    }

    // PURPOSE: Check if the client is connected to SQL.
    // 
    //    - INPUT:
    //        - SqlConn
    //    
    //    - OUTPUT:
    //        - Query result.
    //
    // RETURNS:
    //    true or false.
    //
    // NOTES:
    //
    private static Boolean IsConnected(SqlConnection SqlConn)
    {

      // State can still read Open for a connection the server has dropped, so a SELECT 1 round
      // trip confirms it; any error counts as not connected.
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
        using (SqlCommand _sql_cmd = SqlConn.CreateCommand())
        {
          _sql_cmd.CommandText = "SELECT 1";
          _sql_cmd.ExecuteScalar();
          return true;
        }
      }
      catch
      {
        return false;
      }
    }
    /// <summary>
    /// Returns a valid connection
    /// </summary>
    /// <param name="SqlConn"></param>
    /// <returns></returns>
    static public SqlConnection Reconnect(SqlConnection SqlConn)
    {
      // Returns the same object when it still answers; otherwise closes and disposes it and
      // returns Connection(), which may be unopened. Callers have to continue with the returned
      // reference, because the one passed in may now be disposed.
      if (IsConnected(SqlConn))
      {
        return SqlConn; // Connection OK 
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
    /// Perform an application control version by updating the version table
    /// </summary>
    static void ApplicationVersionThread()
    {
      // Runs forever: the first pass starts at once, then every 1 to 2 seconds it checks the user
      // session for the four GUI applications. At least 4000 ticks apart it refreshes the
      // APPLICATIONS row when connected or records when a disconnection began. Every exception is
      // swallowed so the loop keeps running.
      Int32 _wait_hint;
      Random _rnd;

      _wait_hint = 0;
      _rnd = new Random();
      Int32 _previous_tick_count;

      _previous_tick_count = Misc.GetTickCount();

      while (true)
      {
        Thread.Sleep(_wait_hint);
        // Random wait of 1000 to 1999 ms before the next pass.
        _wait_hint = 1000 + _rnd.Next(1000);

        try
        {
          switch (m_app_name)
          {
            case "CASHIER":
            case "BralaviaGUI":
            case "BralaviaMultiSiteGUI":
            case "BralaviaDrawGUI":
              try
              {
                WELVOLIA.Common.Users.CheckCurrentSession(m_app_name);
              }
              catch
              { }
               
              break;
            default:
              //., Nothing to do
              break;
          }

          if (Misc.GetElapsedTicks(_previous_tick_count) >= 20 * 200 /*4000*/)
          {
            // 20 * 200 is the 4000-tick spacing; the base is reset before the state check so the
            // spacing holds even when the update is skipped or fails.
            _previous_tick_count = Misc.GetTickCount();

            if (ConnectionState == ConnectionState.Open)
            {
              using (SqlConnection _conn = Connection())
              {
                // Connection returns an unopened object when it cannot connect; continue skips the
                // update while the using block still disposes it.
                if (_conn.State != ConnectionState.Open)
                {
                  continue;
                }

                UpdateApplicationVersionRecord(_conn);
                _previous_tick_count = Misc.GetTickCount();
              }
            }
            else
            {
              // Only the first unconnected pass records the time, so the alarm duration counts
              // from the start of the outage; UpdateApplicationVersionRecord clears it after the
              // alarm is registered.
              if (m_db_connection_error == DateTime.MinValue)
              {
                m_db_connection_error = Now;
              }
            }
          }
        }
        catch
        { }
      }
    } // ApplicationVersionThread

    /// <summary>
    /// Reads the WWP_STATUS row with WWP_TYPE 1 into the shared m_wwp_stats. It returns false when
    /// there is no row, when a column is NULL (the typed getters throw on NULL) or when the query
    /// fails; fields read before a failure keep their new values.
    /// </summary>
    private static Boolean RetrieveStats()
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   WWP_STATUS             ");
        _sb.AppendLine("       , WWP_STATUS_CHANGED     ");
        _sb.AppendLine("       , WWP_LAST_ADDRESS       ");
        _sb.AppendLine("       , WWP_SENT_BYTES         ");
        _sb.AppendLine("       , WWP_SENT_MESSAGES      ");
        _sb.AppendLine("       , WWP_RECEIVED_BYTES     ");
        _sb.AppendLine("       , WWP_RECEIVED_MESSAGES  ");
        _sb.AppendLine("       , WWP_LAST_SENT_MSG      ");
        _sb.AppendLine("       , WWP_LAST_RECEIVED_MSG  ");
        _sb.AppendLine("  FROM \t WWP_STATUS             ");
        _sb.AppendLine("WHERE    WWP_TYPE = 1           ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                return (false);
              }

              m_wwp_stats.status = _reader.GetInt32(0);
              m_wwp_stats.date_status_changed = _reader.GetDateTime(1);
              m_wwp_stats.last_address = _reader.GetString(2);
              m_wwp_stats.sent_bytes = _reader.GetInt64(3);
              m_wwp_stats.sent_msg = _reader.GetInt64(4);
              m_wwp_stats.rcv_bytes = _reader.GetInt64(5);
              m_wwp_stats.rcv_msg = _reader.GetInt64(6);
              m_wwp_stats.date_last_sent_msg = _reader.GetDateTime(7);
              m_wwp_stats.date_last_rcv_msg = _reader.GetDateTime(8);
            } // using SqlDataReader
          } // using SqlCommand
        } // using DB_TRX
      }
      catch
      {
        return (false);
      }

      return true;
    } // RetrieveStats

    /// <summary>
    /// Returns WWP service status stats
    /// </summary>
    /// <param name="Stats"></param>
    public static void GetStats(WWP_Stats Stats)
    {
      // Refreshes from the database and copies each field into the caller's object, which has to
      // be non-null; when the refresh fails Stats is left unchanged.
      try
      {
        // A timeout of -1 waits without limit; the lock is released in finally whether or not the
        // refresh succeeds.
        m_wwp_stats_lock.AcquireReaderLock(-1);

        if (RetrieveStats())
        {
          Stats.date_last_rcv_msg = m_wwp_stats.date_last_rcv_msg;
          Stats.date_last_sent_msg = m_wwp_stats.date_last_sent_msg;
          Stats.date_status_changed = m_wwp_stats.date_status_changed;
          Stats.last_address = m_wwp_stats.last_address;
          Stats.rcv_bytes = m_wwp_stats.rcv_bytes;
          Stats.rcv_msg = m_wwp_stats.rcv_msg;
          Stats.sent_bytes = m_wwp_stats.sent_bytes;
          Stats.sent_msg = m_wwp_stats.sent_msg;
          Stats.status = m_wwp_stats.status;
          Stats.type = m_wwp_stats.type;
        }
      }
      finally
      {
        m_wwp_stats_lock.ReleaseReaderLock();
      }
    }

    // PURPOSE: Obtain multi-site status.
    // 
    //  PARAMS:
    //      - INPUT:
    //          - Trx
    //
    // RETURNS:
    //      - DB_MULTI_SITE_STATUS: { UNKNOWN, NOT_MEMBER, MEMBER, MEMBER_CONNECTED, MEMBER_NOT_CONNECTED }
    //    UNKNOWN               : An error occurred, that's why its status is not possible to determine.
    //    NOT_MEMBER            : The site exists, but it doesn't belongs to any multi-site.
    //    MEMBER                : Is a member now but it doesn't know if it's connected or not.
    //    MEMBER_CONNECTED      : Its seems to be connected to the multi-site.
    //    MEMBER_NOT_CONNECTED  : The site should be connected, but it is not, Multi-Site Error.
    //
    // 
    //   NOTES:
    //
    public static MULTISITE_STATUS GetMultiSiteStatus(SqlTransaction Trx)
    {
      // Starts from the Site.MultiSiteMember general parameter; for a member it counts WWP_STATUS
      // rows of type 1 with status 1 whose last sent message is under 180 seconds old. Example: a
      // message sent 60 s ago gives MEMBER_CONNECTED, one sent 200 s ago gives
      // MEMBER_NOT_CONNECTED. A failed query is logged and leaves MEMBER.
      StringBuilder _sb;
      MULTISITE_STATUS _status;
      Int32 _wwp_status;

      _status = MULTISITE_STATUS.UNKNOWN;

      _status = (GeneralParam.GetBoolean("Site", "MultiSiteMember") ? MULTISITE_STATUS.MEMBER : MULTISITE_STATUS.NOT_MEMBER);

      if (_status == MULTISITE_STATUS.MEMBER)
      {
        try
        {
          _sb = new StringBuilder();

          _sb.AppendLine("SELECT   COUNT(*)");
          _sb.AppendLine("  FROM \t WWP_STATUS");
          _sb.AppendLine(" WHERE \t WWP_TYPE   = 1");
          _sb.AppendLine("   AND   WWP_STATUS = 1");
          _sb.AppendLine("   AND \t DATEDIFF(SECOND, WWP_LAST_SENT_MSG, GETDATE()) < 180");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _wwp_status = (Int32)_cmd.ExecuteScalar();
            _status = _wwp_status > 0 ? MULTISITE_STATUS.MEMBER_CONNECTED : MULTISITE_STATUS.MEMBER_NOT_CONNECTED;
          }

        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _status;

    } // GetMultiSiteStatus

    public static Boolean DisconnectedForLongTime()
    {
      // True only after the connection thread has published Closed and at least 900000 ticks, 15
      // minutes at one tick per millisecond, have passed since the outage began.
      if (m_conn_state == ConnectionState.Closed && Misc.GetElapsedTicks(m_tick_disconnected) >= 900000)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Continuously attempt to connect to the database and refresh the GUI Time
    /// </summary>
    static void ConnectionThread()
    {
      // Each pass waits, tests the connection, publishes any change and raises OnStatusChanged. It
      // then reads the database clock inside a DB_TRX, checks multi-site status every 30000 ticks
      // when someone listens, and every 900000 ticks lets the cashier application set the local
      // clock. Waits are 5 to 15 seconds while not open, 2.5 to 3.5 seconds while open, and 1
      // second after an error in the clock step.
      ConnectionState _conn_state;
      Int32 _wait_hint;
      Int32 _tick_base;
      Int32 _tick_multisite;
      Random _rnd;
      String _DataSource;
      String _DataBase;
      DateTime _db_time;
      MULTISITE_STATUS _new_status;
      MULTISITE_STATUS _old_status;
      bool _changed;
      _old_status = MULTISITE_STATUS.UNKNOWN;
      _new_status = MULTISITE_STATUS.UNKNOWN;
      
      int _disconnected_times = 0;

      _rnd = new Random();

      _DataSource = "";
      _DataBase = "";

      _conn_state = ConnectionState.Connecting;
     
      Log.Message("DATABASE ==> INITIAL STATUS: CONNECTING ...");


      _wait_hint = 0;
      // Both bases start 900000 ticks in the past, so the first pass already meets the 15-minute
      // and 30-second thresholds.
      _tick_base = Environment.TickCount - 900000;

      _tick_multisite = Environment.TickCount - 900000;

      _disconnected_times = 0;

      m_tick_disconnected = Misc.GetTickCount();

      while (true)
      {
        Thread.Sleep(_wait_hint);

        // Default wait of 5000 to 14999 ms, shortened further down when the connection is open.
        _wait_hint = 5000 + _rnd.Next(10000);

        _conn_state = ConnectionState.Connecting;

        try
        {
          _conn_state = TestConnection(out _DataSource, out _DataBase);
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        if (_conn_state != ConnectionState.Open)
        {
          // Switch all other status (Broken, Closed, Executing, Fetching) to Closed
          _conn_state = ConnectionState.Closed;
          // Broken and every other non-open state count as Closed; only the first failed pass of
          // an outage stamps m_tick_disconnected, because the counter is reset only once the state
          // is Open again.
          _disconnected_times++;
          if (_disconnected_times == 1)
          {
            m_tick_disconnected = Misc.GetTickCount();
          }
        }

        _changed = false;
        // A change is either a new state or, while open, a different server name, which is how a
        // mirror fail over is detected.
        _changed |= !(_conn_state == m_conn_state);
        if (_conn_state == ConnectionState.Open)
        {
          _changed |= (_DataSource != m_data_source);
        }

        if (_changed)
        {

          // Logs the server that was left; the first connection, with m_data_source still empty,
          // is not reported as a fail over.
          if (_conn_state == ConnectionState.Open
            && m_data_source != _DataSource
            && !String.IsNullOrEmpty(m_data_source))
          {
            Log.Message("*");
            Log.Message("* FAIL OVER: " + m_data_source);         
          }

          Log.Message("*");
          Log.Message("* Connected to DataSource: " + _DataSource + "\\" + _DataBase);
          Log.Message("*");

          // The last known server is kept while closed, since TestConnection returns an empty name
          // on failure.
          if (!String.IsNullOrEmpty(_DataSource)) { m_data_source = _DataSource; }

          m_conn_state = _conn_state;

          Log.Message("DATABASE ==> CHANGE STATUS: " + m_conn_state.ToString().ToUpper());
          Log.Message("");

          // Handlers run on this thread, and their exceptions are ignored so they cannot stop the
          // loop.
          if (OnStatusChanged != null)
          {
            try
            {
              OnStatusChanged();
            }
            catch
            {
            }
          }
        }

        if (m_conn_state == ConnectionState.Open)
        {
          _disconnected_times = 0;
          // While open the outage counter is reset and the next test comes after 2500 to 3499 ms.
          _wait_hint = 2500 + _rnd.Next(1000);
        }

        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            // Update Now
            using (SqlCommand _sql_cmd = new SqlCommand("SELECT GETDATE()", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              // The offset is local minus database time, so a local clock 3 s ahead of the server
              // stores +3 s and Now subtracts it.
              _db_time = (DateTime)_sql_cmd.ExecuteScalar();
              m_timespan = DateTime.Now.Subtract(_db_time);
              _conn_state = _db_trx.SqlTransaction.Connection.State;
              _DataSource = _db_trx.SqlTransaction.Connection.DataSource;
            }

            if (OnMultiSiteStatusChanged != null)
            {
              // The multi-site query runs only when a handler is attached and at least 30000 ticks
              // have passed since the last check.
              if (Misc.GetElapsedTicks(_tick_multisite) >= 30000)
              {
                _new_status = GetMultiSiteStatus(_db_trx.SqlTransaction);

                if (_old_status != _new_status)
                {
                  try
                  {
                    OnMultiSiteStatusChanged(_old_status, _new_status);
                  }
                  catch
                  {
                  }
                }

                // The old status advances after every check, so each event reports the transition
                // from the last checked value.
                _old_status = _new_status;
                _tick_multisite = Misc.GetTickCount();
              }
            }

            // Update Win32 DateTime
            if (Misc.GetElapsedTicks(_tick_base) >= 900000) // 15 minutes
            {
              // Only the application named "CASHIER" calls SetLocalTime, with the database time
              // read in this pass; other applications just reset the tick base.
              _tick_base = Environment.TickCount;

              // Update System Time: Only Cashier has permissions to update the time
              try
              {
                if (m_app_name == "CASHIER")
                {
                  Win32SystemTime _time_now;

                  _time_now = Win32SystemTime.Create(_db_time);

                  if (!Win32SystemTime.SetLocalTime(ref _time_now))
                  {
                    Log.Error("Win32SystemTime.SetLocalTime failed!");
                  }
                }
              }
              catch
              {
              }
            }
          } // using DB_TRX
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          // A failed clock step retries after one second, overriding the wait chosen earlier in
          // the pass.
          _wait_hint = 1000;
        }
      }
    }

    /// <summary>
    /// Validates a function against the database engine
    /// </summary>
    /// <param name="Function"></param>
    /// <returns></returns>
    static public Boolean TRANSACTION(DbFunction Function)
    {
      // Runs Function inside a new transaction on a connection from Connection and commits only
      // when Function returns true. A false result or an exception leaves the transaction to the
      // finally block, which rolls it back; exceptions are logged and reported as false.
      SqlConnection _sql_conn;
      SqlTransaction _sql_trx;

      _sql_conn = null;
      _sql_trx = null;

      try
      {
        _sql_conn = WGDB.Connection();

        if (_sql_conn == null)
        {
          return false;
        }

        if (_sql_conn.State != ConnectionState.Open)
        {
          return false;
        }

        _sql_trx = _sql_conn.BeginTransaction();

        if (_sql_trx == null)
        {
          return false;
        }

        if (Function(_sql_trx))
        {
          _sql_trx.Commit();

          return true;
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
      finally
      {
        if (_sql_trx != null)
        {
          // After a successful Commit the transaction's Connection becomes null, so this check
          // skips the rollback for committed work and rolls back everything else.
          if (_sql_trx.Connection != null)
          {
            try
            {
              _sql_trx.Rollback();
            }
            catch
            {
            }
          }

          _sql_trx.Dispose();
          _sql_trx = null;
        }

        if (_sql_conn != null)
        {
          try
          {
            // The connection is closed and disposed in every outcome, so Function must not keep it
            // past its return.
            _sql_conn.Close();
          }
          catch
          {
          }
          _sql_conn.Dispose();
          _sql_conn = null;
        }
      }
    }


    static private Boolean ValidateDbVersion()
    {
      return true;
    } // ValidateDbVersion

    /// <summary>
    /// Creates or updates the application version record for statistics purposes
    /// </summary>
    /// <param name="Conn"></param>
    static void UpdateApplicationVersionRecord(SqlConnection Conn)
    {
      // Upserts this machine's row in APPLICATIONS, keyed by application name and machine name: an
      // UPDATE first, then an INSERT when no row changed, both in one transaction on Conn that
      // also carries any pending disconnection alarm. Only a single affected row commits;
      // otherwise the transaction is disposed uncommitted and rolled back.
      String _machine;
      String _update_sql;
      String _insert_sql;
      String _username;
      String _ipadress;
      String _network_message;
      String[] _network_param_message;
      TimeSpan _timeout;
      DateTime _date_time_aux;
      WELVOLIA.Common.Helpers.CheckOSHelper check_os = new WELVOLIA.Common.Helpers.CheckOSHelper();
      String _operating_system_installed;
      String _net_installed;
      Boolean _operating_system_is_compatible;

      _network_param_message = new String[2];

      try
      {
        _username = System.Environment.UserName;
        // An empty operating-system user name is stored as "Unknown".
        if (_username == "")
        {
          _username = "Unknown";
        }

        _ipadress = DNSUtility.GetFirstIP().ToString();

        _update_sql = "UPDATE   APPLICATIONS " +
                      "   SET   APP_IP_ADDRESS  = @pIPAdress " +
                      "       , APP_OS_USERNAME = @pOSUserName " +
                      "       , APP_LOGIN_NAME  = @pLoginName " +
                      "       , APP_VERSION     = @pVersion " +
                      "       , APP_LAST_ACCESS = GETDATE () " +
                      "       , APP_OS_INSTALLED = @pOSInstalled " +
                      "       , APP_NET_INSTALLED = @pNETInstalled " +
                      "       , APP_OS_COMPATIBLE = @pOSCompatible " +
                      " WHERE   APP_ID = ( SELECT   APP_ID " +
                      "                      FROM   APPLICATIONS " +
                      "                     WHERE   APP_NAME        = @pApplication " +
                      "                       AND   APP_MACHINE     = @pMachine     " +
                      "                    )"
                      ;

        _insert_sql = "     INSERT INTO APPLICATIONS " +
                      "        ( APP_IP_ADDRESS " +
                      "        , APP_OS_USERNAME " +
                      "        , APP_LOGIN_NAME " +
                      "        , APP_VERSION " +
                      "        , APP_LAST_ACCESS " +
                      "        , APP_NAME " +
                      "        , APP_MACHINE " +
                      "        , APP_ALIAS " +
                      "        , APP_OS_INSTALLED " +
                      "        , APP_NET_INSTALLED " +
                      "        , APP_OS_COMPATIBLE " +
                      "        ) " +
                      " VALUES ( @pIPAdress " +
                      "        , @pOSUserName " +
                      "        , @pLoginName " +
                      "        , @pVersion " +
                      "        , GETDATE () " +
                      "        , @pApplication " +
                      "        , @pMachine " +
                      "        , @pAlias " +
                      "        , @pOSInstalled " +
                      "        , @pNETInstalled " +
                      "        , @pOSCompatible " +
                      "        )"
                      ;

        // This is the only transaction that doesn't use WGDB.TRANSACTION.
        using (SqlTransaction _trx = Conn.BeginTransaction())
        {
          // One command serves both statements: all parameters, including @pAlias used only by the
          // insert, are added up front and the text is swapped to the insert when the update
          // affects no row.
          using (SqlCommand _sql_cmd_upd = new SqlCommand(_update_sql))
          {
            _sql_cmd_upd.Connection = Conn;
            _sql_cmd_upd.Transaction = _trx;
            _sql_cmd_upd.Parameters.Add("@pApplication", SqlDbType.NVarChar, 50).Value = m_app_name;
            _sql_cmd_upd.Parameters.Add("@pVersion", SqlDbType.NVarChar, 50).Value = m_app_version;
            _sql_cmd_upd.Parameters.Add("@pIPAdress", SqlDbType.NVarChar, 50).Value = _ipadress;
            _sql_cmd_upd.Parameters.Add("@pOSUserName", SqlDbType.NVarChar, 50).Value = _username;
            _sql_cmd_upd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 50).Value = m_login_name;
            _sql_cmd_upd.Parameters.Add("@pMachine", SqlDbType.NVarChar, 50).Value = System.Environment.MachineName;
            _sql_cmd_upd.Parameters.Add("@pAlias", SqlDbType.NVarChar, 50).Value = System.Environment.MachineName;

            _operating_system_installed = check_os.GetOperatingSystemInstalled();
            _net_installed = check_os.GetNetInstalled();
            _operating_system_is_compatible = check_os.GetOperatingSystemIsCompatible();

            _sql_cmd_upd.Parameters.Add("@pOSInstalled", SqlDbType.NVarChar, 128).Value = _operating_system_installed;
            _sql_cmd_upd.Parameters.Add("@pNETInstalled", SqlDbType.NVarChar, 10).Value = _net_installed;
            _sql_cmd_upd.Parameters.Add("@pOSCompatible", SqlDbType.Bit).Value = _operating_system_is_compatible;

            // try to raise alarm
            if (m_db_connection_error != DateTime.MinValue)
            {
              _machine = _username + "@" + System.Environment.MachineName;
              // The disconnection length becomes a DateTime built from its ticks so that HH:mm:ss
              // can format it, with a negative span clamped to zero. Example: 90 seconds prints
              // "00:01:30"; a span of a day or more shows only the hours beyond whole days.
              _timeout = Now - m_db_connection_error;

              _date_time_aux = new DateTime((_timeout.Ticks < 0) ? 0 : _timeout.Ticks);

              _network_param_message[0] = m_app_name;
              _network_param_message[1] = _date_time_aux.ToString("HH:mm:ss");
              _network_message = Resource.String("STR_ALARM_DEVICE_DISCONNECTION", _network_param_message);
              // A message that still contains the resource key is treated as an untranslated
              // string and replaced by a fixed English text.
              if (_network_message.Contains("STR_ALARM_DEVICE_DISCONNECTION"))
              {
                _network_message = String.Format("{0} disconnected from DB for {1}", _network_param_message[0], _network_param_message[1]);
              }

              // The alarm is written in the same transaction, and the pending time is cleared only
              // when Register reports success.
              if (Alarm.Register(AlarmSourceCode.Cashier,
                                  0,
                                  _machine,
                                  (uint)AlarmCode.Client_Disconnected_From_DB,
                                  _network_message,
                                  AlarmSeverity.Error,
                                  m_db_connection_error,
                                  _trx))
              {
                m_db_connection_error = DateTime.MinValue;
              }
            }

            // The row is located by name and machine through the subquery, so one matching row
            // gives a count of 1 and commits.
            if (_sql_cmd_upd.ExecuteNonQuery() == 1)
            {
              _trx.Commit();

              return;
            }

            _sql_cmd_upd.CommandText = _insert_sql;
            if (_sql_cmd_upd.ExecuteNonQuery() == 1)
            {
              _trx.Commit();

              return;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        // Number -2 is the client-side timeout, which is not logged; any SQL error marks the start
        // of a disconnection when none is pending.
        if (_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }

        if (m_db_connection_error == DateTime.MinValue)
        {
          m_db_connection_error = Now;
        }
      }
      catch (Exception _ex)
      {

        Log.Exception(_ex);
      }

      return;
    } // UpdateApplicationVersionRecord

    static public SqlCommand ParametersToVariables(SqlCommand SqlCmd)
    {
      String _variables;
      String _assingment;
      String _param_name;
      SqlCommand _CmdWithoutParams;

      // Returns a clone in which each non-NVarChar parameter gets an "_X" suffix and is copied
      // into a local variable of its original name declared at the top, so the statement body
      // keeps using the original names. Example: Int @pId becomes parameter @pId_X plus "DECLARE
      // @pId AS Int" and "SET @pId = @pId_X". A command without parameters is returned as is, not
      // cloned.
      if (SqlCmd.Parameters.Count == 0)
      {
        return SqlCmd;
      }

      _variables = "";
      _assingment = "";

      _CmdWithoutParams = SqlCmd.Clone();

      foreach (SqlParameter _sqlparam in _CmdWithoutParams.Parameters)
      {
        if (_sqlparam.SqlDbType != SqlDbType.NVarChar)
        {
          _param_name = _sqlparam.ParameterName + "_X";

          _variables = _variables + "DECLARE " + _sqlparam.ParameterName + " AS " + WGDB.SqlParameterType(_sqlparam.SqlDbType) + Environment.NewLine;
          _assingment = _assingment + "SET " + _sqlparam.ParameterName + " = " + _param_name + Environment.NewLine;

          _sqlparam.ParameterName = _param_name;
        }
      }

      _CmdWithoutParams.CommandText = _variables + Environment.NewLine + _assingment + Environment.NewLine + _CmdWithoutParams.CommandText;

      return _CmdWithoutParams;

    } // ParametersToVariables

    private static String SqlParameterType(SqlDbType SqlDbType)
    {
      // Only BigInt, DateTime and Int are supported, whose enum names match the T-SQL type names;
      // any other type throws, which also aborts ParametersToVariables.
      if (SqlDbType == SqlDbType.BigInt)
      {
        return SqlDbType.ToString();
      }
      if (SqlDbType == SqlDbType.DateTime)
      {
        return SqlDbType.ToString();
      }
      if (SqlDbType == SqlDbType.Int)
      {
        return SqlDbType.ToString();
      }

      throw new Exception("ParametersToVariables: Can't convert sql parameter type: " + SqlDbType.ToString());
    } // SqlParameterType

    // PURPOSE: Check the Sql Server free disk space.
    // 
    //  PARAMS:
    //      - INPUT:
    //          None
    //
    //      - OUTPUT:
    //          - LowLevelDisk: Is set to true, if exists some disk with FreeMB <= 1024Mb.
    //
    //-------------------------------------------------------------------------------
    //|DRIVE    GBSize    FreeMB 
    //-------------------------------------------------------------------------------
    //| C:           
    //| D:       21483     20416
    //| E:       93734     90039
    //| F:       93734     91762
    //| H:       10479     10437
    //| I:       10479     10437
    //| J:       10479     10437
    //-------------------------------------------------------------------------------
    //
    // RETURNS:
    //  - True: The result of the query was OK.
    //  - False: cannot get the Sql Server free disk.
    //
    // 
    //   NOTES:
    //
    private static Boolean CheckSqlServerFreeDiskSpace(out Boolean LowLevelDisk)
    {
      // xp_fixeddrives returns one row per drive with free megabytes in column 1; the first drive
      // at 1024 MB or less sets LowLevelDisk and stops the scan, so 900 MB free on any drive
      // reports low. The method returns false when the query cannot run, including when Connection
      // hands back an unopened connection.
      SqlConnection _db_conn;

      LowLevelDisk = false;

      try
      {
        using (_db_conn = WGDB.Connection())
        {
          using (SqlCommand _cmd = new SqlCommand("EXEC MASTER.dbo.xp_fixeddrives", _db_conn))
          {
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                if (!_reader.IsDBNull(1))
                {
                  if (_reader.GetInt32(1) <= 1024) // 1 GB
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

      return false;
    } // CheckSqlServerFreeDiskSpace

    //------------------------------------------------------------------------------
    // PURPOSE : Retrieve multisite info site.
    //
    //  PARAMS :
    //      - INPUT : 
    //
    //      - OUTPUT : 
    //
    // RETURNS :
    //
    public static Boolean ReadSiteMultiSite(out Boolean IsMultiSite
                                           , out DataTable Sites
                                           , out String Language
                                           , out Boolean ShowSiteSelector)
    {
      // Connects as the named "WGROOT" user and runs one batch whose result sets are read by
      // position: language, remote desktop port, the centre flag and, for a centre only, the sites
      // and the buffering flag. Defaults are language "es", port 3389 and ShowSiteSelector true.
      // Any failure returns false, and every connection pool in the process is cleared on the way
      // out.
      SqlConnection _conn;

      IsMultiSite = false;
      Sites = null;
      Language = "es";
      ShowSiteSelector = true;
      
      try
      {
        _conn = new SqlConnection(InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT"));

        try
        {
          DataSet _ds_site;
          SqlDataAdapter _sql_da;
          StringBuilder _sb_info;
          DataTable _dt;
          DataRow _dr;
          UInt16 _port;

          _ds_site = new DataSet();

          _sb_info = new StringBuilder();

          // Is MultiSite???
          _sb_info.AppendLine("DECLARE @IsCenter BIT");
          _sb_info.AppendLine("");
          _sb_info.AppendLine("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'BralaviaGUI' AND GP_SUBJECT_KEY = 'Language'");
          _sb_info.AppendLine("");
          _sb_info.AppendLine("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'RemoteDesktop' AND GP_SUBJECT_KEY = 'DefaultPort'");
          _sb_info.AppendLine("");
          // An assignment SELECT returns no result set, so it does not shift the table positions
          // read below; with no matching parameter @IsCenter stays NULL and the ELSE branch runs.
          _sb_info.AppendLine("SELECT   @IsCenter = ISNULL(GP_KEY_VALUE, 0)");
          _sb_info.AppendLine("  FROM   GENERAL_PARAMS");
          _sb_info.AppendLine(" WHERE   GP_GROUP_KEY   = 'MultiSite'");
          _sb_info.AppendLine("   AND   GP_SUBJECT_KEY = 'IsCenter'");
          _sb_info.AppendLine("   AND   ISNUMERIC(GP_KEY_VALUE) = 1");
          _sb_info.AppendLine("");
          _sb_info.AppendLine("IF @IsCenter = 1");
          _sb_info.AppendLine("BEGIN");
          _sb_info.AppendLine("  SELECT CAST (1 AS BIT) AS ISCENTER");
          _sb_info.AppendLine("--- SITES ---");
          // Schemas without ST_CONNECTION_STRING get a NULL XML column of that name, so the sites
          // table has the same columns either way.
          _sb_info.AppendLine("  IF EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'SITES' AND COLUMN_NAME = 'ST_CONNECTION_STRING')");
          _sb_info.AppendLine("    EXEC SP_EXECUTESQL N'SELECT ST_SITE_ID, ST_NAME, ST_CONNECTION_STRING, ST_LAST_KNOWN_IP FROM SITES'");
          _sb_info.AppendLine("  ELSE");
          _sb_info.AppendLine("    EXEC SP_EXECUTESQL N'SELECT ST_SITE_ID, ST_NAME, CAST (NULL AS XML) ST_CONNECTION_STRING, ST_LAST_KNOWN_IP FROM SITES'");
          _sb_info.AppendLine("");
          _sb_info.AppendLine("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'AGG' AND GP_SUBJECT_KEY = 'Buffering.Enabled'");
          _sb_info.AppendLine("END");
          _sb_info.AppendLine("ELSE");
          _sb_info.AppendLine("BEGIN");
          _sb_info.AppendLine("  SELECT CAST (0 AS BIT) AS ISCENTER");
          _sb_info.AppendLine("END");
          _sb_info.AppendLine("");

          _sql_da = new SqlDataAdapter(_sb_info.ToString(), _conn);
          // Fill opens and closes the connection itself, which is why no explicit Open appears
          // here.
          _sql_da.Fill(_ds_site);

          Int32 _idx_table;

          // No read uninitialized variable warning.
          _port = 0;

          _idx_table = 0;

          // Language
          _dt = _ds_site.Tables[_idx_table++];
          // Row 0 assumes the language parameter exists; without it this throws and the method
          // returns false.
          _dr = _dt.Rows[0];
          Language = (_dr.IsNull(0))? "es" : (String)_dr[0];

          if (String.IsNullOrEmpty(Language))
          {
            Language = "es";
          }

          // Port
          _dt = _ds_site.Tables[_idx_table++];
          // Missing, NULL or non-numeric port text, or a value above 65535 that UInt16 rejects,
          // all fall back to 3389.
          if (_dt.Rows.Count > 0 && !_dt.Rows[0].IsNull(0))
          {
            if (! UInt16.TryParse(_dt.Rows[0][0].ToString(), out _port))
            {
              _port = 3389;
            }
          }
          else
          {
            _port = 3389;
          }

          _dt = _ds_site.Tables[_idx_table++];

          _dr = _dt.Rows[0];
          IsMultiSite = ((!_dr.IsNull(0)) && (Boolean)_dr[0]);

          // When it is not multisite, only have one site, so it doesn't matter which is the language.
          if (!IsMultiSite)
          {
            // A site that is not a centre returns here with Sites still null.
            return true;
          }

          _dt = _ds_site.Tables[_idx_table++];
          Sites = _dt;
          Sites.TableName = "SITES";
          // ST_REMOTE_DESKTOP holds "ip:port" built from the last known IP, so port 3390 turns IP
          // x into "x:3390"; sites without an IP keep a null value, and the IP column is dropped
          // afterwards.
          _dt.Columns.Add("ST_REMOTE_DESKTOP", System.Type.GetType("System.String"));

          //Remote desktop = ip:port
          foreach (DataRow _dr_site in Sites.Rows)
          {
            if (!_dr_site.IsNull("ST_LAST_KNOWN_IP"))
            {
              _dr_site["ST_REMOTE_DESKTOP"] =  _dr_site["ST_LAST_KNOWN_IP"] + ":" + _port.ToString();
            }
          }
          _dt.Columns.Remove("ST_LAST_KNOWN_IP");

          _dt = _ds_site.Tables[_idx_table++];
          if (_dt.Rows.Count > 0)
          {
            _dr = _dt.Rows[0];
            // The selector is shown when buffering is unset or exactly "0"; any other text hides
            // it, and it stays true when the parameter row is absent.
            ShowSiteSelector = _dr.IsNull(0) || _dr[0].Equals("0");
          }
        }
        catch
        {
          throw;
        }
        finally
        {
          _conn.Close();
          SqlConnection.ClearPool(_conn);
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        // ClearAllPools empties every connection pool in the process, not only the one used here.
        SqlConnection.ClearAllPools();
      }

      return true;
    } // ReadSiteMultiSite

    //------------------------------------------------------------------------------
    // PURPOSE : Retrieve multisite info ordered by site cluster.
    //
    //  PARAMS :
    //      - INPUT : 
    //
    //      - OUTPUT : 
    //
    // RETURNS :
    //
    public static Boolean ReadSiteMultiSite_SiteServices(out Boolean IsMultiSite
                                           , out DataTable SiteServicesInfo)
    {
      // Follows the same pattern as ReadSiteMultiSite with two result sets: the centre flag, then
      // for a centre the SITE_SERVICES rows, returned under that table name. A site that is not a
      // centre returns true with SiteServicesInfo null; failures return false.
      SqlConnection _conn;

      IsMultiSite = false;
      SiteServicesInfo = null;

      try
      {
        _conn = new SqlConnection(InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT"));

        try
        {
          DataSet _ds_site;
          SqlDataAdapter _sql_da;
          StringBuilder _sb_info;
          DataTable _dt;
          DataRow _dr;

          _ds_site = new DataSet();

          _sb_info = new StringBuilder();

          // Is MultiSite???
          _sb_info.AppendLine("DECLARE @IsCenter BIT");
          _sb_info.AppendLine("");
          _sb_info.AppendLine("SELECT @IsCenter = ISNULL(GP_KEY_VALUE, 0) FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'MultiSite' AND GP_SUBJECT_KEY = 'IsCenter' AND ISNUMERIC(GP_KEY_VALUE) = 1");
          _sb_info.AppendLine("");
          _sb_info.AppendLine("IF @IsCenter = 1");
          _sb_info.AppendLine("  BEGIN");
          _sb_info.AppendLine("    SELECT CAST (1 AS BIT) AS ISCENTER");
          _sb_info.AppendLine("    EXEC SP_EXECUTESQL N'SELECT ss_id, ss_site_id, ss_site_services_related, ss_ip, ss_port, ss_last_time_used FROM SITE_SERVICES'");
          _sb_info.AppendLine("  END");
          _sb_info.AppendLine("ELSE");
          _sb_info.AppendLine("  SELECT CAST (0 AS BIT) AS ISCENTER");
          _sb_info.AppendLine("");

          _sql_da = new SqlDataAdapter(_sb_info.ToString(), _conn);
          _sql_da.Fill(_ds_site);

          Int32 _idx_table;

          _idx_table = 0;

          // Is multisite
          _dt = _ds_site.Tables[_idx_table++];
          _dr = _dt.Rows[0];
          IsMultiSite = ((!_dr.IsNull(0)) && (Boolean)_dr[0]);

          if (!IsMultiSite)
          {
            return true;
          }

          _dt = _ds_site.Tables[_idx_table++];
          SiteServicesInfo = _dt;
          SiteServicesInfo.TableName = "SITE_SERVICES";

        }
        catch
        {
          throw;
        }
        finally
        {
          _conn.Close();
          SqlConnection.ClearPool(_conn);
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        SqlConnection.ClearAllPools();
      }

      return true;
    } // ReadSiteMultiSite_SiteServices

    //------------------------------------------------------------------------------
    // PURPOSE : Retrieve if BRALAVIA Gui uses visualstyles.
    //
    //  PARAMS :
    //      - INPUT : 
    //
    //      - OUTPUT : 
    //
    // RETURNS :
    //
    public static Boolean IsEnableVisualStyles()
    {
      // MAX over the matching rows turns a missing parameter into NULL, which ISNULL makes 0, so
      // the query returns one bit; connection or conversion errors are logged and give false.
      StringBuilder _sb;
      Boolean _enable_visual_style;

      _enable_visual_style = false;

      _sb = new StringBuilder();
      _sb.Append("SELECT CAST(ISNULL(MAX(gp_key_value),0) AS BIT)  AS IsEnable                                ");
      _sb.Append("FROM general_params                                                           ");
      _sb.Append("WHERE gp_group_key = 'BralaviaGUI' AND gp_subject_key = 'EnableVisualStyles'     ");

      try
      {
        using (SqlConnection _conn = new SqlConnection(InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT")))
        {
          _conn.Open();

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _conn))
          {
            _enable_visual_style = (Boolean)_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _enable_visual_style;
    } // IsEnableVisualStyles

    /// <summary>
    /// Read CashDeskDrawParam.
    /// </summary>
    /// <returns></returns>
    public static Boolean ReadCashDeskDraw()
    {
      // True only when the parameter text is exactly "1"; a missing row gives null, a NULL value
      // converts to an empty string, and errors are swallowed, all of which give false.
      Boolean _is_cashdesk_draw;

      _is_cashdesk_draw = false;

      try
      {
        using (SqlConnection _conn = new SqlConnection(InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT")))
        {
          Object _value;

          _conn.Open();
          StringBuilder _sb_info = new StringBuilder();

          _sb_info.AppendLine("SELECT GP_KEY_VALUE");
          _sb_info.AppendLine("  FROM GENERAL_PARAMS");
          _sb_info.AppendLine(" WHERE GP_GROUP_KEY = 'CashDesk.Draw'");
          _sb_info.AppendLine("   AND GP_SUBJECT_KEY = 'IsCashDeskDraw'");

          using (SqlCommand _cmd = new SqlCommand(_sb_info.ToString(), _conn))
          {
            _value = _cmd.ExecuteScalar();
          }
          if (_value != null)
          {
            if (_value.ToString() == "1")
            {
              _is_cashdesk_draw = true;
            }
          }
        }
      }
      catch
      {
      }

      return _is_cashdesk_draw;
    } // ReadCashDeskDraw

    static public SqlCommand DownsizeCommandText(SqlCommand Cmd)
    {
      String _cmd_text;
      Int32 _idx;
      Int32 _prev_len;

      // Renames the parameters to @p1, @p2 and so on in their collection order and squeezes
      // whitespace, shortening the text sent to the server; the same command object is changed and
      // returned.
      _cmd_text = Cmd.CommandText;

      if (Cmd.Parameters.Count > 0)
      {
        String[] _str_params;
        object[] _params_sorted;
        String _p_name;
        SqlParameter _param;

        _params_sorted = new object[Cmd.Parameters.Count];

        for (_idx = 0; _idx < Cmd.Parameters.Count; _idx++)
        {
          _param = Cmd.Parameters[_idx];
          _p_name = "@p" + (_idx + 1).ToString();
          // Each sort key starts with the name length padded to five digits, so the string sort
          // orders by length: "00004 @pId @p1" sorts before "00011 @pAccountId @p2".
          _params_sorted[_idx] = _param.ParameterName.Length.ToString("00000") + " " + _param.ParameterName + " " + _p_name;
        }
        Array.Sort(_params_sorted);

        // Walking from the end replaces longer names first, so a short name that is a prefix of a
        // longer one, such as @pId inside @pIdx, is not substituted into the longer name.
        for (_idx = _params_sorted.Length - 1; _idx > 0; _idx--)
        {
          _str_params = ((String)_params_sorted[_idx]).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          // Both the occurrences in the text and the parameter object, looked up by its old name,
          // get the new name.
          _cmd_text = _cmd_text.Replace(_str_params[1], _str_params[2]);
          Cmd.Parameters[_str_params[1]].ParameterName = _str_params[2];
        }
      }

      _cmd_text = _cmd_text.Replace("\r\n", "");
      _prev_len = -1;
      // Repeats until a pass no longer changes the length, since one pass can leave new doubled
      // spaces. Example: "( a ,  b )" ends as "(a,b)".
      while (_prev_len != _cmd_text.Length)
      {
        _prev_len = _cmd_text.Length;
        _cmd_text = _cmd_text.Replace("  ", " ");
        _cmd_text = _cmd_text.Replace(" ,", ",");
        _cmd_text = _cmd_text.Replace(", ", ",");
        _cmd_text = _cmd_text.Replace(" )", ")");
        _cmd_text = _cmd_text.Replace("( ", "(");
      }

      _cmd_text = _cmd_text.Trim();
      Cmd.CommandText = _cmd_text;

      return Cmd;
    } // DownsizeCommandText

    static public String CreateConnectionString(String DbServer1, String DbServer2, String DataBase, String UserID, String Pwd, Int32 MaxPoolSize)
    {
      try
      {
        // Returns null when both servers are empty and promotes a lone second server. Pooling is
        // on only when MaxPoolSize is above 1, and without a second server the failover partner is
        // an empty string. Errors from the builder are logged and return null.
        if (String.IsNullOrEmpty(DbServer1) && String.IsNullOrEmpty(DbServer2))
        {
          return null;
        }

        if (String.IsNullOrEmpty(DbServer1))
        {
          DbServer1 = DbServer2;
          DbServer2 = null;
        }

        Boolean _worker_process = (MaxPoolSize > 1);

        return new SqlConnectionStringBuilder
        {
          ConnectTimeout          = 30,
          DataSource              = DbServer1,
          FailoverPartner         = DbServer2 ?? String.Empty,
          InitialCatalog          = DataBase,
          IntegratedSecurity      = false,
          Pooling                 = _worker_process,
          MinPoolSize             = 0,
          MaxPoolSize             = MaxPoolSize,
          AsynchronousProcessing  = false,
          UserID                  = UserID,
          Password                = Pwd,
          CurrentLanguage         = "us_english"
        }.ConnectionString;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return null;
      }
    } // CreateConnectionString

    static public String GetAppVersion()
    {
      // Returns the version set by SetApplication, or an empty string when none was set.
      return m_app_version;
    }
  } // class WGDB

} // namespace WELVOLIA.Common
