/*
 * Polls the database in the background for a newer terminal software build; when one is found, it
 * downloads it through a native routine and keeps notifying subscribers. Init stores the current
 * client and build, the packet type and a tagged connection string, then starts FtpVersionsThread.
 * That thread calls NewVersionIsAvailable, which reads the newest version and up to two repository
 * locations into static fields. It then raises OnNewVersionDetected and calls GetVersionFromFtp to
 * pass those fields to Common_ProcessFtpSoft. After a successful download it loops raising
 * OnNewVersionAvailable, whose handler can change the version string and the next wait, or end the
 * thread with a wait of zero.
 */
using System;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Utilities;
using Bralavia.Logger;

namespace WELVOLIA.Common.Versions
{
  public static class FtpVersions
  {

    /// <summary>
    /// Event argument that handlers may modify; after an OnNewVersionAvailable call, both fields
    /// are read back.
    /// </summary>
    public class NewVersionEvent
    {
      public String version;
      public Int32 notification_period;
    }

    public delegate void NewVersionAvailableDelegate(NewVersionEvent VersionEvent);

    public static event NewVersionAvailableDelegate OnNewVersionAvailable;

    public static event NewVersionAvailableDelegate OnNewVersionDetected;

    /// <summary>
    /// Holds an out-of-range value until Init sets the packet type.
    /// </summary>
    private static Bralavia.Constants.Legacy.ENUM_TSV_PACKET m_packet_type = (Bralavia.Constants.Legacy.ENUM_TSV_PACKET) (-1);
    [DllImport("CommonBase", EntryPoint = "Common_ProcessFtpSoft")]
    private static extern int Common_ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS pFtpParameters);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct TYPE_FTP_SOFT_PARAMS
    {
      /// <summary>
      /// Set to the marshalled size of this struct before the native call.
      /// </summary>
      public Int32 m_control_block;
      public Int32 m_client_id;
      public Int32 m_build;
      public Int32 m_terminal_type;

      /// <summary>
      /// Each repository path is marshalled as a fixed 260-character ANSI buffer inside the struct.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public String m_repository1;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public String m_repository2;

    }

    private static Thread m_thread_ftp;

    private static Int32 m_current_client;
    private static Int32 m_current_build;

    private static String m_connection_string;

    private static String m_repository1;
    private static String m_repository2;

    private static Int32 m_new_client;
    private static Int32 m_new_build;
    private static String m_new_version;

    public static void Init(Bralavia.Constants.Legacy.ENUM_TSV_PACKET PacketType, Int32 CurrentClient, Int32 CurrentBuild)
    {
      Init(PacketType, CurrentClient, CurrentBuild, WGDB.ConnectionString());
    }

    public static void Init(Bralavia.Constants.Legacy.ENUM_TSV_PACKET PacketType, Int32 CurrentClient, Int32 CurrentBuild, String ConnectionString)
    {
      m_repository1 = "";
      m_repository2 = "";
      m_new_client = 0;
      m_new_build = 0;
      m_new_version = "";

      SqlConnectionStringBuilder _sql_conn_str_builder;
      _sql_conn_str_builder = new SqlConnectionStringBuilder(ConnectionString);
      // Appends " (FTP)" to the application name, so connections opened by this polling thread
      // carry a distinct name on the server.
      _sql_conn_str_builder.ApplicationName = _sql_conn_str_builder.ApplicationName + " (FTP)";
      m_connection_string = _sql_conn_str_builder.ConnectionString;

      m_packet_type = PacketType;
      m_current_client = CurrentClient;
      m_current_build = CurrentBuild;

      m_thread_ftp = new Thread(FtpVersionsThread);
      m_thread_ftp.Name = "FtpVersions";
      // A background thread, so it does not keep the process alive.
      m_thread_ftp.IsBackground = true;
      m_thread_ftp.Start();
    }

    private static void FtpVersionsThread()
    {
      Random _rnd;
      Int32 _wait_ms;
      NewVersionEvent _event_arg;
      _rnd = new Random(Tools.GetTickCount());
      // The first check comes after 30 seconds. Later waits are random in [60000, 120000) ms,
      // since Next excludes its upper bound.
      _wait_ms = 30000;

      // If version is detected, notify the event handler of the detection, then wait until the event handler invokes our program or aborts it.
      while (true)
      {
        Thread.Sleep(_wait_ms);
        _wait_ms = _rnd.Next(60000, 120000);

        // Nothing is checked while the shared connection is not open, even though the check itself
        // opens its own connection.
        if (WGDB.ConnectionState != ConnectionState.Open)
        {
          continue;
        }
        if (!NewVersionIsAvailable())
        {
          continue;
        }

        if (OnNewVersionDetected != null)
        {
          _event_arg = new NewVersionEvent();
          _event_arg.version = m_new_version;
          // Informational only; the value set here is not read back.
          _event_arg.notification_period = 60000;
          OnNewVersionDetected(_event_arg);
        }

        // Only a successful download leaves this loop; a failed one retries after the next random
        // wait.
        if (GetVersionFromFtp())
        {
          break;
        }

        //fails to put version in folder, next try in 1 to 2 minutes
      }

      // Download OK, now notify the event recipient of the result until the event recipient notify us that the hour has come :)
      while (true)
      {
        _wait_ms = 300000; //5min
        // Notify client app of new version downloaded
        if (OnNewVersionAvailable != null)
        {
          _event_arg = new NewVersionEvent();
          _event_arg.version = m_new_version;
          _event_arg.notification_period = _wait_ms;
          OnNewVersionAvailable(_event_arg);
          // The handler can rewrite the version and the period, and both are kept for the next
          // notification.
          m_new_version = _event_arg.version;
          _wait_ms = _event_arg.notification_period;
        }

        // A period of 0 from the handler ends the thread. Any other value below 60000, including
        // negatives, is raised to 60000.
        if (_wait_ms == 0)
        {
          break;
        }
        _wait_ms = Math.Max(60000, _wait_ms);

        Thread.Sleep(_wait_ms);
      }
    } // FtpVersionsThread

    private static Boolean NewVersionIsAvailable()
    {
      StringBuilder _sb;
      Int16 _db_client;
      Int16 _db_build;

      _db_client = 0;
      _db_build = 0;

      m_repository1 = "";
      m_repository2 = "";

      // Check versions
      try
      {
        using (SqlConnection _db_trx_con = new SqlConnection(m_connection_string))
        {
          _db_trx_con.Open();

          using (SqlTransaction _db_trx = _db_trx_con.BeginTransaction())
          {
            // Get newest client and build from db
            _sb = new StringBuilder();
            // One batch returns two result sets: first the most recently inserted version for this
            // terminal type, then the non-blank Location1 and Location2 values.
            _sb.AppendLine("  SELECT   TOP 1 TSV_CLIENT_ID, TSV_BUILD_ID");
            _sb.AppendLine("    FROM   TERMINAL_SOFTWARE_VERSIONS");
            _sb.AppendLine("   WHERE   TSV_TERMINAL_TYPE = @pTerminalType");
            _sb.AppendLine("ORDER BY   TSV_INSERTION_DATE DESC");
            _sb.AppendLine();
            _sb.AppendLine("  SELECT   GP_KEY_VALUE");
            _sb.AppendLine("    FROM   GENERAL_PARAMS");
            _sb.AppendLine("   WHERE   GP_GROUP_KEY   = 'Software.Download'");
            _sb.AppendLine("     AND   GP_SUBJECT_KEY IN ('Location1', 'Location2')");
            _sb.AppendLine("     AND   LEN(LTRIM(RTRIM(GP_KEY_VALUE))) > 0");
            // Ordering by subject key reads Location1 before Location2 when both exist; if only
            // Location2 exists, it is read into m_repository1.
            _sb.AppendLine("ORDER BY GP_SUBJECT_KEY");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx_con, _db_trx))
            {
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = m_packet_type;
              using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
              {
                if (_sql_reader.Read())
                {
                  // GetInt16 requires the version columns to be smallint; when there is no row,
                  // both stay at 0.
                  _db_client = _sql_reader.GetInt16(0);
                  _db_build = _sql_reader.GetInt16(1);
                }
                if (_sql_reader.NextResult())
                {
                  if (_sql_reader.Read())
                  {
                    m_repository1 = _sql_reader.GetString(0);
                  }
                  if (_sql_reader.Read())
                  {
                    m_repository2 = _sql_reader.GetString(0);
                  }
                }
                _sql_reader.Close();
              }
            }
          } // using Transaction
        } // using ConnectionString

        // A client and build of 0 and 0 is treated as "no version", which matches the values left
        // when the first result set is empty.
        if (_db_client == 0 && _db_build == 0)
        {
          // No versions in the db
          return false;
        }

        if (_db_client == m_current_client && _db_build == m_current_build)
        {
          // Same versions as currently running
          return false;
        }

        // Save new version data
        m_new_client = _db_client;
        m_new_build = _db_build;
        // Zero-padded; for example, client 3 and build 45 give "03.045".
        m_new_version = m_new_client.ToString("00") + "." + m_new_build.ToString("000");

        // At least one repository is needed; a lone Location2 is moved into the first slot, so on
        // this path the native call receives it as repository1.
        if (String.IsNullOrEmpty(m_repository1))
        {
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
        // Errors are logged and reported as no new version, so the thread checks again on its next
        // cycle.
        Log.Exception(_ex);
      }

      return false;
    } // NewVersionIsAvailable

    private static Boolean GetVersionFromFtp()
    {
      TYPE_FTP_SOFT_PARAMS _params;
      int _result;

      _params = new TYPE_FTP_SOFT_PARAMS();
      _params.m_control_block = Marshal.SizeOf(typeof(TYPE_FTP_SOFT_PARAMS));
      _params.m_client_id = m_new_client;
      _params.m_build = m_new_build;
      _params.m_terminal_type = (Int32)m_packet_type;

      _params.m_repository1 = m_repository1;
      _params.m_repository2 = m_repository2;

      // A non-zero result counts as a failed download.
      _result = Common_ProcessFtpSoft(ref _params);

      if (_result != 0)
      {
        // Error downloading new version
        return false;
      }

      return true;
    } // GetVersionFromFtp

  } // FtpVersions
}
