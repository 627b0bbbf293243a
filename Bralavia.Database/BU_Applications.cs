using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using Bralavia.Utilities;
using System.Diagnostics;

namespace Bralavia.Database
{
  public class BU_Applications
  {
    private static System.Threading.Thread m_thread;

    //    CREATE TABLE [WGDB_000].[dbo].[APPLICATIONS](
    //      [APP_ID]                 BIGINT          NOT NULL, 
    //      [APP_NAME]               NVARCHAR (256)  NOT NULL,  -- The name of the application. By default, FileVersion.ProductName.
    //      [APP_VERSION]            NVARCHAR (50)  NOT NULL,  -- FileVersion.OriginalFilename. (uses Assembly location if necessary).
    //      [APP_IP_ADDRESS]         NVARCHAR (50)  NOT NULL,  -- Stores the IP address of the machine.
    //      [APP_MACHINE]            NVARCHAR (50)  NOT NULL,  -- The name identifying this particular machine.
    //      [APP_OS_USERNAME]        NVARCHAR (50)  NOT NULL,  -- Stores the Operating System user name.
    //      [APP_LOGIN_NAME]         NVARCHAR (50)  NOT NULL,  -- Stores the application login name, if available.
    //      [APP_LAST_ACCESS]        DATETIME       NOT NULL,  -- Time the application was open on this machine. Automatically set by DB.
    //      [APP_ALIAS]              NVARCHAR (200) NOT NULL   -- Alias set by Application. In API dlls will be systemInfo.
    //                               CONSTRAINT [PK_APPLICATIONS] PRIMARY KEY CLUSTERED ([APP_ID])
    //                               CONSTRAINT [IX_APP_NAME_MACHINE] UNIQUE NON CLUSTERED ( [APP_NAME], [APP_MACHINE]) 

    public static void Init()
    {
      StringBuilder _sb;
      SqlCommand _cmd_upd;

      Lock();

      try
      {
        // A second Init is ignored, so the table and adapter are built only once.
        if (m_dt_applications != null)
        {
          Log.Warning("Init: BU_Applications already initialized.");

          return;
        }


        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE   APPLICATIONS");
        _sb.AppendLine("   SET   APP_IP_ADDRESS    = @pApp_ip_address    ");
        _sb.AppendLine("       , APP_OS_USERNAME   = @pApp_os_username   ");
        _sb.AppendLine("       , APP_LOGIN_NAME    = @pApp_login_name    ");
        _sb.AppendLine("       , APP_VERSION       = @pApp_version       ");
        _sb.AppendLine("       , APP_LAST_ACCESS   = GETDATE ()          ");
        _sb.AppendLine("       , APP_OS_INSTALLED  = @pApp_os_installed  ");
        _sb.AppendLine("       , APP_NET_INSTALLED = @pApp_net_installed ");
        _sb.AppendLine("       , APP_OS_COMPATIBLE = @pApp_os_compatible ");
        _sb.AppendLine(" WHERE   APP_ID = @pApp_id ");

        // DataTable with structure
        m_dt_applications = NewApplications_DataTable();
        m_dt_applications_copy = m_dt_applications.Clone();

        // Update command
        _cmd_upd = new SqlCommand(_sb.ToString());
        // Only parameters named in the UPDATE text take effect; the rest are bound to columns but
        // the statement does not use them.
        _cmd_upd.Parameters.Add("@pApp_name", SqlDbType.NVarChar).SourceColumn = "APP_NAME";
        _cmd_upd.Parameters.Add("@pApp_version", SqlDbType.NVarChar).SourceColumn = "APP_VERSION";
        _cmd_upd.Parameters.Add("@pApp_machine", SqlDbType.NVarChar).SourceColumn = "APP_MACHINE";
        _cmd_upd.Parameters.Add("@pApp_ip_address", SqlDbType.NVarChar).SourceColumn = "APP_IP_ADDRESS";
        _cmd_upd.Parameters.Add("@pApp_os_username", SqlDbType.NVarChar).SourceColumn = "APP_OS_USERNAME";
        _cmd_upd.Parameters.Add("@pApp_login_name", SqlDbType.NVarChar).SourceColumn = "APP_LOGIN_NAME";
        _cmd_upd.Parameters.Add("@pApp_last_access", SqlDbType.NVarChar).SourceColumn = "APP_LAST_ACCESS";
        _cmd_upd.Parameters.Add("@pApp_alias", SqlDbType.NVarChar).SourceColumn = "APP_ALIAS";
        _cmd_upd.Parameters.Add("@pApp_id", SqlDbType.BigInt).SourceColumn = "APP_ID";
        _cmd_upd.Parameters.Add("@pApp_os_installed", SqlDbType.NVarChar).SourceColumn = "APP_OS_INSTALLED";
        _cmd_upd.Parameters.Add("@pApp_net_installed", SqlDbType.NVarChar).SourceColumn = "APP_NET_INSTALLED";
        _cmd_upd.Parameters.Add("@pApp_os_compatible", SqlDbType.Bit).SourceColumn = "APP_OS_COMPATIBLE";

        // SqlDataAdapter with commands
        m_sql_adap = new SqlDataAdapter();
        m_sql_adap.SelectCommand = null;
        m_sql_adap.InsertCommand = null;
        m_sql_adap.UpdateCommand = _cmd_upd;
        m_sql_adap.DeleteCommand = null;
        // A failing row does not stop the batch; Update finds such rows with GetErrors.
        m_sql_adap.ContinueUpdateOnError = true;
        m_sql_adap.UpdateBatchSize = 500;
        m_sql_adap.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        Unlock();
      }

      return;
    } // Init

    //------------------------------------------------------------------------------
    // PURPOSE : Create a new APPLICATIONS DataTable
    //
    //  PARAMS :
    //      - INPUT :
    //     
    //      - OUTPUT : 
    //
    // RETURNS :
    //      - The new DataTable.
    //
    private static DataTable NewApplications_DataTable()
    {
      DataTable _dt;

      _dt = new DataTable("APPLICATIONS");

      _dt.Columns.Add("APP_NAME", Type.GetType("System.String")).Unique = false;
      _dt.Columns.Add("APP_VERSION", Type.GetType("System.String")).Unique = false;
      _dt.Columns.Add("APP_MACHINE", Type.GetType("System.String")).Unique = false;
      _dt.Columns.Add("APP_IP_ADDRESS", Type.GetType("System.String")).Unique = false;
      _dt.Columns.Add("APP_OS_USERNAME", Type.GetType("System.String")).Unique = false;
      _dt.Columns.Add("APP_LOGIN_NAME", Type.GetType("System.String")).Unique = false;
      _dt.Columns.Add("APP_LAST_ACCESS", Type.GetType("System.DateTime")).Unique = false;
      _dt.Columns.Add("APP_ALIAS", Type.GetType("System.String")).Unique = false;

      // Unique constraint on APP_ID: a duplicate ID makes Rows.Add throw.
      _dt.Columns.Add("APP_ID", Type.GetType("System.Int64")).Unique = true;

      _dt.Columns.Add("APP_OS_INSTALLED", Type.GetType("System.String"));
      _dt.Columns.Add("APP_NET_INSTALLED", Type.GetType("System.String"));
      _dt.Columns.Add("APP_OS_COMPATIBLE", Type.GetType("System.Boolean"));

      COLUMN_APP_NAME = 0;



      COLUMN_APP_VERSION = 1;
      COLUMN_APP_MACHINE = 2;
      COLUMN_APP_IP_ADDRESS = 3;
      COLUMN_APP_OS_USERNAME = 4;
      COLUMN_APP_LOGIN_NAME = 5;
      COLUMN_APP_LAST_ACCESS = 6;
      COLUMN_APP_ALIAS = 7;
      // Col: 8
      COLUMN_APP_ID = 8;


      COLUMN_APP_OS_INSTALLED = 9;
      COLUMN_APP_NET_INSTALLED = 10;
      COLUMN_APP_OS_COMPATIBLE = 11;



      return _dt;
    } // NewApplications_DataTable

    //------------------------------------------------------------------------------
    // PURPOSE : Lock the module to guarantee exclusive access.
    //
    //  PARAMS :
    //      - INPUT :
    //     
    //      - OUTPUT : 
    //
    private static void Lock()
    {
      m_rw_lock.AcquireWriterLock(-1);

    } // Lock

    //------------------------------------------------------------------------------
    // PURPOSE : Unlock the module.
    //
    //  PARAMS :
    //      - INPUT :
    //     
    //      - OUTPUT : 
    //
    private static void Unlock()
    {
      m_rw_lock.ReleaseWriterLock();

    } //Unlock

    //------------------------------------------------------------------------------
    // PURPOSE : Update data modified in table APPLICATIONS
    //
    //  PARAMS :
    //      - INPUT :
    //        - SqlTransaction
    //
    //      - OUTPUT : 
    //
    // RETURNS :
    //      - true: modified data updated.
    //      - false: data wasn't updated.
    //
    internal static Boolean Update(SqlTransaction Trx)
    {
      Stopwatch _sw;
      Boolean _error;
      DataRow[] _dr_modified;
      Int32 _opened_count;
      DateTime _open_limit;        //Si la fecha de update es inferior a la actual, borrar el registro
      String _key = "Services";
      String _settingName = "AppRegisterOnWPKManager.ExpiredServiceSecsTimeout";
      // The timeout is read in seconds, clamped to 1..60000 with a default of 15, then negated so
      // AddSeconds moves back in time: 15 gives a cutoff of now minus 15 seconds.
      Int32 _secs_timeout = WELVOLIA.Common.GeneralParam.GetInt32(_key, _settingName, 15, 1, 60000) * -1;

      // Added trackdata
      _sw = Stopwatch.StartNew();
      _error = false;
      _opened_count = 0;
      _sw.Reset();
      _sw.Start();

      LogMSG("BU_Applications.Update Start");

      Lock();

      try
      {
        if (m_dt_applications == null)
        {
          Log.Error("Update: BU_Applications not initialized. Call Init first!");

          // If finished before return, that information is better to have in logs.
          LogMSG("BU_Applications.Update Finished");

          return false;
        }

        if (m_dt_applications.Rows.Count == 0)
        {
          LogMSG("BU_Applications.Update Finished: m_dt_applications.Rows.Count == 0");
          return true;
        }

        // Only rows flagged Modified are written; Add always leaves its row Modified, so this is
        // the set of entries reported since the last AcceptChanges.
        _dr_modified = m_dt_applications.Select("", "", DataViewRowState.ModifiedCurrent);

        if (_dr_modified.Length == 0)
        {
          LogMSG("BU_Applications.Update Finished: _dr_modified.Length <= 0");
          return true;
        }

        _opened_count = 0;

        // Empty temporal buffer
        m_dt_applications_copy.Clear();

        // Calculate date per delete
        _open_limit = WGDB.Now.AddSeconds(_secs_timeout);

        // Fill temporal buffer from modified cursors
        foreach (DataRow _dr in _dr_modified)
        {
          // ImportRow keeps the Modified state, which is what makes the adapter send the UPDATE
          // for the copied row.
          m_dt_applications_copy.ImportRow(_dr);
          _opened_count++;

          //Si es un registro inapropiado, borrar y quitar del recuento.
          if ((DateTime)_dr[COLUMN_APP_LAST_ACCESS] < _open_limit)
          {
            LogMSG(String.Format("COLUMN_APP_ID[{0}], COLUMN_APP_LAST_ACCESS[{1}], Now[{2}]"
                  , _dr[COLUMN_APP_ID]
                  , (DateTime)_dr[COLUMN_APP_LAST_ACCESS]
                  , _open_limit));

            _dr.Delete();
            m_dt_applications_copy.Rows.RemoveAt(m_dt_applications_copy.Rows.Count - 1);
            _opened_count--;
          }
        }

        // Accept changes in this table
        m_dt_applications.AcceptChanges();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        Unlock();
      }

      // If temporal buffer is empty, finish.
      _error = true;
      // Zero means every modified entry had expired. They are not in the copy and are not
      // written, and the call counts as a success.
      if (_opened_count == 0)
      {
        LogMSG("BU_Applications.Update Finished: _opened_count == 0");
        return true;
      }

      // Must declare the transaction in the command => Cannot begin a nested transaction, as it is not supported. No transaction or save point was supplied...
      try
      {
        m_sql_adap.UpdateCommand.Connection = Trx.Connection;
        m_sql_adap.UpdateCommand.Transaction = Trx;

        // Update every modified rows in DB.
        if (m_sql_adap.Update(m_dt_applications_copy) == m_dt_applications_copy.Rows.Count)
        {
          _error = false;
        }
        else
        {
          // Delete data with errors
          DataRow[] _dr_mod_error;

          _dr_mod_error = m_dt_applications_copy.GetErrors();

          if (_dr_mod_error.Length > 0)
          {
            // Entries whose update failed, for example an APP_ID with no row in APPLICATIONS, are
            // removed from memory so they are not retried on every cycle. A later Add creates them
            // again.
            Lock();
            try
            {
              foreach (DataRow _dr_error in _dr_mod_error)
              {
                DataRow[] _dr_select;

                _dr_select = m_dt_applications.Select("APP_ID = " + _dr_error[COLUMN_APP_ID]);

                if (_dr_select.Length > 0)
                {
                  _dr_select[0].Delete();
                }
              }
            }
            finally
            {
              // Runs even if a delete throws, so the live table never keeps rows in the Deleted
              // state, which Select and the next Update would trip over.
              m_dt_applications.AcceptChanges();
              Unlock();
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Warning("Exception: BU_Applications.Update.");
        Log.Exception(_ex);
      }
      _sw.Stop();
      LogMSG(String.Format("BU_Applications.Update Finished--> Registers:[{0}], ProcessTime[{1}]", _opened_count, _sw.ElapsedMilliseconds.ToString("#.##")));

      return !_error;
    } // Update_Applications

    /// <summary>
    /// Tracing is switched on and off by a general parameter that is read on every call, so it can
    /// be changed without a restart.
    /// </summary>
    internal static void LogMSG(String msg)
    {
      String _key = "Services";
      String _settingName = "AppRegisterOnWPKManager.MSG";

      if (WELVOLIA.Common.GeneralParam.GetBoolean(_key, _settingName, false))
      {
        Log.Message(msg);
      }
    } // LogMsg

    //------------------------------------------------------------------------------
    // PURPOSE : Add or update a register in cursor.
    //
    //  PARAMS :
    //      - INPUT :
    //        - Specific data
    //     
    //      - OUTPUT : 
    //
    // RETURNS :
    //      - true: Inserted.
    //      - false: Not inserted.
    //
    internal static Boolean Add(ApplicationVersionDto applicationVersionDto)
    {
      DataRow _dr_app;
      String _find;
      DataRow[] _dr_sel;
      Boolean _added;
      StringBuilder _sb;
      _added = false;

      // Each application can only insert one row.

      Lock();

      try
      {
        if (m_dt_applications == null)
        {
          Log.Error(String.Format("Exception: BU_Applications.Add Application:{0}, ID{1}, Machine:{2}",
                            applicationVersionDto.Application,
                            applicationVersionDto.AppId,
                            applicationVersionDto.Machine)
          );

          _added = false;

          return false;
        }

        _find = "APP_ID = " + applicationVersionDto.AppId;
        // APP_ID is unique in the table, so at most one row matches; a second report with the same
        // ID updates that row.
        _dr_sel = m_dt_applications.Select(_find);
        if (_dr_sel != null && _dr_sel.Length > 0)
        {
          _dr_app = _dr_sel[0];
        }
        else
        {
          _dr_app = m_dt_applications.NewRow();

          _dr_app[COLUMN_APP_ID] = applicationVersionDto.AppId;

          m_dt_applications.Rows.Add(_dr_app);
        }

        _dr_app[COLUMN_APP_NAME] = applicationVersionDto.Application;
        _dr_app[COLUMN_APP_VERSION] = applicationVersionDto.Version;
        _dr_app[COLUMN_APP_MACHINE] = applicationVersionDto.Machine;
        _dr_app[COLUMN_APP_IP_ADDRESS] = applicationVersionDto.IPAdress;
        _dr_app[COLUMN_APP_OS_USERNAME] = applicationVersionDto.OSUserName;
        _dr_app[COLUMN_APP_LOGIN_NAME] = applicationVersionDto.LoginName;
        // Stamped with the database clock, not the client's, so the expiry cutoff in Update
        // compares times from one clock.
        _dr_app[COLUMN_APP_LAST_ACCESS] = WGDB.Now;
        _dr_app[COLUMN_APP_ALIAS] = applicationVersionDto.Alias;
        //******** [ Add OS, NET and flag of snapshot ]   OS Version installed, .NET installed, and compatible flag.
        _dr_app[COLUMN_APP_OS_INSTALLED] = applicationVersionDto.OSInstalled;
        _dr_app[COLUMN_APP_NET_INSTALLED] = applicationVersionDto.NETInstalled;
        _dr_app[COLUMN_APP_OS_COMPATIBLE] = applicationVersionDto.OSCompatible;


        // AcceptChanges followed by SetModified leaves even a new row in the Modified state.
        // Update selects only ModifiedCurrent rows and has only an UPDATE command, so a row is
        // never inserted and must already exist in APPLICATIONS.
        _dr_app.AcceptChanges();
        _dr_app.SetModified();

        _added = true;

        _sb = new StringBuilder();
        _sb.Append("BU_Applications.Add");
        _sb.Append(String.Format(" Application:{0}", _dr_app[COLUMN_APP_NAME]));
        _sb.Append(String.Format(" ,ID{0}", _dr_app[COLUMN_APP_ID]));
        _sb.Append(String.Format(" ,Machine:{0}", _dr_app[COLUMN_APP_MACHINE]));
        _sb.Append(String.Format(" ,Date:{0}", _dr_app[COLUMN_APP_LAST_ACCESS]));

        LogMSG(_sb.ToString());
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Exception: BU_Applications.Add Application:{0}, ID{1}, Machine:{2}",
                                 applicationVersionDto.Application,
                                 applicationVersionDto.AppId,
                                 applicationVersionDto.Machine)
        );


        Log.Exception(_ex);
      }
      finally
      {
        Unlock();
      }

      return _added;
    } // Add

    // Cursors to access columns by index. Through an indexer is faster than through DataRow column name.
    private static Int16 COLUMN_APP_NAME = 0;
    private static Int16 COLUMN_APP_VERSION = 1;
    private static Int16 COLUMN_APP_MACHINE = 2;
    private static Int16 COLUMN_APP_IP_ADDRESS = 3;
    private static Int16 COLUMN_APP_OS_USERNAME = 4;
    private static Int16 COLUMN_APP_LOGIN_NAME = 5;
    private static Int16 COLUMN_APP_LAST_ACCESS = 6;
    private static Int16 COLUMN_APP_ALIAS = 7;
    private static Int16 COLUMN_APP_ID = 8;
    //******** [ Add OS, NET and flag of snapshot ]   OS Version installed, .NET installed, and compatible flag.
    private static Int16 COLUMN_APP_OS_INSTALLED = 9;
    private static Int16 COLUMN_APP_NET_INSTALLED = 10;
    private static Int16 COLUMN_APP_OS_COMPATIBLE = 11;

    // RWLock
    private static System.Threading.ReaderWriterLock m_rw_lock = new System.Threading.ReaderWriterLock();

    // DataTable & SqlDataAdapter
    private static DataTable m_dt_applications = null;
    private static SqlDataAdapter m_sql_adap = null;
    // A copy of the DataTable to work with
    private static DataTable m_dt_applications_copy = null;

  }
}
