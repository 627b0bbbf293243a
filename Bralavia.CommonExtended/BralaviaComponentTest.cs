/*
 * Stress-tests one SQL Server database with two kinds of endless worker threads. Init starts 2*N
 * of each kind, and each thread index is split into a two-digit number (index / 2) and an A/B
 * component (index % 2) that build its application and protocol names. Service threads register or
 * refresh a service row and read the principal service every 3 to 6 seconds, each time over a new
 * connection. Application threads open a connection every 100 to 199 ms, time the open and the
 * work, and call UpdateApplicationVersionRecord. That method finds or inserts an APPLICATIONS row
 * once, then only queues its id in the shared list that SetModified fills and SaveModified drains,
 * both under _lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Utilities;
using Bralavia.Logger;
using Bralavia.Database;
using System.Threading;
using System.Diagnostics;

namespace Bralavia.CommonExtended
{
    class BralaviaComponentTest
    {
      /// <summary>
      /// Guards _appIDs, which every application thread touches through SetModified and
      /// SaveModified.
      /// </summary>
      private static Object _lock = new Object();
      /// <summary>
      /// Holds the distinct app ids queued since the last SaveModified; duplicates are never added.
      /// </summary>
      private static List<Int64> _appIDs = new List<Int64>();

      /// <summary>
      /// Queues an app id at most once per drain: a second call with the same id before
      /// SaveModified is a no-op.
      /// </summary>
      public static void SetModified(Int64 AppId)
      {
        lock (_lock)
        {
          if (_appIDs.Contains(AppId))
          {
            return;
          }
          _appIDs.Add(AppId);
        }
      }

      /// <summary>
      /// Takes a snapshot of the queued ids and empties the list inside the lock, so ids added
      /// while the work below runs go to the next drain.
      /// </summary>
      public static void SaveModified()
      {
        Int64[] _appIDs_to_update;

        lock (_lock)
        {
          _appIDs_to_update = _appIDs.ToArray();
          _appIDs.Clear();
        }

        Console.WriteLine(String.Format("Modified Apps: {0}", _appIDs_to_update.Length));

        // Stands in for the save work: the sleep grows with the batch, e.g. 3 queued ids give 500
        // + 3 * 10 = 530 ms.
        Thread.Sleep(500 + _appIDs_to_update.Length * 10);
      }

      /// <summary>
      /// Each loop starts 2*N threads, passing the loop index as the thread's id; with N = 3 that
      /// is ids 0 to 5 for services and 0 to 5 for applications. The threads are foreground and
      /// their loops never end, so they keep the process alive.
      /// </summary>
      public  void Init(int N)
      {
        // Start 2*N services
        for (int i = 0; i < N * 2; i++)
        {
          Thread _thread = new Thread(SimProcessServices);
          _thread.Start(i);
        }

        // Start 2*N applications (2 per protocol)
        for (int i = 0; i < N * 2; i++)
        {
          Thread _t = new Thread(SimProcessApplications);
          _t.Start(i);
        }
      } // Init

      //------------------------------------------------------------------------------
      // PURPOSE: Simulate the service loop for initial service registry and DATETIME update
      // NOTE: Create a new connection, per iteration
      //
      public void SimProcessServices(Object id)
      {
        // Every service thread waits 5 seconds before its first registration.
        Thread.Sleep(5 * 1000);

        int iid = (int)id;
        // Pairs of ids share a number, e.g. id 5 gives servID 2 and compID 1, so app name
        // "TEST-02-B" and protocol "PROT-02".
        int servID = iid / 2;
        int compID = iid % 2;
        // Seeded from a new Guid so threads started together do not pick the same sleep times.
        Random _random = new Random(Guid.NewGuid().GetHashCode());

        System.Data.SqlClient.SqlConnectionStringBuilder _sql_conn_str = new SqlConnectionStringBuilder();
        _sql_conn_str.ConnectionString = "Data Source=10.1.50.244;Initial Catalog=WGDB_000;Integrated Security=False;User ID=SA;Password=<password>;Pooling=True;Min Pool Size=0;Max Pool Size=5000;Asynchronous Processing=True;Connect Timeout=60;Current Language=us_english";

        // Create a new connection for EACH service starting
        String _app_name = "TEST-" + servID.ToString("00") + "-" + (compID == 0 ? "A" : "B");
        String _protocol     = "PROT-" + servID.ToString("00");
        String _IPAddress = "127.0.0.1";
        String _version = "v01";
        _sql_conn_str.ApplicationName = _app_name;

        Boolean dbConnected = false;

        while (true)
        {
          SqlConnection _sql_conn = null;
          SqlTransaction _sql_trx = null;
          try
          {
            // Create new Connection
            _sql_conn = new SqlConnection(_sql_conn_str.ConnectionString);
            _sql_conn.Open();

            if (!dbConnected)
            {
              dbConnected = true;
            }

            // Update or Insert Service Registry
            _sql_trx = _sql_conn.BeginTransaction();
            // The insert runs only when the update reports false, in the same transaction, and
            // both are committed together.
            if (!Bralavia.CommonExtended.Services.DB_UpdateService(_protocol, _IPAddress, "RUNNING", _version, _sql_trx, _app_name))
            {
              Bralavia.CommonExtended.Services.DB_InsertService(_protocol, _IPAddress, "RUNNING", _version, _sql_trx, _app_name);
            }
            _sql_trx.Commit();

            // After a commit a new transaction is needed for the principal-service read.
            _sql_trx = _sql_conn.BeginTransaction();

            Bralavia.CommonExtended.Services.DB_GetPrincipalService(_protocol, _sql_trx);
            _sql_trx.Commit();
          }
          catch (Exception _ex)
          {
            Log.Message("ERROR on APP:" + _app_name + ", PROT:" + _protocol + ", EX: " + _ex.Message);
          }
          finally
          {
            // After a successful commit the transaction no longer has a connection, so the
            // rollback runs only when an exception left a transaction open.
            if (_sql_trx != null) { if (_sql_trx.Connection != null) { try { _sql_trx.Rollback(); } catch { } } }
            if (_sql_conn != null) { try { _sql_conn.Close(); } catch { } }
          }

          // Next(0, 3000) excludes 3000, so the pause is 3000 to 5999 ms.
          Thread.Sleep(3000 + _random.Next(0, 3000));
        } // while (true)

      } // SimProcessServices

      // PURPOSE: Simulate SessionStart -> UpdateApplicationVersionRecord
      //
      public void SimProcessApplications(Object id)
      {
        const int SLEEP_BETWEEN_OPERATIONS = 100;

        DateTime _db_connection_error;

        int iid = (int)id;
        int servID = iid / 2;
        int compID = iid % 2;
        // Seeded with the thread id, so each thread repeats the same sequence of delays on every
        // run.
        Random _random = new Random(iid);

        System.Data.SqlClient.SqlConnectionStringBuilder _sql_conn_str = new SqlConnectionStringBuilder();
        _sql_conn_str.ConnectionString = "Data Source=10.1.50.244;Initial Catalog=WGDB_000;Integrated Security=False;User ID=SA;Password=<password>;Pooling=True;Min Pool Size=0;Max Pool Size=5000;Asynchronous Processing=True;Connect Timeout=60;Current Language=us_english";

        String _app_name = "TEST-" + servID.ToString("00") + "-" + (compID == 0 ? "A" : "B");
        String _protocol = "PROT-" + servID.ToString("00");

        _db_connection_error = DateTime.MinValue;
        _sql_conn_str.ApplicationName = _app_name;

        int n = 0;
        int m = 0;
        long openLapsed = 0;
        long executedTotal = 0;
        long executedLapsed = 0;
        long executedElapsed = 0;

        // Wait 5 to 10 seconds: Some services could be starting so we dont have to wait to avoid syncronous resgistry of applications
        Thread.Sleep(5000 + _random.Next(0, 5000));

        while (true)
        {
          SqlConnection _sql_conn = null;
          SqlTransaction _sql_trx = null;
          try
          {
            _sql_conn = new SqlConnection(_sql_conn_str.ConnectionString);
            if (_sql_conn == null)
            {
              n++;
            }
            else
            {
              // openLapsed sums only the time spent in Open; the work is timed separately below.
              Stopwatch sw = Stopwatch.StartNew();

              // Only thread 1 collects connection statistics; they are reset per connection and
              // printed on its reporting path.
              if (iid == 1)
              {
                _sql_conn.StatisticsEnabled = true;
                _sql_conn.ResetStatistics();
              }

              _sql_conn.Open();

              sw.Stop();
              openLapsed += sw.ElapsedMilliseconds;

              sw = Stopwatch.StartNew();

              // executedLapsed is passed as the ref app id, so it carries the id found by the
              // first successful lookup into every later call. Exceptions inside that call are
              // caught there, so a failing update still counts as a success here.
              UpdateApplicationVersionRecord(_sql_conn, servID, compID, ref _db_connection_error, ref executedLapsed);

              sw.Stop();
              executedElapsed = sw.ElapsedMilliseconds;
              executedTotal += executedElapsed;

              // n counts consecutive failures and goes back to zero on any success; m counts
              // successes since the last report.
              n = 0;
              m++;
            }
          }
          catch (Exception _ex)
          {
            // Only failures outside UpdateApplicationVersionRecord, such as in Open, reach this
            // catch.
            n++;
            Log.Message("ERROR on APP:" + _app_name + ", PROT:" + _protocol + ", EX: " + _ex.Message);
          }
          finally
          {
            // A summary is logged on the third consecutive failure, then the count restarts, so a
            // steady outage logs one summary every three failures.
            if (n > 2)
            {
              Log.Message(String.Format("ERROR on APP:{0}, PROT:{1}, ERRORS: {2}", _app_name, _protocol, n));
              n = 0;
            }

            // Every fifth success triggers a report; averages are integer divisions, e.g.
            // openLapsed 52 over m = 5 gives 10 ms.
            if (m > 0 && m % 5 == 0)
            {
              // Only threads 0 to 4 report and reset their totals; other threads keep accumulating
              // and never print.
              if (iid <= 4)
              {
                Log.Message(String.Format("---------------------  Open Connection: {0} ms., Execute: {1} ms.", openLapsed / m, executedTotal / m));
                openLapsed = 0;
                executedTotal = 0;
                m = 0;

                if (iid == 1) 
                {
                  foreach (System.Collections.DictionaryEntry d in _sql_conn.RetrieveStatistics())
                  {
                    Console.WriteLine(String.Format("{0} = {1}", d.Key, d.Value));
                  }
                  Console.WriteLine(String.Format("This iteration, exe: {0}", executedElapsed));
                }

                // On the reporting path of threads 0 to 4 the connection is closed here, after the
                // statistics are read.
                if (_sql_trx != null) { if (_sql_trx.Connection != null) { try { _sql_trx.Rollback(); } catch { } } }
                if (_sql_conn != null) { try { _sql_conn.Close(); } catch { } }
              }
            }

            // Every iteration ends with the connection closed, so each loop opens a new one.
            if (_sql_conn != null) { try { _sql_conn.Close(); } catch { } }
          }

          // Pause of 100 to 199 ms between operations.
          Thread.Sleep(SLEEP_BETWEEN_OPERATIONS + _random.Next(0, SLEEP_BETWEEN_OPERATIONS));
        } // while (true)

      } // SimProcessApplications

      /// <summary>
      /// Names are built from the first int argument as the two-digit number and the second as the
      /// A/B suffix. The ref _app_id is zero until a row is found; the ref error time is
      /// DateTime.MinValue while no SQL error is pending.
      /// </summary>
      private static void UpdateApplicationVersionRecord(SqlConnection Conn, int compID, Int32 servID, ref DateTime m_db_connection_error, ref long _app_id)
      {
        // Once the id is known no query runs: the id is queued, and callers whose second argument
        // is 1 also drain the queue.
        if (_app_id != 0)
        {
          SetModified(_app_id);

          // For one app first query persists on cache
          // To avoid lost updates delay the values updated
          if (servID == 1)
          {
            SaveModified();
          }

          return;
        }

        String _app_name = "TEST-" + compID.ToString("00") + "-" + (servID == 0 ? "A" : "B");
        String _protocol = "PROT-" + compID.ToString("00");
        String _IPAddress = "127.0.0.1";
        String _version = "v01";

        String _str_sql;
        String _machine_name;

        String[] _msg_params = { "", "" };

        try
        {
          // The user name serves as both OS user and login name; an empty value is stored as
          // "Unknown".
          _machine_name = System.Environment.UserName;

          if (_machine_name == "")
          {
            _machine_name = "Unknown";
          }

          _str_sql = " UPDATE   APPLICATIONS "
                   + "    SET   APP_IP_ADDRESS  = @pIPAdress "
                   + "        , APP_OS_USERNAME = @pOSUserName "
                   + "        , APP_LOGIN_NAME  = @pLoginName "
                   + "        , APP_VERSION     = @pVersion "
                   + "        , APP_LAST_ACCESS = GETDATE () "
                   + "        , APP_OS_INSTALLED = @pOSInstalled "
                   + "        , APP_NET_INSTALLED = @pNETInstalled "
                   + "        , APP_OS_COMPATIBLE = @pOSCompatible "
                   + "  WHERE   APP_ID = @APP_ID ";

          _str_sql = " UPDATE   APPLICATIONS "
                   + "    SET   APP_LAST_ACCESS = GETDATE () "
                   + "  WHERE   APP_ID = @APP_ID ";

          String _str_sql_ins = "INSERT INTO APPLICATIONS "
                            + "        ( APP_IP_ADDRESS "
                            + "        , APP_OS_USERNAME "
                            + "        , APP_LOGIN_NAME "
                            + "        , APP_VERSION "
                            + "        , APP_LAST_ACCESS "
                            + "        , APP_NAME "
                            + "        , APP_MACHINE "
                            + "        , APP_ALIAS "
                            + "        , APP_OS_INSTALLED "
                            + "        , APP_NET_INSTALLED "
                            + "        , APP_OS_COMPATIBLE "
                            + "        ) "
                            + " VALUES ( @pIPAdress "
                            + "        , @pOSUserName "
                            + "        , @pLoginName "
                            + "        , @pVersion "
                            + "        , GETDATE () "
                            + "        , @pApplication "
                            + "        , @pMachine "
                            + "        , @pAlias "
                            + "        , @pOSInstalled "
                            + "        , @pNETInstalled "
                            + "        , @pOSCompatible "
                            + "        )";

          // If neither statement commits, disposing the transaction at the end of this block rolls
          // it back.
          using (SqlTransaction _trx = Conn.BeginTransaction())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_str_sql))
            {
              _sql_cmd.Connection = Conn;

              _sql_cmd.Transaction = _trx;

              _sql_cmd.Parameters.Add("@pApplication", SqlDbType.NVarChar, 50).Value = _protocol;
              _sql_cmd.Parameters.Add("@pVersion", SqlDbType.NVarChar, 50).Value = _version;
              _sql_cmd.Parameters.Add("@pIPAdress", SqlDbType.NVarChar, 50).Value = _IPAddress;
              _sql_cmd.Parameters.Add("@pOSUserName", SqlDbType.NVarChar, 50).Value = _machine_name;
              _sql_cmd.Parameters.Add("@pLoginName", SqlDbType.NVarChar, 50).Value = _machine_name;
              _sql_cmd.Parameters.Add("@pMachine", SqlDbType.NVarChar, 50).Value = _app_name;
              _sql_cmd.Parameters.Add("@pAlias", SqlDbType.NVarChar, 50).Value = _app_name;
              _sql_cmd.Parameters.Add("@pOSInstalled", SqlDbType.NVarChar, 128).Value = "";
              _sql_cmd.Parameters.Add("@pNETInstalled", SqlDbType.NVarChar, 10).Value = "";
              _sql_cmd.Parameters.Add("@pOSCompatible", SqlDbType.Bit).Value = true;

              // One command and parameter set serve the select, the update and the insert; only
              // CommandText changes.
              _sql_cmd.Parameters.Add("@APP_ID", SqlDbType.BigInt).Value = _app_id;

              if (_app_id == 0)
              {
                String _str_sql_select;

                // The lookup matches APP_NAME to the protocol string and APP_MACHINE to the app
                // name, the same values the insert writes.
                _str_sql_select = "SELECT   APP_ID "
                                + "  FROM   APPLICATIONS WITH (NOLOCK)"
                                + " WHERE   APP_NAME        = @pApplication"
                                + "   AND   APP_MACHINE     = @pMachine";

                _sql_cmd.CommandText = _str_sql_select;

                Object _obj = _sql_cmd.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, so the id stays zero and control
                // falls through to the insert.
                if (_obj != null)
                {
                  _app_id = (Int64)_obj;
                  _sql_cmd.Parameters["@APP_ID"].Value = _app_id;
                }
              }

              if (_app_id != 0)
              {
                _sql_cmd.CommandText = _str_sql;

                // A pending error time means an earlier SQL exception; the first lookup that finds
                // the row logs the disconnection and clears it.
                if (m_db_connection_error != DateTime.MinValue)
                {
                  TimeSpan _ts;

                  _ts = WGDB.Now - m_db_connection_error;
                  // Negative spans are clamped to zero; the span becomes a time of day, e.g. 90
                  // seconds formats as 00:01:30, and hours wrap past 24.
                  DateTime _tme = new DateTime((_ts.Ticks < 0 ? 0 : _ts.Ticks));

                  _msg_params[0] = _protocol;
                  _msg_params[1] = _tme.ToString("HH:mm:ss");

                  Log.Message(String.Format("STR_ALARM_DEVICE_DISCONNECTION:{0},{1},{2}", _msg_params[0], _msg_params[1], _app_name));

                  m_db_connection_error = DateTime.MinValue;
                }

                // Only an update touching exactly one row commits and returns; otherwise an insert
                // is attempted.
                if (_sql_cmd.ExecuteNonQuery() == 1)
                {
                  _trx.Commit();

                  return;
                }
              }

              _sql_cmd.CommandText = _str_sql_ins;

              // After an insert _app_id stays zero, so the next call runs the lookup again and
              // finds the new row.
              if (_sql_cmd.ExecuteNonQuery() == 1)
              {
                _trx.Commit();

                return;
              }
            }
          }
        }
        catch (SqlException _sql_ex)
        {
          // ERROR: 2601 Cannot insert duplicate key row in object 'sys.v_key_columns' with unique index 'IX_app_machine'.\nThe statement has been terminated.
          //        ...if update or insert fail, try again a new UpdateApplicationVersionRecord, use insert when update is fail.
          //        ...maybe other IIS process has update this row between 'update query fail' and 'insert query'
          if (_sql_ex.Number == 2601)
          {
            // A duplicate key means another writer inserted the row first; the zero id makes the
            // next call look it up again.
            _app_id = 0;
          }
          // ERROR:-2 TIMEOUT Error
          //        ...write the exception in log
          else if (_sql_ex.Number == -2)
          {
            Log.Exception(_sql_ex);
          }
          else
          {
            // Others errors: write in log
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
          }

          // Any SQL error records the time of the first failure; later errors keep that earliest
          // time until a lookup logs it.
          if (m_db_connection_error == DateTime.MinValue)
          {
            m_db_connection_error = WGDB.Now;
          }
        }
        catch (Exception _ex)
        {
          // Non-SQL errors are only logged and leave the error time unchanged.
          Log.Exception(_ex);
        }
      } // UpdateApplicationVersionRecord
    } // BralaviaComponentTest (class)
}
