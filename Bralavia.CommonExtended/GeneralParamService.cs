/*
 * Keeps an in-memory cache of general parameters in GeneralParam.m_params current and hands out
 * copies of it. Init starts a background loop, except in LKT_Terminal or a development IDE
 * session. The loop reloads the parameters through GeneralParamDictionaryFactory and diffs them
 * against the cache. It then swaps in the new dictionary under the writer lock of
 * GeneralParam.m_rw_lock and sets GeneralParam.m_ev_data_available, which readers wait on before
 * taking the reader lock. In the LPSOperations Console process with a local payment system
 * installed, loaded keys are filtered and venue-specific keys are resolved for the own venue into
 * a DataTable written back to the LPS database. GenerateGeneralParam separately upserts one
 * GENERAL_PARAMS row inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Bralavia.Database;
using WELVOLIA.Common;
using Log = Bralavia.Logger.Log;


namespace Bralavia.CommonExtended
{
  public static class GeneralParamService
  {
    /// <summary>
    /// True when the running process is LKT_Terminal; Init sets it once and then starts no refresh
    /// thread.
    /// </summary>
    static bool m_current_process_LKT_Terminal;
    /// <summary>
    /// Fallback when RefreshRateInMilliseconds is absent, and the wait after an ordinary refresh
    /// pass.
    /// </summary>
    const int REFRESH_PERIOD = 120000; // Default value Refresh every 2 minutes
    /// <summary>
    /// Wait in milliseconds after an exception in the refresh loop or a null dictionary from the
    /// factory.
    /// </summary>
    const int ERROR_WAIT_HINT = 10000;
    /// <summary>
    /// Lower bound on the configured refresh rate; also the retry wait after an empty load or while
    /// OperationVoucherParams.LoadData is false.
    /// </summary>
    const int MIN_REFRESH_PERIOD = 5000;

    /// <summary>
    /// Returns a new dictionary holding every current key and value, copied under the reader lock,
    /// so callers can change it without touching the shared cache and a later swap doesn't alter
    /// it. Outside design mode it first blocks until availability has been signalled.
    /// </summary>
    public static GeneralParamDictionary GetDictionary()
    {
      try {
        if (!GeneralParam.IsDesignMode())
        {
          GeneralParam.m_ev_data_available.WaitOne();
        }
        GeneralParam.m_rw_lock.AcquireReaderLock(Timeout.Infinite);

        GeneralParamDictionary _params_dictionary = new GeneralParamDictionary();

        foreach (String _key in GeneralParam.m_params.Keys)
        {
          _params_dictionary.Add(_key, GeneralParam.m_params[_key]);
        }

        return _params_dictionary;

      }
      finally {
        GeneralParam.m_rw_lock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Updates a key in the dictionary 
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static Boolean UpdateParameterInDictionary(String key, String value)
    {
      // The writer lock is held while the shared dictionary is written. The change lives in
      // memory only and is lost when the next refresh swaps in a new dictionary.
      try {
        // Waits for availability even in design mode, unlike GetDictionary.
        GeneralParam.m_ev_data_available.WaitOne();
        
        GeneralParam.m_rw_lock.AcquireWriterLock(Timeout.Infinite);
        GeneralParam.m_params[key] = value;
        return true;
      }
      finally {
        GeneralParam.m_rw_lock.ReleaseWriterLock();
      }
    }
    /// <summary>
    /// Guards Init so only the first call does any work; later calls return true at once.
    /// </summary>
    public static Boolean m_init = false;
    public static Boolean Init()
    {
      if (m_init)
      {
        return true;
      }

      m_init = true;

      // Inside the IDE with LKS_VC_DEV set no refresh thread starts, and the event is set so
      // readers don't block on a load that never comes.
      if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("LKS_VC_DEV")) && Process.GetCurrentProcess().ProcessName == "devenv")
      {
        GeneralParam.m_ev_data_available.Set();
        return true;
      }

      m_current_process_LKT_Terminal = (Process.GetCurrentProcess().ProcessName == "LKT_Terminal");

      if(!m_current_process_LKT_Terminal)
      {
        Thread.Sleep(500);
        Thread _me = new Thread(GeneralParamsThread);
        // Identify the thread for logging (all Windows versions don't access to the Thread.Name property)
        _me.Name = "GeneralParamsThread";
        // A background thread doesn't keep the process alive at shutdown; the loop itself never
        // exits.
        _me.IsBackground = true;
        _me.Start();
      }

      return true;

    }

    /// <summary>
    /// Upserts one row on the caller's connection and transaction and leaves commit or rollback to
    /// the caller. It returns true only when exactly one row was affected, and false after logging
    /// any exception. The download type column is written only on a center database and when
    /// downloadType is not NotAssigned.
    /// </summary>
    public static Boolean GenerateGeneralParam(String groupKey, String subjectKey, String value, SqlTransaction transaction, Nullable<ParametersTypeForSite> downloadType = ParametersTypeForSite.NotAssigned)
    {
      try
      {
        StringBuilder _sql;
        _sql = new StringBuilder();
        _sql.AppendLine("IF EXISTS (SELECT  1                                ");
        _sql.AppendLine("             FROM  GENERAL_PARAMS                   ");
        _sql.AppendLine("            WHERE  GP_GROUP_KEY   = @pGKey          ");
        _sql.AppendLine("              AND  GP_SUBJECT_KEY = @pKey)          ");
        _sql.AppendLine("  UPDATE GENERAL_PARAMS                             ");
        _sql.AppendLine("     SET GP_KEY_VALUE    = @pValue                  ");        
        // The same two checks gate the SET clause, the column list and the VALUES list, so the
        // INSERT column and value counts stay aligned; changing one check alone breaks the
        // statement.
        if ( Misc_Database.IsCenter())
        {
          if (downloadType != ParametersTypeForSite.NotAssigned)
          {
            _sql.AppendLine("     , GP_MS_DOWNLOAD_TYPE = @pDownloadType       ");
          }
        }
        _sql.AppendLine("   WHERE GP_GROUP_KEY    = @pGKey                   ");
        _sql.AppendLine("     AND GP_SUBJECT_KEY  = @pKey                    ");
        _sql.AppendLine("ELSE                                                ");
        _sql.AppendLine("  INSERT INTO GENERAL_PARAMS                        ");
        _sql.AppendLine("              (GP_GROUP_KEY                         ");
        _sql.AppendLine("             , GP_SUBJECT_KEY                       ");
        if ( Misc_Database.IsCenter())
        {
          if (downloadType != ParametersTypeForSite.NotAssigned)
          {
            _sql.AppendLine("             , GP_MS_DOWNLOAD_TYPE                ");
          }
        }
        _sql.AppendLine("             , GP_KEY_VALUE)                        ");
        _sql.AppendLine("         VALUES                                     ");
        _sql.AppendLine("              (@pGKey                               ");
        _sql.AppendLine("             , @pKey                                ");
        if ( Misc_Database.IsCenter())
        {
          if (downloadType != ParametersTypeForSite.NotAssigned)
          {
            _sql.AppendLine("             , @pDownloadType                     ");
          }
        }
        _sql.AppendLine("             , @pValue)                             ");

        using (SqlCommand sql_command = new SqlCommand(_sql.ToString(), transaction.Connection, transaction))
        {
          sql_command.Parameters.Add("@pGKey", SqlDbType.NVarChar).Value = groupKey;
          sql_command.Parameters.Add("@pKey", SqlDbType.NVarChar).Value = subjectKey;
          sql_command.Parameters.Add("@pValue", SqlDbType.NVarChar).Value = value;
          // Always supplied; when the text doesn't reference it, the parameter goes unused.
          sql_command.Parameters.Add("@pDownloadType", SqlDbType.Int).Value = downloadType;

          // The count comes from whichever branch ran, so updating one existing row or inserting a
          // new one both give 1; more than one matching row gives a higher count and false.
          return (sql_command.ExecuteNonQuery() == 1);
        }
      }
      catch (SqlException _sql_ex)
      {
        // SQL errors are logged as warnings with their error number, not as exceptions.
        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }
    
    /// <summary>
    /// Runs forever on the thread Init starts. Each pass sleeps for the wait chosen by the previous
    /// pass, reloads the parameters and swaps the cache if anything changed. It then signals
    /// availability and refreshes the big-increment and voucher data.
    /// </summary>
    private static void GeneralParamsThread()
    {
      int _wait_hint;
      Boolean _changed;
      StringBuilder _sb_params_changed;

      _wait_hint = 0;


      while(true)
      {
        GeneralParamDictionary _new_params = null;
        GeneralParamDictionary _new_params_copy = null;

        try
        {

          if (_new_params_copy != null)
          {
            _new_params_copy.Clear();
          }

          if (_new_params != null)
          {
            _new_params.Clear();
          }

          _new_params_copy = null;
          _new_params = null;

          // The first pass waits 0 ms, so the initial load happens at once; afterwards
          // REFRESH_PERIOD applies unless a later step picks another wait.
          Thread.Sleep(_wait_hint);
          _wait_hint = REFRESH_PERIOD;

          // In offline mode the database check is skipped; otherwise the loop polls every 500 ms
          // until WGDB is initialized and open.
          if(!ResourceService.is_Offline)
          {
            if (!WGDB.Initialized || WGDB.ConnectionState != ConnectionState.Open)
            {
              _wait_hint = 500;
              continue;
            }
          }

          _sb_params_changed = new StringBuilder();
          // On failure LoadGeneralParams has already chosen the retry wait, and both the cache and
          // the event stay untouched.
          if (!LoadGeneralParams(_sb_params_changed, out _wait_hint, out _new_params, out _new_params_copy, out _changed))
          {
            continue;
          }

          // The reference is replaced wholesale, so a reader holding the reader lock finishes
          // against the old dictionary.
          if (_changed)
          {
            try
            {
              GeneralParam.m_rw_lock.AcquireWriterLock(Timeout.Infinite);
              GeneralParam.m_params = _new_params;
            }
            finally {
              // The change log is written after the writer lock is released, so readers aren't
              // held up by it.
              GeneralParam.m_rw_lock.ReleaseWriterLock();

              if (_sb_params_changed.Length > 0)
              {
                Log.Warning(String.Format("General Params Changed!. Details:{0}", _sb_params_changed.ToString()));
              }
            }
          }

          // Set on every successful load, changed or not, which lets callers waiting in
          // GetDictionary and UpdateParameterInDictionary proceed.
          GeneralParam.m_ev_data_available.Set();

          // Big increments load only on a non-center site, and a failure there is just logged. A
          // voucher load failure skips the rest of the pass with the wait already chosen. Voucher
          // data not yet loaded shortens the next wait to MIN_REFRESH_PERIOD.
          if (WGDB.ConnectionState == ConnectionState.Open)
          {
           

            // Load Big Increments Data.
            if (!GeneralParam.m_params.GetBoolean("MultiSite", "IsCenter", false) && !BigIncrementsData.LoadBigIncrementsData())
            {
              Log.Error("Error reading BigIncrementsData from DB. Used values from General Params");
            }

            if (!OperationVoucherParams.LoadOperationVoucherParameters())
            {
              continue;
            }
            else if(!OperationVoucherParams.LoadData)
            {
              _wait_hint = MIN_REFRESH_PERIOD;
            }
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          // Any exception ends the pass, and the next attempt follows after ERROR_WAIT_HINT.
          _wait_hint = ERROR_WAIT_HINT;
        }

      }
    }

    /// <summary>
    /// Loads a new dictionary, sets the next wait and diffs the load against the cache into _sb and
    /// _changed. It returns false only when the load is null or empty. The _new_params it returns
    /// is what the caller installs; in the LPS console process that is the filtered or LPS-reloaded
    /// set, not the raw load.
    /// </summary>
    private static Boolean LoadGeneralParams(StringBuilder _sb, out int _wait_hint, out GeneralParamDictionary _new_params, out GeneralParamDictionary _new_params_copy, out Boolean _changed)
    {
      _new_params = GeneralParamDictionaryFactory.Create();

      if (_new_params == null)
      {
        _wait_hint = ERROR_WAIT_HINT;

        Log.Warning("Create GeneralParamDictionary failed!");
        _new_params_copy = null;
        _changed = false;

        return false;
      }

      // An empty load counts as transient: the cache is kept and the load is retried after
      // MIN_REFRESH_PERIOD.
      if (_new_params.Count == 0)
      {
        _wait_hint = MIN_REFRESH_PERIOD;

        Log.Warning("Read GeneralParams.Count = 0");
        _new_params_copy = null;
        _changed = false;

        return false;
      }

      // For example, a configured 3000 is raised to 5000, and a missing value gives 120000.
      _wait_hint = _new_params.GetInt32("GeneralParams", "RefreshRateInMilliseconds", REFRESH_PERIOD);
      if (_wait_hint < MIN_REFRESH_PERIOD) _wait_hint = MIN_REFRESH_PERIOD;

      _changed = false;

      // An empty cache means this is the first load, which always counts as a change.
      if (GeneralParam.m_params.Count == 0)
      {
        _changed = true;
      }

      _new_params_copy = new GeneralParamDictionary();
      DataTable _gp_to_update_LPS = null;
      // The table exists only when a local payment system is installed or connected to the main
      // WPK; it collects rows to write back to the LPS database.
      if (LocalPaymentSystem.Installed || LocalPaymentSystem.IsLpsInstalledAndConnectedMainWpk)
      {
        _gp_to_update_LPS = new DataTable();
        _gp_to_update_LPS.Columns.Add("GP_GROUP_KEY", System.Type.GetType("System.String"));
        _gp_to_update_LPS.Columns.Add("GP_SUBJECT_KEY", System.Type.GetType("System.String"));
        _gp_to_update_LPS.Columns.Add("GP_KEY_VALUE", System.Type.GetType("System.String"));
      }


      // Diffing runs without LPS, and with LPS installed only in the LPSOperations Console
      // process; other LPS processes skip it.
      if (!LocalPaymentSystem.Installed || (LocalPaymentSystem.Installed && System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("Bralavia.Components.LPSOperations.Console")))
      {
        Boolean _is_specific_gp_of_venue;
        if (LocalPaymentSystem.Installed) // LPSOperations Console
        {
          // Keeps only keys known to the LPS set or to the current cache, checking LPS first so a
          // key in both is added once; _new_params then becomes that filtered set.
          foreach (KeyValuePair<String, String> _kp in _new_params)
          {
            if (GeneralParam.m_params_LPS.ContainsKey(_kp.Key))
            {
              _new_params_copy.Add(_kp.Key, _kp.Value);
            }

            if (GeneralParam.m_params.ContainsKey(_kp.Key) && !_new_params_copy.ContainsKey(_kp.Key))
            {
              _new_params_copy.Add(_kp.Key, _kp.Value);
            }
          }

          GeneralParamDictionary _filtered_params = new GeneralParamDictionary();
          foreach (KeyValuePair<String, String> _kp in _new_params_copy)
          {
            _filtered_params.Add(_kp.Key, _kp.Value);
          }
          _new_params = _filtered_params;
        }
        else //Casino or Operations netWPK environment
        {
          foreach (String _key in _new_params.Keys)
          {
            _new_params_copy.Add(_key, _new_params[_key]);
          }
        }

        // Cleared on each pass, so the log holds only this pass's differences.
        _sb.Length = 0;

        // Walks the old cache. A key whose new value differs is a change, and a key absent from
        // the new set is a deletion. Each matched key is removed from the copy, so only additions
        // remain; for example, old {A=1,B=2} and new {A=1,B=3,C=4} give one change for B and leave
        // C as an addition.
        foreach (String _key in GeneralParam.m_params.Keys)
        {
          if (_new_params_copy.ContainsKey(_key))
          {
            if (_new_params_copy[_key] != GeneralParam.m_params[_key])
            {
              _changed = true;

              if (LocalPaymentSystem.Installed)
              {
                // Queued for LPS only when the LPS set holds the key and the cached value differs
                // from the LPS value. This covers a venue-specific key, or a general key not
                // overridden in m_params_venue.
                if (GeneralParam.m_params_LPS.ContainsKey(_key)
                    && ((IsSpecificGeneralParam(GeneralParam.m_params_LPS[_key]) && GeneralParam.m_params[_key] != GeneralParam.m_params_LPS[_key].GP_KEY_VALUE)
                          || (!IsSpecificGeneralParam(GeneralParam.m_params_LPS[_key]) && !GeneralParam.m_params_venue.ContainsKey(_key)
                              && GeneralParam.m_params[_key] != GeneralParam.m_params_LPS[_key].GP_KEY_VALUE)))
                {
                  AddGeneralParamRowToLpsTable(_gp_to_update_LPS, GeneralParam.m_params_LPS[_key], out _is_specific_gp_of_venue);

                  // The line break is appended for every queued key, but the detail only when the
                  // key passed the venue filter.
                  _sb.AppendLine();
                  if (_is_specific_gp_of_venue)
                  {
                    _sb.AppendFormat("- Key Changed: {0}, Value: {1}, Previous: {2}", _key, GeneralParam.m_params_LPS[_key].GP_KEY_VALUE, GeneralParam.m_params[_key]);
                  }
                }
              }
              else
              {
                _sb.AppendLine();
                _sb.AppendFormat("- Key Changed: {0}, Value: {1}, Previous: {2}", _key, _new_params_copy[_key], GeneralParam.m_params[_key]);
              }


            }

            _new_params_copy.Remove(_key);
          }
          else
          {
            _changed = true;

            _sb.AppendLine();
            _sb.AppendFormat("- Key Deleted: {0}, Value: {1}", _key, GeneralParam.m_params[_key]);
          }
        }

        // Additions are reported only when the cache wasn't empty, so the first load doesn't list
        // every key as added.
        if (GeneralParam.m_params.Count > 0 && _new_params_copy.Count > 0)
        {
          _changed = true;

          foreach (String _key in _new_params_copy.Keys)
          {
            if (LocalPaymentSystem.Installed)
            {
              if (GeneralParam.m_params_LPS.ContainsKey(_key))
              {
                AddGeneralParamRowToLpsTable(_gp_to_update_LPS, GeneralParam.m_params_LPS[_key], out _is_specific_gp_of_venue);

                _sb.AppendLine();
                if (_is_specific_gp_of_venue)
                {
                  _sb.AppendFormat("- Key Added: {0}, Value: {1}", _key, _new_params_copy[_key]);
                }
              }
            }
            else
            {
              _sb.AppendLine();
              _sb.AppendFormat("- Key Added: {0}, Value: {1}", _key, _new_params_copy[_key]);
            }


          }
        }
      }

      // In the LPS console process connected to the main WPK, queued rows are written to the LPS
      // database and the result is reloaded from LPS, replacing what the diff produced.
      if (LocalPaymentSystem.IsLpsInstalledAndConnectedMainWpk && System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("Bralavia.Components.LPSOperations.Console"))
      {
        UpdateLPSDatabase(_gp_to_update_LPS);
        _gp_to_update_LPS = null;
        _new_params = GeneralParamDictionaryFactory.GetDictionaryLPS();
      }
      // With LPS installed the cache is replaced on every pass, even when the diff found nothing.
      _changed = LocalPaymentSystem.Installed ? true : _changed;

      _new_params_copy = null;
      return true;
    }
    /// <summary>
    /// On the first load (empty cache) the whole LPS set is queued through the same venue filter.
    /// The table is written only when it has rows and the venue id is not zero.
    /// </summary>
    private static void UpdateLPSDatabase(DataTable gp_to_update_LPS)
    {
      if (GeneralParam.m_params.Count == 0)
      {
        Boolean _is_specific_gp_of_venue;
        foreach (String _key in GeneralParam.m_params_LPS.Keys)
        {
          AddGeneralParamRowToLpsTable(gp_to_update_LPS, GeneralParam.m_params_LPS[_key], out _is_specific_gp_of_venue);
        }
      }

      if (gp_to_update_LPS != null && gp_to_update_LPS.Rows.Count > 0 && LocalPaymentSystem.VenueId != 0)
      {
        GeneralParamDictionaryFactory.UpdateGPLPS(gp_to_update_LPS);
        Log.Message("LoadGeneralParams: Updated General Params in LPS!");
      }
    }

    private const String SPECIFIC_GP_PREFIX_REGEX = @"^V[0-9]{4}\\"; // GP keys are specific_GP_prefix & short_name eg 'V0034\Blackjack'

    /// <summary>
    /// Queues a parameter unless it is specific to another venue. A venue-specific row goes in
    /// under its prefixed key and also under the unprefixed key, overriding a general value there.
    /// A general row is added only if nothing is queued for that key yet. isGpForVenue is true
    /// whenever the key passed HasToBeAdded.
    /// </summary>
    private static void AddGeneralParamRowToLpsTable(DataTable gp_to_update_LPS, GeneralParam.GP gp, out Boolean isGpForVenue)
    {
      isGpForVenue = false;
      Boolean _is_specific;
      String _prefix_to_replace;
      if (HasToBeAdded(gp, out _is_specific, out _prefix_to_replace))
      {
        isGpForVenue = true;
        if (_is_specific)
        {
          gp_to_update_LPS.Rows.Add(gp.GP_GROUP_KEY, gp.GP_SUBJECT_KEY, gp.GP_KEY_VALUE);
          AddRowIfNotExists(gp_to_update_LPS, gp, _prefix_to_replace, true);
        }
        else
        {
          AddRowIfNotExists(gp_to_update_LPS, gp, _prefix_to_replace, false);
        }
      }
    }

    /// <summary>
    /// Looks up the unprefixed key in the table. A specific parameter overwrites the found value or
    /// adds a row, while a general one only adds a row when none exists. For example, a queued
    /// Cashier/X=5 followed by V0120\Cashier/X=7 becomes Cashier/X=7, and a later general
    /// Cashier/X=9 leaves it unchanged.
    /// </summary>
    private static void AddRowIfNotExists(DataTable gp_to_update_LPS, GeneralParam.GP gp, String _prefix_to_replace, Boolean isSpecific)
    {
      String _group_key_to_find = isSpecific ? gp.GP_GROUP_KEY.Replace(_prefix_to_replace, String.Empty) : gp.GP_GROUP_KEY;
      DataRow[] _row_found = gp_to_update_LPS.Select("GP_GROUP_KEY = '" + EscapeFilterValue(_group_key_to_find) + "' AND GP_SUBJECT_KEY = '" + EscapeFilterValue(gp.GP_SUBJECT_KEY) + "'");
      Boolean _valueInRow = (_row_found == null) ? true : _row_found.Length > 0;

      if (_valueInRow && isSpecific)
      {
        if(_row_found[0]["GP_KEY_VALUE"].ToString() != gp.GP_KEY_VALUE)
        {
          _row_found[0]["GP_KEY_VALUE"] = gp.GP_KEY_VALUE;
        }
      }
      else
      {
        if(!_valueInRow)
        {
          gp_to_update_LPS.Rows.Add(_group_key_to_find, gp.GP_SUBJECT_KEY, gp.GP_KEY_VALUE);
        }
      }
    }
    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted DataTable filter literal, e.g.
    /// it's becomes it''s; null passes through.
    /// </summary>
    private static String EscapeFilterValue(String value)
    {
      return (value == null) ? value : value.Replace("'", "''");
    }
    /// <summary>
    /// True for general parameters and for specific ones whose prefix names the own venue;
    /// _is_specific tells which kind it was.
    /// </summary>
    private static Boolean HasToBeAdded(GeneralParam.GP _general_param, out Boolean _is_specific, out String _prefix_to_replace)
    {
      _prefix_to_replace = string.Empty;
      _is_specific = IsSpecificGeneralParam(_general_param);

      return !_is_specific || IsSpecificGeneralParamOfOwnVenueId(_general_param, out _prefix_to_replace);
    }
    /// <summary>
    /// Tests only the group key against the venue prefix pattern.
    /// </summary>
    private static Boolean IsSpecificGeneralParam(GeneralParam.GP _general_param)
    {
      return Regex.IsMatch(_general_param.GP_GROUP_KEY, SPECIFIC_GP_PREFIX_REGEX);
    }
    /// <summary>
    /// Keeps the matched prefix and reads its digits as the venue id, then compares it with
    /// LocalPaymentSystem.VenueId; e.g. V0120\Cashier gives prefix V0120\ and id 120. HasToBeAdded
    /// calls it only for keys that match the pattern.
    /// </summary>
    private static Boolean IsSpecificGeneralParamOfOwnVenueId(GeneralParam.GP _general_param, out String _prefix_to_replace)
    {
      _prefix_to_replace = string.Empty;
      Match m = Regex.Match(_general_param.GP_GROUP_KEY, SPECIFIC_GP_PREFIX_REGEX);
      if (m.Success)
      {
        _prefix_to_replace = m.Value;
      }

      Int32 _specific_venue_id = Convert.ToInt32(m.Value.Replace("V", string.Empty).Replace("\\", string.Empty));

      return LocalPaymentSystem.VenueId.Equals(_specific_venue_id);
    }
    /// <summary>
    /// Replaces the cache even with an empty result, keeps it when the load returns null, and does not signal
    /// m_ev_data_available.
    /// </summary>
    public static void ReloadGP()
    {
      GeneralParamDictionary _new_params;
      // Loads straight into the cache, without the filtering, diffing, change log or refresh-rate
      // handling of the background loop.
      _new_params = GeneralParamDictionaryFactory.Create();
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
    }
  }

}
