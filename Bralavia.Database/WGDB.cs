/*
 * Manages this process's SQL Server connectivity in one static class. Init probes the configured
 * servers with a per-client public login. ConnectAs then fixes the user base name and starts
 * background threads for connection monitoring, heartbeat and notifications. Connection hands out
 * opened connections only while the monitor thread reports the state as Open. Connection strings
 * come from InternalConnectionString, which tries each server with the other as failover partner
 * and then reads and decrypts the real user password from DB_USERS. Static fields shared by all
 * callers hold the chosen servers, connection string, state, clock offset and last data source,
 * and the monitor thread writes most of them.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Principal;
using Bralavia.Logger;
using Bralavia.Utilities;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.Helpers;

namespace Bralavia.Database
{
  public static partial class WGDB
  {
    #region Members

    // Timestamp: Database time + timespan = Client time
    private static TimeSpan m_timespan = new TimeSpan(0);

    /// <summary>
    /// Set by SetApplication; when empty, TryInternalConnectionString uses the executable's file
    /// name instead. Exact matches against the four GUI application names decide which session
    /// calls and threads do work.
    /// </summary>
    private static String m_app_name = "";
    private static String m_app_version = "";
    /// <summary>
    /// Reported in the APPLICATIONS heartbeat; SetUserLoggedIn stores the user name here and
    /// SetUserLoggedOff puts the "&lt;None&gt;" marker back.
    /// </summary>
    private static String m_login_name = "<None>";

    /// <summary>
    /// Formatted as three digits into catalog and login names, e.g. 7 gives WGDB_007, and as eight
    /// digits in the key and IV derivation.
    /// </summary>
    private static int m_client_id;
    /// <summary>
    /// Built by ConnectAs and rebuilt by TestConnection whenever it is null; TestConnection nulls
    /// it after a failed open so the next probe searches the servers again. Connection reads it
    /// without a lock.
    /// </summary>
    private static string m_connection_string;
    /// <summary>
    /// Passed by ref to InternalConnectionString, which may swap the pair so that m_server_1 holds
    /// the server that answered and m_server_2 its failover partner.
    /// </summary>
    private static string m_server_1;
    private static string m_server_2;
    /// <summary>
    /// Empty until ConnectAs. While empty, InternalConnectionString stops after the public-login
    /// probe, and once set, ConnectAs refuses to run again.
    /// </summary>
    private static string m_username;
    /// <summary>
    /// DateTime.MinValue means no outage is pending; any other value is the time an outage was
    /// first seen, used by the heartbeat to register a disconnection alarm and then reset.
    /// </summary>
    private static DateTime m_db_connection_error;

    /// <summary>
    /// Reused by SetPasswords, whose second table holds the DB_USERS rows to update; each call
    /// replaces it with a new DataSet.
    /// </summary>
    private static DataSet ds = new DataSet();

    /// <summary>
    /// GetStats holds this in reader mode while it refreshes and copies m_wwp_stats.
    /// </summary>
    private static ReaderWriterLock m_wwp_stats_lock = new ReaderWriterLock();
    private static WWP_Stats m_wwp_stats = new WWP_Stats();

    /// <summary>
    /// Last data source seen open by ConnectionThread; a change while open is logged as a failover.
    /// It may carry a prefix or port, which the DataSource property strips.
    /// </summary>
    private static string m_data_source = "";
    /// <summary>
    /// Only ConnectionThread writes this, with Open or Closed after each probe; Connecting is just
    /// the start value, and during it Connection hands out no connections.
    /// </summary>
    private static ConnectionState m_conn_state = ConnectionState.Connecting;
    /// <summary>
    /// Tick of the first failed probe in a run of failures, compared by DisconnectedForLongTime
    /// against 15 minutes.
    /// </summary>
    private static int m_tick_disconnected = Tools.GetTickCount();

    private static bool db_initialized = false;

    /// <summary>
    /// Returned by GetDatabaseVersion when the DB_VERSION query fails, and overwritten by every
    /// call.
    /// </summary>
    private static String m_db_version = "00.000.000";

    /// <summary>
    /// Shared by all callers of Connection, so its give-up error is logged at most once per 2.5
    /// seconds across threads.
    /// </summary>
    private static int last_log = Environment.TickCount;
    #endregion

    #region Properties
    // Timestamp: Database time + timespan = Client time
    public static DateTime Now { get { return DateTime.Now.Subtract(m_timespan); } }

    public static DateTime MinDate { get { return new DateTime(2007, 1, 1, 0, 0, 0); } }
    public static ConnectionState ConnectionState { get { return m_conn_state; } }
    public static String GetApplicationName { get { return m_app_name; } }
    public static String DataSource
    {
      get
      {
        String _data_source;
        int _idx_comma;
        int _idx_point;

        _data_source = m_data_source;

        // Remove port number, if present: x.x.x.x:yyyy,zzzz
        _idx_point = _data_source.IndexOf(":");
        if (_idx_point >= 0)
        {
          _data_source = _data_source.Substring(Math.Min(_idx_point + 1, _data_source.Length));
        }

        // Remove server information, if present: xxx,yyyzzzz
        _idx_comma = _data_source.IndexOf(",");
        if (_idx_comma >= 0)
        {
          _data_source = _data_source.Substring(0, _idx_comma);
        }

        // Remove port number, if present: x.x.x.x:yyyy
        _idx_point = _data_source.IndexOf(":");
        if (_idx_point >= 0)
        {
          _data_source = _data_source.Substring(0, _idx_point);
        }

        // Surrounding spaces left between the removed parts are trimmed last.
        _data_source = _data_source.Trim();

        return _data_source;
      } // get
    } // DataSource

    #endregion // Properties

    #region Public Methods
    //------------------------------------------------------------------------------
    // PURPOSE: Get the database version
    //          Must be executed when the connection is already established!!! 
    // 
    //  PARAMS:
    //      - INPUT:
    //          - None
    //
    //      - OUTPUT:
    //          - None
    //
    // RETURNS:
    //      - Database version string
    public static string GetDatabaseVersion()
    {
      // Builds "client.release.interface" from two queries, each on its own connection from
      // Connection(). The newest DB_VERSION_INTERFACE_SOLLATIX row supplies the last part and the
      // newest DB_VERSION row the first two. Example: client 12, release 5 and interface release 3
      // give "12.005.003".
      SqlConnection _sql_conn;
      String _str_dbv;
      DataSet _ds_dbv = null;
      String _str_r_id;
      String _str_db_version;

      _sql_conn = null;
      _str_r_id = "";
      _str_db_version = "";

      _str_dbv = "";
      _str_dbv += "SELECT   * ";
      _str_dbv += "  FROM   DB_VERSION_INTERFACE_SOLLATIX ";
      _str_dbv += "ORDER BY DB_UPDATED DESC ";

      try
      {
        // Connection returns null unless the monitor reports Open, so before ConnectAs both
        // queries throw inside Fill and fall back to their defaults.
        _sql_conn = WGDB.Connection();
        _ds_dbv = new DataSet();

        new SqlDataAdapter(_str_dbv, _sql_conn).Fill(_ds_dbv);

        // Rows are ordered newest first, so row 0 is the latest; an empty table throws here and
        // the interface part becomes "000".
        _str_r_id = ((Int32)_ds_dbv.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString("000");
      }
      catch
      {
        _str_r_id = "000";
      }
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Close();
          _sql_conn = null;
        }
      }

      _str_dbv = "";
      _str_dbv += "SELECT   * ";
      _str_dbv += "  FROM   DB_VERSION ";
      _str_dbv += "ORDER BY DB_UPDATED DESC ";

      try
      {
        _sql_conn = WGDB.Connection();
        _ds_dbv = new DataSet();

        (new SqlDataAdapter(_str_dbv, _sql_conn)).Fill(_ds_dbv);

        // The release IDs are zero-padded to three digits, the client ID is not: client 3, release
        // 12 gives "3.012.xxx".
        _str_db_version = ((Int32)_ds_dbv.Tables[0].Rows[0]["DB_CLIENT_ID"]).ToString() + "." +
                    ((Int32)_ds_dbv.Tables[0].Rows[0]["DB_RELEASE_ID"]).ToString("000") + "." +
                    _str_r_id;
      }
      catch
      {
        // On any failure the previously known version is returned, which is "00.000.000" until a
        // read succeeds.
        _str_db_version = m_db_version;
      }
      finally
      {
        if (_sql_conn != null)
        {
          _sql_conn.Close();
          _sql_conn = null;
        }
      }

      // Stored so a later failed read can return this value.
      m_db_version = _str_db_version;

      return _str_db_version;      
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Check if the connection to the database is initialized 
    //          (Can run an application)
    // 
    //  PARAMS:
    //      - INPUT:
    //          - None
    //
    //      - OUTPUT:
    //          - None
    //
    // RETURNS:
    //      - TRUE: Connection to the database is initialized
    //      - FALSE: Not initialized connection to the database
    public static Boolean Initialized
    {
      // Set true by Init after a successful open with the public login and by TestConnection after
      // each successful probe; Init clears it first.
      get
      {
        return db_initialized;
      }
    }

    /// <summary>
    /// Probes one server with the per-client public login, without pooling. If the open fails it
    /// returns null. If it opens and UserName is empty, the public-login builder is returned as is.
    /// Otherwise it reads and decrypts the stored password for UserName plus the client suffix and
    /// returns a pooled builder for that user. Any exception is logged and yields null.
    /// </summary>
    static private SqlConnectionStringBuilder TryInternalConnectionString(int ClientId, string DataSource, string FailoverPartner, string UserName)
    {
      SqlConnectionStringBuilder _constr;
      byte[] _crypted_password;

      _crypted_password = null;

      try
      {
        // A missing server ends the probe before any builder is made.
        if (string.IsNullOrEmpty(DataSource))
        {
          return null;
        }

        #region APP_NAME

        // Example: application "CASHIER", version "1.2" on machine PC1 gives "CASHIER 1.2 [PC1]",
        // then upper-cased; the name is visible to the server as the session's application name.
        string _app_name;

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
          _app_name = System.IO.Path.GetFileName(Application.ExecutablePath);
        }

        _app_name = _app_name + " [" + Environment.MachineName + "]";
        _app_name = _app_name.ToUpperInvariant();
        #endregion

        _constr = new SqlConnectionStringBuilder();
        _constr.ConnectTimeout = 30;
        _constr.DataSource = DataSource;
        if (!String.IsNullOrEmpty(FailoverPartner))
          _constr.FailoverPartner = FailoverPartner;
        // Example: client 7 targets catalog WGDB_007 with login WGPUBLIC_007.
        _constr.InitialCatalog = "WGDB_" + ClientId.ToString("000");
        _constr.IntegratedSecurity = false;
        // Pooling is off for the probe so the public-login connection is not kept once closed.
        _constr.Pooling = false;
        _constr.MinPoolSize = 0;
        _constr.MaxPoolSize = 1;
        _constr.AsynchronousProcessing = false;
        _constr.UserID = "WGPUBLIC_" + ClientId.ToString("000");
        _constr.Password = "<PUBLIC_PASSWORD>_" + ClientId.ToString("000");
        _constr.ApplicationName = _app_name;
        _constr.CurrentLanguage = "us_english";

        // Replaces the 30 seconds set above, so both the probe and any builder returned from here
        // use a 5 second connect timeout.
        _constr.ConnectTimeout = 5;

        using (SqlConnection _sql_conn = new SqlConnection(_constr.ConnectionString))
        {
          try
          {
            // Open errors are swallowed on purpose; the State check below decides the outcome.
            _sql_conn.Open();
          }
          catch
          {
          }

          if (_sql_conn.State == ConnectionState.Open)
          {
            try
            {
              // If the driver landed on the failover partner, the roles are swapped so the caller
              // records the live server as primary.
              if (_sql_conn.DataSource == FailoverPartner)
              {
                //Swap source
                _constr.DataSource = FailoverPartner;
                _constr.FailoverPartner = DataSource;
              }

              // With no user name, the caller only wanted the public login, so the probe's builder
              // is returned unchanged.
              if (String.IsNullOrEmpty(UserName))
              {
                return _constr;
              }

              using (SqlCommand _sql_cmd = new SqlCommand("SELECT DU_PASSWORD FROM DB_USERS WHERE DU_USERNAME = @pUserName", _sql_conn))
              {
                // The stored user name carries the three-digit client suffix, e.g. UserName GUI
                // with client 3 becomes GUI_003.
                _sql_cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = UserName + "_" + ClientId.ToString("000");
                // ExecuteScalar returns null when no row matches, which leads to the warning
                // below.
                _crypted_password = (byte[]) _sql_cmd.ExecuteScalar();
                if (_crypted_password == null)
                {
                  Log.Warning("DBUSER password not available");

                  return null;
                }
              } // using _sql_cmd
            } // try
            finally
            {
              _sql_conn.Close();
              // Closing and clearing this connection's pool means no public-login connection
              // lingers after the probe.
              SqlConnection.ClearPool(_sql_conn);
            }
          }
        } // using _sql_conn

        // Also reached when the open failed, since the password was never read.
        if (_crypted_password == null)
        {
          return null;
        }

        int _max_pool_size;
        _max_pool_size = 500;
        // DB_CONNECTION_MAX_POOL_SIZE overrides the default of 500; a value that is not an integer
        // makes int.Parse throw, which the outer catch logs and turns into null.
        if (System.Environment.GetEnvironmentVariable("DB_CONNECTION_MAX_POOL_SIZE") != null)
        {
          _max_pool_size = int.Parse(System.Environment.GetEnvironmentVariable("DB_CONNECTION_MAX_POOL_SIZE"));
        }

        // The returned builder switches from the public login to the real user, enables pooling
        // and asynchronous processing, and keeps the 5 second timeout.
        _constr.UserID = UserName + "_" + ClientId.ToString("000");
        _constr.Password = DecryptUserPassword(ClientId, _crypted_password);
        _constr.Pooling = true;
        _constr.AsynchronousProcessing = true;
        _constr.MinPoolSize = 0;
        _constr.MaxPoolSize = _max_pool_size;

        Log.Message(String.Format("*** DB CONNECTION MAX POOL SIZE: {0}", _max_pool_size.ToString()));

        return _constr;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // TryInternalConnectionString

    /// <summary>
    /// Find the working connection string
    /// </summary>
    public static String InternalConnectionString(int ClientId, ref string DbServer1, ref string DbServer2, string UserName)
    {
      // Normalises the server pair, then tries each server in turn as primary with the other as
      // failover partner, returning the first connection string that TryInternalConnectionString
      // produces. On success the ref arguments are rewritten with the builder's DataSource and
      // FailoverPartner, so a swap caused by failover is remembered by the caller's fields.
      // Returns null when no server is set, none answers or an exception is logged.
      try
      {
        // An empty first server is replaced by the second, so a configuration with only DbServer2
        // still works.
        if (string.IsNullOrEmpty(DbServer1))
        {
          DbServer1 = DbServer2;
          DbServer2 = null;
        }

        if (string.IsNullOrEmpty(DbServer1))
        {
          return null;
        }

        // Failover is used only with two distinct server names; identical names collapse to a
        // single attempt with no partner.
        var _failover_enabled = !string.IsNullOrEmpty(DbServer2) && DbServer1 != DbServer2;
        
        String[] _dbservers;

        if (_failover_enabled)
        {
          _dbservers = new[] { DbServer1, DbServer2 };
        }
        else
        {
          _dbservers = new[] { DbServer1 };
        }

        for (var _idx = 0; _idx < _dbservers.Length; _idx++)
        {
          //Determine failover
          String _fover = null;
          if (_failover_enabled)
          {
            // With two servers, index 0 pairs with server 1 and index 1 pairs with server 0.
            _fover = _dbservers[(_idx + 1) % 2];
          }

          //Determine connection string
          SqlConnectionStringBuilder _connection_string_builder;
          _connection_string_builder = TryInternalConnectionString(ClientId, _dbservers[_idx], _fover, UserName);
          if (_connection_string_builder != null)
          {
            DbServer1 = _connection_string_builder.DataSource;
            // With no partner set, the builder reads back an empty string here, not null.
            DbServer2 = _connection_string_builder.FailoverPartner;
            return _connection_string_builder.ConnectionString;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      } // catch

      return null;

    } // InternalConnectionString

    // Call Init() process before connecting with Database
    public static void Init(int ClientId, string DbServer1, string DbServer2)
    {
      // Records the client and servers, then checks that a public-login connection string can be
      // found and opened. ConnectAs, Connection and TestConnection use the fields set here, so
      // Init runs first. Failures are logged and leave Initialized false.
      m_client_id = ClientId;
      m_server_1 = DbServer1;
      m_server_2 = DbServer2;

      db_initialized = false;

      // An empty user name makes InternalConnectionString return the public-login string, which is
      // all this check needs.
      m_username = string.Empty;

      try
      {
        String _connection_string;
        
        // Passing the fields by ref lets a failover swap be stored for later calls.
        _connection_string = InternalConnectionString(ClientId, ref m_server_1, ref m_server_2, "");
        if (String.IsNullOrEmpty(_connection_string))
        {
          return;
        }

        using (SqlConnection _sql_conn = new SqlConnection(_connection_string))
        {
          _sql_conn.Open();
          if (_sql_conn.State == ConnectionState.Open)
          {
            db_initialized = true;
            WELVOLIA.Common.Resource.WGDBInitialized = true;
          }
          _sql_conn.Close();
        } // using _sql_conn
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Sets the application name and version
    //
    //  PARAMS:
    //      - INPUT:
    //          - AppName     : Application name (Example => BralaviaGUI.exe)
    //          - AppVersion  : Application version
    //
    //      - OUTPUT:
    //          - none
    //
    public static void SetApplication(String AppName, String AppVersion)
    {
      // Values read after this call reach the connection's ApplicationName and the heartbeat
      // record; connection strings built earlier keep the old name.
      m_app_name = AppName;
      m_app_version = AppVersion;
    }

    public static void SetUserLoggedIn(Int32 UserId, String UserName, String ComputerName)
    {
      // The login name is kept for every application, but the session record is written only for
      // the four GUI application names; the external application and any other name skip it.
      m_login_name = UserName;

      // Only applications.
      if (m_app_name == "CASHIER" || m_app_name == "BralaviaGUI" || m_app_name == "BralaviaMultiSiteGUI" || m_app_name == "BralaviaDrawGUI")
      {
        Users_Database.SetUserLoggedIn(GetEnumGuiFromApplication(m_app_name), UserId, UserName, ComputerName);
      }
    }

    /// <summary>
    /// Exact, case-sensitive match; any other name, including an empty one, maps to INVALID.
    /// </summary>
    public static ENUM_GUI GetEnumGuiFromApplication(String AppName)
    {
      switch (AppName)
      {
        case "CASHIER":
          return ENUM_GUI.CASHIER;

        case "BralaviaGUI":
          return ENUM_GUI.BRALAVIA_GUI;

        case "BralaviaMultiSiteGUI":
          return ENUM_GUI.BRALAVIA_MULTISITE_GUI;

        case "BralaviaDrawGUI":
          return ENUM_GUI.BRALAVIA_DRAW_GUI;

        case "Bralavia.Components.ExternalCashier":
          return ENUM_GUI.EXTERNAL_APP;

        default:
          return ENUM_GUI.INVALID;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Evaluate if the application invoking database connection is an external application.
    //
    //  PARAMS:
    //      - INPUT:
    //          - NONE
    //
    //      - OUTPUT:
    //          - NONE
    //
    // RETURNS:
    //      - TRUE  : External application.
    //      - FALSE : Otherwise.
    public static Boolean IsExternalApplication()
    {
      // True only when the name set by SetApplication is exactly the external cashier component's
      // name.
      if (GetEnumGuiFromApplication(m_app_name) == Bralavia.Constants.Legacy.ENUM_GUI.EXTERNAL_APP)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reverses GetEnumGuiFromApplication for the four GUI values only; EXTERNAL_APP and any other
    /// value give "&lt;UNKNOWN&gt;".
    /// </summary>
    public static String GetApplicationFromEnumGui(ENUM_GUI EnumGui)
    {
      switch (EnumGui)
      {
        case ENUM_GUI.CASHIER:
          return "CASHIER";

        case ENUM_GUI.BRALAVIA_GUI:
          return "BralaviaGUI";

        case ENUM_GUI.BRALAVIA_MULTISITE_GUI:
          return "BralaviaMultiSiteGUI";

        case ENUM_GUI.BRALAVIA_DRAW_GUI:
          return "BralaviaDrawGUI";

        default:
          return "<UNKNOWN>";
      }
    }

    public static void SetUserLoggedOff()
    {
      // Resets the heartbeat login name, and closes the session record only for the four GUI
      // application names, with the LOGGED_OUT exit code.
      m_login_name = "<None>";

      // Only applications.
      if (m_app_name == "CASHIER" || m_app_name == "BralaviaGUI" || m_app_name == "BralaviaMultiSiteGUI" || m_app_name == "BralaviaDrawGUI")
      {
        Users_Database.SetUserLoggedOff(Users_Database.EXIT_CODE.LOGGED_OUT);
      }
    }

    /// <summary>
    /// Derives the TripleDES key from a fixed prefix and the client id as eight digits, then adds
    /// each byte's index to that byte, wrapping at 256. The same client always yields the same key,
    /// which is what lets DecryptUserPassword read values EncryptUserPassword wrote.
    /// </summary>
    private static byte[] Key(int ClientId)
    {
      string _text;

      _text = "<KEYPH>_" + ClientId.ToString("00000000");
      byte[] _rgb = System.Text.Encoding.UTF8.GetBytes(_text);
      for (int _i = 0; _i < _rgb.Length; _i++)
      {
        _rgb[_i] = (byte)(_rgb[_i] + _i);
      }

      return _rgb;
    }

    /// <summary>
    /// Applies the same per-byte transform to the eight-digit client id alone, giving 8 bytes, the
    /// TripleDES block size. Example: client 12 gives text 00000012, bytes 48,48,48,48,48,48,49,50,
    /// which become 48,49,50,51,52,53,55,57.
    /// </summary>
    private static byte[] VI(int ClientId)
    {
      string _text;

      _text = ClientId.ToString("00000000");
      byte[] _rgb = System.Text.Encoding.UTF8.GetBytes(_text);
      for (int _i = 0; _i < _rgb.Length; _i++)
      {
        _rgb[_i] = (byte)(_rgb[_i] + _i);
      }

      return _rgb;
    }

    /// <summary>
    /// Inverse of EncryptUserPassword: decrypts into a 40-byte buffer, reads byte 0 as the UTF-8
    /// length, and returns that many bytes after it. Example: a buffer starting with 4 followed by
    /// the bytes of "abcd" returns "abcd"; the filler after it is ignored.
    /// </summary>
    private static string DecryptUserPassword(int ClientId, byte[] CryptedPassword)
    {
      byte[] _key;
      byte[] _iv;
      TripleDES _crypto_provider;
      String _decoded_string;

      _key = Key(ClientId);
      _iv = VI(ClientId);
      _crypto_provider = new TripleDESCryptoServiceProvider();

      MemoryStream _stream;
      CryptoStream _cs_stream;
      byte[] _decoded_pass;

      // Decode
      _stream = new MemoryStream(CryptedPassword, 0, CryptedPassword.Length, false);
      // The decryptor uses the same client-derived key and IV as the encryptor, so only values
      // written for the same client id decrypt correctly.
      _cs_stream = new CryptoStream(_stream, _crypto_provider.CreateDecryptor(_key, _iv), CryptoStreamMode.Read);
      _decoded_pass = new byte[40];
      _cs_stream.Read(_decoded_pass, 0, _decoded_pass.Length);
      _cs_stream.Close();
      _stream.Close();

      _decoded_string = UTF8Encoding.UTF8.GetString(_decoded_pass, 1, (int)_decoded_pass[0]);

      return _decoded_string;
    }

    /// <summary>
    /// Lays the password out as a 39-byte record: byte 0 holds the UTF-8 byte count, the bytes
    /// follow, and the rest keeps filler from Random seeded with the client id, so the same client
    /// and password always give the same output. Encrypting 39 bytes with the default PKCS7 padding
    /// yields exactly 40 bytes, filling the fixed 40-byte stream and matching the binary(40)
    /// column. A password longer than 38 UTF-8 bytes does not fit and makes GetBytes throw.
    /// </summary>
    private static byte[] EncryptUserPassword(int ClientId, string Password)
    {
      byte[] _media;
      byte[] _rnpwd;
      byte[] _key;
      byte[] _iv;
      TripleDES _crypto_provider;

      _media = new byte[39];
      _rnpwd = new byte[40];
      Random _rnd = new Random(ClientId);
      _rnd.NextBytes(_media);
      // The count byte is what DecryptUserPassword uses to know where the password ends.
      _media[0] = (byte)UTF8Encoding.UTF8.GetByteCount(Password);
      UTF8Encoding.UTF8.GetBytes(Password, 0, Password.Length, _media, 1);

      _key = Key(ClientId);
      _iv = VI(ClientId);

      _crypto_provider = new TripleDESCryptoServiceProvider();

      MemoryStream _stream;
      CryptoStream _cs_stream;

      // Encode
      _stream = new MemoryStream(_rnpwd, 0, _rnpwd.Length, true);
      _cs_stream = new CryptoStream(_stream, _crypto_provider.CreateEncryptor(_key, _iv), CryptoStreamMode.Write);
      _cs_stream.Write(_media, 0, _media.Length);
      // Closing the CryptoStream flushes the final padded block into _rnpwd before it is returned.
      _cs_stream.Close();
      _stream.Close();

      return _rnpwd;
    }


    /// <summary>
    /// Changes the SQL logins wgroot_NNN and wggui_NNN on server 1 and, if different, on server 2
    /// through sp_password with Windows authentication. It then connects as wgroot_NNN with the new
    /// password and rewrites both encrypted DB_USERS entries in one transaction. Each step throws
    /// with the login and server named, so a failure part way leaves the earlier steps applied. The
    /// last step relies on the new root password, which is why the login changes run first.
    /// </summary>
    public static void SetPasswords(int ClientId
                                  , string OldWgRootPwd
                                  , string NewWgRootPwd
                                  , string OldWgGuiPwd
                                  , string NewWgGuiPwd)
    {
      String _command_text;


      // Change SQL passwords
      _command_text = "";
      try
      {
        SqlConnectionStringBuilder _constr;
        SqlCommand _sql_cmd;
        SqlConnection _sql_conn;

        _constr = new SqlConnectionStringBuilder();
        _constr.ConnectTimeout = 30;
        // No catalog is set, so sp_password runs in the Windows login's default database; the
        // account running this needs rights to change the logins.
        _constr.DataSource = m_server_1;
        _constr.IntegratedSecurity = true;

        // Server 1
        _sql_conn = new SqlConnection(_constr.ConnectionString);
        _sql_conn.Open();

        _command_text = "wgroot_" + ClientId.ToString("000");

        _sql_cmd = new SqlCommand("sp_password");
        _sql_cmd.CommandType = CommandType.StoredProcedure;
        // Null passwords are sent as empty strings.
        _sql_cmd.Parameters.Add("@old", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? "";
        _sql_cmd.Parameters.Add("@new", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? "";
        _sql_cmd.Parameters.Add("@loginame", SqlDbType.NVarChar, 128).Value = _command_text;
        _sql_cmd.Connection = _sql_conn;
        _sql_cmd.ExecuteNonQuery();

        _sql_conn.Close();

      }
      catch (Exception _ex)
      {
        throw new Exception(_command_text + " password not changed (Server: " + m_server_1 + "). " + _ex.Message);
      }

      // Server 2 is skipped when both fields are equal, including when both are null.
      if (m_server_1 != m_server_2)
      {
        try
        {
          SqlConnectionStringBuilder _constr;
          SqlCommand _sql_cmd;
          SqlConnection _sql_conn;

          _constr = new SqlConnectionStringBuilder();
          _constr.ConnectTimeout = 30;
          _constr.DataSource = m_server_2;
          _constr.IntegratedSecurity = true;

          // Server 2
          _sql_conn = new SqlConnection(_constr.ConnectionString);
          _sql_conn.Open();

          _command_text = "wgroot_" + ClientId.ToString("000");

          _sql_cmd = new SqlCommand("sp_password");
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@old", SqlDbType.NVarChar, 128).Value = OldWgRootPwd ?? "";
          _sql_cmd.Parameters.Add("@new", SqlDbType.NVarChar, 128).Value = NewWgRootPwd ?? "";
          _sql_cmd.Parameters.Add("@loginame", SqlDbType.NVarChar, 128).Value = _command_text;
          _sql_cmd.Connection = _sql_conn;
          _sql_cmd.ExecuteNonQuery();

          _sql_conn.Close();

        }
        catch (Exception _ex)
        {
          throw new Exception(_command_text + " password not changed (Server: " + m_server_2 + "). " + _ex.Message);
        }
      }

      try
      {
        SqlConnectionStringBuilder _constr;
        SqlCommand _sql_cmd;
        SqlConnection _sql_conn;

        _constr = new SqlConnectionStringBuilder();
        _constr.ConnectTimeout = 30;
        _constr.DataSource = m_server_1;
        _constr.IntegratedSecurity = true;

        // Server 1
        _sql_conn = new SqlConnection(_constr.ConnectionString);
        _sql_conn.Open();

        _command_text = "wggui_" + ClientId.ToString("000");

        _sql_cmd = new SqlCommand("sp_password");
        _sql_cmd.CommandType = CommandType.StoredProcedure;
        _sql_cmd.Parameters.Add("@old", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? "";
        _sql_cmd.Parameters.Add("@new", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? "";
        _sql_cmd.Parameters.Add("@loginame", SqlDbType.NVarChar, 128).Value = _command_text;
        _sql_cmd.Connection = _sql_conn;
        _sql_cmd.ExecuteNonQuery();

        _sql_conn.Close();

      }
      catch (Exception _ex)
      {
        throw new Exception(_command_text + " password not changed (Server: " + m_server_1 + "). " + _ex.Message);
      }

      if (m_server_1 != m_server_2)
      {
        try
        {
          SqlConnectionStringBuilder _constr;
          SqlCommand _sql_cmd;
          SqlConnection _sql_conn;

          _constr = new SqlConnectionStringBuilder();
          _constr.ConnectTimeout = 30;
          _constr.DataSource = m_server_2;
          _constr.IntegratedSecurity = true;

          // Server 2
          _sql_conn = new SqlConnection(_constr.ConnectionString);
          _sql_conn.Open();

          _command_text = "wggui_" + ClientId.ToString("000");

          _sql_cmd = new SqlCommand("sp_password");
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@old", SqlDbType.NVarChar, 128).Value = OldWgGuiPwd ?? "";
          _sql_cmd.Parameters.Add("@new", SqlDbType.NVarChar, 128).Value = NewWgGuiPwd ?? "";
          _sql_cmd.Parameters.Add("@loginame", SqlDbType.NVarChar, 128).Value = _command_text;
          _sql_cmd.Connection = _sql_conn;
          _sql_cmd.ExecuteNonQuery();

          _sql_conn.Close();

        }
        catch (Exception _ex)
        {
          throw new Exception(_command_text + " password not changed (Server: " + m_server_2 + "). " + _ex.Message);
        }
      }

      try
      {
        SqlConnectionStringBuilder _constr;

        _constr = new SqlConnectionStringBuilder();
        _constr.ConnectTimeout = 30;
        _constr.DataSource = m_server_1;
        if (!String.IsNullOrEmpty(m_server_2))
          _constr.FailoverPartner = m_server_2;
        _constr.InitialCatalog = "WGDB_" + ClientId.ToString("000");
        _constr.IntegratedSecurity = false;
        _constr.UserID = "wgroot_" + ClientId.ToString("000");
        _constr.Password = NewWgRootPwd;

        // The adapter opens and closes the connection itself during Fill; table 0 stays empty and
        // only table 1 receives the DB_USERS rows.
        using (SqlConnection _sql_conn = new SqlConnection(_constr.ConnectionString))
        {
          ds = new DataSet();
          ds.Tables.Add();
          ds.Tables.Add();
          new SqlDataAdapter("SELECT * FROM DB_USERS", _sql_conn).Fill(ds.Tables[1]);
        }
      }
      catch (Exception _ex)
      {
        throw new Exception("Passwords not updated: " + _ex.Message);
      }

      _command_text = "wgroot_" + ClientId.ToString("000");
      // Example: client 4 filters on du_username = 'wgroot_004'. A missing row is added with a
      // zero-filled 40-byte placeholder so the encryption step below always finds one row to fill.
      DataRow[] dr = ds.Tables[1].Select("du_username = '" + _command_text + "'");
      if (dr.Length == 0)
      {
        DataRow _dr_new;

        _dr_new = ds.Tables[1].NewRow();
        _dr_new["du_username"] = _command_text;
        _dr_new["du_password"] = new byte[40];
        ds.Tables[1].Rows.Add(_dr_new);
      }

      _command_text = "wggui_" + ClientId.ToString("000");
      dr = ds.Tables[1].Select("du_username = '" + _command_text + "'");
      if (dr.Length == 0)
      {
        DataRow _dr_new;

        _dr_new = ds.Tables[1].NewRow();
        _dr_new["du_username"] = _command_text;
        _dr_new["du_password"] = new byte[40];
        ds.Tables[1].Rows.Add(_dr_new);
      }

      _command_text = "wgroot_" + ClientId.ToString("000");
      dr = ds.Tables[1].Select("du_username = '" + _command_text + "'");
      // Only a single matching row is updated; zero or several matches leave the table unchanged
      // for this login.
      if (dr.Length == 1)
      {
        DataRow _dr;

        _dr = dr[0];
        _dr["du_password"] = EncryptUserPassword(ClientId, NewWgRootPwd);
      }

      _command_text = "wggui_" + ClientId.ToString("000");
      dr = ds.Tables[1].Select("du_username = '" + _command_text + "'");
      if (dr.Length == 1)
      {
        DataRow _dr;

        _dr = dr[0];
        _dr["du_password"] = EncryptUserPassword(ClientId, NewWgGuiPwd);
      }

      try
      {
        SqlConnectionStringBuilder _constr;
        SqlCommand _sql_cmd;
        SqlConnection _sql_conn;

        _constr = new SqlConnectionStringBuilder();
        _constr.ConnectTimeout = 30;
        _constr.DataSource = m_server_1;
        _constr.FailoverPartner = m_server_2;
        _constr.InitialCatalog = "WGDB_" + ClientId.ToString("000");
        _constr.IntegratedSecurity = false;
        _constr.UserID = "wgroot_" + ClientId.ToString("000");
        _constr.Password = NewWgRootPwd;

        // Server 1
        _sql_conn = new SqlConnection(_constr.ConnectionString);
        
        SqlDataAdapter _sql_adapter = new SqlDataAdapter();
        _sql_cmd = new SqlCommand("SELECT * FROM DB_USERS");
        _sql_cmd.Connection = _sql_conn;
        _sql_adapter.SelectCommand = _sql_cmd;
        // SqlCommandBuilder derives INSERT and UPDATE statements from the SELECT, so rows added
        // above become inserts and changed rows become updates; generating the UPDATE needs a key
        // on DB_USERS.
        SqlCommandBuilder _cmdb = new SqlCommandBuilder(_sql_adapter);

        // Generate Insert SQL.  
        _sql_adapter.InsertCommand = _cmdb.GetInsertCommand();

        // Generate Update SQL.  
        _sql_adapter.UpdateCommand = _cmdb.GetUpdateCommand();

        _sql_conn.Open();

        SqlTransaction _sql_trx;

        // The generated commands are attached to this transaction before Update runs, so all
        // inserts and updates commit together.
        _sql_trx = _sql_conn.BeginTransaction();

        // Connect the insert command.  
        _sql_adapter.InsertCommand.Connection = _sql_conn;
        _sql_adapter.UpdateCommand.Connection = _sql_conn;
        
        _sql_adapter.InsertCommand.Transaction = _sql_trx;
        _sql_adapter.UpdateCommand.Transaction = _sql_trx;
        
        _sql_adapter.Update(ds.Tables[1]);

        _sql_trx.Commit();

        _sql_conn.Close();

      }
      catch (Exception _ex)
      {
        throw new Exception("Passwords not updated: " + _ex.Message);
      }
     

    }

    /// <summary>
    /// Inserts wgroot_NNN and wggui_NNN into db_users inside the caller's transaction, reads each
    /// stored password back as a 0x hex literal, and substitutes the names and hex values into an
    /// INSERT script with GO separators. Returns false with an empty Script on a failure or missing
    /// read-back. The inserted rows stay in Trx, so commit or rollback is up to the caller.
    /// </summary>
    static public bool GenerateScript(int ClientId
                                    , string RootPwd
                                    , string GuiPwd
                                    , out StringBuilder Script
                                    , SqlTransaction Trx)
    {
      StringBuilder _command;
      String _encoded_root_pass;
      String _encoded_gui_pass;
      String _userName_Gui;
      String _userName_Root;


      _command = new StringBuilder();

      Script = new StringBuilder();

      try
      {
        #region "Add Script"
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

        #endregion

        _userName_Gui = "wggui_" + ClientId.ToString("000");
        _userName_Root = "wgroot_" + ClientId.ToString("000");


        _command.AppendLine("INSERT INTO db_users (du_username,du_password) VALUES(@pUserName,@pPassWord);");
        // fn_varbintohexsubstring with prefix flag 0 returns bare hex, so '0x' is prepended and
        // the result upper-cased, ready to paste into the template's cast(... as binary(40)).
        _command.AppendLine("SELECT '0x' + UPPER(sys.fn_varbintohexsubstring(0,du_password,1,0)) FROM db_users where du_username = @pUserName ");

        using (SqlCommand _cmd = new SqlCommand(_command.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = _userName_Root;
          _cmd.Parameters.Add("@pPassWord", SqlDbType.Binary, 40).Value = EncryptUserPassword(ClientId, RootPwd);


          // The batch's insert produces no result set, so the first set read here is the SELECT's
          // hex string.
          using (SqlDataReader _rd = _cmd.ExecuteReader())
          {
            if (!_rd.Read())
            {
              return false;
            }

            _encoded_root_pass = _rd.GetString(0);
          }
        }

        using (SqlCommand _cmd = new SqlCommand(_command.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = _userName_Gui;
          _cmd.Parameters.Add("@pPassWord", SqlDbType.Binary, 40).Value = EncryptUserPassword(ClientId, GuiPwd);


          using (SqlDataReader _rd = _cmd.ExecuteReader())
          {
            if (!_rd.Read())
            {
              return false;
            }

            _encoded_gui_pass = _rd.GetString(0);
          }
        }

        #region "Replace Script"
        // StringBuilder.Replace changes the builder in place and returns it, so these assignments
        // keep the same instance.
        Script = Script.Replace("#wgroot#", _userName_Root);
        Script = Script.Replace("#wgroot_pass#", _encoded_root_pass);

        Script = Script.Replace("#wggui#", _userName_Gui);
        Script = Script.Replace("#wggui_pass#", _encoded_gui_pass);

        #endregion
        return true;
      }
      catch
      {
        // An error discards the partly built script so callers never receive placeholders.
        Script = new StringBuilder();
      }

      return false;

    }

    /// <summary>
    /// Runs the full server search on every call, using the user name set by ConnectAs, and may
    /// reorder the server fields.
    /// </summary>
    public static String ConnectionString()
    {
      return InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, m_username);
    }

    /// <summary>
    /// Fixes the user base name for the process, builds the user connection string and starts three
    /// background threads: connection monitoring, heartbeat and notification. A second call throws.
    /// Until ConnectionThread's first probe sets the state to Open, Connection returns null.
    /// </summary>
    public static void ConnectAs(String UserBaseName)
    {
      Log.Message(Tools.GetCallingAssemblyVersion());
      Log.Message(Tools.GetAllAssemblyVersion());

      if (!String.IsNullOrEmpty(m_username))
      {
        throw new Exception("UserName already set!");
      }

      m_username = UserBaseName;

      // A null result is tolerated: TestConnection rebuilds the string on its next probe.
      m_connection_string = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, m_username);

      Thread _thrd;
      _thrd = new Thread(ConnectionThread);
      _thrd.Name = "ConnectionThread";
      // Background threads do not keep the process alive at exit; all three loop forever.
      _thrd.IsBackground = true;
      _thrd.Start();

      _thrd = new Thread(ApplicationVersionThread);
      _thrd.Name = "ApplicationVersionThread";
      _thrd.IsBackground = true;
      _thrd.Start();

      _thrd = new Thread(NotificationThread);
      _thrd.Name = "NotificationThread";
      _thrd.IsBackground = true;
      _thrd.Start();
    } // ConnectAs

    /// <summary>
    /// Closes and disposes a connection, ignoring close errors; null is a no-op.
    /// </summary>
    public static void Close(SqlConnection SqlConn)
    {
      if (SqlConn == null)
      {
        return;
      }

      try
      {
        SqlConn.Close();
      }
      catch { }

      SqlConn.Dispose();
    } // Close

    /// <summary>
    /// The transaction is disposed even when Commit throws, and the exception still reaches the
    /// caller.
    /// </summary>
    public static void CommitTransaction(SqlTransaction SqlTrx)
    {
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
    } // CommitTransaction

    /// <summary>
    /// Rollback errors are swallowed, for example when the transaction has already ended; disposal
    /// always follows.
    /// </summary>
    public static void RollbackTransaction(SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        return;
      }

      try
      {
        SqlTrx.Rollback();
      }
      catch { }

      SqlTrx.Dispose();
    } // RollbackTransaction

    /// <summary>
    /// Makes up to three attempts one second apart, the first without delay, and returns an opened
    /// connection built from m_connection_string, or null. It opens only while ConnectionThread
    /// reports Open. In other states the CheckIsPrincipal transaction name, the CASHIER application
    /// and design mode return null at once, and other callers wait through the retries. The caller
    /// owns the returned connection and must dispose it.
    /// </summary>
    public static SqlConnection Connection(string TXName = null)
    {
      SqlConnection _conn;
      string _conn_string;
      int _tmp_ticks;
      int _num_errors;
      int _retries;
      int _delay;

      _num_errors = 0;
      _retries = 0;
      _conn = null;
      _delay = 0;

      _tmp_ticks = Environment.TickCount;

      while (true)
      {
        Thread.Sleep(_delay);
        _delay = 1000;

        _retries++;
        // The fourth pass gives up. Example: with the state Closed throughout, the call returns
        // null after about 3 seconds of sleeping (0 + 1000 + 1000 + 1000 ms).
        if (_retries > 3)
        {
          if (Environment.TickCount - last_log > 2500)
          {
            last_log = Environment.TickCount;
            Log.Error(String.Format("Not connected to Database --> Unable to return an opened connection. Waiting {0} ms.", Environment.TickCount - _tmp_ticks));
          }

          return null;
        }

        try
        {
          if (ConnectionState == ConnectionState.Open)
          {
            _conn_string = m_connection_string;

            if (!String.IsNullOrEmpty(_conn_string))
            {
              _conn = new SqlConnection(_conn_string);
              _conn.Open();

              // Logged only when this call needed more than one pass or hit an error, to record
              // how long getting the connection took.
              if (_num_errors > 0 || _retries > 1)
              {
                Log.Warning(String.Format("Bralavia.Database.WGDB.Connection, Connected: {0} ms.", Environment.TickCount - _tmp_ticks));
              }
              return _conn;
            }
            else
            {
              // With an empty string the loop keeps retrying, because m_connection_string may be
              // rebuilt by the monitor thread meanwhile.
              Log.Warning("Connected to Database but empty connection string");
            }
          }
          else
          {
            if (TXName == "CheckIsPrincipal")
            {
              return null;
            }

            if (m_app_name == "CASHIER")
            {
              return null;
            }

            if (WELVOLIA.Common.GeneralParam.IsDesignMode())
            {
              return null;
            }
          }

        }
        catch (Exception _ex)
        {
          _num_errors++;
          // Logs the 1st, 11th, 21st exception and so on of this call, to limit log volume.
          if ((_num_errors % 10) == 1)
          {
            Log.Error(String.Format("Exception on Bralavia.Database.WGDB.Connection, Connecting:{0} ms.", Environment.TickCount - _tmp_ticks));
            Log.Exception(_ex);
          }

          // A connection that failed to open is disposed before the next attempt so it is not
          // leaked.
          if (_conn != null)
          {
            _conn.Dispose();
            _conn = null;
          }
        } // catch
      } // while
    } // Connection

    /// <summary>
    /// Probes m_connection_string, rebuilding it first if it is null, and reports the data source
    /// and database it reached. A successful open returns Open and sets Initialized. A failed open
    /// nulls the connection string and clears its pool, so the next call runs the server search
    /// again and can land on the failover server.
    /// </summary>
    public static ConnectionState TestConnection(out string DataSource, out string DataBase)
    {
      SqlConnection _sql_conn;

      DataSource = string.Empty;
      DataBase = string.Empty;

      try
      {
        if (string.IsNullOrEmpty(m_connection_string))
        {
          m_connection_string = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, m_username);
          if (string.IsNullOrEmpty(m_connection_string))
          {
            Log.Error("NOT CONNECTED TO DATABASE.");
            return ConnectionState.Closed;
          }
        }

        using (_sql_conn = new SqlConnection(m_connection_string))
        {
          try
          {
            _sql_conn.Open();
            if (_sql_conn.State == ConnectionState.Open)
            {
              // Read while open because these properties describe the server actually reached,
              // which may be the failover partner.
              DataSource = _sql_conn.DataSource;
              DataBase = _sql_conn.Database;
              try
              {
                _sql_conn.Close();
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

          // Forces InternalConnectionString on the next call, which is how a switch to the other
          // server is picked up.
          m_connection_string = null;

          SqlConnection.ClearPool(_sql_conn);

          Log.Message("*");
          Log.Message("* Connection State: " + _sql_conn.State + " -> Connection Pool cleared.");
          Log.Message("*");
        } // using _sql_conn
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return ConnectionState.Closed;
    } // TestConnection

    /// <summary>
    /// Checks both the client-side state and a SELECT 1 round trip, since a connection can still
    /// report Open after the server side has gone.
    /// </summary>
    private static bool IsConnected(SqlConnection SqlConn)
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
        using (SqlCommand _sql_cmd = SqlConn.CreateCommand())
        {
          _sql_cmd.CommandText = "SELECT 1";
          _sql_cmd.ExecuteScalar();

          return true;
        }
      }
      catch 
      { 
      }

      return false;
    }

    /// <summary>
    /// Returns the same object if it still answers; otherwise it disposes it and returns a fresh
    /// one from Connection, which may be null. Callers must use the returned reference, as the old
    /// one is disposed.
    /// </summary>
    public static SqlConnection Reconnect(SqlConnection SqlConn)
    {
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
        catch { }

        SqlConn.Dispose();
        SqlConn = null;
      }

      return Connection();
    } // Reconnect

    // Thread that updates database every few seconds with application version. Let to know the other applications I'm here
    // Aplication that use this process are the application that can have operations
    // This information is use later in SQL process that checks who are the principal application to launch the pending sql operations to update
    // and calculate data
    //  - CASHIER
    //  - BralaviaGUI
    //  - BralaviaMultiSiteGUI
    //  - BralaviaDrawGUI
    private static void ApplicationVersionThread()
    {
      // Loops forever with a random 1 to 2 second sleep. Each pass checks the user session for the
      // four GUI applications. About every 4 seconds, if the monitor reports Open, it writes the
      // heartbeat through UpdateApplicationVersionRecord; otherwise it records when the outage
      // began. All exceptions are swallowed so the thread keeps running.
      Random _random = new Random();
      int _sleep_millisecs;
      int _last_tick;

      _sleep_millisecs = 0;
      _last_tick = Tools.GetTickCount();

      while (true)
      {
        System.Threading.Thread.Sleep(_sleep_millisecs);
        // Next(1000) returns 0 to 999, so later sleeps last 1000 to 1999 ms, which spreads
        // heartbeats from many clients over time.
        _sleep_millisecs = 1000 + _random.Next(1000);

        try
        {
          if (m_app_name == "CASHIER" || m_app_name == "BralaviaGUI" || m_app_name == "BralaviaMultiSiteGUI" || m_app_name == "BralaviaDrawGUI")
          {
            try
            {
              Users_Database.CheckCurrentSession(m_app_name);
            }
            catch
            {
            }
          }

          // update every 4 seconds
          if (Tools.GetElapsedTicks(_last_tick) >= 4000)
          {
            _last_tick = Tools.GetTickCount();

            if (ConnectionState == ConnectionState.Open)
            {
              // If Connection returns null here, reading State throws; the outer catch swallows it
              // and the next pass tries again.
              using (SqlConnection _sqlConn = Connection())
              {
                if (_sqlConn.State != ConnectionState.Open)
                {
                  continue;
                }
                UpdateApplicationVersionRecord(_sqlConn);
              }
              // Updated! don't wait for next cycle
              _last_tick = Tools.GetTickCount();
            }
            else
            {
              // Only the first pass of an outage sets the time, so the alarm's duration counts
              // from the start of the outage.
              if (m_db_connection_error == DateTime.MinValue)
              {
                m_db_connection_error = Now;
              }
            }
          }

        } // try
        catch { }

      } // while
    } // ApplicationVersionThread

    /// <summary>
    /// Reads the type 1 row of WWP_STATUS into the shared m_wwp_stats through a DB_TRX. Returns
    /// false when there is no row or any read fails, for example a NULL column, which the typed Get
    /// methods reject. A failure part way can leave some fields already updated.
    /// </summary>
    private static bool RetrieveStats()
    {
      try
      {
        StringBuilder _sb;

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
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                return false;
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
            } // using _reader
          } // using _sql_cmd
        } // using _db_trx
      }
      catch
      {
        return false;
      }

      return true;
    } // RetrieveStats

    /// <summary>
    /// Copies the refreshed shared stats into the caller's object only when RetrieveStats succeeds;
    /// on failure Stats is left untouched. The type value is copied from the shared object, which
    /// RetrieveStats does not set.
    /// </summary>
    public static void GetStats(WWP_Stats Stats)
    {
      try
      {
        // A timeout of -1 waits indefinitely for the lock.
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
    } // GetStats

    /// <summary>
    /// Starts from the Site.MultiSiteMember parameter: non-members return NOT_MEMBER without a
    /// query. For members the link counts as alive only if a type 1 WWP_STATUS row has status 1 and
    /// last sent a message less than 180 seconds ago. On a query error the exception is logged and
    /// CONNECTED is returned.
    /// </summary>
    public static MULTISITE_STATUS GetMultiSiteStatus(SqlTransaction Trx)
    {
      String _str_sql;
      Int32 _num_rows;
      MULTISITE_STATUS _status = 0;

      _status = WELVOLIA.Common.GeneralParam.GetBoolean("Site", "MultiSiteMember") ? MULTISITE_STATUS.CONNECTED : MULTISITE_STATUS.NOT_MEMBER;

      if (_status == MULTISITE_STATUS.CONNECTED)
      {
        try
        {
          _str_sql = "SELECT   COUNT(*) "
                   + "  FROM \t WWP_STATUS "
                   + " WHERE \t WWP_TYPE   = 1 "
                   + "   AND   WWP_STATUS = 1 "
                   + "   AND \t DATEDIFF(SECOND, WWP_LAST_SENT_MSG, GETDATE()) < 180 ";

          using (SqlCommand _sql_cmd = new SqlCommand(_str_sql, Trx.Connection, Trx))
          {
            _num_rows = (Int32)_sql_cmd.ExecuteScalar();
          }
          _status = _num_rows > 0 ? MULTISITE_STATUS.CONNECTION_ALIVE : MULTISITE_STATUS.CONNECTION_KO;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

      }

      return _status;
    }

    /// <summary>
    /// True only when the monitor's state is Closed and the first failure of the current run was at
    /// least 900000 ms (15 minutes) ago.
    /// </summary>
    public static bool DisconnectedForLongTime()
    {
      if ((m_conn_state == ConnectionState.Closed) && Tools.GetElapsedTicks(m_tick_disconnected) >= (15 * 60 * 1000))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Auto-reset, so several Set calls before the waiting thread wakes collapse into one
    /// OnStatusChanged call.
    /// </summary>
    static readonly AutoResetEvent _ev_changed = new AutoResetEvent(false);
    public delegate void StatusChangedHandler();
    /// <summary>
    /// Raised on NotificationThread, not on the caller's thread; exceptions from handlers are
    /// swallowed.
    /// </summary>
    public static event StatusChangedHandler OnStatusChanged;

    public delegate void MulitSiteStatusChangedHandler(MULTISITE_STATUS OldStatus, MULTISITE_STATUS NewStatus);
    /// <summary>
    /// Raised on ConnectionThread when the value from GetMultiSiteStatus changes, checked at most
    /// every 30 seconds and only while a handler is subscribed.
    /// </summary>
    public static event MulitSiteStatusChangedHandler OnMultiSiteStatusChanged;

    /// <summary>
    /// Keeps subscribers off ConnectionThread: the monitor only signals the event and this thread
    /// calls the handlers, so a slow handler does not delay probing.
    /// </summary>
    private static void NotificationThread()
    {
      while (true)
      {
        _ev_changed.WaitOne(-1);

        if (OnStatusChanged != null)
        {
          try
          {
            OnStatusChanged();
          }
          catch { }
        } // if
      } // while (true)
    } // NotificationThread

    // Thread that manages connection to database and check if status has changed and that
    // checks periodically the Database time to calculate timestamp
    private static void ConnectionThread()
    {
      // Each pass probes through TestConnection, publishes state and data source changes to
      // m_conn_state and m_data_source, and signals the notification event. While Open it also
      // reads the server clock into m_timespan, checks the multisite status and, every 15 minutes,
      // sets the local clock when running as CASHIER under an administrator account. Sleep is 5 to
      // 15 seconds while closed, 2.5 to 3.5 seconds while open, and 1 second after a timestamp
      // error.
      ConnectionState _conn_state;
      string _data_source;
      string _database;
      DateTime _now;
      bool _notify;
      int _sleep_millisecs;
      int _last_tick_sync_time;
      int _last_tick_check_ms_status;
      int _timeout;
      Random _rnd;
      int _last_tick_printer;
      MULTISITE_STATUS _check_ms_status_old = 0;
      MULTISITE_STATUS _check_ms_status_new = 0;

      _rnd = new Random();
      _data_source = "";
      _database = "";
      _conn_state = ConnectionState.Connecting;

      Log.Message("DATABASE ==> INITIAL STATUS: CONNECTING ...");

      _sleep_millisecs = 0;
      // Backdating by 900000 ms makes the first Open pass run the 15-minute clock sync and the
      // 30-second multisite check immediately.
      _last_tick_sync_time = Environment.TickCount - 900000;
      _last_tick_check_ms_status = Environment.TickCount - 900000;
      _last_tick_printer = Environment.TickCount;
      _timeout = 0;
      m_tick_disconnected = Tools.GetTickCount();

      while (true)
      {
        if (Tools.GetElapsedTicks(_last_tick_printer) >= 60 * 1000)
        {
          _last_tick_printer = Environment.TickCount;
          Log.Message(Tools.GetAllAssemblyVersion());
        }

        Thread.Sleep(_sleep_millisecs);
        // The first pass slept 0 ms; later ones default to 5000 to 14999 ms unless the Open branch
        // below shortens it.
        _sleep_millisecs = 5000 + _rnd.Next(10000);

        // Test Connection
        _conn_state = ConnectionState.Connecting;
        try
        {
          _conn_state = WGDB.TestConnection(out _data_source, out _database);
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        // Modify conection state
        if (_conn_state != ConnectionState.Open)
        {
          // Any result other than Open, including a probe that threw and left Connecting, is
          // published as Closed.
          _conn_state = ConnectionState.Closed;
          
          // Only if error is the first
          if (_timeout == 0)
          {
            // _timeout counts consecutive failures, so this tick marks the start of the outage,
            // not the latest failure.
            m_tick_disconnected = Tools.GetTickCount();
          }
          _timeout ++;
        }

        // Notify Status changed
        _notify = false;
        _notify = _notify || (_conn_state != m_conn_state);
        if (_conn_state == ConnectionState.Open)
        {
          // While open, a different server also counts as a change, so subscribers hear about a
          // failover even though the state stays Open.
          _notify = _notify || (_data_source != m_data_source);
        }
        if (_notify)
        {
          // A new data source while Open, after one was already known, is logged as a failover
          // away from the old server.
          if (_conn_state == ConnectionState.Open && m_data_source != _data_source && !string.IsNullOrEmpty(m_data_source))
          {
            // In failover.
            Log.Message("*");
            Log.Message("* FAIL OVER: " + m_data_source);
          }

          Log.Message("*");
          Log.Message("* Connected to DataSource: " + _data_source + "\\" + _database);
          Log.Message("*");

          // A failed probe returns an empty data source; keeping the old one lets the next open
          // compare against the last real server.
          if (!String.IsNullOrEmpty(_data_source))
          {
            m_data_source = _data_source;
          }

          m_conn_state = _conn_state;
          Log.Message("DATABASE ==> CHANGE STATUS: " + m_conn_state.ToString().ToUpper());
          Log.Message("");

          // Wakes NotificationThread, which raises OnStatusChanged after m_conn_state has been
          // updated.
          _ev_changed.Set();
        } // if (notify)

        // Retrieve Timestamp
        if (m_conn_state == ConnectionState.Open)
        {
          _timeout = 0;
          // Open connections are checked more often, every 2.5 to 3.5 seconds.
          _sleep_millisecs = 2500 + _rnd.Next(1000);

          try
          {
            using (DB_TRX _db_trx = new DB_TRX())
            {
              using (SqlCommand _sql_cmd = new SqlCommand("SELECT GETDATE()", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
              {
                _now = (DateTime)_sql_cmd.ExecuteScalar();
                // m_timespan is client minus server time. Example: client 10:00:05 and server
                // 10:00:00 give 5 seconds, so the Now property returns client time minus 5 s, that
                // is, server time.
                m_timespan = DateTime.Now.Subtract(_now);
                _conn_state = _db_trx.SqlTransaction.Connection.State;
                _data_source = _db_trx.SqlTransaction.Connection.DataSource;
              } // using _sql_cmd

              // Get the multisite status
              if (OnMultiSiteStatusChanged != null 
                  && Tools.GetElapsedTicks(_last_tick_check_ms_status) >= (30 * 1000))
              {
                _check_ms_status_new = GetMultiSiteStatus(_db_trx.SqlTransaction);
                // The old value starts at the enum's 0, so the first check raises the event
                // whenever the current status has a different value.
                if (_check_ms_status_old != _check_ms_status_new)
                {
                  try
                  {
                    OnMultiSiteStatusChanged(_check_ms_status_old, _check_ms_status_new);
                  }
                  catch { }
                }
                _check_ms_status_old = _check_ms_status_new;

                _last_tick_check_ms_status = Tools.GetTickCount();
              } // if 
            } // using _db_tx

            // Synchronize system time only if application is CASHIER
            // and client is running as administrator
            if (Tools.GetElapsedTicks(_last_tick_sync_time) >= 15 * 60 * 1000)
            {
              _last_tick_sync_time = Environment.TickCount;

              try
              {
                if (m_app_name == "CASHIER")
                {
                  Win32SystemTime _win32_time;
                  Boolean _is_admin;

                  // _now is the server time read above, so the local clock is set to the database
                  // time.
                  _win32_time = Win32SystemTime.Create(_now);

                  using (WindowsIdentity _identity = WindowsIdentity.GetCurrent())
                  {
                    WindowsPrincipal _principal = new WindowsPrincipal(_identity);
                    // SetLocalTime needs elevated rights, so the call is made only for
                    // administrators.
                    _is_admin = _principal.IsInRole(WindowsBuiltInRole.Administrator);
                  }

                  if (_is_admin)
                  {
                    if (!Win32SystemTime.SetLocalTime(ref _win32_time))
                    {
                      Log.Error("Win32SystemTime.SetLocalTime failed!");
                    }
                  }
                }
              }
              catch { }
            } // Synchronize system time

          } // try
          catch (Exception _ex)
          {
            Log.Exception(_ex);
            // A failed timestamp read retries after 1 second instead of the open-state interval.
            _sleep_millisecs = 1000;
          } // catch
        } // if (m_conn_state == ConnectionState.Open)
      } // while
    } // ConnectionThread

    /// <summary>
    /// Runs Function in a new transaction on a fresh connection and commits only when it returns
    /// true. With no open connection it returns false without calling Function. In every other
    /// outcome the finally block rolls back a transaction still bound to a connection, since after
    /// Commit its Connection is null, and then closes and disposes everything.
    /// </summary>
    public static bool TRANSACTION(DbFunction Function)
    {
      SqlConnection _conn;
      SqlTransaction _trx;

      _conn = null;
      _trx = null;

      try
      {
        _conn = WGDB.Connection();

        if (_conn == null)
        {
          return false;
        }

        if (_conn.State != ConnectionState.Open)
        {
          return false;
        }

        _trx = _conn.BeginTransaction();
        if (_trx == null)
        {
          return false;
        }

        if (Function(_trx))
        {
          _trx.Commit();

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
        // A transaction left uncommitted by a false result or an exception is rolled back here;
        // rollback errors are ignored.
        if (_trx != null)
        {
          if (_trx.Connection != null)
          {
            try
            { _trx.Rollback(); }
            catch { }
          }
          _trx.Dispose();
          _trx = null;
        }

        if (_conn != null)
        {
          try
          { _conn.Close(); }
          catch { }

          _conn.Dispose();
          _conn = null;
        }
      } // finally
    } // TRANSACTION

    private static Boolean ValidateDbVersion()
    {
      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Update the application record on the Database (heartbeat)
    //
    //  PARAMS:
    //      - INPUT:
    //          - Connection : SQL Connection
    //
    //      - OUTPUT:
    //          - None
    //
    private static void UpdateApplicationVersionRecord(SqlConnection Conn)
    {
      // Writes this process's heartbeat row in APPLICATIONS, keyed by application name and
      // machine, inside its own transaction. It tries the UPDATE first and runs the INSERT with
      // the same parameters only when the UPDATE touched no row. If an outage was recorded, it
      // first registers a disconnection alarm in the same transaction. If neither statement
      // affects exactly one row, the transaction is disposed uncommitted and rolls back, alarm
      // included.
      String _str_sql_upd;
      String _str_sql_ins;
      String _os_username;
      String _ip_addr;
      String _alarm_host;
      String[] _params = new String[] { "", "" };
      TimeSpan _retry_time;
      DateTime _retry_time_sp;
      String _description;
      CheckOSHelper _coh = new CheckOSHelper();

      try
      {
        _os_username = System.Environment.UserName;
        // An empty OS user name is stored as "Unknown".
        if (_os_username == "")
        {
          _os_username = "Unknown";
        }

        _ip_addr = DNSUtility.GetFirstIP().ToString();

        // Avoid SQL blockings
        _str_sql_upd = "UPDATE   APPLICATIONS "
                     + "   SET   APP_IP_ADDRESS  = @pIPAdress "
                     + "       , APP_OS_USERNAME = @pOSUserName "
                     + "       , APP_LOGIN_NAME  = @pLoginName "
                     + "       , APP_VERSION     = @pVersion "
                     + "       , APP_LAST_ACCESS = GETDATE () "
                     + "       , APP_OS_INSTALLED = @pOSInstalled "
                     + "       , APP_NET_INSTALLED = @pNETInstalled "
                     + "       , APP_OS_COMPATIBLE = @pOSCompatible "
                     + " WHERE   APP_ID = ( SELECT   APP_ID " +
                     "                        FROM   APPLICATIONS " +
                     "                       WHERE   APP_NAME        = @pApplication " +
                     "                         AND   APP_MACHINE     = @pMachine " +
                     "                       )";

        _str_sql_ins = "INSERT INTO APPLICATIONS " +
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
                       "        )";

        using (SqlTransaction _sql_trx = Conn.BeginTransaction())
        {
          using (SqlCommand _db_cmd = new SqlCommand(_str_sql_upd))
          {
            _db_cmd.Connection = Conn;
            _db_cmd.Transaction = _sql_trx;
            _db_cmd.Parameters.Add("@pApplication", SqlDbType.NVarChar, 50).Value = m_app_name;
            _db_cmd.Parameters.Add("@pVersion", SqlDbType.NVarChar, 50).Value = m_app_version;
            _db_cmd.Parameters.Add("@pIPAdress", SqlDbType.NVarChar, 50).Value = _ip_addr;
            _db_cmd.Parameters.Add("@pOSUserName", SqlDbType.NVarChar, 50).Value = _os_username;
            _db_cmd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 50).Value = m_login_name;
            _db_cmd.Parameters.Add("@pMachine", SqlDbType.NVarChar, 50).Value = System.Environment.MachineName;
            // @pAlias is used only by the INSERT text; the UPDATE carries it unused so one command
            // serves both statements.
            _db_cmd.Parameters.Add("@pAlias", SqlDbType.NVarChar, 50).Value = System.Environment.MachineName;
            _db_cmd.Parameters.Add("@pOSInstalled", SqlDbType.NVarChar, 128).Value = _coh.GetOperatingSystemInstalled();
            _db_cmd.Parameters.Add("@pNETInstalled", SqlDbType.NVarChar, 10).Value = _coh.GetNetInstalled();
            _db_cmd.Parameters.Add("@pOSCompatible", SqlDbType.Bit).Value = _coh.GetOperatingSystemIsCompatible();

            if (m_db_connection_error != DateTime.MinValue)
            {
              // Create alarm string
              _alarm_host = _os_username + "@" + System.Environment.MachineName;
              _retry_time = Now - m_db_connection_error;
              // Negative durations are clamped to 0. Example: 90 seconds of outage gives a
              // DateTime at 00:01:30, formatted as "00:01:30"; only the time of day is shown.
              _retry_time_sp = new DateTime(_retry_time.Ticks < 0 ? 0 : _retry_time.Ticks);

              _params[0] = m_app_name;
              _params[1] = _retry_time_sp.ToString("HH:mm:ss");

              _description = WELVOLIA.Common.Resource.String("STR_ALARM_DEVICE_DISCONNECTION", _params);
              // A result that still contains the resource key is treated as a missing translation,
              // and a plain English text is used instead.
              if (_description.Contains("STR_ALARM_DEVICE_DISCONNECTION"))
              {
                _description = string.Format("{0} disconnected from DB for {1}", _params[0], _params[1]);
              }

              if (Alarm.Register(AlarmSourceCode.Service
                                    , 0
                                    , _alarm_host
                                    , 196616u
                                    , _description
                                    , AlarmSeverity.Warning
                                    , m_db_connection_error, _sql_trx))
              {
                // The outage time is cleared only when registration succeeds, so a failed
                // registration is retried on the next heartbeat.
                m_db_connection_error = DateTime.MinValue;
              }
            }

            // Try to update, if record not found then try to insert
            if (_db_cmd.ExecuteNonQuery() == 1)
            {
              _sql_trx.Commit();
              return;
            }

            _db_cmd.CommandText = _str_sql_ins;
            if (_db_cmd.ExecuteNonQuery() == 1)
            {
              _sql_trx.Commit();
              return;
            }
          } // using SqlCommand
        } // using SqlTransaction

        return;
      } // try
      catch (SqlException _sq_ex)
      {
        if (_sq_ex.Number != -2) // Do not log exception -2: Timeout
        {
          Log.Warning(     " *** Sql Exception: Number: " + _sq_ex.Number + ". " + _sq_ex.Message
                         + " *** Details: \r\n" + _sq_ex.StackTrace + "\r\n");
        }
        
        // Any SQL error, timeout included, starts the outage clock if none is running, so a later
        // successful heartbeat registers the alarm.
        if (m_db_connection_error == DateTime.MinValue)
        {
          m_db_connection_error = Now;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    /// <summary>
    /// Replaces sql parameters with variables
    /// </summary>
    public static SqlCommand ParametersToVariables(SqlCommand SqlCmd)
    {
      // Returns a clone whose text first declares a local variable for each non-NVarChar parameter
      // under the parameter's original name, then assigns it from the renamed parameter. Example:
      // Int parameter @pId becomes @pId_X, and the text starts with DECLARE @pId AS Int, then SET
      // @pId = @pId_X, then the original query. NVarChar parameters are left as they are; other
      // types outside BigInt, DateTime and Int throw. With no parameters, the original command
      // itself is returned, not a clone.
      SqlCommand _cmd;
      String _temp_header;
      String _temp_footer;
      String _var_name;
      String _str_sql;

      if (SqlCmd.Parameters.Count == 0)
      {
        return SqlCmd;
      }

      _temp_header = "";
      _temp_footer = "";

      _cmd = SqlCmd.Clone();

      foreach (SqlParameter _par in _cmd.Parameters)
      {
        if (_par.SqlDbType == SqlDbType.NVarChar)
        {
          continue;
        }

        _var_name = _par.ParameterName + "_X";

        _temp_header += "DECLARE " + _par.ParameterName + " AS " + SqlParameterType(_par.SqlDbType) + Environment.NewLine;

        _temp_footer += "SET " + _par.ParameterName + " = " + _var_name + Environment.NewLine;

        _par.ParameterName = _var_name;

      } // foreach

      _str_sql = _temp_header + Environment.NewLine;
      _str_sql = _str_sql + _temp_footer + Environment.NewLine;
      _str_sql = _str_sql + _cmd.CommandText;

      _cmd.CommandText = _str_sql;

      return _cmd;
    } // ParametersToVariables

    #region " Private "

    /// <summary>
    /// For these three types the enum name is also the T-SQL type name.
    /// </summary>
    private static string SqlParameterType(SqlDbType SqlDbType)
    {
      if (SqlDbType == SqlDbType.BigInt
          || SqlDbType == SqlDbType.DateTime
          || SqlDbType == SqlDbType.Int)
      {
        return SqlDbType.ToString();
      }

      throw new Exception("ParametersToVariables: Can't convert sql parameter type: " + SqlDbType);
    }
    /// <summary>
    /// Runs xp_fixeddrives and sets LowLevelDisk when any drive reports 1024 or less in the second
    /// column, stopping at the first such drive. Returns true when the query ran and false on any
    /// error, including a null connection from Connection.
    /// </summary>
    private static bool CheckSqlServerFreeDiskSpace(out bool LowLevelDisk)
    {
      LowLevelDisk = false;

      try
      {
        SqlConnection _sql_conn;

        using (_sql_conn = Connection())
        {
          using (SqlCommand _sql_cmd = new SqlCommand("EXEC MASTER.dbo.xp_fixeddrives", _sql_conn))
          {
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              // Ex: C: 2.907 - D: 451.776 - E: 1.024
              while (_reader.Read())
              {
                if (!_reader.IsDBNull(1) && _reader.GetInt32(1) <= 1024)
                {
                  LowLevelDisk = true;

                  return true;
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
    }

    #endregion

    // PURPOSE: Reads the multisite status in the database GENERAL_PARAMS table and returns the value.
    // 
    //  PARAMS:
    //      - INPUT:
    //          - none
    //      - OUTPUT:
    //          - IsMultiSite
    //          - Sites :  The list of the sites and server associated
    //          - Language
    //          - ShowSiteSelector
    // RETURNS:
    //      - true: no error returned
    //      - false: exception was found
    public static bool ReadSiteMultiSite(out bool IsMultiSite // isCenter
                                       , out DataTable Sites  // Site List
                                       , out string Language  // Language selected in the database
                                       , out bool ShowSiteSelector
                                        ) // Default True 
    {
      // Opens a separate WGROOT connection and runs one batch that returns, in order: language,
      // remote desktop port and a center flag, then for centers the site list and the buffering
      // parameter. Non-center sites return after the flag with Sites left null. Any error returns
      // false, with outputs possibly set up to the point of failure, and connection pools are
      // cleared on every exit.
      IsMultiSite = false;
      Sites = null;
      Language = "es";
      ShowSiteSelector = true;

      try
      {
        UInt16 _remote_desktop_port;

        String DatabaseConnectionString;
        // A null string from the server search makes Fill fail, which ends in false.
        DatabaseConnectionString = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT");

        using (SqlConnection _sql_conn = new SqlConnection(DatabaseConnectionString))
        {

          try
          {
            DataSet _ds;
            StringBuilder _sb;

            _ds = new DataSet();

            _sb = new StringBuilder();

            // Each SELECT becomes its own DataTable: 0 language, 1 port, 2 center flag, then for
            // centers 3 sites and 4 buffering; the DECLARE and SET produce none.
            _sb.AppendLine("DECLARE @IsCenter BIT");
            _sb.AppendLine();

            // Language
            _sb.AppendLine("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'BralaviaGUI' AND GP_SUBJECT_KEY = 'Language'");
            _sb.AppendLine();
            // Remote desktop port
            _sb.AppendLine("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'RemoteDesktop' AND GP_SUBJECT_KEY = 'DefaultPort'");
            _sb.AppendLine();

            _sb.AppendLine("SELECT   @IsCenter = ISNULL(GP_KEY_VALUE, 0)");
            _sb.AppendLine("  FROM   GENERAL_PARAMS");
            _sb.AppendLine(" WHERE   GP_GROUP_KEY   = 'MultiSite'");
            _sb.AppendLine("   AND   GP_SUBJECT_KEY = 'IsCenter'");
            _sb.AppendLine("   AND   ISNUMERIC(GP_KEY_VALUE) = 1");
            _sb.AppendLine();

            _sb.AppendLine("IF @IsCenter = 1");
            _sb.AppendLine("  BEGIN");

            _sb.AppendLine("    SELECT CAST (1 AS BIT) AS ISCENTER");

            _sb.AppendLine("--- SITES ---");
            _sb.AppendLine("  IF EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'SITES' AND COLUMN_NAME = 'ST_CONNECTION_STRING')");
            // Dynamic SQL lets the batch compile on schemas without ST_CONNECTION_STRING,
            // returning a NULL XML column in its place.
            _sb.AppendLine("    EXEC SP_EXECUTESQL N'SELECT ST_SITE_ID, ST_NAME, ST_CONNECTION_STRING, ST_LAST_KNOWN_IP FROM SITES'");
            _sb.AppendLine("  ELSE");
            _sb.AppendLine("    EXEC SP_EXECUTESQL N'SELECT ST_SITE_ID, ST_NAME, CAST (NULL AS XML) ST_CONNECTION_STRING, ST_LAST_KNOWN_IP FROM SITES'");
            _sb.AppendLine();

            _sb.AppendLine("    SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'AGG' AND GP_SUBJECT_KEY = 'Buffering.Enabled'");

            _sb.AppendLine("  END");
            _sb.AppendLine("ELSE");
            _sb.AppendLine("  BEGIN");
            _sb.AppendLine("    SELECT CAST (0 AS BIT) AS ISCENTER");
            _sb.AppendLine("  END");
            _sb.AppendLine();

            DataRow _row;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sb.ToString(), _sql_conn))
            {
              _sql_da.Fill(_ds);

              DataTable _dt;

              _dt = _ds.Tables[0];
              // An absent Language row leaves table 0 empty, so Rows[0] throws and the call
              // returns false.
              _row = _dt.Rows[0];
              Language = (_row.IsNull(0) ? "es" : (string)_row[0]);

              // If language is empty, then assign default value
              if (string.IsNullOrEmpty(Language))
              {
                Language = "es";
              }

              //--
              _dt = _ds.Tables[1];
              if (_dt.Rows.Count > 0 && !_dt.Rows[0].IsNull(0))
              {
                // Example: "3390" gives 3390; an empty, non-numeric or out-of-range value such as
                // "70000" falls back to 3389.
                if (!UInt16.TryParse(_dt.Rows[0][0].ToString(), out _remote_desktop_port))
                  _remote_desktop_port = 3389;
              }
              else
              {
                _remote_desktop_port = 3389;
              }

              //--
              _dt = _ds.Tables[2];
              _row = _dt.Rows[0];
              // A NULL flag counts as not a center.
              IsMultiSite = (_row.IsNull(0) ? false : (bool)_row[0]);
              if (!IsMultiSite)
              {
                return true ;
              }

              // Sites
              _dt = _ds.Tables[3];
              Sites = _dt;
              Sites.TableName = "SITES";

              //remote url
              _dt.Columns.Add("ST_REMOTE_DESKTOP", System.Type.GetType("System.String"));
              foreach (DataRow dr in Sites.Rows)
              {
                if (!dr.IsNull("ST_LAST_KNOWN_IP"))
                {
                  dr["ST_REMOTE_DESKTOP"] = dr["ST_LAST_KNOWN_IP"] + ":" + _remote_desktop_port;
                }
              }

              // Let's remove client ip if present XX.XX.XX.XX[,port]
              _dt.Columns.Remove("ST_LAST_KNOWN_IP");

              // Site Selector display
              _dt = _ds.Tables[4];
              if (_dt.Rows.Count > 0)
              {
                _row = _dt.Rows[0];

                // The selector shows when Buffering.Enabled is NULL or exactly the string "0"; any
                // other value hides it. With no parameter row the default true stays.
                ShowSiteSelector = _row.IsNull(0) || _row[0].Equals("0");
              }

              return true;
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
            // Rethrown after logging so the outer catch turns it into false once the inner finally
            // has cleared this connection's pool.
            throw;
          }
          finally
          {
            _sql_conn.Close();
            SqlConnection.ClearPool(_sql_conn);
          }
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        // ClearAllPools drops every pool in the process, not just this connection's.
        SqlConnection.ClearAllPools();
      }
    } // ReadSiteMultiSite
    
    public static bool ReadSiteMultiSite_SiteServices(out bool IsMultiSite
                                       , out DataTable SiteServicesInfo)
    {
      // Follows ReadSiteMultiSite with a shorter batch: table 0 is the center flag and, for
      // centers, table 1 the SITE_SERVICES rows. Errors here are not logged, only turned into
      // false.
      IsMultiSite = false;
      SiteServicesInfo = null;

      try
      {
        String DatabaseConnectionString;
        DatabaseConnectionString = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT");

        using (SqlConnection _sql_conn = new SqlConnection(DatabaseConnectionString))
        {

          try
          {
            DataSet _ds;
            StringBuilder _sb;

            _ds = new DataSet();

            _sb = new StringBuilder();

            _sb.AppendLine("DECLARE @IsCenter BIT");
            _sb.AppendLine();

            _sb.AppendLine("SELECT @IsCenter = ISNULL(GP_KEY_VALUE, 0) FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'MultiSite' AND GP_SUBJECT_KEY = 'IsCenter' AND ISNUMERIC(GP_KEY_VALUE) = 1");
            _sb.AppendLine();

            _sb.AppendLine("IF @IsCenter = 1");
            _sb.AppendLine("  BEGIN");
            _sb.AppendLine("    SELECT CAST (1 AS BIT) AS ISCENTER");
            _sb.AppendLine("    EXEC SP_EXECUTESQL N'SELECT ss_id, ss_site_id, ss_site_services_related, ss_ip, ss_port, ss_last_time_used FROM SITE_SERVICES'");
            _sb.AppendLine("  END");
            _sb.AppendLine("ELSE");
            _sb.AppendLine("  SELECT CAST (0 AS BIT) AS ISCENTER");
            _sb.AppendLine();

            DataRow _row;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sb.ToString(), _sql_conn))
            {
              _sql_da.Fill(_ds);

              DataTable _dt;
              //--
              _dt = _ds.Tables[0];
              _row = _dt.Rows[0];
              IsMultiSite = (_row.IsNull(0) ? false : (bool)_row[0]);
              if (!IsMultiSite)
              {
                return true;
              }

              // Sites
              _dt = _ds.Tables[1];
              SiteServicesInfo = _dt;
              SiteServicesInfo.TableName = "SITE_SERVICES";

              return true;
            }
          }
          finally
          {
            _sql_conn.Close();
            SqlConnection.ClearPool(_sql_conn);
          }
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
    } // ReadSiteMultiSite_SiteServices

    /// <summary>
    /// MAX over the matching rows, with ISNULL to 0, makes a missing parameter read as false, and
    /// CAST to BIT turns non-zero numbers into true. Errors, such as a value that can't be
    /// converted, are logged and give false.
    /// </summary>
    public static Boolean IsEnableVisualStyles()
    {
      StringBuilder _sql_str;
      Boolean _enable;

      _enable = false;

      _sql_str = new StringBuilder();
      _sql_str.Append("SELECT CAST(ISNULL(MAX(gp_key_value),0) AS BIT)  AS IsEnable                                ");
      _sql_str.Append("FROM general_params                                                           ");
      _sql_str.Append("WHERE gp_group_key = 'BralaviaGUI' AND gp_subject_key = 'EnableVisualStyles'     ");

      try
      {
        String DatabaseConnectionString;
        DatabaseConnectionString = InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT");

        using (SqlConnection _sql_conn = new SqlConnection(DatabaseConnectionString))
        {
          _sql_conn.Open();

          using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), _sql_conn))
          {
            _enable = (Boolean)_sql_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _enable;
    }
    /// <summary>
    /// True only when the parameter text is exactly "1"; a missing row, any other text or any error
    /// gives false, without logging.
    /// </summary>
    public static Boolean ReadCashDeskDraw()
    {
      Boolean _cashdeskdraw;
      _cashdeskdraw = false;

      try
      {
        using (SqlConnection _sql_conn = new SqlConnection(InternalConnectionString(m_client_id, ref m_server_1, ref m_server_2, "WGROOT")))
        {
          Object _val;

          _sql_conn.Open();

          StringBuilder _sb = new StringBuilder();
          _sb.AppendLine("SELECT GP_KEY_VALUE");
          _sb.AppendLine("  FROM GENERAL_PARAMS");
          _sb.AppendLine(" WHERE GP_GROUP_KEY = 'CashDesk.Draw'");
          _sb.AppendLine("   AND GP_SUBJECT_KEY = 'IsCashDeskDraw'");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_conn))
          {
            _val = _sql_cmd.ExecuteScalar();
          }

          if (_val != null && _val.ToString() == "1")
          {
            _cashdeskdraw = true;
          }
        }
      }
      catch { }

      return _cashdeskdraw;
    }

    public static SqlCommand DownsizeCommandText(SqlCommand Cmd)
    {
      String _query;
      Int32 _last_size;

      _query = Cmd.CommandText;

      if (Cmd.Parameters.Count > 0)
      {
        Object[] _parameters = new Object[Cmd.Parameters.Count];
        for (int _idx = 0; _idx < Cmd.Parameters.Count; _idx++)
        {
          String _new_name;
          SqlParameter _sql_param;
          _sql_param = Cmd.Parameters[_idx];

          _new_name = "@p" + (_idx + 1);
          // Each entry is prefixed with the zero-padded name length, so sorting puts longer names
          // last; the loop below walks from the end, replacing longer names before shorter ones
          // that could be their prefixes.
          _parameters[_idx] = _sql_param.ParameterName.Length.ToString("00000") + " " + _sql_param.ParameterName + " " + _new_name;
        }

        Array.Sort(_parameters);
        for (int _idx = _parameters.Length - 1; _idx > 0; _idx--)
        {
          String[] _items = ((String)_parameters[_idx]).Split(new String[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          _query = _query.Replace(_items[1], _items[2]);
          // The parameter is renamed together with its text so the command still binds.
          Cmd.Parameters[_items[1]].ParameterName = _items[2];
        }
      }

      _query = _query.Replace("\r\n", "");
      _last_size = 0;
      // Repeats until a pass changes nothing, so long runs of spaces collapse fully. Example:
      // "SELECT  a ,  b FROM ( x )" becomes "SELECT a,b FROM (x)".
      while (_last_size != _query.Length)
      {
        _last_size = _query.Length;
        _query = _query.Replace("  ", " ");
        _query = _query.Replace(" ,", ",");
        _query = _query.Replace(", ", ",");
        // Deleting space before closing parenthesis
        _query = _query.Replace(" )", ")");
        // Deleting space after opening parenthesis
        _query = _query.Replace("( ", "(");
      }

      _query = _query.Trim();

      Cmd.CommandText = _query;

      return Cmd;
    } // DownsizeCommandText

    /// <summary>
    /// Builds a connection string without probing any server. A missing first server promotes the
    /// second and drops failover: ("", "B") gives DataSource B with no partner, and ("A", "B")
    /// gives A with partner B. Pooling is on only when MaxPoolSize exceeds 1; a value below 1 makes
    /// the builder throw, which is logged and returned as null.
    /// </summary>
    public static string CreateConnectionString(string DbServer1, string DbServer2, string DataBase, string UserID, string Pwd, int MaxPoolSize)
    {
      try
      {
        if (string.IsNullOrEmpty(DbServer1) && string.IsNullOrEmpty(DbServer2))
        {
          return null;
        }

        bool _pooling = MaxPoolSize > 1;
        return new SqlConnectionStringBuilder()
        {
          ConnectTimeout = 30,
          DataSource = string.IsNullOrEmpty(DbServer1) ? DbServer2 : DbServer1,
          FailoverPartner = (string.IsNullOrEmpty(DbServer1) ? null : DbServer2) ?? "",
          InitialCatalog = DataBase,
          IntegratedSecurity = false,
          Pooling = _pooling,
          MinPoolSize = 0,
          MaxPoolSize = MaxPoolSize,
          AsynchronousProcessing = false,
          UserID = UserID,
          Password = Pwd,
          CurrentLanguage = "us_english"
        }.ConnectionString;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return null;
      }
    }

    /// <summary>
    /// Returns the version given to SetApplication, empty until then.
    /// </summary>
    public static String GetAppVersion()
    {
      return m_app_version;
    }

    #endregion // Public Methods
  } // WGDB

} // Bralavia.Database
