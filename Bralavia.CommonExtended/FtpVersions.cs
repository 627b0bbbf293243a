/*
 * Polls the database for the newest software version registered for this terminal type, downloads
 * it through a native wrapper, and then keeps announcing it through events. Init stores the
 * current client and build and starts a background thread. That thread calls
 * NewVersionIsAvailable, which sets the shared static target version and repository paths, and
 * then GetVersionFromFtp, which passes those same fields to the wrapper. Once a download succeeds,
 * the thread leaves its polling loop and raises OnNewVersionAvailable repeatedly, letting handlers
 * change the version text and the period or stop the loop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using System.Data;
using System.Security.Cryptography;
using WELVOLIA.Common;
using CommonBralavia;
using CommonBralavia.DataTypes;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace Bralavia.CommonExtended
{
  //-----------------------------------------------------------------------
  // TSV Client
  //-----------------------------------------------------------------------

  public static class FtpVersions
  {
    #region NEW_VERSION

    // New version event
    public class NewVersionEvent
    {
      /// <summary>
      /// Version text in client.build form, for example "03.042".
      /// </summary>
      public String version;
      /// <summary>
      /// Milliseconds until the next notification; an OnNewVersionAvailable handler may overwrite
      /// it, and zero stops the notifications.
      /// </summary>
      public Int32 notification_period;
    }

    /// <summary>
    /// Each call to Init creates and starts a new thread and stores it here.
    /// </summary>
    static Thread m_thread_ftp;

    public delegate void NewVersionAvailableDelegate(NewVersionEvent VersionEvent);

    /// <summary>
    /// Raised on the background thread after a successful download, once per notification period.
    /// </summary>
    public static event NewVersionAvailableDelegate OnNewVersionAvailable;
    /// <summary>
    /// Raised on the background thread each time a differing version is found, before the download
    /// is tried, so it fires again on every retry after a failed download.
    /// </summary>
    public static event NewVersionAvailableDelegate OnNewVersionDetected;
    #endregion // NEW_VERSION

    // Process TSV
    private static ENUM_TSV_PACKET m_packet_type = ENUM_TSV_PACKET.TYPE_MACHINEMONITOR;

    // Current Client & Build
    private static Int32 m_current_client = 0;
    private static Int32 m_current_build = 0;

    // Database & SMF parameters
    private static String m_connection_string;
    private static String m_repository1;
    private static String m_repository2;

    // New client & build
    private static Int32 m_new_client;
    private static Int32 m_new_build;
    /// <summary>
    /// Shared between the polling thread and event handlers; handlers of OnNewVersionAvailable can
    /// replace it.
    /// </summary>
    private static String m_new_version;

    /// <summary>
    /// Initialization
    /// </summary>
    public static void Init(ENUM_TSV_PACKET PacketType, Int32 CurrentClient, Int32 CurrentBuild)
    {
      Init(PacketType, CurrentClient, CurrentBuild, WGDB.ConnectionString());
    }

    public static void Init(ENUM_TSV_PACKET PacketType, Int32 CurrentClient, Int32 CurrentBuild, String ConnectionString)
    {
      m_repository1 = "";
      m_repository2 = "";

      m_new_client = 0;
      m_new_build = 0;
      m_new_version = "";

      // The " (FTP)" suffix on the application name tells these connections apart from the main
      // ones; NewVersionIsAvailable rebuilds this string from the current database connection on
      // every check.
      SqlConnectionStringBuilder _sql_conn = new SqlConnectionStringBuilder(ConnectionString);
      _sql_conn.ApplicationName += " (FTP)";
      m_connection_string = _sql_conn.ConnectionString;

      m_packet_type = PacketType;
      m_current_client = CurrentClient;
      m_current_build = CurrentBuild;

      // A background thread, so it does not keep the process alive at shutdown.
      m_thread_ftp = new Thread(FtpVersionsThread);
      m_thread_ftp.Name = "FtpVersions";
      m_thread_ftp.IsBackground = true;
      m_thread_ftp.Start();

      CommonBralaviaWrapper.Initialization();
    }

    /// <summary>
    /// Checks periodically for a new version, downloads it and then notifies it
    /// </summary>
    private static void FtpVersionsThread()
    {
      Random _rnd;
      Int32 _sec;

      _rnd = new Random(Tools.GetTickCount());
      // The first check happens 30 seconds after start; later ones wait a random 60 to 120 seconds
      // (upper bound excluded), spreading the checks of many terminals.
      _sec = 30000;

      while (true)
      {
        Thread.Sleep(_sec);
        _sec = _rnd.Next(60000, 120000);

        // While the main database connection is not open, checks are skipped but the loop keeps
        // sleeping and retrying.
        if (WGDB.ConnectionState == ConnectionState.Open)
        {
          if (NewVersionIsAvailable())
          {
            if (OnNewVersionDetected != null)
            {
              NewVersionEvent _version_evt;

              _version_evt = new NewVersionEvent();
              _version_evt.version = m_new_version;
              _version_evt.notification_period = 1 * 60 * 1000; // 1 minute

              OnNewVersionDetected(_version_evt);
            }

            // Only a successful download leaves the polling loop; after a failure the next try
            // comes sooner, in 20 to 60 seconds.
            if (GetVersionFromFtp())
            {
              break;
            }

            _sec = _rnd.Next(20000, 60000);
          }
        }
      }

      // New version available
      while (true)
      {
        Int32 _sleep;

        // Default period used when no handler is attached; without handlers the loop sleeps five
        // minutes each round and never ends.
        _sleep = 5 * 60 * 1000; // 5 minutes
        if (OnNewVersionAvailable != null)
        {
          NewVersionEvent _version_evt;

          _version_evt = new NewVersionEvent();
          _version_evt.version = m_new_version;
          _version_evt.notification_period = _sleep;

          OnNewVersionAvailable(_version_evt);

          m_new_version = _version_evt.version;
          _sleep = _version_evt.notification_period;
        }

        // A handler ends the thread by setting the period to zero.
        if (_sleep == 0)
        {
          // Ends thread
          break;
        }

        // Any other handler value below one minute, negative ones included, is raised to one
        // minute.
        _sleep = Math.Max(1 * 60 * 1000, _sleep);
        Thread.Sleep(_sleep);
      }
    }

    /// <summary>
    /// True if the Client/Build stored in the database is different from the installed one
    /// </summary>
    private static Boolean NewVersionIsAvailable()
    {
      SqlConnectionStringBuilder _conn_builder;
      StringBuilder _sb;
      Int16 _client;
      Int16 _build;
      List<String> _repositories;

      _client = 0;
      _build = 0;
      // Cleared first so that a failed or empty query leaves no paths from an earlier check.
      m_repository1 = "";
      m_repository2 = "";

      try
      {
        _conn_builder = new SqlConnectionStringBuilder(WGDB.ConnectionString());
        // A connection string without a user ID ends the check with false, before any query runs.
        if (String.IsNullOrEmpty(_conn_builder.UserID))
        {
          Log.Message("NewVersionIsAvailable: Connection string not available");

          return false;
        }

        _conn_builder.ApplicationName += " (FTP)";
        m_connection_string = _conn_builder.ConnectionString;

        using (SqlConnection _sql_conn = new SqlConnection(m_connection_string))
        {
          _sql_conn.Open();

          using (SqlTransaction _sql_trx = _sql_conn.BeginTransaction())
          {
            _sb = new StringBuilder();
            // Only the most recently inserted row for this terminal type counts, whether its
            // version is higher or lower than the installed one.
            _sb.AppendLine("  SELECT   TOP 1 TSV_CLIENT_ID, TSV_BUILD_ID");
            _sb.AppendLine("    FROM   TERMINAL_SOFTWARE_VERSIONS");
            _sb.AppendLine("   WHERE   TSV_TERMINAL_TYPE = @pTerminalType");
            _sb.AppendLine("ORDER BY   TSV_INSERTION_DATE DESC");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_conn, _sql_trx))
            {
              _cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = m_packet_type;

              using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
              {
                if (_sql_reader.Read())
                {
                  _client = _sql_reader.GetInt16(0);
                  _build = _sql_reader.GetInt16(1);
                }

                _sql_reader.Close();
              }
            }

            Byte[] _int_array;
            Byte[] _hostname;
            Int32 _repository_group;

            // Folds the ASCII bytes of the machine name into four bytes by XOR, cycling through
            // them; for a five-byte name, bytes 0 and 4 both land in the first byte. The resulting
            // Int32 selects the repository group, so a given machine name always yields the same
            // group.
            _int_array = BitConverter.GetBytes(0);
            _hostname = Encoding.ASCII.GetBytes(System.Environment.MachineName);

            for (int _i = 0; _i < _hostname.Length; _i++)
            {
                _int_array[_i % 4] ^= _hostname[_i];
            }

            _repository_group = BitConverter.ToInt32(_int_array, 0);

            _repositories = Misc.NewGetFtpLocations(0 , (Int32)m_packet_type, _repository_group, _sql_trx);

            // At most the first two returned locations are kept.
            if (_repositories.Count > 0)
            {
              m_repository1 = _repositories[0];
              if (_repositories.Count > 1)
              {
                m_repository2 = _repositories[1];
              }
            }
          }
        }

        // When there is no row for this terminal type, both values stay at zero, meaning there is
        // nothing to download.
        if (_client == 0 && _build == 0)
        {
          return false;
        }

        if (_client == m_current_client && _build == m_current_build)
        {
          return false;
        }

        m_new_client = _client;
        m_new_build = _build;
        // Pads the client to two digits and the build to three, so client 3 and build 42 give
        // "03.042".
        m_new_version = m_new_client.ToString("00") + "." + m_new_build.ToString("000");

        // If not exists the Repository1, uses the Repository2
        if (String.IsNullOrEmpty(m_repository1))
        {          
          // With neither repository set the version cannot be downloaded, so it is not reported as
          // available.
          if (String.IsNullOrEmpty(m_repository2))
          {
            return false;
          }
          m_repository1 = m_repository2;
          m_repository2 = "";
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any database or read error is logged and reported as no new version, so the thread
        // simply checks again later.
        Log.Exception(_ex);
      }

      return false;
    }

    ////
    //// TYPES
    ////

    /// <summary>
    /// FTP Softwares parameters
    /// </summary>
    private struct TYPE_FTP_SOFT_PARAMS
    {
      public Int32 m_control_block;          // Control block size (sizeof(TYPE_FTP_SOFT_PARAMS))
      public Int32 m_client_id;              // Client ID (zero to Check only)
      public Int32 m_build;                  // Client Build (zero to Check only)
      public Int32 m_terminal_type;          // Terminal Type
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public String m_repository1;           // Repository1 UNC path
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public String m_repository2;           // Repository2 UNC path
    }

    private static bool GetVersionFromFtp()
    {
      CommonBralavia.DataTypes.TYPE_FTP_SOFT_PARAMS _parameters;
      Int32 _rc;

      _parameters = new CommonBralavia.DataTypes.TYPE_FTP_SOFT_PARAMS();
      // The wrapper receives the marshaled size of the structure in its first field.
      _parameters.m_control_block = Marshal.SizeOf(typeof(CommonBralavia.DataTypes.TYPE_FTP_SOFT_PARAMS));
      _parameters.m_client_id = m_new_client;
      _parameters.m_build = m_new_build;
      _parameters.m_terminal_type = (Int32)m_packet_type;
      _parameters.m_repository1 = m_repository1;
      _parameters.m_repository2 = m_repository2;

      // Passes the target version and the repository paths found by the last NewVersionIsAvailable
      // call; a nonzero return code means failure.
      _rc = CommonBralaviaWrapper.Ftp.ProcessFtpSoft(ref _parameters);

      if (_rc != 0)
      {
        Log.Message(String.Format("Download failed ({0}.{1} Type:{2}). Locations=({3}, {4}). Error: ",
                                  m_new_client, m_new_build, m_packet_type, m_repository1, m_repository2) + _rc.ToString());
        return false;
      }

      Log.Message("New version has been get from FTP server");
      return true;
    } // GetVersionFromFtp
  } // FtpVersions

}
