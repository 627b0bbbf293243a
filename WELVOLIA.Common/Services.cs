/*
 * Data access for the SERVICES table, which holds one row per protocol and machine with a status,
 * an IP address, a version and a last-access time. Every database method runs on the caller's
 * transaction and connection and leaves the commit or rollback to the caller. Errors are caught
 * and logged and come back as false, 0 or an empty string instead of exceptions. The status
 * strings UNKNOWN, STANDBY and RUNNING are the states used for election. SVC_LAST_ACCESS, compared
 * with SERVICE_TIMEOUT, decides whether a row still counts as alive. The static timing fields set
 * the polling periods used by ServiceStatus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web.Services.Protocols;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Utilities;
using Bralavia.Constants;
using Bralavia.Enums;
using System.Threading;
using System.Security;
using System.Diagnostics;
using System.Management;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class Services
  {
    /// <summary>
    /// IsAValidIP treats this address as having no address, the same as null or empty.
    /// </summary>
    private const String EMPTY_IP = "0.0.0.0";

    /// <summary>
    /// These are mutable statics, read by ServiceStatus on each loop pass.
    /// </summary>
    public static Int32 CHECK_TIMEOUT = 5000;               // (Miliseconds).
    public static Int32 CHECK_RUNNING = 3000;               // (Miliseconds).

    /// <summary>
    /// Heartbeats every 3 to 5 seconds fit many times into 30 seconds, so a row only becomes stale
    /// after several missed beats.
    /// </summary>
    public static Int32 SERVICE_TIMEOUT = 30;               // (Seconds).

    /// <summary>
    /// Sets how many lock-and-recount attempts DB_CheckLivingService makes before it reports
    /// another RUNNING machine.
    /// </summary>
    public static Int32 NUMBER_OF_RETRIES = 3;              // Random Retries.

    /// <summary>
    /// Mirrors the last status that DB_UpdateService wrote successfully for this process.
    /// RunningService reads it to skip its heartbeat while stopping.
    /// </summary>
    public static String m_status = "UNKNOWN";

    /// <summary>
    /// Returns true only when exactly one row was inserted. Any exception is swallowed and yields
    /// false. The row is keyed by protocol and this machine's name.
    /// </summary>
    public static Boolean DB_InsertService(String Protocol, String ServiceIpAddress, String Status, String ServiceVersion, SqlTransaction Trx)
    {
      SqlCommand _cmd;

      _cmd = new SqlCommand("INSERT INTO SERVICES "
                          + "                  (SVC_IP_ADDRESS "
                          + "                 , SVC_LAST_ACCESS "
                          + "                 , SVC_STATUS "
                          + "                 , SVC_PROTOCOL "
                          + "                 , SVC_MACHINE) "
                          + "            VALUES (@p1, GETDATE(), @p2 ,@p3, @p4) ");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;

      _cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value = ServiceIpAddress;
      _cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_STATUS").Value = Status;
      _cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = Environment.MachineName;

      try
      {
        if (_cmd.ExecuteNonQuery() == 1)
        {
          return true;
        }
      }
      catch
      {
      }

      return false;
    } // DB_InsertService

    /// <summary>
    /// Returns false when no other machine is RUNNING, or when a locked recount finds none. It
    /// returns true only if every retry still sees one.
    /// </summary>
    public static Boolean DB_CheckLivingService(String Protocol, SqlTransaction Trx)
    {
      Random _rc;
      String _machine;
      Int32 _number;

      _rc = new Random();
      _machine = Environment.MachineName;
      _number = DB_GetRunningsButMe(_machine, Protocol, Trx);
      if (_number > 0)
      {
        for (int _i = 0; _i < NUMBER_OF_RETRIES; _i++)
        {
          // A random pause of 0 to 1999 ms keeps machines that are checking at the same time from
          // retrying in step.
          Thread.Sleep(_rc.Next(2000));

          // If The service is locked and the number of running services is 0, fine. Else wait...
          if (DB_LockServices(Protocol, Trx))
          {
            if (DB_GetRunningsButMe(_machine, Protocol, Trx) == 0)
            {
              return false;
            }
          }
        }

        return true;
      }

      return false;
    } // DB_CheckLivingService

    /// <summary>
    /// Matches this machine's row for the protocol. It returns true only when exactly one row
    /// changed, and InitService relies on that to decide whether to insert.
    /// </summary>
    public static Boolean DB_UpdateService(String Protocol, String ServiceIpAddress, String Status, String ServiceVersion, SqlTransaction Trx)
    {
      SqlCommand _cmd;

      _cmd = new SqlCommand("UPDATE   SERVICES "
                          + "   SET   SVC_IP_ADDRESS     = @p1 "
                          + "       , SVC_LAST_ACCESS    = GETDATE() "
                          + "       , SVC_STATUS         = @p2 "
                          + "       , SVC_VERSION        = @p5 "
                          + " WHERE   SVC_PROTOCOL       = @p3 "
                          + "   AND   SVC_MACHINE        = @p4 ");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;

      _cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value = ServiceIpAddress;
      _cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_STATUS").Value = Status;
      _cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = Environment.MachineName;
      _cmd.Parameters.Add("@p5", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value = ServiceVersion;

      try
      {
        if (_cmd.ExecuteNonQuery() == 1)
        {
          // m_status changes only after a successful one-row update, so a failed write leaves the
          // cached status and the log unchanged.
          if (Services.m_status != Status)
          {
            Log.Message(Environment.MachineName + "\\\\" + Protocol + " service status changed: " + Services.m_status + " --> " + Status);
            Services.m_status = Status;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateService

    /// <summary>
    /// The update sets SVC_STATUS to itself. Its only effect is to take write locks on all of the
    /// protocol's rows, which are held until the caller's transaction ends. It returns false when
    /// the statement fails; an SqlException with Number -2 is a command timeout.
    /// </summary>
    public static Boolean DB_LockServices(String Protocol, SqlTransaction Trx)
    {
      SqlCommand _cmd;

      _cmd = new SqlCommand("UPDATE   SERVICES "
                          + "   SET   SVC_STATUS         = SVC_STATUS "
                          + " WHERE   SVC_PROTOCOL       = @p3 ");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;

      _cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;

      try
      {
        _cmd.ExecuteNonQuery();

        return true;
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number == -2)
        {
          Log.Warning(" *** Sql Database Timeout: Locking services ...");
        }
        else
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_LockServices

    /// <summary>
    /// Sets other machines' rows to UNKNOWN when they are not already UNKNOWN and have been silent
    /// longer than SERVICE_TIMEOUT seconds. With 30, a row last touched 31 s ago is reset and one
    /// touched 30 s ago is not. This machine's own row is never touched.
    /// </summary>
    public static void DB_UpdateTimeOuts(String Protocol, SqlTransaction Trx)
    {
      SqlCommand _cmd;

      _cmd = new SqlCommand("UPDATE   SERVICES "
                          + "   SET   SVC_LAST_ACCESS          = GETDATE() "
                          + "       , SVC_STATUS            = 'UNKNOWN' "
                          + " WHERE   SVC_PROTOCOL          = @p1 "
                          + "   AND  ( SVC_STATUS <> 'UNKNOWN' ) "
                          + "   AND  ( (DATEDIFF(SECOND,SVC_LAST_ACCESS,GETDATE())) > @p2) "
                          + "   AND   SVC_MACHINE <> @p3 ");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;

      _cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _cmd.Parameters.Add("@p2", SqlDbType.Int, 8).Value = SERVICE_TIMEOUT;
      _cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = Environment.MachineName;

      // The short command timeout keeps a blocked update from stalling the heartbeat. Timeouts are
      // ignored silently, and other SQL errors are logged.
      _cmd.CommandTimeout = 5;

      try
      {
        _cmd.ExecuteNonQuery();
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // DB_UpdateTimeOuts

    /// <summary>
    /// Counts RUNNING rows for the protocol on all machines, this one included. An error also
    /// yields 0, the same value as when none are running.
    /// </summary>
    public static Int32 DB_GetRunnings(String Protocol, SqlTransaction Trx)
    {
      SqlCommand _cmd;
      Int32 _num_running;

      _num_running = 0;
      _cmd = new SqlCommand("SELECT COUNT(SVC_STATUS) "
                          + "  FROM SERVICES "
                          + " WHERE SVC_STATUS = 'RUNNING' "
                          + "   AND SVC_PROTOCOL = @p1");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;
      _cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;

      try
      {
        _num_running = (Int32)_cmd.ExecuteScalar();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _num_running;
    } // DB_GetRunnings

    /// <summary>
    /// Same count as DB_GetRunnings, but excluding Machine's own row.
    /// </summary>
    public static Int32 DB_GetRunningsButMe(String Machine, String Protocol, SqlTransaction Trx)
    {
      SqlCommand _cmd;
      Int32 _num_running;

      _num_running = 0;
      _cmd = new SqlCommand("SELECT COUNT(SVC_STATUS) "
                          + "  FROM SERVICES "
                          + " WHERE SVC_STATUS = 'RUNNING' "
                          + "   AND SVC_PROTOCOL = @p1"
                          + "   AND SVC_MACHINE <> @p2");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;
      _cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = Machine;

      try
      {
        _num_running = (Int32)_cmd.ExecuteScalar();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _num_running;
    } // DB_GetRunningsButMe

    /// <summary>
    /// Returns this machine's status for the protocol, or an empty string when there is no row or
    /// an error occurs. On a timeout (Number -2) it returns "RUNNING" at once, without closing the
    /// reader.
    /// </summary>
    public static String DB_GetStatus(String Protocol, SqlTransaction Trx)
    {
      String _status;
      SqlCommand _cmd;
      SqlDataReader _reader;
      String _machine;

      _status = "";
      _reader = null;
      _machine = Environment.MachineName;

      _cmd = new SqlCommand("SELECT SVC_STATUS "
                          + " FROM SERVICES "
                          + " WHERE SVC_PROTOCOL  = @p1" 
                          + "   AND SVC_MACHINE   = @p2");
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;
      _cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = _machine;

      try
      {
        _reader = _cmd.ExecuteReader();
        if (_reader.Read())
        {
          // A NULL status fails this cast, which the general catch logs, and the result stays an
          // empty string.
          _status = (String)_reader.GetValue(0);
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number == -2)
        {
          Log.Warning(" *** Sql Database Timeout. Return Status RUNNING.");

          return "RUNNING";
        }
        else
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      if (_reader != null)
      {
        _reader.Close();
      }
      _reader = null;

      return _status;
    } // DB_GetStatus

    /// <summary>
    /// Return machine name of principal service system.
    /// </summary>
    public static String DB_GetPrincipalService (String Protocol, SqlTransaction Trx)
    {

      try
      {

        StringBuilder _sb;
        _sb = new StringBuilder ();
        // The batch first looks for a live RUNNING row whose machine name equals the SQL Server's
        // own SERVERNAME. If there is none, it takes the alphabetically first live RUNNING
        // machine. "Live" means the row was touched within SERVICE_TIMEOUT seconds.
        _sb.AppendLine ("DECLARE @Primary     NVARCHAR(50)");
        _sb.AppendLine ();
        _sb.AppendLine ("SELECT   TOP 1 @Primary = SVC_MACHINE ");
        _sb.AppendLine ("  FROM   SERVICES");
        _sb.AppendLine (" WHERE   SVC_PROTOCOL = @Protocol");
        _sb.AppendLine ("   AND   SVC_STATUS   = 'RUNNING'");
        _sb.AppendLine ("   AND   SVC_MACHINE  = ServerProperty ('SERVERNAME')");
        _sb.AppendLine ("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout");
        _sb.AppendLine (" ORDER BY SVC_MACHINE ASC");
        _sb.AppendLine ();
        _sb.AppendLine ("IF @Primary IS NULL ");
        _sb.AppendLine ("SELECT   TOP 1 @Primary = SVC_MACHINE ");
        _sb.AppendLine ("  FROM   SERVICES");
        _sb.AppendLine (" WHERE   SVC_PROTOCOL = @Protocol");
        _sb.AppendLine ("   AND   SVC_STATUS   = 'RUNNING'");
        _sb.AppendLine ("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout");
        _sb.AppendLine (" ORDER BY SVC_MACHINE ASC");
        _sb.AppendLine ();
        _sb.AppendLine ("SELECT @Primary");

        using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@Protocol", SqlDbType.NVarChar, 50).Value = Protocol;
          _cmd.Parameters.Add ("@Timeout", SqlDbType.Int).Value = SERVICE_TIMEOUT;

          object _primary;

          _primary = _cmd.ExecuteScalar ();

          // When no row matches, @Primary stays NULL and the scalar comes back as DBNull, which
          // becomes an empty string here.
          if (_primary == null || _primary is DBNull)
          {
            return String.Empty;
          }

          return (String) _primary;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return String.Empty;

    } // DB_GetPrincipalService

    //------------------------------------------------------------------------------
    // PURPOSE : Indicates weather is principal instance or not. 
    // PARAMS :
    //       - INPUT : protocol 
    //
    // RETURNS :
    //      - True: is Principal.
    //      - False: is not.
    //
    public static Boolean IsPrincipal (String Protocol)
    {
      // The result comes entirely from ServicePricipal.WaitIsPrincipal.
      return ServicePricipal.WaitIsPrincipal (Protocol);

    } // IsPrincipal

    /// <summary>
    /// Returns list of running services for particular protocol.
    /// </summary>
    public static Boolean DB_GetRunningServices (String Protocol, SqlTransaction Trx, out List<String> RunningServices)
    {
      // The list is assigned before anything can fail, so callers always get a non-null list,
      // which is empty whenever the method returns false.
      RunningServices = new List<String>();

      try
      {
        StringBuilder _sql_sb;
        
        _sql_sb = new StringBuilder();

        // Both branches select live RUNNING rows, split by whether the machine is the SQL Server
        // host. UNION also removes duplicate (machine, IP) pairs.
        _sql_sb.AppendLine("SELECT   SVC_MACHINE, SVC_IP_ADDRESS                                ");
        _sql_sb.AppendLine("  FROM   SERVICES                                                   ");
        _sql_sb.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol                                   ");
        _sql_sb.AppendLine("   AND   SVC_STATUS   = 'RUNNING'                                   ");
        _sql_sb.AppendLine("   AND   SVC_MACHINE  = ServerProperty ('SERVERNAME')               ");
        _sql_sb.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout  ");
        _sql_sb.AppendLine();
        _sql_sb.AppendLine("   UNION                                                            ");
        _sql_sb.AppendLine();
        _sql_sb.AppendLine("SELECT   SVC_MACHINE, SVC_IP_ADDRESS                                ");
        _sql_sb.AppendLine("  FROM   SERVICES                                                   ");
        _sql_sb.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol                                   ");
        _sql_sb.AppendLine("   AND   SVC_STATUS   = 'RUNNING'                                   ");
        _sql_sb.AppendLine("   AND   SVC_MACHINE  <> ServerProperty ('SERVERNAME')              ");
        _sql_sb.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 50).Value = Protocol;
          _sql_cmd.Parameters.Add("@Timeout", SqlDbType.Int).Value = SERVICE_TIMEOUT;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // No rows returns false, the same value as an error.
            if (!_sql_reader.HasRows)
            {
              return false;
            }
            else
            {
              String _ip_address;

              while (_sql_reader.Read())
              {
                _ip_address = _sql_reader.IsDBNull(1) ? null : _sql_reader.GetString(1);
                if (!IsAValidIP(_ip_address))
                {
                  // If IP is null or 0.0.0.0 then add MACHINE NAME
                  _ip_address = _sql_reader.GetString(0);
                }
                RunningServices.Add(_ip_address);
              }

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
    } // DB_GetRunningServices

    /// <summary>
    /// Checks IP to avoid possible invalid values
    /// </summary>
    private static Boolean IsAValidIP(String IP)
    {
      if (String.IsNullOrEmpty(IP))
      {
        return false;
      }

      if (IP.Equals(EMPTY_IP))
      {
        return false;
      }

      return true;
    } //IsAValidIP

  } // Services
}
