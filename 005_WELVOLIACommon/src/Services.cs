/*
 * Keeps one SERVICES row per machine and protocol, so that machines running the same service can
 * see each other and pick one principal. A service inserts its row, then refreshes its status and
 * last-access time using the database clock. Rows of other machines not refreshed within
 * SERVICE_TIMEOUT seconds are set to UNKNOWN. Counts, the principal choice and the running list
 * consider only RUNNING rows, and the last two also only fresh ones. Every query runs on the
 * caller's transaction except in IsPrincipal, and DB_LockServices takes row locks that make
 * concurrent callers on the same protocol wait for each other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace WELVOLIA.Common
{
  public class Services
  {
    /// <summary>
    /// These settings are public and writable, so a caller can change them for the whole process.
    /// SERVICE_TIMEOUT is compared against seconds in SQL, while NUMBER_OF_RETRIES is a count of
    /// lock-and-recount rounds.
    /// </summary>
    public static Int32 CHECK_TIMEOUT      = 5000; // Check Interval (msec)
    public static Int32 CHECK_RUNNING      = 3000; // Interval between checks (msec)
    public static Int32 SERVICE_TIMEOUT    = 30;   // Last access timeout (sec)
    public static Int32 NUMBER_OF_RETRIES  = 3;    // Number of checks to confirm 
    /// <summary>
    /// Holds the last status written by DB_UpdateService in this process and is shared by all
    /// protocols. It starts as UNKNOWN, and a change against it is logged once.
    /// </summary>
    public static String m_status          = "UNKNOWN";
    /// <summary>
    /// Address text that IsAValidIP treats as not set.
    /// </summary>
    private const String EMPTY_IP          = "0.0.0.0";

    #region SERVICE REGISTRATION | CONTROL
    //------------------------------------------------------------------------------
    // PURPOSE: Insert Service to SERVICES table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - ServiceIpAdress: String
    //          - Status: String
    //          - Server_Version: String
    //      - OUTPUT None
    //
    // RETURNS:
    //      - System.Boolean
    // 
    public static Boolean DB_InsertService(String             Protocol,
                                           String             ServiceIpAddress,
                                           String             Status,
                                           String             ServiceVersion,
                                           SqlTransaction     Trx)
    {
      StringBuilder     _str_bld;
      SqlCommand        _sql_cmd;

      _str_bld = new StringBuilder();

      _str_bld.AppendLine("INSERT   INTO SERVICES                      ");
      _str_bld.AppendLine("           ( SVC_IP_ADDRESS                  ");
      _str_bld.AppendLine("           , SVC_LAST_ACCESS                 ");
      _str_bld.AppendLine("           , SVC_STATUS                      ");
      _str_bld.AppendLine("           , SVC_PROTOCOL                    ");
      _str_bld.AppendLine("           , SVC_MACHINE )                   ");

      // SVC_LAST_ACCESS takes the database server's clock, the same clock the staleness checks
      // compare against, so clock differences between machines play no part.
      _str_bld.AppendLine("   VALUES  (@p1, GETDATE(), @p2 ,@p3, @p4) ");

      _sql_cmd                    = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection         = Trx.Connection;
      _sql_cmd.Transaction        = Trx;

      // Each value is sent as NVARCHAR with size 50; SqlClient cuts longer strings to that size.
      _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value               = ServiceIpAddress;
      _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_STATUS").Value                   = Status;
      _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value                 = Protocol;
      // The row is keyed by this machine's name, which later updates and status reads match
      // against.
      _sql_cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value                  = Environment.MachineName;

      try
      {
        // Success means exactly one inserted row. Any exception is swallowed without a log entry
        // and yields false.
        if (_sql_cmd.ExecuteNonQuery() == 1)
        {
          return true;
        }
      }
      catch
      { }

      return false;
    } // DB_InsertService

    //------------------------------------------------------------------------------
    // PURPOSE: Check if the service is really living.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //
    //      - OUTPUT None
    //
    // RETURNS:
    //      - System.Boolean
    // NOTES:
    //
    public static Boolean DB_CheckLivingService (String            Protocol,
                                                 SqlTransaction    Trx)
    {
      Random            _rnd;
      Int32             _running;
      String            _machine;

      // Random delays spread out the retries of machines that start checking at the same moment.
      _rnd      = new Random ();
      _machine  = Environment.MachineName;

      // Counts RUNNING rows of this protocol on other machines. Zero means no other instance is
      // live, and the method returns false at once.
      _running  = DB_GetRunningsButMe(_machine, Protocol, Trx);

      if (_running > 0)
      {
        for (int _counter = 0; _counter < NUMBER_OF_RETRIES; _counter++)
        {
          // Each retry waits 0 to 1999 ms and then locks the protocol's rows in Trx before
          // counting again. If locking fails, the retry is spent without a recount.
          Thread.Sleep(_rnd.Next(2000));

          if (DB_LockServices(Protocol, Trx))
          {
            _running = DB_GetRunningsButMe(_machine, Protocol, Trx);

            if (_running == 0)
            {
              // Another machine has dropped out of RUNNING, so this one finds no living rival.
              return false;
            }
          }
        }
        
        // Another machine still showed RUNNING after every retry. Example: with NUMBER_OF_RETRIES
        // at 3, three successful locks that each recount 1 end here with true; a recount of 0 at
        // any retry returns false instead.
        return true;
      }
      
      return false;
    } // DB_CheckLivingService

    //------------------------------------------------------------------------------
    // PURPOSE: Update Service to SERVICES table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - ServiceIpAdress: String
    //          - Status: String
    //          - Server_Version: String
    //      - OUTPUT None
    //
    // RETURNS:
    //      - System.Boolean
    //
    public static Boolean DB_UpdateService (String            Protocol,
                                            String            ServiceIpAddress,
                                            String            Status,
                                            String            ServiceVersion,
                                            SqlTransaction    Trx)
    {
      SqlCommand        _sql_cmd;
      StringBuilder     _str_bld;

      _str_bld = new StringBuilder();

      _str_bld.AppendLine("UPDATE SERVICES                              ");
      _str_bld.AppendLine("   SET SVC_IP_ADDRESS     = @p1               ");
      _str_bld.AppendLine("     , SVC_LAST_ACCESS    = GETDATE()         ");
      _str_bld.AppendLine("     , SVC_STATUS         = @p2               ");
      _str_bld.AppendLine("     , SVC_VERSION        = @p5               ");
      // Matches only this machine's row for the protocol, so the update returns false until
      // DB_InsertService has created that row.
      _str_bld.AppendLine(" WHERE SVC_PROTOCOL          = @p3           ");
      _str_bld.AppendLine("   AND SVC_MACHINE           = @p4           ");

      _sql_cmd              = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection   = Trx.Connection;
      _sql_cmd.Transaction  = Trx;
     
      _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value   = ServiceIpAddress;
      _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_STATUS").Value       = Status;
      _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value     = Protocol;
      _sql_cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value      = Environment.MachineName;
      _sql_cmd.Parameters.Add("@p5", SqlDbType.NVarChar, 50, "SVC_IP_ADDRESS").Value   = ServiceVersion;
      
      try
      {
        // Exactly one matched row counts as success. Only then is a status change logged and
        // stored in m_status, so a failed update never changes m_status.
        if (_sql_cmd.ExecuteNonQuery() == 1)
        {
          if (Status != m_status)
          {
            // Example: with m_status UNKNOWN and Status RUNNING, one line showing UNKNOWN -->
            // RUNNING is logged; the next RUNNING update logs nothing.
            Log.Message (Environment.MachineName + "\\\\" + Protocol + " service status changed: " + m_status + " --> " + Status);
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
    } // DB_UpdateService

    //------------------------------------------------------------------------------
    // PURPOSE: Lock Services table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //
    //      - OUTPUT None
    //
    // RETURNS:
    //      - System.Boolean
    // NOTES:
    //
    public static Boolean DB_LockServices (String         Protocol,
                                           SqlTransaction Trx)
    {
      SqlCommand      _sql_cmd;
      StringBuilder   _str_bld;

      _str_bld = new StringBuilder();
      _str_bld.AppendLine("UPDATE SERVICES                              ");
      // Setting the column to itself changes no data but takes update locks on every row of the
      // protocol. Trx holds them until it commits or rolls back, so another transaction doing the
      // same waits here.
      _str_bld.AppendLine("   SET SVC_STATUS         = SVC_STATUS       "); // without change --> lock
      _str_bld.AppendLine(" WHERE SVC_PROTOCOL          = @p3           ");

      _sql_cmd              = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection   = Trx.Connection;
      _sql_cmd.Transaction  = Trx;

      _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value     = Protocol;

      try
      {
        _sql_cmd.ExecuteNonQuery();

        return true;
      }
      catch (SqlException _ex)
      {
        // Number -2 is the SqlClient code for a command timeout, for example while waiting on
        // locks held by another transaction. It gets a short warning, and the method returns
        // false.
        if (_ex.Number == -2)
        {
          Log.Warning(" *** Sql Database Timeout: Locking services ...");
        }
        else 
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      
      // Any failure gives false, which DB_CheckLivingService treats as a retry without a recount.
      return false;
    } // DB_LockServices
 
    //------------------------------------------------------------------------------
    // PURPOSE: Update TIMEOUT status to SERVICES table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //      - OUTPUT None
    //
    // RETURNS:
    //      - None
    //
    public static void DB_UpdateTimeOuts (String         Protocol,
                                          SqlTransaction Trx)
    {
      SqlCommand      _sql_cmd;
      StringBuilder   _str_bld;

      _str_bld = new StringBuilder();
      _str_bld.AppendLine("UPDATE SERVICES                                                     ");
      _str_bld.AppendLine("   SET SVC_LAST_ACCESS          = GETDATE()                         ");
      // Marks as UNKNOWN the rows of other machines whose last access is more than SERVICE_TIMEOUT
      // seconds old, and restamps their time. This machine's own row is never touched.
      _str_bld.AppendLine("     , SVC_STATUS               = 'UNKNOWN'                         ");
      _str_bld.AppendLine(" WHERE SVC_PROTOCOL             = @p1                               ");
      // Rows already UNKNOWN are skipped, so a stale service is reset once rather than restamped
      // on every call. Example: with a timeout of 30, a RUNNING row last seen 45 seconds ago
      // becomes UNKNOWN now; on the next call it is already UNKNOWN and is left alone.
      _str_bld.AppendLine("   AND (SVC_STATUS <> 'UNKNOWN')                                    ");
      _str_bld.AppendLine("   AND (DATEDIFF(SECOND,SVC_LAST_ACCESS,GETDATE())) > @p2           ");
      _str_bld.AppendLine("   AND SVC_MACHINE <> @p3                                           ");

      _sql_cmd              = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection   = Trx.Connection;
      _sql_cmd.Transaction  = Trx;

      _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value     = Protocol;
      _sql_cmd.Parameters.Add("@p2", SqlDbType.Int, 8).Value                           = SERVICE_TIMEOUT;
      _sql_cmd.Parameters.Add("@p3", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value      = Environment.MachineName;
      // Allows only 5 seconds; on a timeout the rows stay as they were and nothing is logged.
      _sql_cmd.CommandTimeout = 5;

      try
      {
        // We don't care how many records have been updated.
        _sql_cmd.ExecuteNonQuery();
      }
      catch (SqlException _ex)
      {
        // Other SQL errors are logged as warnings. The method reports nothing to the caller in any
        // case.
        if (_ex.Number != -2)
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");

        // Timeout is not relevant
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // DB_UpdateTimeOut
    #endregion

    #region AUX FUNCTIONS
    //------------------------------------------------------------------------------
    // PURPOSE: Check number of running services.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //      - OUTPUT None
    //
    // RETURNS:
    //      - Int
    //
    public static Int32 DB_GetRunnings (String          Protocol,
                                        SqlTransaction  Trx)
    {
      SqlCommand      _sql_cmd;
      StringBuilder   _str_bld;
      Int32           _number;

      _number   = 0;
      _str_bld  = new StringBuilder();

      // Counts RUNNING rows of the protocol on all machines, this one included, without checking
      // the last access time.
      _str_bld.AppendLine("SELECT COUNT(SVC_STATUS)                 ");
      _str_bld.AppendLine("  FROM SERVICES                          ");
      _str_bld.AppendLine(" WHERE SVC_STATUS = 'RUNNING'            ");
      _str_bld.AppendLine("   AND SVC_PROTOCOL = @p1                ");

      _sql_cmd              = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection   = Trx.Connection;
      _sql_cmd.Transaction  = Trx;

      _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;

      try
      {
        // COUNT returns int, so the unboxing cast matches. On any error the count stays 0, the
        // same result as no running services.
        _number = (Int32)_sql_cmd.ExecuteScalar();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _number;
    } // DB_GetRunnings

    //------------------------------------------------------------------------------
    // PURPOSE: Check number of running services on other machines.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Machine: String
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //      - OUTPUT None
    //
    // RETURNS:
    //      - Int
    //
    public static Int32 DB_GetRunningsButMe(String          Machine,
                                            String          Protocol,
                                            SqlTransaction  Trx)
    {
      SqlCommand      _sql_cmd;
      StringBuilder   _str_bld;
      Int32           _number;

      _number   = 0;
      _str_bld  = new StringBuilder();

      _str_bld.AppendLine("SELECT COUNT(SVC_STATUS)                 ");
      _str_bld.AppendLine("  FROM SERVICES                          ");
      _str_bld.AppendLine(" WHERE SVC_STATUS = 'RUNNING'            ");
      _str_bld.AppendLine("   AND SVC_PROTOCOL = @p1                ");
      // Counts the same rows as DB_GetRunnings but leaves out Machine, which DB_CheckLivingService
      // passes as this machine's name.
      _str_bld.AppendLine("   AND SVC_MACHINE <> @p2                ");

      _sql_cmd              = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection   = Trx.Connection;
      _sql_cmd.Transaction  = Trx;

      _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value  = Machine;
      
      try
      {
        // An error returns 0, which DB_CheckLivingService reads as no rival running.
        _number = (Int32)_sql_cmd.ExecuteScalar();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _number;
    } // DB_GetRunningsButMe

    //------------------------------------------------------------------------------
    // PURPOSE: Get status from SERVICES table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //      - OUTPUT None
    //
    // RETURNS:
    //      - System.String
    //
    public static String DB_GetStatus (String           Protocol,
                                       SqlTransaction   Trx)
    {
      String            _status;
      SqlCommand        _sql_cmd;
      SqlDataReader     _sql_reader;
      StringBuilder     _str_bld;
      String            _machine;

      _status       = "";
      _sql_reader   = null;

      _machine      = Environment.MachineName;

      _str_bld      = new StringBuilder();

      _str_bld.AppendLine("SELECT SVC_STATUS                        ");
      _str_bld.AppendLine("  FROM SERVICES                          ");
      _str_bld.AppendLine(" WHERE SVC_PROTOCOL  = @p1               ");
      // Reads this machine's own row regardless of its status or age.
      _str_bld.AppendLine("   AND SVC_MACHINE   = @p2               ");

      _sql_cmd              = new SqlCommand(_str_bld.ToString());
      _sql_cmd.Connection   = Trx.Connection;
      _sql_cmd.Transaction  = Trx;

      _sql_cmd.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "SVC_PROTOCOL").Value = Protocol;
      _sql_cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50, "SVC_MACHINE").Value = _machine;

      try
      {
        _sql_reader = _sql_cmd.ExecuteReader();

        if (_sql_reader.Read())
        {
          // When no row matches, _status stays the empty string.
          _status = (String) _sql_reader.GetValue(0);
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number == -2)
        {
          // A timeout is answered as RUNNING, so a slow database reads as the service still being
          // up.
          Log.Warning(" *** Sql Database Timeout. Return Status RUNNING.");
          return "RUNNING";
        }
        else 
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      // Closes the reader after a normal read or a logged error; if ExecuteReader itself failed,
      // the reader is still null.
      if (_sql_reader != null)
      {
        _sql_reader.Close();
      }
      _sql_reader = null;

      // An empty string means either no row or a non-timeout error.
      return _status;
    } // DB_GetStatus

    //------------------------------------------------------------------------------
    // PURPOSE: Get the principal running service, preferring the one on the database server.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Protocol: String
    //          - Trx: SqlTransaction
    //      - OUTPUT None
    //
    // RETURNS:
    //      - System.String
    public static String DB_GetPrincipalService (String         Protocol,
                                                 SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("DECLARE @Primary     NVARCHAR(50)");
        _sb.AppendLine();
        
        _sb.AppendLine("SELECT   TOP 1 @Primary = SVC_MACHINE ");
        _sb.AppendLine("  FROM   SERVICES");
        _sb.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol");
        _sb.AppendLine("   AND   SVC_STATUS   = 'RUNNING'");
        // First choice is a fresh RUNNING row whose machine name equals the SQL Server's
        // SERVERNAME property, that is, the service on the database server.
        _sb.AppendLine("   AND   SVC_MACHINE  = ServerProperty ('SERVERNAME')");
        // Fresh means a last access no more than SERVICE_TIMEOUT seconds ago (30 by default),
        // measured by the database clock.
        _sb.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout");
        _sb.AppendLine(" ORDER BY SVC_MACHINE ASC");
        _sb.AppendLine();

        // Otherwise the alphabetically first fresh RUNNING machine is chosen. Example: there are
        // fresh rows for B and C and the database runs on A, which has no row, so B wins; if C
        // were the database server, C would win.
        _sb.AppendLine("IF @Primary IS NULL ");
        _sb.AppendLine("SELECT   TOP 1 @Primary = SVC_MACHINE ");
        _sb.AppendLine("  FROM   SERVICES");
        _sb.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol");
        _sb.AppendLine("   AND   SVC_STATUS   = 'RUNNING'");
        _sb.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout");
        _sb.AppendLine(" ORDER BY SVC_MACHINE ASC");
        _sb.AppendLine();

        // Yields NULL when neither query matched, which becomes String.Empty below.
        _sb.AppendLine("SELECT @Primary");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          
          _sql_cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 50).Value        = Protocol;
          _sql_cmd.Parameters.Add("@Timeout", SqlDbType.Int).Value                  = Services.SERVICE_TIMEOUT;

          Object _tmp = _sql_cmd.ExecuteScalar();

          if (_tmp == null || _tmp is DBNull)
          {
            return String.Empty;
          }

          return (String) _tmp;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Errors are logged and also give String.Empty, so callers cannot tell a failure from having
      // no principal.
      return String.Empty;
    } // DB_GetPrincipalService

    public static bool IsPrincipal(String Protocol)
    {
      try
      {
        // Takes its transaction from a DB_TRX created here, not from a caller.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The comparison ignores case, so principal "SRV01" on machine "srv01" gives true. An
          // empty principal or any failure gives false.
          return Environment.MachineName.Equals(Services.DB_GetPrincipalService(Protocol, _db_trx.SqlTransaction), StringComparison.InvariantCultureIgnoreCase);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // IsPrincipal


    //------------------------------------------------------------------------------
    // PURPOSE: Reaturns a list of running services registered in database.
    //
    //  PARAMS:
    //      - INPUT:
    //           - Protocol: String
    //           - Trx: SqlTransaction
    //
    //      - OUTPUT:
    //           - RunningServices: List containing currently running services
    //
    // RETURNS:
    //      - True for succesful operation, otherwise False.
    //
    public static Boolean DB_GetRunningServices (String              Protocol, 
                                                 SqlTransaction      Trx, 
                                                 out List<String>    RunningServices)
    {
      RunningServices = new List<String>();

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   SVC_MACHINE, SVC_IP_ADDRESS                                ");
        _sb.AppendLine("  FROM   SERVICES                                                   ");
        _sb.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol                                   ");
        _sb.AppendLine("   AND   SVC_STATUS   = 'RUNNING'                                   ");
        // The first branch picks the service on the database server, the second all other fresh
        // RUNNING machines. UNION removes duplicate rows and, with no ORDER BY, does not fix the
        // order in which rows come back.
        _sb.AppendLine("   AND   SVC_MACHINE  = ServerProperty ('SERVERNAME')               ");
        _sb.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout  ");
        _sb.AppendLine();
        _sb.AppendLine("   UNION                                                            ");
        _sb.AppendLine();
        _sb.AppendLine("SELECT   SVC_MACHINE, SVC_IP_ADDRESS                                ");
        _sb.AppendLine("  FROM   SERVICES                                                   ");
        _sb.AppendLine(" WHERE   SVC_PROTOCOL = @Protocol                                   ");
        _sb.AppendLine("   AND   SVC_STATUS   = 'RUNNING'                                   ");
        _sb.AppendLine("   AND   SVC_MACHINE  <> ServerProperty ('SERVERNAME')              ");
        _sb.AppendLine("   AND   DATEDIFF(SECOND, SVC_LAST_ACCESS, GETDATE ()) <= @Timeout  ");

        String _ip;

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          
          _sql_cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 50).Value        = Protocol;
          _sql_cmd.Parameters.Add("@Timeout", SqlDbType.Int).Value                  = Services.SERVICE_TIMEOUT;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No fresh running service gives false with an empty list, the same result as an
            // error.
            if (!_reader.HasRows)
            {
              return false;
            }

            while (_reader.Read())
            {
              _ip = _reader.GetString (1);

              if (!IsAValidIP(_ip)) 
              {
                _ip = _reader.GetString(0);
              }

              RunningServices.Add(_ip);
            }

            // True means at least one entry was added.
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetRunningServices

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
    #endregion

  } // Services
} // WELVOLIA.Common
