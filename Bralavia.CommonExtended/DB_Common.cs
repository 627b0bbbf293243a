/*
 * Keeps one SERVICES row per protocol and machine as a heartbeat, and uses those rows to choose
 * which machine runs a protocol actively while the others stand by. Services holds the single SQL
 * steps, and each one runs inside a transaction the caller supplies. ServiceStatus opens the
 * connections and transactions and drives those steps. InitService registers the row as UNKNOWN
 * (update, else insert), then either marks it RUNNING at once or polls in STANDBY until it can
 * claim RUNNING under a row lock. RunningService then refreshes RUNNING at random intervals,
 * periodically demotes stale peers, and with Restart exits the process when this row is no longer
 * the sole RUNNING one. The static Services.m_status holds the last status this process wrote and
 * is shared by every caller in the process.
 */
namespace Bralavia.CommonExtended
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Data;
  using System.Data.SqlClient;
  using System.Threading;
  using WELVOLIA.Common;
  using System.Diagnostics;
  using System.Management;
  using Bralavia.Database;
  using Bralavia.Logger;
  
    public class Services
    {
      /// <summary>
      /// Address that IsAValidIP treats as no address, so DB_GetRunningServices falls back to the
      /// machine name for it.
      /// </summary>
      private const string EMPTY_IP = "0.0.0.0";
        
      /// <summary>
      /// Milliseconds between standby polls in InitService; the first poll happens immediately.
      /// </summary>
      public static Int32 CHECK_TIMEOUT = 5000;
      /// <summary>
      /// Default minimum heartbeat interval in milliseconds for RunningService when no general
      /// parameter overrides it; the default maximum is twice this value.
      /// </summary>
      public static Int32 CHECK_RUNNING = 3000;
      /// <summary>
      /// Staleness limit in seconds on SVC_LAST_ACCESS: DB_UpdateTimeOuts demotes other machines'
      /// rows older than this, and the principal and running-service queries ignore such rows.
      /// </summary>
      public static Int32 SERVICE_TIMEOUT = 30;
      /// <summary>
      /// Number of lock-and-recount attempts made by DB_CheckLivingService.
      /// </summary>
      public static Int32 NUMBER_OF_RETRIES = 3;
      /// <summary>
      /// Last status successfully written by DB_UpdateService in this process; it starts as
      /// UNKNOWN, so the first write of any other status is logged. RunningService reads it to stop
      /// heartbeats once it is STOPPING or STOPPED.
      /// </summary>
      public static String m_status = "UNKNOWN";

      /// <summary>
      /// Inserts this machine's row for the protocol with SVC_LAST_ACCESS set to the database
      /// server's clock; ServiceVersion is not written. Returns true only when exactly one row was
      /// inserted. Any exception is swallowed without logging and also yields false.
      /// </summary>
      public static Boolean DB_InsertService(String Protocol, String ServiceIpAddress, String Status, String ServiceVersion, SqlTransaction Trx, String MachineName = null)
      {
        SqlCommand _sql_cmd = new SqlCommand("INSERT INTO SERVICES (SVC_IP_ADDRESS, SVC_LAST_ACCESS, SVC_STATUS, SVC_PROTOCOL, SVC_MACHINE)" +
                                             " VALUES (@p1, GETDATE(), @p2 ,@p3, @p4) ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value = ServiceIpAddress;
        _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_STATUS").Value = Status;
        _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
        // A null or empty MachineName falls back to the local machine name, the same key that
        // DB_UpdateService and DB_GetStatus match on.
        _sql_cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = String.IsNullOrEmpty(MachineName) ? Environment.MachineName : MachineName;
        try
        {
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
        catch
        {

        }

        return false;
      }

      /// <summary>
      /// Returns true when another machine still appears RUNNING for the protocol after every
      /// retry. If none are running at the first count, it returns false at once. Otherwise it
      /// makes up to NUMBER_OF_RETRIES attempts: it waits, locks the protocol's rows and recounts,
      /// and returns false as soon as a locked recount finds zero. Example: with 3 retries and a
      /// peer that stays RUNNING, it sleeps up to about 6 seconds in total and then returns true.
      /// </summary>
      public static Boolean DB_CheckLivingService(String Protocol, SqlTransaction Trx)
      {
        Random _rnd = new Random();
        String _my_machine;

        _my_machine = Environment.MachineName;

        if (DB_GetRunningsButMe(_my_machine, Protocol, Trx) > 0)
        {

          // Sync retry
          for (Int32 _retries = 0; _retries < NUMBER_OF_RETRIES; _retries++)
          {
            // Random.Next(2000) gives 0 to 1999 ms, so machines checking at the same moment reach
            // the lock at different times.
            Thread.Sleep(_rnd.Next(2000));

            // A recount is taken only while the lock is held; a failed lock simply moves on to the
            // next retry.
            if (DB_LockServices(Protocol, Trx))
            {
              if (DB_GetRunningsButMe(_my_machine, Protocol, Trx) == 0)
              {
                return false;
              }
            }
          } // for 

          return true;
        } // if

        return false;
      }

      /// <summary>
      /// Refreshes this machine's row for the protocol with the IP, status, version and the
      /// server's current time. Returns true only when exactly one row matched, so an unregistered
      /// machine gets false, which InitService uses to fall back to an insert. Exceptions are
      /// logged and also return false.
      /// </summary>
      public static Boolean DB_UpdateService(String Protocol, String ServiceIpAddress, String Status, String ServiceVersion, SqlTransaction Trx, String MachineName = null)
      {
        SqlCommand _sql_cmd = new SqlCommand("UPDATE   SERVICES " +
                                             "   SET   SVC_IP_ADDRESS     = @p1 " +
                                             "       , SVC_LAST_ACCESS    = GETDATE() " +
                                             "       , SVC_STATUS         = @p2 " +
                                             "       , SVC_VERSION        = @p5  " +
                                             " WHERE   SVC_PROTOCOL       = @p3 " +
                                             "   AND   SVC_MACHINE        = @p4 ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value = ServiceIpAddress;
        _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_STATUS").Value = Status;
        _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
        _sql_cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = String.IsNullOrEmpty(MachineName) ? Environment.MachineName : MachineName;
        _sql_cmd.Parameters.Add("@p5", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value = ServiceVersion;

        try
        {
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            // m_status is a single static value, so change detection is per process, not per
            // protocol. Example: the first successful write of RUNNING logs "UNKNOWN --> RUNNING"
            // and stores RUNNING.
            if (Status != m_status)
            {
              Log.Message(Environment.MachineName + "\\\\" + Protocol + " service status changed: " + m_status + " --> " + Status);
              m_status = Status;
            }

            return true;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return false;
      }

      /// <summary>
      /// Issues a no-op update (SVC_STATUS = SVC_STATUS) on every row of the protocol, so the
      /// caller's transaction holds update locks on those rows until commit or rollback. Other
      /// callers doing the same must wait. Returns true whenever the statement completes, even if
      /// it touched zero rows. Returns false on any exception, after logging it.
      /// </summary>
      public static Boolean DB_LockServices(String Protocol, SqlTransaction Trx)
      {
        SqlCommand _sql_cmd = new SqlCommand("UPDATE   SERVICES " +
                                             "   SET   SVC_STATUS         = SVC_STATUS " +
                                             " WHERE   SVC_PROTOCOL       = @p3 ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;

        try
        {
          _sql_cmd.ExecuteNonQuery();
          return true;
        }
        catch (SqlException _sql_ex)
        {
          if (_sql_ex.Number == -2) // Command timeout
          {
            Log.Warning(" *** Sql Database Timeout: Locking services ...");
          }
          else
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString()
                              + ". " + _sql_ex.Message
                              + " *** Details: " + "\r\n"
                              + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return false;
      }

      /// <summary>
      /// Demotes other machines' rows for the protocol to UNKNOWN once their last access is more
      /// than SERVICE_TIMEOUT seconds old, and stamps them with the current time. This machine's
      /// row and rows already UNKNOWN are left alone. Example: with a 30-second timeout, a RUNNING
      /// peer last seen 45 seconds ago is demoted, while one seen 20 seconds ago is untouched.
      /// </summary>
      public static void DB_UpdateTimeOuts(String Protocol, SqlTransaction Trx)
      {
        SqlCommand _sql_cmd = new SqlCommand("UPDATE   SERVICES " +
                                             "   SET   SVC_LAST_ACCESS          = GETDATE() " +
                                             "       , SVC_STATUS            = 'UNKNOWN' " +
                                             " WHERE   SVC_PROTOCOL          = @p1 " +
                                             "   AND   SVC_STATUS   <> 'UNKNOWN' " +
                                             "   AND   (DATEDIFF(SECOND,SVC_LAST_ACCESS,GETDATE())) > @p2 " +
                                             "   AND   SVC_MACHINE <> @p3 ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
        _sql_cmd.Parameters.Add("@p2", SqlDbType.Int, 8, "").Value = SERVICE_TIMEOUT;
        _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = Environment.MachineName;

        // Five-second limit on the sweep. A timeout (number -2) is dropped silently below and only
        // other SqlExceptions are logged, so the caller goes on either way.
        _sql_cmd.CommandTimeout = 5;

        try
        {
          _sql_cmd.ExecuteNonQuery();
        }
        catch (SqlException _sql_ex)
        {
          if (_sql_ex.Number != -2) // Command timeout
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString()
                                + ". " + _sql_ex.Message
                                + " *** Details: " + "\r\n"
                                + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      /// <summary>
      /// Counts RUNNING rows for the protocol on all machines, this one included, without any
      /// staleness check. On an error it logs and returns 0, which callers read the same as none
      /// running.
      /// </summary>
      public static Int32 DB_GetRunnings(String Protocol, SqlTransaction Trx)
      {
        SqlCommand _sql_cmd;
        Int32 _num_runnings = 0;

        _sql_cmd = new SqlCommand("SELECT   COUNT(SVC_STATUS) " +
                                  "  FROM   SERVICES " +
                                  " WHERE   SVC_STATUS   = 'RUNNING' " +
                                  "   AND   SVC_PROTOCOL = @p1 ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;

        try
        {
          _num_runnings = (Int32)_sql_cmd.ExecuteScalar();
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return _num_runnings;
      }

      /// <summary>
      /// Same count as DB_GetRunnings, but excludes rows whose SVC_MACHINE equals Machine.
      /// </summary>
      public static Int32 DB_GetRunningsButMe(String Machine, String Protocol, SqlTransaction Trx)
      {
        SqlCommand _sql_cmd;
        Int32 _num_runnings = 0;

        _sql_cmd = new SqlCommand("SELECT   COUNT(SVC_STATUS) " +
                                  "  FROM   SERVICES " +
                                  " WHERE   SVC_STATUS   = 'RUNNING' " +
                                  "   AND   SVC_PROTOCOL = @p1 " +
                                  "   AND   SVC_MACHINE <> @p2 ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
        _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = Machine;

        try
        {
          _num_runnings = (Int32)_sql_cmd.ExecuteScalar();
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return _num_runnings;
      }

      /// <summary>
      /// Reads this machine's SVC_STATUS for the protocol. Returns an empty string when there is no
      /// row or after a non-timeout error. On a command timeout it returns "RUNNING", so a slow
      /// database does not trip the exit path in RunningService, which exits when this is not
      /// RUNNING.
      /// </summary>
      public static String DB_GetStatus(String Protocol, SqlTransaction Trx)
      {
        String _status;
        SqlCommand _sql_cmd;
        SqlDataReader _sql_reader = null;
        String _machine;

        _status = "";
        _machine = Environment.MachineName;

        _sql_cmd = new SqlCommand("SELECT   SVC_STATUS " +
                                  "  FROM   SERVICES " +
                                  " WHERE   SVC_PROTOCOL  = @p1 " +
                                  "   AND   SVC_MACHINE   = @p2 ");
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
        _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = _machine;

        try
        {
          _sql_reader = _sql_cmd.ExecuteReader();
          if (_sql_reader.Read())
          {
            // A NULL status would come back as DBNull and fail this cast; the general catch logs
            // that and the method returns the empty string.
            _status = (String)_sql_reader.GetValue(0);
          }
        }
        catch (SqlException _sql_ex)
        {
          if (_sql_ex.Number == -2)  // Command timeout
          {
            Log.Warning(" *** Sql Database Timeout. Return Status RUNNING.");

            return "RUNNING";
          }
          else
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString()
                              + ". " + _sql_ex.Message
                              + " *** Details: " + "\r\n"
                              + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        // Closing the reader frees the connection for the caller's next command on the same
        // transaction.
        if (_sql_reader != null)
        {
          _sql_reader.Close();
        }
        _sql_reader = null;

        return _status;
      }

      /// <summary>
      /// Chooses the principal machine among RUNNING rows for the protocol that are no older than
      /// SERVICE_TIMEOUT. A row whose SVC_MACHINE equals SQL Server's SERVERNAME property is
      /// preferred; otherwise the alphabetically first machine wins. Example: with fresh rows A and
      /// B and server name B, it returns B; if B is stale, it returns A. Returns an empty string
      /// when nothing qualifies or on an error.
      /// </summary>
      public static String DB_GetPrincipalService(String Protocol, SqlTransaction Trx)
      {
        try
        {
          StringBuilder _sb_query;
          _sb_query = new StringBuilder();

          _sb_query.AppendLine("DECLARE @Primary     NVARCHAR(50)");
          _sb_query.AppendLine();
          _sb_query.AppendLine("SELECT   TOP 1 @Primary = SVC_MACHINE ");
          _sb_query.AppendLine("  FROM   SERVICES");
          _sb_query.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol");
          _sb_query.AppendLine("   AND   SVC_STATUS   = 'RUNNING'");
          _sb_query.AppendLine("   AND   SVC_MACHINE  = ServerProperty ('SERVERNAME')");
          _sb_query.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout");
          _sb_query.AppendLine(" ORDER BY SVC_MACHINE ASC");
          _sb_query.AppendLine();
          // The second lookup runs only when the first found nothing; an assigning SELECT over no
          // rows leaves @Primary NULL.
          _sb_query.AppendLine("IF @Primary IS NULL ");
          _sb_query.AppendLine("SELECT   TOP 1 @Primary = SVC_MACHINE ");
          _sb_query.AppendLine("  FROM   SERVICES");
          _sb_query.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol");
          _sb_query.AppendLine("   AND   SVC_STATUS   = 'RUNNING'");
          _sb_query.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout");
          _sb_query.AppendLine(" ORDER BY SVC_MACHINE ASC");
          _sb_query.AppendLine();
          _sb_query.AppendLine("SELECT @Primary");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb_query.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 50).Value = Protocol;
            _sql_cmd.Parameters.Add("@Timeout", SqlDbType.Int).Value = SERVICE_TIMEOUT;

            Object obj = _sql_cmd.ExecuteScalar();
            // ExecuteScalar yields DBNull when @Primary stays NULL, and both DBNull and null map
            // to the empty string.
            if (obj == null || obj is DBNull)
            {
              return String.Empty;
            }
            else
            {
              return (String)obj;
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return String.Empty;
      }

      /// <summary>
      /// Returns whatever ServicePricipal.WaitIsPrincipal reports for the protocol.
      /// </summary>
      public static Boolean IsPrincipal(String Protocol)
      {
        return ServicePricipal.WaitIsPrincipal(Protocol);
      }

      /// <summary>
      /// Returns whatever ServicePricipal.IsPrincipal reports for the protocol.
      /// </summary>
      public static Boolean IsPrincipalNoWait(String Protocol)
      {
        return ServicePricipal.IsPrincipal(Protocol);
      }

      /// <summary>
      /// Fills RunningServices with one address per fresh RUNNING row of the protocol. The two
      /// halves split rows on and off the SQL Server's own machine. UNION drops duplicate machine
      /// and address pairs and gives no guaranteed order. Returns false when there are no rows or
      /// on an error, in which case the list may be partly filled; otherwise returns true.
      /// </summary>
      public static Boolean DB_GetRunningServices(String Protocol, SqlTransaction Trx, out List<String> RunningServices)
      {
        RunningServices = new List<String>();

        try
        {
          StringBuilder _sb_query;
          _sb_query = new StringBuilder();

          _sb_query.AppendLine("SELECT   SVC_MACHINE, SVC_IP_ADDRESS                                ");
          _sb_query.AppendLine("  FROM   SERVICES                                                   ");
          _sb_query.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol                                   ");
          _sb_query.AppendLine("   AND   SVC_STATUS   = 'RUNNING'                                   ");
          _sb_query.AppendLine("   AND   SVC_MACHINE  = ServerProperty ('SERVERNAME')               ");
          _sb_query.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout  ");
          _sb_query.AppendLine();
          _sb_query.AppendLine("   UNION                                                            ");
          _sb_query.AppendLine();
          _sb_query.AppendLine("SELECT   SVC_MACHINE, SVC_IP_ADDRESS                                ");
          _sb_query.AppendLine("  FROM   SERVICES                                                   ");
          _sb_query.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol                                   ");
          _sb_query.AppendLine("   AND   SVC_STATUS   = 'RUNNING'                                   ");
          _sb_query.AppendLine("   AND   SVC_MACHINE  <> ServerProperty ('SERVERNAME')              ");
          _sb_query.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout  ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb_query.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 50).Value = Protocol;
            _sql_cmd.Parameters.Add("@Timeout", SqlDbType.Int).Value = SERVICE_TIMEOUT;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (!_reader.HasRows)
                return false;

              while (_reader.Read())
              {
                String _ip_address;

                _ip_address = _reader.IsDBNull(1) ? null : _reader.GetString(1);

                if (!IsAValidIP(_ip_address))
                {
                  _ip_address = _reader.GetString(0);
                }

                RunningServices.Add(_ip_address);
              }              
            }

            return true;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return false;
      }
      
      /// <summary>
      /// Rejects only null, empty and EMPTY_IP; there is no format check, so any other text counts
      /// as valid.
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
      }
    }

    public class ServiceStatus
    {

      /// <summary>
      /// Registers this machine's row and returns true once this process holds RUNNING. It returns
      /// false when StopEvent fires first or an outer exception occurs. If neither the update nor
      /// the insert succeeds, it rolls back, waits 5 seconds and ends the process with exit code 0.
      /// </summary>
      public static Boolean InitService(WaitHandle StopEvent, String Protocol, String IpAddress, Boolean StandBy, String ServiceVersion)
      {
        SqlTransaction _sql_trx;
        SqlConnection _sql_conn = null;

        _sql_trx = null;
        Boolean _lead = false;

        try
        {
          //
          // Check self register
          //
          _sql_conn = WGDB.Connection(LocalPaymentSystem.GetConnectionIdentifier());
          _sql_trx = _sql_conn.BeginTransaction();
          // Update comes first, and the insert runs only when the update matched no row or failed,
          // so a restarted service reuses its existing row.
          if (!Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _sql_trx) &&
              !Services.DB_InsertService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _sql_trx))
          {
            Log.Error(" Error updating service");
            _sql_trx.Rollback();
            Thread.Sleep(5000);
            System.Environment.Exit(0);
          }

          _sql_trx.Commit();

          _sql_conn.Close();
          _sql_conn = null;

          // Without StandBy, the row is set RUNNING with no check of other machines, and _lead
          // becomes true whatever the update returns.
          if (!StandBy)
          {
            _sql_conn = WGDB.Connection(LocalPaymentSystem.GetConnectionIdentifier());
            _sql_trx = _sql_conn.BeginTransaction();
            Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _sql_trx);
            _sql_trx.Commit();

            _lead = true;

          }
          else
          {
            //
            // Start
            //

            Int32 _wait;
            _wait = 0;
            // WaitOne(0) returns at once, so the first poll is immediate; later polls wait
            // CHECK_TIMEOUT ms. The loop ends on StopEvent or on the break after a successful
            // claim.
            while (!StopEvent.WaitOne(_wait))
            {
              _wait = Services.CHECK_TIMEOUT;

              try
              {
                _sql_conn = WGDB.Connection(LocalPaymentSystem.GetConnectionIdentifier());

                _sql_trx = _sql_conn.BeginTransaction();
                // The STANDBY heartbeat is committed on its own, so it persists even when the
                // claim below rolls back.
                Services.DB_UpdateService(Protocol, IpAddress, "STANDBY", ServiceVersion, _sql_trx);
                _sql_trx.Commit();

                _sql_trx = _sql_conn.BeginTransaction();
                // Stale peers are demoted before counting, so a machine silent for longer than
                // SERVICE_TIMEOUT stops blocking a takeover. Example: a peer last seen 40 seconds
                // ago under a 30-second timeout becomes UNKNOWN, and the count can drop to 0.
                Services.DB_UpdateTimeOuts(Protocol, _sql_trx);
                Int32 _num_running = Services.DB_GetRunnings(Protocol, _sql_trx);
                _sql_trx.Commit();

                if (_num_running == 0)
                {
                  _sql_trx = _sql_conn.BeginTransaction();
                  // The claim runs under the lock: mark this row RUNNING, recount, and commit only
                  // when exactly one row is RUNNING. Example: if two standbys race, the second
                  // one's lock waits for the first to commit, then its recount finds 2 and it
                  // rolls back. A failed lock also rolls back and retries on the next poll.
                  if (Services.DB_LockServices(Protocol, _sql_trx))
                  {
                    // Set Status to RUNNING, so we must be PRIMARY service only for this machine
                    Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _sql_trx);

                    if (Services.DB_GetRunnings(Protocol, _sql_trx) == 1)
                    {
                      _sql_trx.Commit();

                      _lead = true;

                      break;
                    }
                  }
                  _sql_trx.Rollback();
                }
              }
              catch (Exception _ex)
              {
                Log.Error(" Error Initializing service status manager.");
                Log.Exception(_ex);
              }
              finally
              {
                // After Commit or Rollback a SqlTransaction's Connection is null, so only a
                // transaction left open by an exception is rolled back here; the connection is
                // closed on every pass, including after the break.
                if (_sql_trx != null)
                {
                  if (_sql_trx.Connection != null)
                  {
                    try { _sql_trx.Rollback(); }
                    catch { }
                  }
                }

                if (_sql_conn != null)
                {
                  _sql_conn.Close();
                  _sql_conn = null;
                }
              }
            } // WHILE ...
          }
        }
        catch (Exception _ex)
        {
          Log.Error(" Error Initializing service status manager.");
          Log.Exception(_ex);
        }
        finally
        {
          // Same cleanup for the non-standby path and for exceptions that escape the loop.
          if (_sql_trx != null)
          {
            if (_sql_trx.Connection != null)
            {
              try { _sql_trx.Rollback(); }
              catch { }
            }
            _sql_trx = null;
          }

          if (_sql_conn != null)
          {
            try { _sql_conn.Close(); }
            catch { }
            _sql_conn = null;
          }
        }

        return _lead;
      } // InitService

      /// <summary>
      /// One-shot write of NewStatus to this machine's row; errors are swallowed without logging.
      /// Writing STOPPING or STOPPED this way also sets m_status when one row matches, which stops
      /// RunningService's heartbeats.
      /// </summary>
      public static void SetServiceStatus(String Protocol, String IpAddress, Boolean StandBy, String ServiceVersion, String NewStatus)
      {
        SqlTransaction _sql_trx;
        SqlConnection _sql_conn = null;

        _sql_trx = null;

        try
        {
          _sql_conn = WGDB.Connection();
          _sql_trx = _sql_conn.BeginTransaction();
          Services.DB_UpdateService(Protocol, IpAddress, NewStatus, ServiceVersion, _sql_trx);
          _sql_trx.Commit();

          _sql_conn.Close();
        }
        catch
        {
        }
        finally
        {
          if (_sql_trx != null)
          {
            if (_sql_trx.Connection != null)
            {
              try { _sql_trx.Rollback(); }
              catch { }
            }
            _sql_trx = null;
          }

          if (_sql_conn != null)
          {
            try { _sql_conn.Close(); }
            catch { }
            _sql_conn = null;
          }
        }

        return;
      } // SetServiceStatus

      public static void RunningService(String Protocol, String IpAddress, Boolean Restart, String ServiceVersion)
      {
        // The locally created event is never signalled, so this loop runs until the process exits.
        RunningService(new ManualResetEvent(false), Protocol, IpAddress, Restart, ServiceVersion);
      } // RunningService

      /// <summary>
      /// Heartbeat loop that runs until EvStop is signalled; each pass opens its own connection,
      /// and failures are logged and retried on the next pass.
      /// </summary>
      public static void RunningService(WaitHandle EvStop, String Protocol, String IpAddress, Boolean Restart, String ServiceVersion)
      {
        SqlTransaction _sql_trx;
        SqlConnection _sql_conn;
        Int32 _wait;
        Int32 _ev_running_min;
        Int32 _ev_running_max;
        Int32 _ev_running_min_app;
        Int32 _ev_running_max_app;
        Int32 _update_pct = 0;
        Random _rnd = new Random();

        _sql_conn = null;
        _sql_trx = null;

        // Set Running 
        _wait = 0;
        while (!EvStop.WaitOne(0))
        {
          String _general_param_group = "Services." + Protocol;
          // Bounds come from the general "Services" group first, then the "Services.<Protocol>"
          // group, which can override them; all are re-read on every pass. Example with the
          // defaults: min 3000 and max 6000, and since Next's upper bound is exclusive, the +1
          // gives a wait of 3000 to 6000 ms inclusive.
          _ev_running_min = GeneralParam.GetInt32("Services", "SetRunning.MinValue", Services.CHECK_RUNNING, 0, 300000);
          _ev_running_max = GeneralParam.GetInt32("Services", "SetRunning.MaxValue", _ev_running_min * 2, _ev_running_min, 300000);
          _ev_running_min_app = GeneralParam.GetInt32(_general_param_group, "SetRunning.MinValue", _ev_running_min, 0, 300000);
          _ev_running_max_app = GeneralParam.GetInt32(_general_param_group, "SetRunning.MaxValue", _ev_running_max, _ev_running_min_app, 300000);

          _wait = _rnd.Next(_ev_running_min_app, _ev_running_max_app + 1);

          // Stop is honoured during the wait, before any database work for this pass.
          if (EvStop.WaitOne(_wait))
          {
            break;
          }

          try
          {
            _sql_conn = WGDB.Connection(LocalPaymentSystem.GetConnectionIdentifier());
            // Once m_status is STOPPING or STOPPED, heartbeats stop, so peers' sweeps will demote
            // this row after SERVICE_TIMEOUT; the Restart checks below still run.
            if (Services.m_status != "STOPPING" && Services.m_status != "STOPPED")
            {
              _sql_trx = _sql_conn.BeginTransaction();
              Services.DB_UpdateService(Protocol, IpAddress, "RUNNING", ServiceVersion, _sql_trx);
              _sql_trx.Commit();
              // _update_pct starts at 0 and grows after each heartbeat, so the sweep runs on the
              // 2nd, 12th, 22nd heartbeat and so on.
              if (_update_pct % 10 == 1)
              {
                _sql_trx = _sql_conn.BeginTransaction();
                Services.DB_UpdateTimeOuts(Protocol, _sql_trx);
                _sql_trx.Commit();
              }
              _update_pct++;
            }


            // With Restart, this row must still read RUNNING and no other machine may stay
            // RUNNING. Otherwise the row is set to UNKNOWN and committed, and after 5 seconds the
            // process exits with code 0.
            if (Restart)
            {
              // If Primary service was restarted by other machine, service that running can restart theirselves.
              _sql_trx = _sql_conn.BeginTransaction();
              // Found 'no RUNNING' service, must restart.
              if (Services.DB_GetStatus(Protocol, _sql_trx) != "RUNNING")
              {
                Log.Error(" Service not RUNNING! Restarting ...");
                Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _sql_trx);
                _sql_trx.Commit();

                Thread.Sleep(5000);
                System.Environment.Exit(0);
              }

              // Found other 'RUNNING' service, must restart
              if (Services.DB_CheckLivingService(Protocol, _sql_trx))
              {
                Log.Error(" Found other RUNNING service! Restarting ...");
                Services.DB_UpdateService(Protocol, IpAddress, "UNKNOWN", ServiceVersion, _sql_trx);
                _sql_trx.Commit();

                Thread.Sleep(5000);
                System.Environment.Exit(0);
              }
              _sql_trx.Commit();
            }
          }
          catch (Exception _ex)
          {
            Log.Error(" Error Running service status manager.");
            Log.Exception(_ex);
          }
          finally
          {
            // A committed transaction has a null Connection and is skipped; only one left open by
            // an exception is rolled back before the connection closes.
            if (_sql_trx != null)
            {
              if (_sql_trx.Connection != null)
              {
                try { _sql_trx.Rollback(); }
                catch { }
              }
            }

            if (_sql_conn != null)
            {
              _sql_conn.Close();
              _sql_conn = null;
            }
          }
        } // while
      } // RunningService
    }

}
