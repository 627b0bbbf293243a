using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.InteropServices;

using WELVOLIA.CommonA;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Provides access services from the general parameters dictionary.
  /// </summary>
  public static class GeneralParamService
  {
    #region Private Members
    /// <summary>
    /// Set once by Init from the process name; when true no refresh thread is started, so this
    /// process never loads parameters through this service.
    /// </summary>
    private static Boolean m_current_process_LKT_Terminal;
    /// <summary>
    /// Default pause between refreshes, used when RefreshRateInMilliseconds is absent from
    /// GeneralParams: 2 * 60 * 1000 = 120000 ms.
    /// </summary>
    private const Int32 REFRESH_PERIOD = 2 * 60 * 1000;  // Two minutes
    /// <summary>
    /// Pause after an exception in the refresh loop or a failed dictionary creation.
    /// </summary>
    private const Int32 ERROR_WAIT_HINT = 10 * 1000;      // Ten seconds
    /// <summary>
    /// Floor for the refresh period: a configured rate below 5000 ms is raised to 5000, and an
    /// empty read also retries after this pause.
    /// </summary>
    private const Int32 MIN_REFRESH_PERIOD = 5 * 1000;   // Five seconds

    #endregion // Private Members

    #region Public Members

    /// <summary>
    /// Guard so Init runs its body only once; it is not locked, so two threads calling Init at once
    /// could both pass it.
    /// </summary>
    public static bool m_init = false;
    /// <summary>
    /// Makes a copy of the GeneralParam dictionary.
    /// </summary>
    /// <returns>Copy of the GeneralParam dictionary</returns>
    public static GeneralParamDictionary GetDictionary()
    {
      try
      {
        // Outside design mode this blocks until the refresh thread has published parameters at
        // least once, so callers never copy an empty dictionary.
        if ( !GeneralParam.IsDesignMode() )
        {
          GeneralParam.m_ev_data_available.WaitOne();
        }

        // A reader lock is enough because the refresh thread swaps the whole dictionary under the
        // writer lock instead of editing it.
        GeneralParam.m_rw_lock.AcquireReaderLock( Timeout.Infinite );
        GeneralParamDictionary _gp_dictionary = new GeneralParamDictionary();

        foreach ( string _key in GeneralParam.m_params.Keys )
        {
          _gp_dictionary.Add( _key, GeneralParam.m_params[_key] );
        }

        // The copy is returned, so callers may change it without touching the shared dictionary.
        return _gp_dictionary;
      }
      finally
      {
        // Runs even if WaitOne or the lock call throws; ReleaseReaderLock then throws because no
        // lock is held.
        GeneralParam.m_rw_lock.ReleaseReaderLock();
      }
    } // GetDictionary

    /// <summary>
    /// With this function we can update the value of a element of the
    /// Dictionary GeneralParam.m_params without making a new copy in
    /// a new Dictionary. This method takes the writer lock
    /// </summary>
    /// <param name="key">Key of the parameter</param>
    /// <param name="value">New value of the parameter</param>
    public static bool UpdateParameterInDictionary(string key, string value)
    {
      try
      {
        // Blocks until the first load, otherwise the next refresh would count this key as changed
        // and overwrite it.
        GeneralParam.m_ev_data_available.WaitOne();
        // Writes under the writer lock, so updates and readers are serialized against each other.
        GeneralParam.m_rw_lock.AcquireWriterLock(Timeout.Infinite);

        // The value lasts only until the next refresh that replaces m_params.
        GeneralParam.m_params[key] = value;
      }
      finally
      {
        GeneralParam.m_rw_lock.ReleaseWriterLock();
      }
      
      // Always true; failures surface as exceptions.
      return true;
    } // UpdateParameterInDictionary

    public static Boolean Init()
    {
      if (m_init)
      {
        return true;
      }

      m_init = true;

      // When LKS_VC_DEV is set and the host is Visual Studio, readers are released at once and no
      // database thread starts, so the designer does not hang waiting for data.
      if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("LKS_VC_DEV")))
      {
        if (Process.GetCurrentProcess().ProcessName == "devenv")
        {
          GeneralParam.m_ev_data_available.Set();
          return true;
        }
      }

      m_current_process_LKT_Terminal = (Process.GetCurrentProcess().ProcessName == "LKT_Terminal");

      // Only processes other than LKT_Terminal start the refresh thread; in LKT_Terminal,
      // GetDictionary waits until m_ev_data_available is set elsewhere.
      if (!m_current_process_LKT_Terminal)
      {
        Thread _thread = new Thread(GeneralParamsThread);
        _thread.Name = "GeneralParamsThread";
        // A background thread: its endless loop does not keep the process alive when the process
        // ends.
        _thread.IsBackground = true;
        _thread.Start();
      }

      return true;
    } // Init

    /// <summary>
    /// Generate automatically general param.
    /// </summary>
    /// <param name="groupKey">Group key</param>
    /// <param name="subjectKey">Subject key</param>
    /// <param name="value">Value</param>
    /// <returns>True if one row was inserted or updated</returns>
    public static Boolean GenerateGeneralParam(String groupKey, String subjectKey, String value, SqlTransaction transaction, ParamatersTypeForSite? downloadType = ParamatersTypeForSite.NotAssigned)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine ("IF EXISTS (SELECT  1                                ");
        _sb.AppendLine ("             FROM  GENERAL_PARAMS                   ");
        _sb.AppendLine ("            WHERE  GP_GROUP_KEY   = @pGKey          ");
        _sb.AppendLine ("              AND  GP_SUBJECT_KEY = @pKey)          ");
        _sb.AppendLine ("  UPDATE GENERAL_PARAMS                             ");
        _sb.AppendLine ("     SET GP_KEY_VALUE    = @pValue                  ");
        // The download type column is written only on a center site with an assigned type; the
        // same condition must guard all three inserts so the column and value lists stay aligned.
        if (WELVOLIA.CommonA.Misc.IsCenter() && downloadType != ParamatersTypeForSite.NotAssigned)
        {
          _sb.AppendLine("     , GP_MS_DOWNLOAD_TYPE = @pDownloadType       ");
        }
        _sb.AppendLine ("   WHERE GP_GROUP_KEY    = @pGKey                   ");
        _sb.AppendLine ("     AND GP_SUBJECT_KEY  = @pKey                    ");
        
        _sb.AppendLine ("ELSE                                                ");
        
        _sb.AppendLine ("  INSERT INTO GENERAL_PARAMS                        ");
        _sb.AppendLine ("              (GP_GROUP_KEY                         ");
        _sb.AppendLine ("             , GP_SUBJECT_KEY                       ");
        if (WELVOLIA.CommonA.Misc.IsCenter() && downloadType != ParamatersTypeForSite.NotAssigned)
        {
          _sb.AppendLine("             , GP_MS_DOWNLOAD_TYPE                ");
        }
        _sb.AppendLine ("             , GP_KEY_VALUE)                        ");
        _sb.AppendLine ("         VALUES                                     ");
        _sb.AppendLine ("              (@pGKey                               ");
        _sb.AppendLine ("             , @pKey                                ");
        if(WELVOLIA.CommonA.Misc.IsCenter() && downloadType != ParamatersTypeForSite.NotAssigned)
        {
          _sb.AppendLine("             , @pDownloadType                     ");
        }
        _sb.AppendLine ("             , @pValue)                             ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), transaction.Connection, transaction))
        {
          _cmd.Parameters.Add("@pGKey", SqlDbType.NVarChar).Value = groupKey;
          _cmd.Parameters.Add("@pKey", SqlDbType.NVarChar).Value = subjectKey;
          _cmd.Parameters.Add("@pValue", SqlDbType.NVarChar).Value = value;
          // Always added, even when the SQL text does not reference it; an unused parameter is
          // ignored by SQL Server.
          _cmd.Parameters.Add("@pDownloadType", SqlDbType.Int).Value = downloadType;

          // True only when exactly one row was updated or inserted.
          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (SqlException _ex)
      {
        // SQL errors are logged and reported as false instead of thrown, so the caller's
        // transaction stays open for it to decide.
        Log.Warning(" *** Sql Exception: Number: " + _ex.Number.ToString() + ". " +
                              _ex.Message.ToString() + " *** Details: \r\n" +  _ex.StackTrace + "\r\n");
        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // GenerateGeneralParam
    #endregion // Public Members

    #region Service General Params
    /// <summary>
    /// Thread function to read & update the general parameters
    /// </summary>
    private static void GeneralParamsThread()
    {
      // Variable to control wait time hint between runs
      Int32 _wait_hint = 0;

      // Loop forever
      while ( true )
      {
        // Reset on every pass so a continue never leaves the previous cycle's dictionaries in use.
        GeneralParamDictionary _new_params      = null;
        GeneralParamDictionary _new_params_copy = null;

        try
        {
          _new_params = null;
          _new_params_copy = null;

          // Sleep next cycle
          System.Threading.Thread.Sleep( _wait_hint );
          // Default for the next pass; the steps below may lower or replace it.
          _wait_hint = REFRESH_PERIOD;

          // Only refresh data if connected to database
          if ( !WGDB.Initialized || WGDB.ConnectionState != System.Data.ConnectionState.Open )
          {
            // Not connected yet: poll again in half a second instead of waiting the full period.
            _wait_hint = 500;

            continue;
          }

          Boolean _changed = false;
          StringBuilder _sb = new StringBuilder();

          // Read general params from database
          if ( ! LoadGeneralParams(_sb, out _wait_hint, out _new_params, out _new_params_copy, out _changed) )
          {
            // LoadGeneralParams has already set the wait hint (10 s on creation failure, 5 s on an
            // empty read).
            continue;
          }

          // Update dictionary with new values
          if ( _changed )
          {
            try
            {
              GeneralParam.m_rw_lock.AcquireWriterLock( Timeout.Infinite );

              // Swapping the reference under the writer lock lets readers see either the whole old
              // set or the whole new set, never a mix.
              GeneralParam.m_params = _new_params;
            }
            finally
            {
              GeneralParam.m_rw_lock.ReleaseWriterLock();

            
              // Logged after the lock is released so logging does not hold up readers.
              if (_sb.Length > 0)
              {
                Log.Warning(String.Format("General Params Changed!. Details:{0}", _sb.ToString()));
              }            
            }
          }

       
          // Set on every successful read, even without changes, so waiters in GetDictionary are
          // released after the first load.
          GeneralParam.m_ev_data_available.Set();

          // Read BigIncrementsData
          if(!GeneralParam.m_params.GetBoolean("MultiSite", "IsCenter", false))
          {

            if (!BigIncrementsData.LoadBigIncrementsData())
            {
              Log.Error("Error reading BigIncrementsData from DB. Used values from General Params");
            }
          }

          // Read OperationVoucherParams
          if (!WELVOLIA.CommonA.OperationVoucherParams.LoadOperationVoucherParameters())
          {
            // A failure here keeps the wait hint from LoadGeneralParams and skips the shorter
            // retry below.
            continue;
          }

          if (!WELVOLIA.CommonA.OperationVoucherParams.LoadData)
          {
            // While voucher data is not yet loaded, retry after 5 s instead of the full period.
            _wait_hint = MIN_REFRESH_PERIOD;
          }
        }
        catch ( Exception _ex )
        {
          Log.Exception( _ex );
          // Any unexpected error waits 10 s before retrying, so a persistent fault does not spin
          // the loop.
          _wait_hint = ERROR_WAIT_HINT;
        }

      }  // while(true)

    } // GeneralParamsThread

    /// <summary>
    /// Load the value of all general parameters from database and checks for differences
    /// </summary>
    /// <param name="_sb">Out string of differences</param>
    /// <param name="_wait_hint">Time to wait for the next thread execution</param>
    /// <param name="_new_params">Value of the general parameters read from the database</param>
    /// <param name="_changed">True if there are any differences with the current general parameters</param>
    /// <returns>False if the general parameters could not be read</returns>
    private static Boolean LoadGeneralParams(StringBuilder _sb, out Int32 _wait_hint, out GeneralParamDictionary _new_params, out GeneralParamDictionary _new_params_copy, out Boolean _changed)
    {
      // The freshly read dictionary becomes the published one; the copy is used only for the
      // comparison and is consumed by it.
      _new_params = GeneralParamDictionaryFactory.Create ();
      _new_params_copy = new GeneralParamDictionary();
      _changed = false;

      if (_new_params == null)
      {
        _wait_hint = ERROR_WAIT_HINT;
    
        Log.Warning("Create GeneralParamDictionary failed!");

        return false;
      }

      if (_new_params.Count == 0)
      {
        _wait_hint = MIN_REFRESH_PERIOD;

        Log.Warning("Read GeneralParams.Count = 0");
        return false;
      }

 
      _new_params_copy = new GeneralParamDictionary ();
      foreach ( string _key in _new_params.Keys )
      {
        _new_params_copy.Add ( _key, _new_params[_key] );
      }
      // Example: a stored value of 1000 is raised to 5000 by the check below; a missing key gives
      // 120000.
      _wait_hint = _new_params_copy.GetInt32 ("GeneralParams", "RefreshRateInMilliseconds", REFRESH_PERIOD);

      if (_wait_hint < MIN_REFRESH_PERIOD)
      {
        _wait_hint = MIN_REFRESH_PERIOD;
      }

      _changed = false;

      // On the first load everything counts as changed, and the per-key log lines below are
      // skipped for an empty current set.
      if ( GeneralParam.m_params.Count == 0 )
      {
        _changed = true;
      }

      // The StringBuilder is cleared here, so earlier contents passed in are discarded.
      _sb.Length = 0;

      // Compare General Params. May exist keys deleted or modified.
      foreach ( string _key in GeneralParam.m_params.Keys )
      {
        if (_new_params_copy.ContainsKey (_key))
        {
          // String inequality on values; a key whose value is unchanged is not logged.
          if (_new_params_copy[_key] != GeneralParam.m_params[_key] )
          {
            _changed = true;

            _sb.AppendLine();
            _sb.AppendFormat("- Key Changed: {0}, Value: {1}, Previous: {2}", _key, _new_params_copy[_key], GeneralParam.m_params[_key]);
          }
          // Matched keys are removed so that only keys new to the database remain in the copy
          // afterwards.
          _new_params_copy.Remove (_key);
        }
        else
        {
          _changed = true;

          _sb.AppendLine();
          _sb.AppendFormat("- Key Deleted: {0}, Value: {1}", _key, GeneralParam.m_params[_key]);
        }
      }

      // Now, the rest in _new_params are new keys
      if (GeneralParam.m_params.Count > 0 && _new_params_copy.Count > 0)
      {
        _changed = true;
        foreach (String _key in _new_params_copy.Keys)
        {
          _sb.AppendLine();
          _sb.AppendFormat("- Key Added: {0}, Value: {1}", _key, _new_params_copy[_key]);
        }
      }

      return true;
    } // LoadGeneralParams

    /// <summary>
    /// Replaces the parameters at once without comparing, logging or signalling waiters; a null
    /// result from Create keeps the current parameters.
    /// </summary>
    public static void ReloadGP()
    {
      GeneralParamDictionary _new_params = GeneralParamDictionaryFactory.Create();
      if (_new_params == null)
      {
        return;
      }

      try
      {
        GeneralParam.m_rw_lock.AcquireWriterLock(Timeout.Infinite);

        GeneralParam.m_params = _new_params;
      }
      finally
      {
        GeneralParam.m_rw_lock.ReleaseWriterLock();
      }

    } // ReloadGP
    #endregion
  } // GeneralParamService
} // WELVOLIA.Common
