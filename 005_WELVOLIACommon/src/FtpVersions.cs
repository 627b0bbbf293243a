using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace WELVOLIA.Common
{  
  /// <summary>
  /// Watches the database for a newer software version of one terminal type on a background thread,
  /// downloads it through the native library, then keeps notifying subscribers until a handler sets
  /// the period to zero.
  /// </summary>
  public static class FtpVersions 
  {
    /// <summary>
    /// Passed by reference to handlers; OnNewVersionAvailable handlers may change both fields, and
    /// the thread reads them back after each call.
    /// </summary>
    public class NewVersionEvent                             
    {
      public String  version;
      public Int32   notification_period;
    }
    
    public delegate      void                       NewVersionAvailableDelegate          (NewVersionEvent VersionEvent);
    
#region NativeFunctionsLink

    /// <summary>
    /// Pack = 1 and the fixed 260-character ANSI strings fix the byte layout the native
    /// Common_ProcessFtpSoft reads; changing field order, type or size changes that layout.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    private struct TYPE_FTP_SOFT_PARAMS
    {
      public Int32                                    m_control_block;
      public Int32                                    m_client_id;
      public Int32                                    m_build;
      public Int32                                    m_terminal_type;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public String                                   m_repository1;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public String                                   m_repository2;
    }

    /// <summary>
    /// Blocks until the native download finishes; a nonzero result makes the polling loop try
    /// again.
    /// </summary>
    [DllImport("CommonBase", EntryPoint = "Common_ProcessFtpSoft")]
    private static extern Int32 Common_ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS pFtpParameters);

#endregion

#region Globals

    private static Thread                             m_thread_ftp;
    private static ENUM_TSV_PACKET                    m_packet_type = ENUM_TSV_PACKET.TSV_PACKET_NOT_SET;

    private static Int32                              m_current_client = 0;
    private static Int32                              m_current_build = 0;

    private static String                             m_connection_string;

    private static String                             m_repository1;
    private static String                             m_repository2;

    /// <summary>
    /// Written only by the polling thread: set by NewVersionIsAvailable and read by
    /// GetVersionFromFtp on the next step.
    /// </summary>
    private static Int32                              m_new_client;
    private static Int32                              m_new_build;
    private static String                             m_new_version;

    public static event NewVersionAvailableDelegate   OnNewVersionAvailable;
    public static event NewVersionAvailableDelegate   OnNewVersionDetected;

#endregion

#region Public Functions

    //------------------------------------------------------------------------------
    // PURPOSE: Init procedure for the 'Ftp Versions' module.
    //
    //  PARAMS:
    //      - INPUT:
    //          - PacketType    : terminal type whose software versions are polled.
    //          - CurrentClient : client number of the current software version in use.
    //          - CurrentBuild  : build number of the current software version in use.
    //      - OUTPUT: None
    //
    // RETURNS: None
    // 
    public static void Init (ENUM_TSV_PACKET PacketType, Int32 CurrentClient, Int32 CurrentBuild)
    {
      Init (PacketType, CurrentClient, CurrentBuild, WGDB.ConnectionString());
    }

    /// <summary>
    /// Calling Init again starts a second polling thread alongside the first, because nothing
    /// checks m_thread_ftp.
    /// </summary>
    public static void Init (ENUM_TSV_PACKET PacketType, Int32 CurrentClient, Int32 CurrentBuild, String ConnectionString)
    {
      // Pending-version state is reset before the thread starts, so the first poll always begins
      // from empty values.
      m_repository1 = "";
      m_repository2 = "";
      m_new_client  = 0;
      m_new_build   = 0;
      m_new_version = "";

      SqlConnectionStringBuilder _sql_conn_str;

      _sql_conn_str = new SqlConnectionStringBuilder (ConnectionString);
      // The " (FTP)" suffix marks this module's sessions on the server; for example "Svc" becomes
      // "Svc (FTP)".
      _sql_conn_str.ApplicationName = _sql_conn_str.ApplicationName + " (FTP)";

      m_connection_string = _sql_conn_str.ConnectionString;

      m_packet_type     = PacketType;
      m_current_client  = CurrentClient;
      m_current_build   = CurrentBuild;

      m_thread_ftp = new Thread (FtpVersionsThread);
      m_thread_ftp.Name = "FtpVersions";
      m_thread_ftp.IsBackground = true;
      m_thread_ftp.Start ();
    }

#endregion

#region ThreadFunctions

    //------------------------------------------------------------------------------
    // PURPOSE: Polls the 'terminal_software_versions' table until a new 
    //          software version is available.
    // 
    private static void FtpVersionsThread ()
    {
      Int32   _sleep_time;
      Random  _random;

      // Initialize the random generator with a distinct seed
      _random = new Random (Misc.GetTickCount ());

      // First, let's just sleep!
      Thread.Sleep (30000);

      // Stops only once a download succeeds; until then, every poll that finds a new version
      // raises OnNewVersionDetected again.
      while (true)
      {
        if (NewVersionIsAvailable ())
        {
          if (OnNewVersionDetected != null)
          {
            NewVersionEvent NewVersionDetected;

            NewVersionDetected = new NewVersionEvent();
            NewVersionDetected.version = m_new_version;
            // Fixed at 60000 ms; whatever the handler writes back into this event is not read.
            NewVersionDetected.notification_period = 60000;

            OnNewVersionDetected.Invoke(NewVersionDetected);
          }

          if (GetVersionFromFtp())
          {
            break;
          }
        }

        // The random 60-120 s wait spreads the polls of many terminals over time.
        Thread.Sleep (_random.Next (60000, 120000));
      }

      // Event Notification
      while (true)
      {
        // Reset on every pass, so a handler has to return its chosen period each time it is
        // called.
        _sleep_time = 300000;   // Default notification interval = 5 minutes
        
        // Do Notification
        if (OnNewVersionAvailable != null)
        {
          NewVersionEvent  _new_version;

          _new_version = new NewVersionEvent ();
          _new_version.version             = m_new_version;
          _new_version.notification_period = _sleep_time;

          OnNewVersionAvailable.Invoke(_new_version);

          // Handlers can change the reported version text and the period; a period of 0 ends the
          // thread.
          m_new_version  = _new_version.version;
          _sleep_time    = _new_version.notification_period;
        }

        // Sleep while waiting for next notification
        if (_sleep_time == 0)
          break;
        
        // Any period between 1 and 59999 ms, and any negative one, is raised to 60000 ms; for
        // example 5000 becomes 60000.
        _sleep_time = Math.Max (60000, _sleep_time);  // Minimun sleep time 1 minute
        Thread.Sleep (_sleep_time);
      }

    }

    //------------------------------------------------------------------------------
    // PURPOSE: Checks if a new version is available.
    //  
    //  PARAMS:
    //      - INPUT: None
    //      - OUTPUT: None
    //
    // RETURNS: True if a new version is available, false otherwise
    // 
    private static Boolean NewVersionIsAvailable ()
    {
      // DB
      Int16   _client_id;
      // TSV_CLIENT_ID and TSV_BUILD_ID are read with GetInt16, so those columns need to be
      // smallint.
      Int16   _build;

      _client_id = 0;
      _build     = 0;

      // Cleared on every poll so repositories from an earlier poll are never carried over.
      m_repository1 = "";
      m_repository2 = "";

      try
      {
        using (SqlConnection _db_trx = new SqlConnection (m_connection_string))
        {
          _db_trx.Open ();
          using ( SqlTransaction _trx = _db_trx.BeginTransaction () )
          {
            StringBuilder _sql_sb;
            _sql_sb = new StringBuilder ();

            // One batch returns two result sets: the newest version row for the terminal type,
            // then the non-blank download locations ordered by subject key (Location1 before
            // Location2).
            _sql_sb.AppendLine ("  SELECT   TOP 1 TSV_CLIENT_ID, TSV_BUILD_ID");
            _sql_sb.AppendLine ("    FROM   TERMINAL_SOFTWARE_VERSIONS");
            _sql_sb.AppendLine ("   WHERE   TSV_TERMINAL_TYPE = @pTerminalType");
            _sql_sb.AppendLine ("ORDER BY   TSV_INSERTION_DATE DESC");
            _sql_sb.AppendLine ();
            
            _sql_sb.AppendLine ("  SELECT   GP_KEY_VALUE");
            _sql_sb.AppendLine ("    FROM   GENERAL_PARAMS");
            _sql_sb.AppendLine ("   WHERE   GP_GROUP_KEY   = 'Software.Download'");
            _sql_sb.AppendLine ("     AND   GP_SUBJECT_KEY IN ('Location1', 'Location2')");
            _sql_sb.AppendLine ("     AND   LEN(LTRIM(RTRIM(GP_KEY_VALUE))) > 0");
            _sql_sb.AppendLine ("ORDER BY GP_SUBJECT_KEY");

            using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx, _trx))
            {
              _sql_cmd.Parameters.Add ("@pTerminalType",              SqlDbType.Int).Value        = m_packet_type;

              using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
              {
                if (_sql_reader.Read())
                {
                  _client_id = _sql_reader.GetInt16(0);
                  _build     = _sql_reader.GetInt16(1);
                }

                if (_sql_reader.NextResult ())
                {
                  // When only one location is set it lands in m_repository1, whichever subject key
                  // it came from.
                  if (_sql_reader.Read ())
                  {
                    m_repository1 = _sql_reader.GetString (0);
                  }

                  if (_sql_reader.Read ())
                  {
                    m_repository2 = _sql_reader.GetString (0);
                  }
                }

                _sql_reader.Close();
              } // using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())

            } // using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx, _trx))

          } // using ( SqlTransaction _trx = _db_trx.BeginTransaction () )
        } // using (SqlConnection _db_trx = new SqlConnection (m_connection_string))

        // There is no new version available.
        if (_client_id == 0 && _build == 0)
        {
          // A 0/0 result means no version row exists for this terminal type.
          return false;
        }

        // Any change from the running version counts as new, including an older build.
        if (_client_id == m_current_client && _build == m_current_build)
        {
          return false;
        }
        
        m_new_client  = _client_id;
        m_new_build   = _build;

        // True if any new version is available, different to the current one.
        m_new_version = m_new_client.ToString ("00") + "." + m_new_build.ToString ("000");
        // At least one repository is needed; when only the second is set it becomes the first, so
        // the native call always gets a filled m_repository1.
        if (String.IsNullOrEmpty (m_repository1))
        {
          if (String.IsNullOrEmpty (m_repository2))
          {
            // The version was found but has nowhere to be downloaded from, so the thread keeps
            // polling.
            return false;
          }

          m_repository1 = m_repository2;
          m_repository2 = "";
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Database errors are logged and count as "no new version", so the thread carries on
        // polling.
        Log.Exception(_ex);
      }

      return false;
    } // NewVersionIsAvailable

    //------------------------------------------------------------------------------
    // PURPOSE: Downloads the new version from the configured repositories.
    // 
    //  PARAMS:
    //      - INPUT: None
    //      - OUTPUT: None
    //
    // RETURNS: True if the new version has been processed, false otherwise
    // 
    private static Boolean GetVersionFromFtp ()
    {
      TYPE_FTP_SOFT_PARAMS FtpSoftParams;

      FtpSoftParams = new TYPE_FTP_SOFT_PARAMS ();

      // The native side receives the struct's own marshalled size in the first field.
      FtpSoftParams.m_control_block = Marshal.SizeOf (typeof (TYPE_FTP_SOFT_PARAMS));
      FtpSoftParams.m_client_id     = m_new_client;
      FtpSoftParams.m_build         = m_new_build;

      FtpSoftParams.m_terminal_type = (Int32) m_packet_type;
      FtpSoftParams.m_repository1   = m_repository1;
      FtpSoftParams.m_repository2   = m_repository2;

      // This function is a blocking function. Potentially this 
      // function could take eternaly, given that the client can't work without the 
      // software version an infinite loop is needed.
      if (Common_ProcessFtpSoft (ref FtpSoftParams) != 0)
      {
        return false;
      }
      else
      {
        return true;
      }
    }

#endregion
    
  } // CLASS FtpVersions
} // WELVOLIA.Common
